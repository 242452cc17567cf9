/*
 * Represents one directory entry in the remote-controlled file list. The entry is an ordinary
 * subfolder, a top-level entry (a drive root when its path has three characters or fewer), or the
 * "[..]" entry that moves up a level. The constructor fixes the label, the drive label and
 * free-space text, and whether a top-level checkbox button is offered. Paint draws one plain line
 * normally, and the name plus the button row when the item is highlighted. HandleKey passes keys
 * first to the shared button helper, then toggles the checkbox or calls HandleSelect. Paint and
 * HandleKey share the optionSelected field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using RemoteWidgets;
using CmPlayerTenFoot.Properties;

namespace CmPlayerTenFoot
{
    /// <summary>
    /// Kind of entry; it decides the label built in the constructor, whether the top-level checkbox
    /// is offered, and which event HandleSelect raises.
    /// </summary>
    enum DirectoryType
    {
        Normal,
        TopLevel,
        UpPath,
    }

    class DirectoryItem : IFileListItem, IRemoteListItem, IRemoteListItemClickHandler
    {
        #region Statics

        /// <summary>
        /// Label used for the UpPath entry in place of a folder name.
        /// </summary>
        private const string UpPath = "[..]";

        /// <summary>
        /// Left-aligned format for the name and right-aligned format for the free-space text; both
        /// are drawn into the same bounds, so the free text sits at the right end of the name's
        /// line.
        /// </summary>
        private static StringFormat pathFormat;
        private static StringFormat freeFormat;

        static DirectoryItem()
        {
            pathFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            freeFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            pathFormat.Alignment = StringAlignment.Near;
            pathFormat.LineAlignment = StringAlignment.Near;
            freeFormat.Alignment = StringAlignment.Far;
            freeFormat.LineAlignment = StringAlignment.Near;
        }
        #endregion

        private string path;
        private string text;
        private string free;

        private DirectoryType directoryType;
        /// <summary>
        /// True when the entry may be marked as a top-level directory; only then is the checkbox
        /// button added and the button-row branch of Paint used.
        /// </summary>
        private bool isPossibleTopPath;

        /// <summary>
        /// Current checkbox state, set at construction and afterwards changed only by Enter on the
        /// checkbox, which reports each change through the add or remove event.
        /// </summary>
        private bool isTopPath;

        private IRemoteListSupport support;

        /// <summary>
        /// Which part of the item the remote keys act on; reset to FileName whenever Paint takes
        /// its plain branch.
        /// </summary>
        private OptionSelected optionSelected = OptionSelected.FileName;
        /// <summary>
        /// Holds at most the one checkbox button, added only when isPossibleTopPath is true, so
        /// index 0 is that checkbox whenever it exists.
        /// </summary>
        private List<ItemButton> buttons = new List<ItemButton>(1);

        public DirectoryItem(string directory, DirectoryType directoryType, bool isTopPath, IRemoteListSupport support)
        {
            this.path = directory;
            this.directoryType = directoryType;
            this.isTopPath = isTopPath;
            this.support = support;

            switch (directoryType)
            {
                case DirectoryType.Normal:
                    // Normal folders show only their last path segment in brackets, e.g.
                    // C:\Movies\Action becomes [Action].
                    text = "[" + Path.GetFileName(directory) + "]";
                    isPossibleTopPath = true;
                    break;

                case DirectoryType.TopLevel:
                    text = directory;
                    // Paths of three characters or fewer, such as C:\, get no checkbox and instead
                    // may show the volume label and free space.
                    isPossibleTopPath = this.FullPath.Length > 3;
                    // Top levels (drives) cannot be TopLevel directories
                    if (!isPossibleTopPath)
                    {
                        // Only the drive letter is passed to DriveInfo; a drive that is not ready
                        // adds nothing to the label and leaves free null.
                        DriveInfo info = new DriveInfo(directory[0].ToString());
                        if (info.IsReady)
                        {
                            if (info.VolumeLabel.Length != 0)
                                text += String.Format(" ({0})", info.VolumeLabel);
                            if (info.TotalFreeSpace != 0)
                            {
                                string freeUnits, totalUnits;
                                // A threshold of 1000 keeps each figure below 1000 in its unit,
                                // except gigabytes; e.g. 500 GiB free of 1 TiB gives 500 and 1024,
                                // both G.
                                string fs = FileItem.CreateFileSizeString(info.TotalFreeSpace, 1000, out freeUnits);
                                string ts = FileItem.CreateFileSizeString(info.TotalSize, 1000, out totalUnits);
                                // The unit is written once when both figures share it, and after
                                // each figure otherwise: 500/1024G, or 900M/2G for 900 MiB free of
                                // 2 GiB, each followed by the Free resource text.
                                if (freeUnits == totalUnits)
                                    free = String.Format("     {0}/{1}{2} {3}", fs, ts, totalUnits, Resources.Free);
                                else
                                    free = String.Format("     {0}{1}/{2}{3} {4}", fs, freeUnits, ts, totalUnits, Resources.Free);
                            }
                        }
                    }
                    break;

                case DirectoryType.UpPath:
                    text = UpPath;
                    isPossibleTopPath = false;
                    break;
            }

            // The checkbox starts checked only when the caller passed isTopPath as true.
            if (this.isPossibleTopPath)
            {
                buttons.Add(new ItemButton(ItemButtonType.CheckBox, Resources.Top_Level_Directory, OptionSelected.TopPath));
                if (this.isTopPath)
                    buttons[0].State = ButtonState.Checked;
            }
        }

        #region IFileListItem Members

        public string FullPath
        {
            get { return path; }
        }

        public DirectoryType DirectoryType
        {
            get
            {
                return directoryType;
            }
        }

        private DirectoryEvent addTopDirectory;
        public event DirectoryEvent AddTopDirectory
        {
            add
            {
                addTopDirectory += value;
            }
            remove
            {
                addTopDirectory -= value;
            }
        }

        private DirectoryEvent removeTopDirectory;
        public event DirectoryEvent RemoveTopDirectory
        {
            add
            {
                removeTopDirectory += value;
            }
            remove
            {
                removeTopDirectory -= value;
            }
        }

        private DirectoryEvent loadDirectory;
        public event DirectoryEvent LoadDirectory
        {
            add
            {
                loadDirectory += value;
            }
            remove
            {
                loadDirectory -= value;
            }
        }
        
        private DirectoryEvent loadDirectoryChain;
        public event DirectoryEvent LoadDirectoryChain
        {
            add
            {
                loadDirectoryChain += value;
            }
            remove
            {
                loadDirectoryChain -= value;
            }
        }

        private DirectoryEvent moveUpDirectoryChain;
        public event DirectoryEvent MoveUpDirectoryChain
        {
            add
            {
                moveUpDirectoryChain += value;
            }
            remove
            {
                moveUpDirectoryChain -= value;
            }
        }

        #endregion

        #region IRemoteListItem Members

        private const int CheckBoxWidth = 20;

        /// <summary>
        /// One line in the Normal state and two in any other, the states in which Paint may add the
        /// button row.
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

            // Any non-Normal state gets a raised border to mark the highlighted item.
            if (state != RemoteState.Normal)
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);

            Brush selectedBackColor, selectedForeColor;
            // The button row is drawn only for highlighted items that carry the checkbox; UpPath
            // entries and drive roots use the plain branch even when highlighted.
            if (state != RemoteState.Normal && isPossibleTopPath)
            {
                support.RemoteColors.GetStateColors(RemoteState.Selected, out selectedBackColor, out selectedForeColor);
                // The name takes the selected colours while it, rather than the checkbox, is the
                // active option.
                if (optionSelected == OptionSelected.TopPath)
                    RemoteControl.DrawSingleLine(text, g, font, bounds, foreColor, pathFormat);
                else
                    RemoteControl.DrawSingleLine(text, g, font, bounds, selectedForeColor, selectedBackColor, pathFormat);
                if (free != null)
                    RemoteControl.DrawSingleLine(free, g, font, bounds, foreColor, freeFormat);
                ItemButton.DrawButtonLine(g, bounds, font, buttons, optionSelected, foreColor, selectedForeColor, selectedBackColor);
            }
            else
            {
                RemoteControl.DrawSingleLine(text, g, font, bounds, foreColor, pathFormat);
                if (free != null)
                    RemoteControl.DrawSingleLine(free, g, font, bounds, foreColor, freeFormat);
                // Resetting here makes the next highlight start on the name rather than on the
                // checkbox that was last active.
                optionSelected = OptionSelected.FileName;
            }
        }

        public void HandleKey(RemoteKeyArgs keyArgs)
        {
            if (keyArgs.Handled)
                return;

            // When the button helper accepts the key, it updates optionSelected by reference; the
            // item then asks for a repaint and returns, so the same key is not also handled as
            // Enter or a seek key.
            if (ItemButton.TryHandleButtonKey(keyArgs.Key, buttons, ref optionSelected))
            {
                keyArgs.InvalidateRequired = true;
                keyArgs.Handled = true;
                return;
            }

            switch (keyArgs.Key)
            {
                case RemoteKey.Enter:
                    switch (optionSelected)
                    {
                        case OptionSelected.TopPath:
                            // The checkbox state is updated before the event is raised, and the
                            // add or remove event carries this item's full path; the delegates are
                            // invoked directly, so handlers have to be attached beforehand.
                            isTopPath = !isTopPath;
                            if (isTopPath)
                            {
                                buttons[0].State = ButtonState.Checked;
                                addTopDirectory(this, new DirectoryArgs(this.FullPath));
                            }
                            else
                            {
                                buttons[0].State = ButtonState.Normal;
                                removeTopDirectory(this, new DirectoryArgs(this.FullPath));
                           }
                            break;
                        default:
                            // Enter on any option other than the checkbox opens the entry.
                            HandleSelect();
                            break;
                    }

                    keyArgs.InvalidateRequired = true;
                    keyArgs.Handled = true;
                    break;

                case RemoteKey.Rewind:
                // Rewind and FastForward open the entry whichever option is active.
                case RemoteKey.FastForward:
                    HandleSelect();
                    keyArgs.InvalidateRequired = true;
                    keyArgs.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Raises exactly one event, chosen by entry kind, each with this item's path: top-level
        /// entries load a directory chain, ordinary folders load the single directory, and UpPath
        /// asks to move up the chain.
        /// </summary>
        private void HandleSelect()
        {
            switch (directoryType)
            {
                case DirectoryType.TopLevel:
                    loadDirectoryChain(this, new DirectoryArgs(path));
                    break;
                case DirectoryType.Normal:
                    loadDirectory(this, new DirectoryArgs(path));
                    break;
                case DirectoryType.UpPath:
                    moveUpDirectoryChain(this, new DirectoryArgs(path));
                    break;
            }
        }

        #endregion

        #region IRemoteListItemClickHandler Members

        /// <summary>
        /// Both mouse handlers return false without acting on the click.
        /// </summary>
        public bool HandleMouseClick(MouseButtons buttons, Point location)
        {
            return false;
        }

        public bool HandleMouseDoubleClick(MouseButtons buttons, Point location)
        {
            return false;
        }
        #endregion
    }
}
