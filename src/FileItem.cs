/*
 * Represents a single media file in the remote-controlled file list, and supplies the size
 * formatter also used for drive free space. The constructor fixes the name, the size with its unit
 * and the date, and adds a size label plus Configure and Delete buttons. Enter on the name, or a
 * seek key, plays the file; Configure opens track configuration; Delete removes the file and its
 * chapter sidecar after confirmation. Both play and configure build a movie configuration, ask for
 * tracks when it has none, and open a track list when more than one exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using RemoteWidgets;
using PreferencesCrm;
using CmPlayerTenFoot.Properties;

namespace CmPlayerTenFoot
{
    class FileItem : IFileListItem, IRemoteListItem
    {
        #region Statics

        private static StringFormat fileFormat;
        private static StringFormat dateFormat;

        /// <summary>
        /// Picks the first of bytes, K, M and G whose value is below maxUnitValue, dividing by
        /// powers of 1024 with shifts that truncate; G has no upper bound. Values below the
        /// threshold, including negative ones, are returned unchanged with an empty unit. E.g. with
        /// 100000, 5000000 bytes gives 5000000 &gt;&gt; 10 = 4882 and K.
        /// </summary>
        public static string CreateFileSizeString(long filesize, long maxUnitValue, out string units)
        {
            string fileSize = string.Empty;
            units = string.Empty;

            if (filesize < maxUnitValue)
            {
                fileSize = filesize.ToString();
            }
            else {
                // Kilobytes
                long filesize_k = filesize >> 10;
                if(filesize_k < maxUnitValue) {
                    fileSize = filesize_k.ToString();
                    units = "K";
                }
                else {
                    // Megabytes
                    long filesize_m = filesize >> 20;
                    if(filesize_m < maxUnitValue) {
                        fileSize = filesize_m.ToString();
                        units = "M";
                    }
                    else {
                        // Gigabytes
                        long filesize_g = filesize >> 30;
                        fileSize = filesize_g.ToString();
                        units = "G";
                    }
                }
            }

            return fileSize;
        }


        static FileItem()
        {
            fileFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            dateFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            fileFormat.Alignment = StringAlignment.Near;
            fileFormat.LineAlignment = StringAlignment.Near;
            // The date is right-aligned and vertically centred within the lower-half box that
            // Paint builds for it.
            dateFormat.Alignment = StringAlignment.Far;
            dateFormat.LineAlignment = StringAlignment.Center;
        }
        #endregion

        private string path;
        private string text;
        private string size;
        private string date;

        private IRemoteListSupport support;

        private OptionSelected optionSelected = OptionSelected.FileName;
        /// <summary>
        /// Holds the size label, Configure and Delete in that order, the order in which
        /// DrawButtonLine receives them.
        /// </summary>
        private List<ItemButton> buttons = new List<ItemButton>(3);

        public FileItem(FileInfo file, IRemoteListSupport support)
        {
            this.path = file.FullName;
            this.text = file.Name;
            this.support = support;

            string units;
            
            // A threshold of 100000 allows up to five digits per unit; e.g. a 2 GiB file gives
            // 2097152 K, which is too large, so it becomes 2048 with unit M, and the size reads
            // 2048M.
            this.size = CreateFileSizeString(file.Length, 100000, out units);
            this.size += units;
            this.date = file.LastWriteTime.ToShortDateString() + " " + file.LastWriteTime.ToLongTimeString();

            buttons.Add(new ItemButton(size));
            buttons.Add(new ItemButton(ItemButtonType.Button, Resources.Configure, OptionSelected.ConfigureButton));
            buttons.Add(new ItemButton(ItemButtonType.Button, Resources.Delete_File, OptionSelected.DeleteButton));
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

        private MovieConfigEvent getMovieTracks;
        public event MovieConfigEvent GetMovieTracks
        {
            add
            {
                getMovieTracks += value;
            }
            remove
            {
                getMovieTracks -= value;
            }
        }

        private MovieTrackEvent playMovieTrack;
        public event MovieTrackEvent PlayMovieTrack
        {
            add
            {
                playMovieTrack += value;
            }
            remove
            {
                playMovieTrack -= value;
            }
        }

        private MovieTrackEvent configureMovieTrack;
        public event MovieTrackEvent ConfigureMovieTrack
        {
            add
            {
                configureMovieTrack += value;
            }
            remove
            {
                configureMovieTrack -= value;
            }
        }

        private MovieConfigEvent loadMultiTrackFile;
        public event MovieConfigEvent LoadMultiTrackFile
        {
            add
            {
                loadMultiTrackFile += value;
            }
            remove 
            {
                loadMultiTrackFile -= value;
            }
        }

        /// <summary>
        /// Asked for confirmation before deleting; it has to be set before Delete is chosen.
        /// </summary>
        public ConfirmDelete ConfirmDelete;
        #endregion

        #region IRemoteListItem Members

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

            if (state != RemoteState.Normal) {
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);
                Brush selectedBackColor, selectedForeColor;
                support.RemoteColors.GetStateColors(RemoteState.Selected, out selectedBackColor, out selectedForeColor);
                if (optionSelected == OptionSelected.FileName)
                    RemoteControl.DrawSingleLine(text, g, font, bounds, selectedForeColor, selectedBackColor, fileFormat);
                else
                    RemoteControl.DrawSingleLine(text, g, font, bounds, foreColor, fileFormat);
                ItemButton.DrawButtonLine(g, bounds, font, buttons, optionSelected, foreColor, selectedForeColor, selectedBackColor);
                // The date box is the lower half of the bounds; e.g. bounds at Y 100 with height
                // 60 give a box starting at Y 130 with height 30.
                Rectangle dateBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2, bounds.Width, bounds.Height / 2);
                RemoteControl.DrawSingleLine(date, g, font, dateBounds, foreColor, dateFormat);
            }
            else {
                RemoteControl.DrawSingleLine(text, g, font, bounds, foreColor, fileFormat);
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
            if (ItemButton.TryHandleButtonKey(keyArgs.Key, buttons, ref optionSelected)) {
                keyArgs.InvalidateRequired = true;
                keyArgs.Handled = true;
                return;
            }

            if (keyArgs.Key == RemoteKey.Enter) {
                switch (optionSelected) {
                    case OptionSelected.FileName:
                        HandleSelect();
                        keyArgs.Handled = true;
                        break;

                    case OptionSelected.ConfigureButton:
                        // A fresh configuration is built from the file path on every press.
                        MovieConfig config = new MovieConfig(path);
                        // With no tracks the handlers are asked to fill them, and the count is
                        // checked again afterwards.
                        if(config.Tracks.Count == 0) {
                            this.getMovieTracks(this, new MovieConfigArgs(config));
                        }
                        // More than one track opens the track list; otherwise track 0 is
                        // configured directly, and this includes a file whose tracks are still
                        // empty after the request.
                        if (config.Tracks.Count > 1) {
                            this.loadMultiTrackFile(this, new MovieConfigArgs(config));
                        }
                        else {
                            this.configureMovieTrack(this, new MovieTrackArgs(config, 0));
                            // Focus returns to the name only on the single-track path.
                            optionSelected = OptionSelected.FileName;
                        }
                        keyArgs.Handled = true;
                        break;

                    case OptionSelected.DeleteButton:
                        if (ConfirmDelete(Resources.Do_you_really_want_to_delete)) {
                            try {
                                // Read-only attributes are cleared first, because File.Delete
                                // refuses read-only files; the same is done for the sidecar named
                                // after the file plus .chapters.xml, e.g. movie.mkv.chapters.xml.
                                FileInfo info = new FileInfo(FullPath);
                                if (info.IsReadOnly)
                                    info.IsReadOnly = false;
                                File.Delete(FullPath);
                                string metaFile = FullPath + ".chapters.xml";
                                if (File.Exists(metaFile)) {
                                    info = new FileInfo(metaFile);
                                    if (info.IsReadOnly)
                                        info.IsReadOnly = false;
                                    File.Delete(metaFile);
                                }
                            }
                            catch (IOException) { }
                            catch (UnauthorizedAccessException) { }
                            // Errors from either delete are swallowed and the reload is raised
                            // anyway; if the main file cannot be deleted, the sidecar is not
                            // attempted.
                            beginReloadCurrentDirectory(this, EventArgs.Empty);
                        }
                        keyArgs.InvalidateRequired = true;
                        keyArgs.Handled = true;

                        break;
                }
            }

            else if (keyArgs.Key == RemoteKey.Rewind || keyArgs.Key == RemoteKey.FastForward) {
                // The seek keys play the file like Enter on the name, without a repaint request.
                HandleSelect();
                keyArgs.Handled = true;
            }
        }
        /// <summary>
        /// Uses the same track logic as Configure, but a single or missing track is played at index
        /// 0 instead of configured, and the active option is left unchanged.
        /// </summary>
        private void HandleSelect()
        {
            MovieConfig config = new MovieConfig(path);
            if (config.Tracks.Count == 0) {
                this.getMovieTracks(this, new MovieConfigArgs(config));
            }
            if (config.Tracks.Count > 1) {
                this.loadMultiTrackFile(this, new MovieConfigArgs(config));
            }
            else {
                this.playMovieTrack(this, new MovieTrackArgs(config, 0));
            }
        }

        #endregion

    }
}
