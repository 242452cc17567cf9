using System;

using RemoteWidgets;

namespace CmPlayerTenFoot
{
    /// <summary>
    /// A list of setting rows; Back saves the settings and closes the dialog.
    /// </summary>
    abstract class SettingsDialog : RemoteListBox, IRemoteListSupport
    {
        public event EventHandler Closed = delegate { };

        protected abstract void SaveSettings();

        public override void HandleKey(RemoteKeyArgs keyArgs)
        {
            if (keyArgs.Handled)
                return;
            if (keyArgs.Key == RemoteKey.Back)
            {
                SaveSettings();
                keyArgs.Handled = true;
                Closed(this, EventArgs.Empty);
            }
            else
            {
                base.HandleKey(keyArgs);
            }
        }
    }
}
