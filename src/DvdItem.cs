/*
 * Represents a folder holding a DVD in the remote-controlled file list. The constructor builds the
 * label, puts an asterisk before it when the folder's stored movie configuration has no tracks,
 * and records the last write time. It always adds a Rescan button, and adds a delete button unless
 * the path is a drive root. HandleKey sends Enter on the name, Rewind and FastForward to
 * HandleSelect, which asks for DVD information when no tracks are known and then loads the DVD.
 * Enter on the buttons requests a rescan, or deletes the folder after confirmation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using RemoteWidgets;
using CmPlayerTenFoot.Properties;
using PreferencesCrm;

namespace CmPlayerTenFoot
{
    class DvdItem : IFileListItem, IRemoteListItem
    {
        #region Statics

        /// <summary>
        /// The name is drawn at the top left and the date at the bottom right of the same bounds.
        /// </summary>
        private static StringFormat dvdPathFormat;
        private static StringFormat dateFormat;


        static DvdItem()
        {
            dvdPathFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            dateFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            dvdPathFormat.Alignment = StringAlignment.Near;
            dvdPathFormat.LineAlignment = StringAlignment.Near;
            dateFormat.Alignment = StringAlignment.Far;
            dateFormat.LineAlignment = StringAlignment.Far;
        }
        #endregion

        /// <summary>
        /// Marks a DVD whose configuration holds no tracks; this is decided once at construction,
        /// so the label changes only when the item is rebuilt.
        /// </summary>
        private const string UnscannedPrefix = "*";

        private string path;
        private string text;
        private string date;

        private IRemoteListSupport support;

        private OptionSelected optionSelected = OptionSelected.FileName;
        private List<ItemButton> buttons = new List<ItemButton>(1);

        public DvdItem(string directoryPath, IRemoteListSupport support)
        {
            DirectoryInfo info = new DirectoryInfo(directoryPath);
            this.path = info.FullName;
            this.text = Resources.DVD_Prefix + info.Name;
            PreferencesCrm.MovieConfig config = MovieConfig.FromDvdPath(directoryPath);
            if (config.Tracks.Count == 0)
                text = UnscannedPrefix + text;
            this.support = support;
            // Short date followed by the long time, drawn only while the item is highlighted.
            date = info.LastWriteTime.ToShortDateString() + " " + info.LastWriteTime.ToLongTimeString();
            // Rescan
            buttons.Add(new ItemButton(ItemButtonType.Button, Resources.Rescan, OptionSelected.ConfigureButton));
            // If we are on a root, then deleting the directory is not allowed
            if (path.Length >= 4) {
                buttons.Add(new ItemButton(ItemButtonType.Button, Resources.Delete_Directory, OptionSelected.DeleteButton));
            }
            else {
                // Paths under four characters, such as D:\, are drive roots: instead of a delete
                // button they get the volume label appended in parentheses.
                DriveInfo driveInfo = new DriveInfo(path.Substring(0, 1));
                text += String.Format(" ({0})", driveInfo.VolumeLabel);
            }
        }

        #region IFileListItem Members

        public string FullPath
        {
            get { return path; }
        }

        private EventHandler beginReloadCurrentDirectory;
        public event EventHandler BeginReloadCurrentDirectory
        {
            add
            {
                beginReloadCurrentDirectory += value;
            }
            remove
            {
                beginReloadCurrentDirectory -= value;
            }
        }

        private MovieConfigEvent dvdInfoNeeded;
        public event MovieConfigEvent DvdInfoNeeded
        {
            add
            {
                dvdInfoNeeded += value;
            }
            remove
            {
                dvdInfoNeeded -= value;
            }
        }

        private MovieConfigEvent loadDvd;
        public event MovieConfigEvent LoadDvd
        {
            add
            {
                loadDvd += value;
            }
            remove
            {
                loadDvd -= value;
            }
        }

        /// <summary>
        /// Asked for a yes or no answer before the folder is deleted; it has to be set before
        /// Delete is chosen.
        /// </summary>
        public ConfirmDelete ConfirmDelete;
        #endregion

        #region IRemoteListItem Members

        /// <summary>
        /// Two lines when highlighted, where Paint adds the date and the button row.
        /// </summary>
        public int RequiredLines(RemoteState state)
        {
            if (state == RemoteState.Normal)
                return 1;
            else
                return 2;
        }

        public void Paint(Graphics g, Rectangle bounds, RemoteState state, bool backgroundAlreadyFilled)
        {
            Font font = support.Font;
            Brush backColor, foreColor;
            support.RemoteColors.GetStateColors(state, out backColor, out foreColor);

            if (!backgroundAlreadyFilled)
                g.FillRectangle(backColor, bounds);

            Brush selectedBackColor, selectedForeColor;
            if (state != RemoteState.Normal)
            {
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);
                RemoteControl.DrawSingleLine(date, g, font, bounds, foreColor, dateFormat);
                support.RemoteColors.GetStateColors(RemoteState.Selected, out selectedBackColor, out selectedForeColor);
                // The name takes the selected colours while it, not a button, is the active
                // option.
                if (optionSelected == OptionSelected.FileName)
                    RemoteControl.DrawSingleLine(text, g, font, bounds, selectedForeColor, selectedBackColor, dvdPathFormat);
                else
                    RemoteControl.DrawSingleLine(text, g, font, bounds, foreColor, dvdPathFormat);
                ItemButton.DrawButtonLine(g, bounds, font, buttons, optionSelected, foreColor, selectedForeColor, selectedBackColor);
            }
            else
            {
                RemoteControl.DrawSingleLine(text, g, font, bounds, foreColor, dvdPathFormat);
                // Returning to the Normal state resets the active option, so the next highlight
                // starts on the name.
                optionSelected = OptionSelected.FileName;
            }
        }

        public void HandleKey(RemoteKeyArgs keyArgs)
        {
            if (keyArgs.Handled)
                return;

            // When the button helper accepts the key, it moves the active option by reference, and
            // handling ends with a repaint request.
            if (ItemButton.TryHandleButtonKey(keyArgs.Key, buttons, ref optionSelected))
            {
                keyArgs.InvalidateRequired = true;
                keyArgs.Handled = true;
                return;
            }

            if (keyArgs.Key == RemoteKey.Enter)
            {
                switch (optionSelected)
                {
                    case OptionSelected.FileName:
                        HandleSelect();
                        keyArgs.Handled = true;
                        break;

                    case OptionSelected.ConfigureButton:
                        // Rescan rereads the configuration from the folder, passes it to the
                        // DVD-information handlers, and moves the focus back to the name.
                        dvdInfoNeeded(this, new MovieConfigArgs(MovieConfig.FromDvdPath(path)));
                        optionSelected = OptionSelected.FileName;
                        keyArgs.Handled = true;
                        keyArgs.InvalidateRequired = true;
                        break;

                    case OptionSelected.DeleteButton:
                        // The folder tree is deleted recursively; IO and access errors are
                        // swallowed, and the reload is raised after every confirmed attempt,
                        // successful or not.
                        if (ConfirmDelete(Resources.Do_you_really_want_to_delete)) {
                            try {
                                Directory.Delete(FullPath, true);
                            }
                            catch (IOException) { }
                            catch (UnauthorizedAccessException) { }
                            beginReloadCurrentDirectory(this, EventArgs.Empty);
                        }
                        keyArgs.InvalidateRequired = true;
                        keyArgs.Handled = true;

                        break;
                }
            }

            else if (keyArgs.Key == RemoteKey.Rewind || keyArgs.Key == RemoteKey.FastForward) {
                // The seek keys open the DVD like Enter on the name, without a repaint request.
                HandleSelect();
                keyArgs.Handled = true;
            }
        }
        /// <summary>
        /// The track count is read again after the information event, so a handler that fills the
        /// tracks of the passed configuration lets the DVD load in the same call. E.g. an unscanned
        /// folder with 0 tracks raises DvdInfoNeeded; if the handler adds 3 tracks, LoadDvd
        /// follows, and if none are added nothing loads.
        /// </summary>
        private void HandleSelect()
        {
            MovieConfig config = MovieConfig.FromDvdPath(path);
            if (config.Tracks.Count == 0)
            {
                dvdInfoNeeded(this, new MovieConfigArgs(config));
            }
            if (config.Tracks.Count > 0)
            {
                loadDvd(this, new MovieConfigArgs(config));
            }
        }

        #endregion

    }
}
