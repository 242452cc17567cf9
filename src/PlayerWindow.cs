/*
 * Hosts the player's full-window interface, with four stacked child controls (a file list, a
 * player surface, a track dialog and a global settings dialog), only one of which is shown at a
 * time. Keys from the keyboard, from WM_APPCOMMAND messages and from registered raw-input devices
 * are all turned into RemoteKeyArgs and funnelled through HandleKey, which acts on Escape and
 * Maximize itself and otherwise routes by the current panel. Picking a movie or DVD track in the
 * file list stores it in movieTrackPlaying, builds a MoviePlayer with subtitles and chapters, and
 * hands it to the renderer. ShowPanel is the single place that swaps panels, records the previous
 * one and resizes the new one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using RemoteWidgets;
using DiagnosticsCrm;
using PreferencesCrm;
using DvdNavigatorCrm;
using RendererCrm;
using PlayerCrm;
using SourcesCrm;

namespace CmPlayerTenFoot
{
    /// <summary>
    /// Holds the panel state in currentPanel and previousPanel; every child control is created
    /// hidden in the constructor, shown only through ShowPanel, and disposed in Dispose.
    /// </summary>
    public class PlayerWindow : System.Windows.Forms.Form
    {
        private const int RIDEV_INPUTSINK = 256;
        /// <summary>
        /// The WM_, SC_ and APPCOMMAND_ values are the Win32 message, system-command and
        /// app-command codes that WndProc compares against.
        /// </summary>
        private const int WM_SYSCOMMAND = 274;
        private const int WM_APPCOMMAND = 793;
        private const int WM_INPUT = 255;
        private const int SC_CLOSE = 61536;
        private const int SC_MONITORPOWER = 61808;
        private const int SC_SCREENSAVE = 61760;
        private const int APPCOMMAND_BROWSER_BACKWARD = 1;
        private const int APPCOMMAND_BROWSER_FORWARD = 2;
        private const int APPCOMMAND_VOLUME_MUTE = 8;
        private const int APPCOMMAND_VOLUME_DOWN = 9;
        private const int APPCOMMAND_VOLUME_UP = 10;
        private const int APPCOMMAND_MEDIA_NEXTTRACK = 11;
        private const int APPCOMMAND_MEDIA_PREVIOUSTRACK = 12;
        private const int APPCOMMAND_MEDIA_STOP = 13;
        private const int APPCOMMAND_MEDIA_PLAY_PAUSE = 14;
        private const int APPCOMMAND_MEDIA_PLAY = 46;
        private const int APPCOMMAND_MEDIA_PAUSE = 47;
        private const int APPCOMMAND_MEDIA_RECORD = 48;
        private const int APPCOMMAND_MEDIA_FAST_FORWARD = 49;
        private const int APPCOMMAND_MEDIA_REWIND = 50;
        private const int APPCOMMAND_MEDIA_CHANNEL_UP = 51;
        private const int APPCOMMAND_MEDIA_CHANNEL_DOWN = 52;

        /// <summary>
        /// Shared by every instance; ProcessInputCommand uses it to write a hex dump of each
        /// raw-input report at Debug level.
        /// </summary>
        private static TraceCrm tracer = new TraceCrm(MethodBase.GetCurrentMethod().ReflectedType, TraceType.Info);
        /// <summary>
        /// The movie and track index currently being played or configured; set by the selection
        /// handlers and OnLoad before StartMovieTrack or StartDvdTrack reads it, and read again by
        /// the Configure key in the player.
        /// </summary>
        private MovieTrackArgs movieTrackPlaying;
        /// <summary>
        /// Overwritten on every ShowPanel call, so dialog_Closed can only return one step back, to
        /// the panel that was showing just before the dialog opened.
        /// </summary>
        private WindowPanel previousPanel;
        private WindowPanel currentPanel;
        private Bitmap fileListBgnd;
        private Bitmap globalConfigBgnd;
        private Bitmap fileConfigBgnd;
        private PlayerRenderer renderer;
        private FileListBox fileListBox;
        private GlobalConfigDialog globalConfigDialog;
        private TrackDialog trackDialog;
        /// <summary>
        /// Set only while OnResize runs AdjustControlBounds, so a Resize raised during that
        /// adjustment does not start another one.
        /// </summary>
        private bool recursiveResize;
        /// <summary>
        /// Kept from the constructor because the command line is only acted on in OnLoad, once the
        /// form and its controls exist.
        /// </summary>
        private string[] startupArgs;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds and wires the child controls, loads the top directory, registers for raw input
        /// and ends by switching to borderless maximized; what to show first is decided later in
        /// OnLoad.
        /// </summary>
        public PlayerWindow(string[] args)
        {
            this.startupArgs = args;
            Left = 100;
            Top = 100;

            InitializeComponent();

            // All four children are parented to the form and hidden at once; ShowPanel decides
            // which one becomes visible.
            renderer = new PlayerRenderer();
            renderer.Parent = this;
            renderer.Left = 0;
            renderer.Top = 0;
            renderer.RemoteKeyPressed += control_RemoteKeyPressed;
            renderer.Hide();

            fileListBox = new FileListBox();
            fileListBox.Parent = this;
            fileListBox.StartGlobalConfig += fileListBox_GlobalConfigRequest;
            fileListBox.ConfigureMovieTrack += fileListBox_ConfigureTrack;
            fileListBox.PlayMovieTrack += fileListBox_MovieSelected;
            fileListBox.DvdTrackSelected += fileListBox_DvdTrackSelected;
            fileListBox.Hide();

            globalConfigDialog = new GlobalConfigDialog();
            globalConfigDialog.Parent = this;
            globalConfigDialog.RemoteKeyPressed += control_RemoteKeyPressed;
            globalConfigDialog.Closed += dialog_Closed;
            globalConfigDialog.Hide();

            trackDialog = new TrackDialog();
            trackDialog.Parent = this;
            trackDialog.RemoteKeyPressed += control_RemoteKeyPressed;
            trackDialog.Closed += dialog_Closed;
            trackDialog.Hide();

            // Loaded before OnLoad so the file list has content even when no usable path is given
            // on the command line.
            fileListBox.LoadTopDirectory();

            // Each control gets its own RemoteColors; the background bitmaps are only stored here
            // and are scaled onto the controls in AdjustControlBounds once their size is known.
            fileListBox.RemoteColors = new RemoteColors();
            fileListBox.RemoteColors.ForeBrush = new SolidBrush(Color.DarkGray);
            fileListBgnd = Properties.Resources.OPorto;
            globalConfigBgnd = Properties.Resources.Nazare;
            this.globalConfigDialog.RemoteColors = new RemoteColors();
            fileConfigBgnd = Properties.Resources.King;
            trackDialog.RemoteColors = new RemoteColors();

            // Two raw-input registrations, both targeting this window, so their reports arrive as
            // WM_INPUT and are decoded by ProcessInputCommand.
            NativeRawInput.RAWINPUTDEVICE[] rawInputDevices = new NativeRawInput.RAWINPUTDEVICE[2];

            rawInputDevices[0].usUsagePage = 0xFFBC;
            rawInputDevices[0].usUsage = 0x88;
            // RIDEV_INPUTSINK lets the window receive these reports even when it is not in the
            // foreground; it requires hwndTarget to be set, which reading Handle also forces into
            // existence.
            rawInputDevices[0].dwFlags = RIDEV_INPUTSINK;
            rawInputDevices[0].hwndTarget = this.Handle;

            rawInputDevices[1].usUsagePage = 0x0C;
            rawInputDevices[1].usUsage = 0x01;
            rawInputDevices[1].dwFlags = RIDEV_INPUTSINK;
            rawInputDevices[1].hwndTarget = this.Handle;

            // The third argument is the size of one RAWINPUTDEVICE entry, not of the whole array.
            NativeRawInput.RegisterRawInputDevices(rawInputDevices, rawInputDevices.Length, Marshal.SizeOf(rawInputDevices[0]));

            // The form starts as a normal window, so this toggle turns it borderless and maximized
            // at startup.
            HandleKey(new RemoteKeyArgs(RemoteKey.Maximize));
        }

        /// <summary>
        /// Interprets the first command-line argument: a movie file is opened and, if it has a
        /// single track, played at once; a DVD folder or other folder is opened in the file list.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // An argument that is neither an existing file nor an existing directory is ignored
            // and the list loaded in the constructor is shown.
            if (startupArgs.Length > 0)
            {
                string path = Path.GetFullPath(startupArgs[0]);
                if (File.Exists(path))
                {
                    // Single movie file
                    MovieConfig movie = new MovieConfig(path);
                    // A movie with no saved track list has its tracks discovered first, so the
                    // Count checks below see real tracks.
                    if (movie.Tracks.Count == 0)
                    {
                        FileListBox.GetMovieTracks(this, new MovieConfigArgs(movie));
                    }
                    // Loading the chain from the drive root builds the navigation history, so Back
                    // in the list can climb up from the movie's folder.
                    fileListBox.LoadDirectoryChain(this,
                        new DirectoryArgs(Path.GetPathRoot(path)));
                    string dir = Path.GetDirectoryName(path);
                    // Marks the file as the selected entry of its folder, so the list highlights
                    // it when that folder is loaded.
                    LastSelectedList.SetSelected(dir, path);
                    // More than one track shows the track list like a DVD and falls through to the
                    // FileList panel at the end; one track plays directly.
                    if (movie.Tracks.Count > 1)
                    {
                        fileListBox.LoadDvd(this, new MovieConfigArgs(movie));
                    }
                    else
                    {
                        fileListBox.LoadDirectory(this, new DirectoryArgs(dir));
                        ShowPanel(WindowPanel.FileList);
                        // Track 0 is the only track here; the early return skips the final
                        // ShowPanel, since StartMovieTrack has already switched to the player.
                        movieTrackPlaying = new MovieTrackArgs(movie, 0);
                        StartMovieTrack();
                        return;
                    }
                }
                else if (Directory.Exists(path))
                {
                    // Dvd
                    if (FileListBox.IsDvdDirectory(path))
                    {
                        // Same pattern as a movie file: discover tracks if none are saved, build
                        // the chain from the root, then open the DVD's track list.
                        MovieConfig movie = new MovieConfig(path);
                        if (movie.Tracks.Count == 0)
                        {
                            FileListBox.GetDvdTracks(this, new MovieConfigArgs(movie));
                        }
                        fileListBox.LoadDirectoryChain(this,
                            new DirectoryArgs(Path.GetPathRoot(path)));
                        fileListBox.LoadDvd(this, new MovieConfigArgs(movie));
                    }
                    else
                    {
                        // An ordinary folder is opened as a plain listing after the root chain is
                        // built.
                        fileListBox.LoadDirectoryChain(this,
                            new DirectoryArgs(Path.GetPathRoot(path)));
                        fileListBox.LoadDirectory(this, new DirectoryArgs(path));
                    }
                }
            }
            ShowPanel(WindowPanel.FileList);
        }

        /// <summary>
        /// Shows the requested panel before hiding the current one, then records the old panel as
        /// previousPanel and resizes the new one. Showing the file list, or any panel without a
        /// case, also stops playback.
        /// </summary>
        private void ShowPanel(WindowPanel panel)
        {
            switch (panel)
            {
                case WindowPanel.FileList:
                    fileListBox.Show();
                    this.ActiveControl = fileListBox;
                    renderer.StopPlayer();
                    break;

                case WindowPanel.Player:
                    renderer.Show();
                    renderer.Select();
                    // Only a return from the track dialog calls PrepareToExitConfig, which pairs
                    // with the PrepareToEnterConfig call made before the Configure key opens that
                    // dialog.
                    if (currentPanel == WindowPanel.Options)
                        renderer.PrepareToExitConfig();
                    break;

                case WindowPanel.Options:
                    trackDialog.Show();
                    this.ActiveControl = trackDialog;
                    break;

                case WindowPanel.GlobalConfig:
                    globalConfigDialog.Show();
                    this.ActiveControl = globalConfigDialog;
                    break;

                default:
                    renderer.StopPlayer();
                    break;
            }
            // Must run before currentPanel is overwritten below, since it stores the panel being
            // left.
            previousPanel = currentPanel;
            // None shares the Player branch, so on the first switch the renderer, which the
            // constructor already hid, is hidden again.
            switch (currentPanel)
            {
                case WindowPanel.None:
                case WindowPanel.Player:
                    renderer.Hide();
                    break;

                case WindowPanel.FileList:
                    fileListBox.Hide();
                    break;

                case WindowPanel.GlobalConfig:
                    globalConfigDialog.Hide();
                    break;

                case WindowPanel.Options:
                    trackDialog.Hide();
                    break;
            }
            // AdjustControlBounds sizes whatever currentPanel names, so it has to be updated
            // first.
            currentPanel = panel;
            AdjustControlBounds();
        }

        /// <summary>
        /// Keys already marked Handled are ignored. Escape closes the window and Maximize toggles
        /// full screen regardless of panel; every other key goes to the active panel's control
        /// first, and the window then reacts to some keys afterwards.
        /// </summary>
        private void HandleKey(RemoteKeyArgs keyArgs)
        {
            if (keyArgs.Handled) return;
            if (keyArgs.Key == RemoteKey.Escape)
            {
                Close();
                return;
            }
            else if (keyArgs.Key == RemoteKey.Maximize)
            {
                // Toggles between borderless maximized and a sizable normal window; each change
                // raises Resize, which re-lays out the active panel.
                if (WindowState != FormWindowState.Maximized)
                {
                    FormBorderStyle = FormBorderStyle.None;
                    WindowState = FormWindowState.Maximized;
                }
                else
                {
                    FormBorderStyle = FormBorderStyle.Sizable;
                    WindowState = FormWindowState.Normal;
                }
                keyArgs.Handled = true;
                return;
            }
            // The control's own HandleKey runs before the window's switch, so the window's extra
            // actions below happen whether or not the control handled the key.
            switch (this.currentPanel)
            {
                case WindowPanel.Player:
                    renderer.HandleKey(keyArgs);
                    // In the player the window's switch does not check Handled, so Stop, Back,
                    // ChannelUp, ChannelDown and Configure always also act at window level.
                    switch (keyArgs.Key)
                    {
                        case RemoteKey.Stop:
                        case RemoteKey.Back:
                            // BeginInvoke allows message queue to empty and lock resources to be released
                            BeginInvoke((MethodInvoker)StopTrack);
                            break;
                        // Channel keys move the selection in the hidden file list and send Enter
                        // to it, so the neighbouring entry starts through the list's usual
                        // selection events.
                        case RemoteKey.ChannelUp:
                            // The Up step is only taken while the selected index is above 1; for
                            // ChannelDown the limit is the last item, Items.Count minus 1.
                            if (fileListBox.SelectedIndex > 1)
                            {
                                StopTrack();
                                fileListBox.HandleKey(new RemoteKeyArgs(RemoteKey.Up));
                                fileListBox.HandleKey(new RemoteKeyArgs(RemoteKey.Enter));
                            }
                            break;
                        case RemoteKey.ChannelDown:
                            if (fileListBox.SelectedIndex < fileListBox.Items.Count - 1)
                            {
                                StopTrack();
                                fileListBox.HandleKey(new RemoteKeyArgs(RemoteKey.Down));
                                fileListBox.HandleKey(new RemoteKeyArgs(RemoteKey.Enter));
                            }
                            break;
                        // Tells the renderer first, then loads the playing track into the track
                        // dialog before showing it, so the dialog opens on the current track.
                        case RemoteKey.Configure:
                            renderer.PrepareToEnterConfig();
                            trackDialog.Initialize(movieTrackPlaying.MovieConfig, movieTrackPlaying.TrackIndex);
                            ShowPanel(WindowPanel.Options);
                            break;
                    }
                    break;

                case WindowPanel.FileList:
                    // Configure from the list opens the global settings dialog; other keys only
                    // reach the list control.
                    fileListBox.HandleKey(keyArgs);
                    switch (keyArgs.Key)
                    {
                        case RemoteKey.Configure:
                            fileListBox_GlobalConfigRequest(this, EventArgs.Empty);
                            break;

                        // A Back the list did not consume closes the window, posted so the current
                        // key handling finishes before the form closes.
                        case RemoteKey.Back:
                            if (!keyArgs.Handled) BeginInvoke((MethodInvoker)this.Close);
                            break;
                    }
                    break;

                case WindowPanel.Options:
                    this.trackDialog.HandleKey(keyArgs);
                    break;

                case WindowPanel.GlobalConfig:
                    this.globalConfigDialog.HandleKey(keyArgs);
                    break;
            }
        }

        /// <summary>
        /// Every key the form sees as a dialog key is converted and routed through HandleKey, and
        /// true is always returned so the standard dialog-key handling never runs.
        /// </summary>
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            try
            {
                RemoteKeyArgs keyArgs = new RemoteKeyArgs(keyData, ModifierKeys);
                HandleKey(keyArgs);
                return true;
            }
            catch (Exception e)
            {
                // Any exception from key handling is logged and the application exits rather than
                // continuing in an unknown state.
                ExceptionLogging.LogException(e);
                Application.Exit();
            }
            return true;
        }

        /// <summary>
        /// Fits a dialog to the client area, inset by the configured padding only when maximized,
        /// and picks a pixel font height so that the given number of rows fills the client height.
        /// </summary>
        private void AdjustDialogBounds(UserControl dialog, int rows)
        {
            Rectangle bounds = this.ClientRectangle;
            if (WindowState == FormWindowState.Maximized)
            {
                dialog.Bounds = new Rectangle(
                    bounds.Left + GlobalConfig.PaddingLeft,
                    bounds.Top + GlobalConfig.PaddingTop,
                    bounds.Width - GlobalConfig.PaddingLeft - GlobalConfig.PaddingRight,
                    bounds.Height - GlobalConfig.PaddingTop - GlobalConfig.PaddingBottom);
            }
            else
            {
                dialog.Bounds = bounds;
            }
            // The division is done in integers before the conversion, so the fraction is dropped:
            // a 518-pixel client with 25 rows gives 20, not 20.72.
            float size = Convert.ToSingle(bounds.Height / rows);
            dialog.Font = new Font("Arial", size, FontStyle.Bold, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Lays out only the panel named by currentPanel; hidden panels keep their old bounds until
        /// they are shown. Nothing is done while minimized, when the client area has no usable
        /// size.
        /// </summary>
        private void AdjustControlBounds()
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                return;
            }
            switch (this.currentPanel)
            {
                case WindowPanel.FileList:
                    // One row more than the configured list rows is reserved for the title line.
                    AdjustDialogBounds(fileListBox, GlobalConfig.FileListRows + 1 /*Account for title*/);
                    // The background bitmap is rescaled only when the control's size differs from
                    // the size it was last built for, so repeated resizes to the same size reuse
                    // it.
                    if (fileListBox.ClientRectangle.Size != fileListBox.RemoteColors.BackgroundBitmapSize)
                    {
                        fileListBox.RemoteColors.UseBitmapAsBackground(fileListBgnd, fileListBox.ClientRectangle.Size);
                    }
                    break;

                case WindowPanel.Player:
                    // When maximized, the renderer is sized to the working area of the screen
                    // holding the window, minus padding, with its origin at the padding offset in
                    // the form's client coordinates.
                    if (WindowState == FormWindowState.Maximized)
                    {
                        // for multiple displays
                        Size size = Screen.FromRectangle(this.Bounds).WorkingArea.Size;
                        Rectangle bounds = new Rectangle(
                            GlobalConfig.PaddingLeft,
                            GlobalConfig.PaddingTop,
                            size.Width - GlobalConfig.PaddingLeft - GlobalConfig.PaddingRight,
                            size.Height - GlobalConfig.PaddingTop - GlobalConfig.PaddingBottom);
                        this.renderer.Bounds = bounds;
                    }
                    else
                    {
                        // A normal window gives the renderer the whole client area with no
                        // padding.
                        this.renderer.Size = this.ClientRectangle.Size;
                    }
                    break;

                case WindowPanel.Options:
                    AdjustDialogBounds(this.trackDialog, 25);
                    if (this.trackDialog.ClientRectangle.Size != trackDialog.RemoteColors.BackgroundBitmapSize)
                    {
                        this.trackDialog.RemoteColors.UseBitmapAsBackground(this.fileConfigBgnd, this.trackDialog.ClientRectangle.Size);
                    }
                    break;

                case WindowPanel.GlobalConfig:
                    AdjustDialogBounds(this.globalConfigDialog, 28);
                    if (this.globalConfigDialog.ClientRectangle.Size != globalConfigDialog.RemoteColors.BackgroundBitmapSize)
                    {
                        this.globalConfigDialog.RemoteColors.UseBitmapAsBackground(this.globalConfigBgnd, this.globalConfigDialog.ClientRectangle.Size);
                    }
                    break;
            }
        }

        /// <summary>
        /// Relays every form resize to AdjustControlBounds, with recursiveResize set while it runs
        /// and cleared in finally even if it throws.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (!recursiveResize)
            {
                try
                {
                    recursiveResize = true;
                    this.AdjustControlBounds();
                }
                finally
                {
                    recursiveResize = false;
                }
            }
        }

        /// <summary>
        /// Stops playback and returns to the file list; ShowPanel(FileList) also calls StopPlayer.
        /// </summary>
        private void StopTrack()
        {
            renderer.StopPlayer();
            ShowPanel(WindowPanel.FileList);
        }

        /// <summary>
        /// Fills an empty bookmark list from a file named after the movie with ".chapters.xml"
        /// appended, adding a start and an end bookmark for each Region element, in document order.
        /// Returns true only when bookmarks were added, so the caller knows to save the config.
        /// </summary>
        private bool CheckForChaptersFile(TrackConfig track, MoviePlayer player, string movieFilePath)
        {
            // Bookmarks already stored for the track take priority and the chapters file is not
            // read.
            if (track.BookMarkList.Count > 0) return false;
            string chapterFilePath = movieFilePath + ".chapters.xml";
            if (!File.Exists(chapterFilePath)) return false;
            XmlDocument chapterDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // file.
            chapterDoc.XmlResolver = null;
            chapterDoc.Load(chapterFilePath);
            List<long> bookMarkList = new List<long>();
            // Only direct Region children of the root element are read; each contributes two
            // entries, so the list has twice as many entries as regions.
            foreach (XmlElement region in chapterDoc.DocumentElement.SelectNodes("Region"))
            {
                XmlElement startElement = region.SelectSingleNode("start") as XmlElement;
                int startTimeInSeconds = MovieConfig.ChaptersTimeToSeconds(startElement.GetAttribute("comment"));
                // Seconds are turned into milliseconds for PositionOfTime: a start of 90 seconds
                // is passed as 90000 and stored as the position the player returns.
                bookMarkList.Add(player.PositionOfTime(startTimeInSeconds * 1000f));
                XmlElement endElement = region.SelectSingleNode("end") as XmlElement;
                int endTimeInSeconds = MovieConfig.ChaptersTimeToSeconds(endElement.GetAttribute("comment"));
                bookMarkList.Add(player.PositionOfTime(endTimeInSeconds * 1000f));
            }
            // Replaces the track's list in memory; the caller persists it through
            // MovieConfig.Save.
            track.BookMarkList = bookMarkList;
            return true;
        }

        /// <summary>
        /// Attaches an SRT subtitle renderer to the player when automatic subtitles are enabled and
        /// a matching file exists, styled from the global subtitle settings.
        /// </summary>
        private void AddTextSubtitler(MoviePlayer player,
            IList<string> subtitleLocations, bool isMainTrack)
        {
            // With AutoShow off, no file lookup is done at all.
            if (!GlobalConfig.SubtitleConfig.AutoShow) return;
            string fullSubtitlePath = null;
            foreach (string subtitlePath in subtitleLocations)
            {
                // For each location a track-numbered file is tried before a plain one: location
                // "D:\films\x" with track index 0 tries "D:\films\x.1.srt" and then
                // "D:\films\x.srt". The first match over all locations wins.
                string srtNumberedPath = string.Format("{0}.{1}.srt",
                    subtitlePath, movieTrackPlaying.TrackIndex + 1); // files are 1-based
                if (File.Exists(srtNumberedPath))
                {
                    fullSubtitlePath = srtNumberedPath;
                    break;
                }
                string srtPath = string.Format("{0}.srt", subtitlePath);
                if (File.Exists(srtPath))
                {
                    fullSubtitlePath = srtPath;
                    break;
                }
            }
            // No matching file leaves the player without a subtitle renderer.
            if (fullSubtitlePath == null) return;
            SrtFileSource srtFile = new SrtFileSource(fullSubtitlePath, Encoding.GetEncoding(GlobalConfig.SubtitleConfig.CodePage));
            // A file that parses to no subtitles is treated the same as no file.
            if (srtFile.Subtitles.Count == 0) return;
            SubTextRenderer textRenderer = new SubTextRenderer(srtFile.Subtitles);
            string fontFamily = GlobalConfig.SubtitleConfig.FontFamily;
            // A trailing "+" on the configured family name means bold; it is stripped before the
            // font is created, so "Arial+" becomes a bold Arial.
            if (fontFamily.EndsWith("+"))
            {
                fontFamily = fontFamily.Substring(0, fontFamily.Length - 1);
                textRenderer.FontTemplate = new Font(fontFamily, 10f, FontStyle.Bold);
            }
            else
            {
                textRenderer.FontTemplate = new Font(fontFamily, 10f, FontStyle.Regular);
            }
            // The size of 10 in the font template is a base value; SubtitlePercentHeight is set as
            // a separate property.
            textRenderer.SubtitlePercentHeight = GlobalConfig.SubtitleConfig.HeightPercent;
            textRenderer.TextColor = Color.FromArgb(GlobalConfig.SubtitleConfig.SubtitleColor);
            textRenderer.Position = GlobalConfig.SubtitleConfig.Position;
            player.SubTextRenderer = textRenderer;

        }

        /// <summary>
        /// Plays the track named by movieTrackPlaying as a regular movie file and switches to the
        /// player panel.
        /// </summary>
        private void StartMovieTrack()
        {
            // Movie
            string moviePath = movieTrackPlaying.MovieConfig.FilePath;
            TrackConfig newTrackInfo = movieTrackPlaying.MovieConfig.Tracks[movieTrackPlaying.TrackIndex];
            // The track's Program value and the single file path go to the analyzer; its subtitle
            // locations then drive the subtitle search.
            SourceAnalyzer sourceAnalyzer = new SourceAnalyzer(newTrackInfo.Program, new string[] { moviePath });
            MoviePlayer player = new MoviePlayer(renderer, sourceAnalyzer);
            AddTextSubtitler(player, sourceAnalyzer.SubtitleFileLocations, true);
            // Chapters are read after the player exists, because it converts chapter times into
            // positions.
            if (CheckForChaptersFile(newTrackInfo, player, moviePath))
            {
                movieTrackPlaying.MovieConfig.Save();
            }
            string title = Path.GetFileNameWithoutExtension(moviePath);
            // The on-screen title is the file name without its extension.
            renderer.StartPlayer(player, title, movieTrackPlaying);
            ShowPanel(WindowPanel.Player);
        }

        /// <summary>
        /// Plays the track named by movieTrackPlaying either from a DVD folder, through its title
        /// set and a cached VIDEO_TS offset, or from a single VOB file; both end by starting the
        /// renderer and switching to the player panel.
        /// </summary>
        private void StartDvdTrack()
        {
            string dvdPath = movieTrackPlaying.MovieConfig.FilePath;
            TrackConfig newTrackInfo = movieTrackPlaying.MovieConfig.Tracks[movieTrackPlaying.TrackIndex];
            SourceAnalyzer sourceAnalyzer;
            MoviePlayer player;
            string titleTrackName;
            // Stays true for a VOB file; in the DVD branch it becomes true only when this is the
            // track FindSpecialTracks reports as first.
            bool isMainTrack = true;
            if (Directory.Exists(dvdPath))
            {
                // Dvd
                DvdTitleSet dvd = new DvdTitleSet(newTrackInfo.InfoFile);
                dvd.Parse();
                DvdTitle title = dvd.Titles[newTrackInfo.Program];
                // -1 is used as the unknown value for VideoTsSector here and for VideoTsFileOffset
                // below.
                if (movieTrackPlaying.MovieConfig.VideoTsSector != -1)
                {
                    // Already found before - assume CSS key is the same as before
                    dvd.VideoTsFileOffset = movieTrackPlaying.MovieConfig.VideoTsSector;
                }
                // Records whether an offset was known before the analyzer runs, so a newly found
                // offset can be told apart from a cached one.
                bool hadPreviousConfig = dvd.VideoTsFileOffset != -1;
                sourceAnalyzer = new SourceAnalyzer(dvd, title,
                    newTrackInfo.Angle, GlobalConfig.DvdBufferSize);
                // An offset found by the analyzer for the first time is stored in the movie config
                // and saved, so the next play starts with it.
                if (!hadPreviousConfig && dvd.VideoTsFileOffset != -1)
                {
                    movieTrackPlaying.MovieConfig.VideoTsSector = dvd.VideoTsFileOffset;
                    movieTrackPlaying.MovieConfig.Save();
                }
                player = new MoviePlayer(renderer, sourceAnalyzer);
                // FindSpecialTracks fills both values; only firstTrackIndex is used here.
                int firstTrackIndex = -1;
                Dictionary<int, object> jumpOnlyTracks = new Dictionary<int, object>();
                FileListBox.FindSpecialTracks(movieTrackPlaying.MovieConfig,
                    ref firstTrackIndex, ref jumpOnlyTracks);
                isMainTrack = firstTrackIndex == movieTrackPlaying.TrackIndex;
                // The title shown is the DVD base name, " - ", the Track resource text and the
                // 1-based track number, so track index 2 is shown with 3.
                titleTrackName = movieTrackPlaying.MovieConfig.DvdTrackBaseName +
                    " - " + Properties.Resources.Track + (movieTrackPlaying.TrackIndex + 1);
            }
            else
            {
                // VOB file
                sourceAnalyzer = new SourceAnalyzer(newTrackInfo.Program, new string[] { dvdPath });
                // A single VOB file is opened like a movie file, including the chapters-file
                // lookup beside it.
                player = new MoviePlayer(renderer, sourceAnalyzer);
                if (CheckForChaptersFile(newTrackInfo, player, dvdPath))
                {
                    movieTrackPlaying.MovieConfig.Save();
                }
                // The title shown is the track's Program value, " - ", and the file name without
                // its extension.
                titleTrackName = string.Format("{0} - {1}", newTrackInfo.Program, Path.GetFileNameWithoutExtension(dvdPath));
            }
            // Runs for both branches with whichever analyzer was built, so DVD and VOB playback
            // both look for SRT files.
            AddTextSubtitler(player, sourceAnalyzer.SubtitleFileLocations, isMainTrack);
            renderer.StartPlayer(player, titleTrackName, movieTrackPlaying);
            ShowPanel(WindowPanel.Player);
        }

        /// <summary>
        /// Receives keys raised by the renderer and the two dialogs. From another thread the call
        /// is re-posted to the UI thread and this call returns; on the UI thread the key goes
        /// through HandleKey and is then marked Handled.
        /// </summary>
        private void control_RemoteKeyPressed(object sender, RemoteKeyArgs args)
        {
            if (this.InvokeRequired)
            {
                RemoteKeyPressed routine = new RemoteKeyPressed(control_RemoteKeyPressed);
                this.BeginInvoke(routine, new Object[] { sender, args });
                return;
            }
            try
            {
                this.HandleKey(args);
                // Set after HandleKey, so it does not affect the routing inside HandleKey.
                args.Handled = true;
            }
            catch (Exception e)
            {
                // As in ProcessDialogKey, a failure while handling a key is logged and the
                // application exits.
                ExceptionLogging.LogException(e);
                Application.Exit();
            }
        }

        /// <summary>
        /// Reloads the settings into the dialog before it is shown, so it reflects the current
        /// global config.
        /// </summary>
        private void fileListBox_GlobalConfigRequest(object sender, EventArgs e)
        {
            this.globalConfigDialog.Initialize();
            ShowPanel(WindowPanel.GlobalConfig);
        }

        /// <summary>
        /// Plays the chosen movie track if its file still exists; otherwise shows a modal error box
        /// and stays on the list.
        /// </summary>
        private void fileListBox_MovieSelected(object sender, MovieTrackArgs args)
        {
            string moviePath = args.MovieConfig.FilePath;
            if (File.Exists(args.MovieConfig.FilePath))
            {
                movieTrackPlaying = args;
                StartMovieTrack();
            }
            else
            {
                string message = string.Format(Properties.Resources.File_Does_Not_Exist, moviePath);
                RemoteMessageBox dialog = new RemoteMessageBox(this.Bounds,
                    fileListBox.Font, RemoteMessageBoxType.Error, "CmPlayer", message);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Accepts either an existing folder (a DVD) or an existing file (a VOB); StartDvdTrack
        /// tells the two apart the same way.
        /// </summary>
        private void fileListBox_DvdTrackSelected(object sender, MovieTrackArgs args)
        {
            string dvdPath = args.MovieConfig.FilePath;
            if (Directory.Exists(dvdPath) || File.Exists(dvdPath))
            {
                movieTrackPlaying = args;
                StartDvdTrack();
            }
            else
            {
                string message = string.Format(Properties.Resources.File_Does_Not_Exist, dvdPath);
                RemoteMessageBox dialog = new RemoteMessageBox(this.Bounds,
                    fileListBox.Font, RemoteMessageBoxType.Error, "CmPlayer", message);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Opening a track's settings from the list does not call PrepareToEnterConfig, since
        /// nothing is playing; closing the dialog returns to the list through previousPanel.
        /// </summary>
        private void fileListBox_ConfigureTrack(object sender, MovieTrackArgs args)
        {
            this.trackDialog.Initialize(args.MovieConfig, args.TrackIndex);
            ShowPanel(WindowPanel.Options);
        }

        /// <summary>
        /// Both dialogs share this handler; it returns to whatever panel was showing before the
        /// dialog.
        /// </summary>
        private void dialog_Closed(object sender, EventArgs e)
        {
            ShowPanel(previousPanel);
        }

        /// <summary>
        /// Handles system commands during playback, maps WM_APPCOMMAND codes onto remote keys, and
        /// decodes WM_INPUT; anything not fully handled here goes on to the base window procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_SYSCOMMAND:
                    {
                        if (renderer.IsPlaying)
                        {
                            // The low four bits of wParam are masked off before the SC_ value is
                            // compared.
                            switch (m.WParam.ToInt32() & 0xFFF0)
                            {
                                // Close stops playback first and then breaks to the base handling,
                                // so the window still closes.
                                case SC_CLOSE:
                                    renderer.StopPlayer();
                                    break;
                                // While playing, screen-saver and monitor power-off requests
                                // return without calling the base handler, so they are not carried
                                // out.
                                case SC_SCREENSAVE:
                                case SC_MONITORPOWER:
                                    m.Result = IntPtr.Zero;
                                    return;
                            }
                        }
                        break;
                    }

                case WM_APPCOMMAND:
                    {
                        RemoteKey key = RemoteKey.None;
                        // The command is in the high word of lParam with the top four bits masked
                        // off: lParam 0x000E0000 gives 14, APPCOMMAND_MEDIA_PLAY_PAUSE, which maps
                        // to Pause.
                        int command = (m.LParam.ToInt32() & 0xFFF0000) >> 16;
                        switch (command)
                        {
                            // Several commands map to unrelated keys: browser forward opens
                            // Configure, mute jumps back a large step, record toggles Maximize and
                            // rewind sends Vary. Play/pause and pause both send Pause.
                            case APPCOMMAND_BROWSER_BACKWARD:
                                key = RemoteKey.Back;
                                break;
                            case APPCOMMAND_BROWSER_FORWARD:
                                key = RemoteKey.Configure;
                                break;
                            case APPCOMMAND_VOLUME_MUTE:
                                key = RemoteKey.LargeJumpPrevious;
                                break;
                            case APPCOMMAND_VOLUME_DOWN:
                                key = RemoteKey.VolumeDown;
                                break;
                            case APPCOMMAND_VOLUME_UP:
                                key = RemoteKey.VolumeUp;
                                break;
                            case APPCOMMAND_MEDIA_PREVIOUSTRACK:
                                key = RemoteKey.JumpPrevious;
                                break;
                            case APPCOMMAND_MEDIA_NEXTTRACK:
                                key = RemoteKey.JumpNext;
                                break;
                            case APPCOMMAND_MEDIA_STOP:
                                key = RemoteKey.Stop;
                                break;
                            case APPCOMMAND_MEDIA_PLAY_PAUSE:
                                key = RemoteKey.Pause;
                                break;
                            case APPCOMMAND_MEDIA_PLAY:
                                key = RemoteKey.Play;
                                break;
                            case APPCOMMAND_MEDIA_PAUSE:
                                key = RemoteKey.Pause;
                                break;
                            case APPCOMMAND_MEDIA_RECORD:
                                key = RemoteKey.Maximize;
                                break;
                            case APPCOMMAND_MEDIA_FAST_FORWARD:
                                key = RemoteKey.LargeJumpNext;
                                break;
                            case APPCOMMAND_MEDIA_REWIND:
                                key = RemoteKey.Vary;
                                break;
                            case APPCOMMAND_MEDIA_CHANNEL_UP:
                                key = RemoteKey.ChannelUp;
                                break;
                            case APPCOMMAND_MEDIA_CHANNEL_DOWN:
                                key = RemoteKey.ChannelDown;
                                break;
                        }
                        // None means the command has no mapping, and the message then only reaches
                        // the default handling; a handled command returns TRUE and stops there.
                        if (key != RemoteKey.None)
                        {
                            HandleKey(new RemoteKeyArgs(key));
                            m.Result = new IntPtr(1);
                            return;
                        }
                        break;
                    }

                // The raw report is decoded, and the message still goes on to the base handler
                // afterwards.
                case WM_INPUT:
                    this.ProcessInputCommand(ref m);
                    break;

                default:
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Reads a WM_INPUT report in two GetRawInputData calls, the first with a null buffer to
        /// learn the size and the second to copy it. The report is traced as hex, and a 2- or
        /// 3-byte report is turned into a key code; only one code currently maps to a remote key.
        /// </summary>
        private void ProcessInputCommand(ref Message message)
        {
            // size starts at 0 and is filled in by the first call, which copies no data.
            int size = 0;
            NativeRawInput.GetRawInputData(
                message.LParam,
                NativeRawInput.RawInputCommand.Input,
                IntPtr.Zero,
                ref size,
                Marshal.SizeOf(typeof(NativeRawInput.RAWINPUTHEADER)));
            // The unmanaged buffer is released in finally, including on the early return below.
            IntPtr lpb = Marshal.AllocHGlobal(size);
            try
            {
                int copiedSize = NativeRawInput.GetRawInputData(
                    message.LParam,
                    NativeRawInput.RawInputCommand.Input,
                    lpb,
                    ref size,
                    Marshal.SizeOf(typeof(NativeRawInput.RAWINPUTHEADER)));
                // A copy that returns a different size than requested is dropped.
                if (size != copiedSize)
                {
                    return;
                }

                NativeRawInput.RAWINPUT raw = (NativeRawInput.RAWINPUT)
                    Marshal.PtrToStructure(lpb, typeof(NativeRawInput.RAWINPUT));

                // The HID payload follows the header and two 4-byte fields of the RAWHID block
                // (its size and count), hence the 8 bytes added to the header size below.
                byte[] rawData = new byte[raw.HID.Size];
                long hidData = lpb.ToInt64();
                hidData += Marshal.SizeOf(typeof(NativeRawInput.RAWINPUTHEADER)) + 8;
                Marshal.Copy(new IntPtr(hidData), rawData, 0, raw.HID.Size);
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("dwSize {0} hid Size {1} Count {2} rawData ", size, raw.HID.Size, raw.HID.Count);
                for (int i = 0; i < raw.HID.Size; i++)
                {
                    sb.AppendFormat("{0:x2}", rawData[i]);
                }
                tracer.WriteLine(TraceType.Debug, sb.ToString());

                int remoteKey = -1;

                // For a 2-byte report the second byte is the code; for a 3-byte report bytes 1 and
                // 2 form a little-endian value, so 09 02 gives (2 << 8) + 9 = 521. Any other size
                // leaves -1 and nothing is sent.
                switch (raw.HID.Size)
                {
                    case 2:
                        remoteKey = rawData[1];
                        break;

                    case 3:
                        int lsb = rawData[1];
                        int msb = rawData[2];
                        remoteKey = (msb << 8) + lsb;
                        break;
                }
                // A code with no mapping stays None and is dropped silently.
                if (remoteKey != -1)
                {
                    RemoteKey key = RemoteKey.None;
                    switch (remoteKey)
                    {
                        case 521:
                            key = RemoteKey.Configure;
                            break;
                    }
                    if (key != RemoteKey.None)
                    {
                        HandleKey(new RemoteKeyArgs(key));
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(lpb);
            }
        }

        /// <summary>
        /// Besides the designer container, the four child controls created in the constructor are
        /// disposed explicitly when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                fileListBox.Dispose();
                trackDialog.Dispose();
                globalConfigDialog.Dispose();
                renderer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets only form-level properties: a black 803 by 518 client area, no maximize box and no
        /// automatic scaling; the child controls are created in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(803, 518);
            this.MaximizeBox = false;
            this.Name = "PlayerWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CmPlayer";
            this.ResumeLayout(false);
        }
    }
}
