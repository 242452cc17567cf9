// Replacement for the maker's remote-control widget library (RemoteWidgets): the remote keys and
// the keyboard map that turns a pressed key into one.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RemoteWidgets
{
    public enum RemoteKey
    {
        None, Enter, Escape, Back, Up, Down, Left, Right, Configure, Maximize, Stop, Play, Pause,
        Rewind, FastForward, JumpNext, JumpPrevious, LargeJumpNext, LargeJumpPrevious,
        VolumeUp, VolumeDown, ChannelUp, ChannelDown, Vary
    }

    public delegate void RemoteKeyPressed(object sender, RemoteKeyArgs args);

    public class RemoteKeyArgs : EventArgs
    {
        /// <summary>
        /// The keyboard map; the README lists it. A key with modifiers is looked up with them.
        /// </summary>
        private static readonly Dictionary<Keys, RemoteKey> keyboardMap = new Dictionary<Keys, RemoteKey>
        {
            { Keys.Enter, RemoteKey.Enter },
            { Keys.Escape, RemoteKey.Escape },
            { Keys.Back, RemoteKey.Back }, { Keys.BrowserBack, RemoteKey.Back },
            { Keys.Up, RemoteKey.Up },
            { Keys.Down, RemoteKey.Down },
            { Keys.Left, RemoteKey.Left },
            { Keys.Right, RemoteKey.Right },
            { Keys.C, RemoteKey.Configure }, { Keys.BrowserForward, RemoteKey.Configure },
            { Keys.Alt | Keys.Enter, RemoteKey.Maximize },
            { Keys.S, RemoteKey.Stop }, { Keys.MediaStop, RemoteKey.Stop },
            { Keys.P, RemoteKey.Play },
            { Keys.Space, RemoteKey.Pause }, { Keys.MediaPlayPause, RemoteKey.Pause },
            { Keys.R, RemoteKey.Rewind },
            { Keys.F, RemoteKey.FastForward },
            { Keys.N, RemoteKey.JumpNext }, { Keys.MediaNextTrack, RemoteKey.JumpNext },
            { Keys.B, RemoteKey.JumpPrevious }, { Keys.MediaPreviousTrack, RemoteKey.JumpPrevious },
            { Keys.L, RemoteKey.LargeJumpNext },
            { Keys.K, RemoteKey.LargeJumpPrevious }, { Keys.VolumeMute, RemoteKey.LargeJumpPrevious },
            { Keys.Oemplus, RemoteKey.VolumeUp }, { Keys.VolumeUp, RemoteKey.VolumeUp },
            { Keys.OemMinus, RemoteKey.VolumeDown }, { Keys.VolumeDown, RemoteKey.VolumeDown },
            { Keys.PageUp, RemoteKey.ChannelUp },
            { Keys.PageDown, RemoteKey.ChannelDown },
            { Keys.V, RemoteKey.Vary },
        };

        public RemoteKeyArgs(RemoteKey key)
        {
            Key = key;
        }

        public RemoteKeyArgs(Keys keyData, Keys modifiers)
        {
            RemoteKey key;
            keyboardMap.TryGetValue(keyData | modifiers, out key);
            Key = key;
        }

        public RemoteKey Key { get; private set; }

        public bool Handled { get; set; }

        public bool InvalidateRequired { get; set; }
    }
}
