/*
 * Shows a remote-control list for browsing media. The top level holds a configuration entry, the
 * configured extra folders and the logical drives from C upward. Deeper levels hold an up-path
 * entry, visible subfolders and files that match the configured extensions. Each item built here
 * has its events wired back to handlers in this class, so navigating, adding or removing top
 * folders, reloading and opening a DVD all end in LoadItems or LoadDvd, which rebuild the list and
 * restore the last selection for that path from LastSelectedList. DVD folders are scanned into one
 * track per title, and transport-stream files into one track per program.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RemoteWidgets;
using InterfacesCrm;
using PreferencesCrm;
using SourcesCrm;
using DvdNavigatorCrm;
using Mpeg2Codecs;

using CmPlayerTenFoot.Properties;

namespace CmPlayerTenFoot
{
		public delegate void MovieTrackEvent( object sender, MovieTrackArgs args );
		public delegate void MovieConfigEvent( object sender, MovieConfigArgs args );
		/// <summary>
		/// Returns true when the user agrees to the delete; ShowConfirmDeleteDialog is the
		/// implementation handed to items.
		/// </summary>
		public delegate bool ConfirmDelete( String caption );
		public delegate void DirectoryEvent( object sender, DirectoryArgs args );

	public class FileListBox : RemoteListBox, IRemoteListSupport
	{

		#region "Form Designer stuff"
	
		private System.ComponentModel.IContainer components = null;
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FileListBox
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.Name = "FileListBox";
			this.ResumeLayout( false );

		}
		#endregion

		public FileListBox()
			: base()
		{
			// This call is required by the Windows.Forms Designer.
			this.InitializeComponent();
		}

		/// <summary>
		/// A file or folder with either flag set is left out of listings, because the AND with this
		/// mask is then non-zero.
		/// </summary>
		private const FileAttributes BadAttributes = FileAttributes.Hidden | FileAttributes.System;

		/// <summary>
		/// Sentinel stream id. It sits in slot 0 of each audio and subtitle list and is the chosen
		/// track when no stream is picked.
		/// </summary>
		private const int DisabledTrackId = -666;

		// never null
		private SortedList<string, string> extraTopPaths = new SortedList<string, string>();

		// never null
		private List<DirectoryItem> drives = new List<DirectoryItem>();

		/// <summary>
		/// Path where a chain entered through LoadDirectoryChain began, or a DVD drive root set in
		/// LoadDvd; when MoveUpDirectoryChain reaches it the list returns to the top level. Null
		/// when no chain is active.
		/// </summary>
		private string topOfChain = null;

		/// <summary>
		/// Null while the top level is shown; it is also the key under which the selection in this
		/// listing is saved and looked up.
		/// </summary>
		private string currentDirectory = null;

		/// <summary>
		/// Rebuilds the top level, which rereads the configured top folders and the drive list,
		/// then repaints.
		/// </summary>
		public void LoadTopDirectory()
		{
			LoadItems(null);
			Invalidate();
		}

		/// <summary>
		/// Compared with the language codes of DVD audio and subtitle streams in GetDvdTracks to
		/// choose default streams.
		/// </summary>
		private static string defaultDvdLanguage = "en";
		public static string DefaultDvdLanguage
		{
			get { return defaultDvdLanguage; }
			set { defaultDvdLanguage = value; }
		}

		/// <summary>
		/// Keys already marked handled are ignored. Back moves up only when the list shows an
		/// up-path entry; otherwise it falls through to the base list.
		/// </summary>
		public override void HandleKey(RemoteKeyArgs keyArgs)
		{
			if (keyArgs.Handled) return;

			switch (keyArgs.Key)
			{
				case RemoteKey.Back:
					if (MoveUpOneDirectory())
						keyArgs.Handled = true;
					else
						base.HandleKey(keyArgs);
					break;
				default:
					base.HandleKey(keyArgs);
					break;
			}
		}

		/// <summary>
		/// Keys are upper-cased so lookups ignore case; two paths differing only in case collapse
		/// into one entry, and the later spelling is kept for display. Drives are filtered by first
		/// letter, so "A:\" and "B:\" are skipped and "D:\" is kept.
		/// </summary>
		private void SetTopDirectories( string[] paths )
		{
			extraTopPaths.Clear();

			foreach ( string anExtraPath in paths )
			{
				extraTopPaths[ anExtraPath.ToUpperInvariant() ] = anExtraPath;
			}

			drives.Clear();

			string[] systemDrives = Directory.GetLogicalDrives();

			foreach (string aDrive in systemDrives)
			{
				if (char.ToUpper( aDrive[ 0 ] ) >= 'C')
				{
					drives.Add(NewDirectoryItem(aDrive, DirectoryType.TopLevel, true));
				}
			}
		}

		/// <summary>
		/// True when the folder has a VIDEO_TS subfolder (a disc root or copy) or directly holds
		/// VIDEO_TS.IFO (the folder is itself VIDEO_TS).
		/// </summary>
		public static bool IsDvdDirectory( string possibleDvdDirectory )
		{
			// Does the path contain a VIDEO_TS or VIDEO_TS.IFO file
			string VideoTsDirectory = Path.Combine( possibleDvdDirectory, "VIDEO_TS" );
			if ( Directory.Exists( VideoTsDirectory ) )
				return true;

			string VideoTsIfo = Path.Combine( possibleDvdDirectory, "VIDEO_TS.IFO" );
			if ( File.Exists( VideoTsIfo ) )
				return true;

			return false;
		}

		/// <summary>
		/// Wires the item's five navigation and top-list events back to this list, so the item can
		/// drive navigation without holding its own state.
		/// </summary>
		private DirectoryItem NewDirectoryItem(string path, DirectoryType directoryType, bool isTopPath)
		{
			DirectoryItem d = new DirectoryItem(path, directoryType, isTopPath, this);
			d.AddTopDirectory += new DirectoryEvent(AddTopDirectory);
			d.RemoveTopDirectory += new DirectoryEvent(RemoveTopDirectory);
			d.LoadDirectory += new DirectoryEvent(LoadDirectory);
			d.LoadDirectoryChain += new DirectoryEvent(LoadDirectoryChain);
			d.MoveUpDirectoryChain += new DirectoryEvent(MoveUpDirectoryChain);
			return d;
		}

		/// <summary>
		/// DVD items can open the disc, ask for a track scan, request a reload after changes and
		/// confirm deletes through the dialog here.
		/// </summary>
		private DvdItem NewDvdItem(string path)
		{
			DvdItem d = new DvdItem(path, this);
			d.LoadDvd += new MovieConfigEvent(LoadDvd);
			d.DvdInfoNeeded += new MovieConfigEvent(GetDvdTracks);
			d.BeginReloadCurrentDirectory += new EventHandler(BeginReloadCurrentDirectory);
			d.ConfirmDelete = new ConfirmDelete( ShowConfirmDeleteDialog );
			return d;
		}

		/// <summary>
		/// Multi-track files reuse LoadDvd, so their tracks are listed the same way as DVD titles.
		/// </summary>
		private FileItem NewFileItem(FileInfo fileInfo)
		{
			FileItem f = new FileItem(fileInfo, this);
			f.BeginReloadCurrentDirectory += new EventHandler(BeginReloadCurrentDirectory);
			f.GetMovieTracks += new MovieConfigEvent(GetMovieTracks);
			f.PlayMovieTrack += new MovieTrackEvent(OnPlayMovieTrack);
			f.ConfigureMovieTrack += new MovieTrackEvent(OnConfigureMovieTrack);
			f.LoadMultiTrackFile += new MovieConfigEvent(LoadDvd);
			f.ConfirmDelete = new ConfirmDelete( ShowConfirmDeleteDialog );
			return f;
		}

		/// <summary>
		/// The list is built in full first, and only then is the selection restored. Null builds
		/// the top level; any other path builds that folder's listing. Selection goes to the item
		/// whose FullPath matches the one saved for this directory, or else to index 1 so the
		/// leading config or up-path entry is skipped, or to 0 when that entry is the only item.
		/// </summary>
		private void LoadItems(string newCurrentDirectory)
		{
			currentDirectory = newCurrentDirectory;
			List<IRemoteListItem> items = new List<IRemoteListItem>();

			if ( newCurrentDirectory == null )
			{
				// Load the top level
				// Add the extra paths and DVD
				SetTopDirectories(GlobalConfig.TopDirectories);
				// The config entry is always first at the top level, which is why the default
				// selection is index 1.
				GlobalConfigItem configItem = new GlobalConfigItem(this);
				configItem.StartGlobalConfig += new EventHandler(OnStartGlobalConfig);
				items.Add(configItem);
				foreach (string extraPath in extraTopPaths.Values)
				{
					items.Add(NewDirectoryItem(extraPath, DirectoryType.TopLevel, true));
				}

				// Each drive is tested on every load, so a drive holding a DVD is listed as a DVD
				// item rather than a folder.
				foreach (DirectoryItem drive in drives)
				{
					if (IsDvdDirectory(drive.FullPath))
						items.Add(NewDvdItem(drive.FullPath));
					else
						items.Add(drive);
				}
			}
			else
			{
				// Add UpPath
				items.Add(NewDirectoryItem(newCurrentDirectory, DirectoryType.UpPath, false));
				
				// Add subdirectories
				try
				{
					// Folders keep the order Directory.GetDirectories returns; only files are
					// re-sorted below.
					string[] subDirectories = Directory.GetDirectories(newCurrentDirectory);
					foreach (string directory in subDirectories)
					{
						DirectoryInfo dirInfo = new DirectoryInfo(directory);
						if ((dirInfo.Attributes & BadAttributes) == 0)
						{
							// Directory is not hidden or system
							if (IsDvdDirectory(directory))
								items.Add(NewDvdItem(directory));
							else
							{
								// See if directory is a TopLevel folder
								bool isTopPath = extraTopPaths.ContainsKey(directory.ToUpperInvariant());
								// A folder whose upper-cased path is already in extraTopPaths is
								// flagged as a top path, so the item knows it is in the top list.
								items.Add(NewDirectoryItem(directory, DirectoryType.Normal, isTopPath));
							}
						}
					}

					// Add subfiles
					string[] extensions = GlobalConfig.FileExtensions.Split(';');
					// Keyed by full path, so a file matched by two patterns, such as "*.mpg;*.MPG"
					// on a case-insensitive file system, is listed once, and files from all
					// patterns come out in one path order.
					SortedList<string, FileInfo> fileSortedList = new SortedList<string, FileInfo>();
					foreach (string fileExt in extensions)
					{
						string[] subFiles = Directory.GetFiles(newCurrentDirectory, fileExt);
						foreach (string file in subFiles)
						{
							FileInfo fileInfo = new FileInfo(file);
							if ((fileInfo.Attributes & BadAttributes) == 0)
							{
								// File is not hidden or system
								fileSortedList[ file ] = fileInfo;
							}
						}
					}
					foreach (FileInfo fileInfo in fileSortedList.Values)
					{
						items.Add(NewFileItem(fileInfo));
					}
				}
				catch (IOException)
				{
					// caused by having a strange file/directory name in the middle of an unattached directory
					// simply ignore the directory
				}
				catch (UnauthorizedAccessException)
				{
					// a directory the user may not list is shown empty
				}
			}

			// Runs after a caught exception too, so the list then shows the up-path entry plus
			// whatever was collected before the failure.
			SetItems(items);

			if (Items.Count != 0)
			{
				bool selectedFound = false;
				string fullPath = null;
				// The key is currentDirectory, which is null at the top level, matching the key
				// that ReloadCurrentDirectory and LoadDirectory save under.
				if ( PreferencesCrm.LastSelectedList.TryFindSelected( currentDirectory, out fullPath ) )
				{
					for ( int i = 0; i < Items.Count; i++ )
					{
						IFileListItem item = Items[ i ] as IFileListItem;
						if ( item.FullPath == fullPath )
						{
							SelectedIndex = i;
							selectedFound = true;
							break;
						}
					}
				}

				// With one item (only the config or up-path entry) index 0 is used; otherwise
				// index 1.
				if ( !selectedFound )
				{
					// Select the next
					if ( Items.Count != 1 )
						SelectedIndex = 1;
					else
						SelectedIndex = 0;
				}
			}

		}

		/// <summary>
		/// Throws when the path is already present, ignoring case. Updates both the in-memory map
		/// and the saved configuration but does not rebuild the list.
		/// </summary>
		private void AddTopDirectory(object sender, DirectoryArgs args)
		{
			string upperPath = args.DirectoryPath.ToUpperInvariant();

			if (extraTopPaths.Keys.Contains(upperPath))
			{
				throw new ArgumentException("Top Directory " + upperPath + " already exists in list");
			}

			extraTopPaths[upperPath] = args.DirectoryPath;
			GlobalConfig.AddTopDirectory(args.DirectoryPath);
		}

		/// <summary>
		/// Throws when the path is absent, ignoring case; removal also goes to the saved
		/// configuration, and the list is not rebuilt.
		/// </summary>
		private void RemoveTopDirectory(object sender, DirectoryArgs args)
		{
			string upperPath = args.DirectoryPath.ToUpperInvariant();

			if (!extraTopPaths.Keys.Contains(upperPath))
			{
				throw new ArgumentException("Removing Top Directory " + upperPath + " but not in list");
			}

			extraTopPaths.Remove(upperPath);
			GlobalConfig.RemoveTopDirectory(args.DirectoryPath);
		}

		/// <summary>
		/// Queues the reload on the UI message loop, so it runs after the raising item's handler
		/// returns rather than while that item is still in the list being replaced.
		/// </summary>
		private void BeginReloadCurrentDirectory(object sender, EventArgs args)
		{
			BeginInvoke(new MethodInvoker(this.ReloadCurrentDirectory));
		}

		/// <summary>
		/// The selection is saved first so that LoadItems, reading the same key, restores it on the
		/// rebuilt list.
		/// </summary>
		private void ReloadCurrentDirectory()
		{
			if (SelectedIndex != -1)
			{
				IFileListItem itemWithFullPath = SelectedItem as IFileListItem;
				PreferencesCrm.LastSelectedList.SetSelected( currentDirectory, itemWithFullPath.FullPath );
			}

			LoadItems(currentDirectory);
			Invalidate();
		}

		/// <summary>
		/// Remembers the selection in the folder being left, so returning to it later restores that
		/// item.
		/// </summary>
		public void LoadDirectory(object sender, DirectoryArgs args)
		{
			if (SelectedIndex != -1)
			{
				IFileListItem itemWithFullPath = SelectedItem as IFileListItem;
				PreferencesCrm.LastSelectedList.SetSelected( currentDirectory, itemWithFullPath.FullPath );
			}

			LoadItems(args.DirectoryPath);
		}

		/// <summary>
		/// Marks the entered path as the chain's top before loading it.
		/// </summary>
		public void LoadDirectoryChain(object sender, DirectoryArgs args)
		{
			topOfChain = args.DirectoryPath;
			LoadDirectory(sender, args);
		}

		/// <summary>
		/// The path is compared with topOfChain by exact string equality. Otherwise the parent is
		/// loaded: "D:\Movies\A" gives Path.GetFullPath("D:\Movies\A\..") = "D:\Movies".
		/// </summary>
		private void MoveUpDirectoryChain(object sender, DirectoryArgs args)
		{
			if (args.DirectoryPath == topOfChain)
			{
				topOfChain = null;
				LoadItems(null);
			}
			else
			{
				string parentFullName = Path.GetFullPath(Path.Combine(args.DirectoryPath, ".."));
				LoadItems(parentFullName);
			}
		}

		/// <summary>
		/// Flags the item as main or episode for display, and forwards its configure and play
		/// requests as this list's events.
		/// </summary>
		private DvdTrackItem NewDvdTrackItem(MovieConfig config, int trackIndex, bool isMainTrack, bool isEpisode)
		{
			DvdTrackItem d = new DvdTrackItem(config, trackIndex, this);
			d.IsMainTrack = isMainTrack;
			d.IsEpisodeTrack = isEpisode;
			d.ConfigureDvdTrack += new MovieTrackEvent(OnConfigureMovieTrack);
			d.PlayDvdTrack += new MovieTrackEvent(OnPlayDvdTrack);
			return d;
		}

		/// <summary>
		/// Tracks one pass for the longest and second-longest durations. With durations 100, 60 and
		/// 30, 100 &gt; 60*3/2 = 90, so track 0 is the main film. With 50, 45, 48 and 10, 50 is not
		/// &gt; 72, so every track whose duration*3/2 reaches 50 becomes an episode: indices 0, 1
		/// and 2, but not 10 (15). Two equal longest tracks never give a main film. No tracks
		/// leaves mainMovie at -1 and adds nothing. The caller must pass a non-null dictionary.
		/// </summary>
		public static void FindSpecialTracks( MovieConfig config, ref int mainMovie, ref Dictionary<int, object> episodeIndices )
		{
			int longestDuration = -1;
			int longestIndex = -1;

			int secondLongestDuration = -1;
			for ( int i = 0; i < config.Tracks.Count; i++ )
			{
				TrackConfig track = config.Tracks[ i ];
				// The old longest duration moves down into secondLongestDuration before it is
				// replaced.
				if ( track.Duration > longestDuration )
				{
					secondLongestDuration = longestDuration;
					
					longestDuration = track.Duration;
					longestIndex = i;
				}
				else if ( track.Duration > secondLongestDuration )
				{
					secondLongestDuration = track.Duration;
				}
			}

			mainMovie = -1;
			if ( longestIndex != -1 )
			{
				// A single track leaves secondLongestDuration at -1, so that track is always the main
				// film.
				if ( secondLongestDuration == -1 || longestDuration > secondLongestDuration * 3 / 2 )
				{
					mainMovie = longestIndex;
					return;
				}

				longestIndex = -1;

				for ( int i = 0; i < config.Tracks.Count; i++ )
				{
					TrackConfig track = config.Tracks[ i ];
					if ( track.Duration * 3 / 2 >= longestDuration )
					{
							episodeIndices.Add( i, null );
					}
				}
			}
		}

		/// <summary>
		/// Each "*_0.IFO" file is parsed, and each title with PlaybackTime of 10 or more becomes a
		/// TrackConfig holding its title index, IFO path, angle, duration, audio and subtitle
		/// choices and byte bookmarks. The list replaces the config's tracks and is saved.
		/// </summary>
		public static void GetDvdTracks( object sender, MovieConfigArgs args )
		{
			// either VIDEO_TS or a diretory containing VIDEO_TS
			string videoTsPath = args.MovieConfig.FilePath;

			// Accepts either the VIDEO_TS folder itself or a folder containing it.
			if ( Directory.Exists( Path.Combine( videoTsPath, "VIDEO_TS" ) ) )
				videoTsPath = Path.Combine( videoTsPath, "VIDEO_TS" );

			string[] titleZeroIfos = Directory.GetFiles( videoTsPath, "*_0.IFO" );

			List<TrackConfig> tracks = new List<TrackConfig>();

			float longestPlaybackTime = 0;

			foreach ( string ifoFileName in titleZeroIfos )
			{
				DvdTitleSet titleSet = new DvdTitleSet( ifoFileName );
				if ( titleSet.IsValidTitleSet )
				{
					titleSet.Parse();

					for ( int titleIndex = 0; titleIndex < titleSet.Titles.Count; titleIndex++ )
					{
						DvdTitle title = titleSet.Titles[ titleIndex ];

						if ( title.PlaybackTime < 10 )
						{
							// skip tracks that are really short
							continue;
						}

						longestPlaybackTime = Math.Max( longestPlaybackTime, title.PlaybackTime );

						string baseFileName = args.MovieConfig.DvdTrackBaseName;

						// Numbered from tracks.Count + 1, so skipped short titles leave no gaps in
						// the names.
						TrackConfig track = new TrackConfig(String.Format("{0} - {1} {2}", baseFileName, Resources.Track, tracks.Count + 1), "");
						track.Program = titleIndex;
						track.InfoFile = ifoFileName;

						track.AngleCount = title.AngleCount;
						// A title with angles starts on angle 1.
						if ( track.AngleCount!=0) {
							track.Angle = 1;
						}

						track.Duration = Convert.ToInt32( title.PlaybackTime );

						IList<int> audioStreams = title.AudioStreams;
						// Every list is one longer than the stream count: slot 0 is the disabled
						// entry, so stream n lands in slot n+1.
						int[] audioSids = new int[ audioStreams.Count + 1 ];
						audioSids[ 0 ] = DisabledTrackId;

						int[] subtitleForAudio = new int[ audioStreams.Count + 1 ];
						subtitleForAudio[ 0 ] = DisabledTrackId;

						string[] languages = new string[ audioStreams.Count + 1 ];
						languages[ 0 ] = Resources.Disabled;

						int bestLangTrackSid = DisabledTrackId;

						for ( int stream = 0; stream < audioStreams.Count; stream++ )
						{
							int streamSid = audioStreams[ stream ];
							audioSids[ stream + 1 ] = streamSid;

							AudioAttributes attributes = title.GetAudioStream( streamSid );
							// The label starts with the stream id in hex; for example, id 128
							// gives "x80", followed by coding mode, language, channel count and
							// the channel abbreviation.
							string language = String.Format( "x{0:x} {1} {2} {3}{4}", streamSid, attributes.CodingMode, DvdLanguageCodes.GetLanguageText( attributes.Language ), attributes.Channels, Resources.Channels_Abbreviation );
							languages[ stream + 1 ] = language;

							// Only the first stream in DefaultDvdLanguage whose code extension is
							// NotDefined or Normal is taken as the default audio.
							if ( bestLangTrackSid == DisabledTrackId && attributes.Language == DefaultDvdLanguage )
							{
								switch ( attributes.CodeExtension )
								{
									case AudioCodeExtension.NotDefined:
									case AudioCodeExtension.Normal:
									bestLangTrackSid = streamSid;
									break;
								}
							}
							subtitleForAudio[ stream + 1 ] = DisabledTrackId;
							IList<int> subtitleStreams = title.SubtitleStreams;
							// Pairs each audio stream with the first visually-impaired subtitle in
							// the same language, or leaves it disabled.
							foreach ( int subtitleStream in subtitleStreams )
							{
								SubpictureAttributes subAttributes = title.GetSubtitleStream( subtitleStream );
								if ( subAttributes.CodeExtension == SubpictureCodeExtension.ForVisuallyImpaired &&
									subAttributes.Language == attributes.Language )
								{
									subtitleForAudio[ stream + 1 ] = subtitleStream;
									break;
								}
							}
						}

						track.SetAudioTrackList( audioSids, languages, subtitleForAudio );
						
						// Stays true when a DefaultDvdLanguage audio stream was found or the title
						// has no audio. Only when the first audio stream is taken instead does the
						// subtitle search below pick a DefaultDvdLanguage subtitle.
						bool preferredEnglish = true;
						if ( bestLangTrackSid == DisabledTrackId && audioSids.Length > 1 )
						{
							bestLangTrackSid = audioSids[ 1 ];
							preferredEnglish = false;
						}

						track.AudioTrack = bestLangTrackSid;

						IList<int> subtitleStreamList = title.SubtitleStreams;
						// The audioSids and languages variables are reused for the subtitle list,
						// which has the same slot-0 layout.
						audioSids = new int[ subtitleStreamList.Count + 1 ];
						audioSids[ 0 ] = DisabledTrackId;

						languages = new string[ subtitleStreamList.Count + 1 ];
						languages[ 0 ] = Resources.Disabled;

						int bestSubTrackSid = DisabledTrackId;

						for ( int stream = 0; stream < subtitleStreamList.Count; stream++ )
						{
							int streamSid = subtitleStreamList[ stream ];
							audioSids[ stream + 1 ] = streamSid;

							SubpictureAttributes attributes = title.GetSubtitleStream( streamSid );
							string language = String.Format( "x{0:x} {1}", streamSid, DvdLanguageCodes.GetLanguageText( attributes.Language ) );
							// The code extension is appended only when it is specified, and the
							// subpicture format is always added.
							if ( attributes.CodeExtension != SubpictureCodeExtension.NotSpecified )
							{
								language += String.Format( " {0}", attributes.CodeExtension );
							}
							language += String.Format( " {0}", attributes.SubpictureFormat );
							languages[ stream + 1 ] = language;

							if ( !preferredEnglish && bestSubTrackSid == DisabledTrackId && attributes.Language == DefaultDvdLanguage )
							{
								// Make sure it is not a vision-impaired track for someone else
								if ( attributes.CodeExtension != SubpictureCodeExtension.ForVisuallyImpaired )
								{
									bestSubTrackSid = streamSid;
								}
							}
						}

						track.SetSubtitleTrackList( audioSids, languages );

						track.SubTitleTrack = bestSubTrackSid;

						// Length sums the cells of angle 0 or 1 at 2048 bytes per sector, and each
						// cell's end offset becomes a bookmark. Cells of 10 and 20 sectors give
						// 20480 and 61440.
						track.Length = 0;
						List< long > myBookmarkList = new List<long>();

						foreach ( TitleCell cell in title.TitleCells )
						{
							if ( cell.CellAngle <= 1 )
							{
								// Only add cells for non-angled or angle 1
								long sectorLength = ( cell.Cell.LastVobuEndSector - cell.Cell.FirstVobuStartSector ) * 2048;
								track.Length += sectorLength;
								myBookmarkList.Add( track.Length );
							}
						}
						// The last bookmark equals the total length, so it is dropped; the example
						// above keeps only 20480.
						myBookmarkList.RemoveAt( myBookmarkList.Count - 1 );

						track.BookMarkList = myBookmarkList;

						tracks.Add( track );
					}
				}

				titleSet.Dispose();
			}

			args.MovieConfig.Tracks = tracks;
			args.MovieConfig.Save();
		}

		/// <summary>
		/// Files other than .ts and .tp get one track named after the file, with the lower-cased
		/// extension. Transport streams get one track per program that TsProgramFinder reports, or
		/// an empty list when none is found. Every track takes the configured TV top cropping, and
		/// the config is saved.
		/// </summary>
		public static void GetMovieTracks( object sender, MovieConfigArgs args )
		{
			// See if the file is a single track or has multiple programs
			string extension = Path.GetExtension( args.MovieConfig.FilePath ).ToLowerInvariant();

			if ( extension!=".ts" && extension!=".tp")
			{
				// Create a single track for this movie
				TrackConfig track = new TrackConfig( Path.GetFileNameWithoutExtension( args.MovieConfig.FilePath ), extension );
				track.CroppingTop = GlobalConfig.TvCropTop;
				args.MovieConfig.Tracks = new TrackConfig[] { track };
			}
			else 
			{
				// Find each of the programs for this movie
				List<TrackConfig> tracks = new List<TrackConfig>();
				using ( FileSource source = new FileSource( args.MovieConfig.FilePath ) )
				{
					TsProgramFinder finder = new TsProgramFinder( source );
					List<int> programs = new List<int>( finder.ProgramList );
					foreach ( int program in programs )
					{
						TrackConfig track = new TrackConfig( Path.GetFileNameWithoutExtension( args.MovieConfig.FilePath ), Path.GetExtension( args.MovieConfig.FilePath ) );
						track.Program = program;
						track.CroppingTop = GlobalConfig.TvCropTop;
						tracks.Add( track );
					}
				}
				args.MovieConfig.Tracks = tracks;
			}

			args.MovieConfig.Save();
		}

		/// <summary>
		/// Called for the Back key. It works only when the first item is an up-path entry, and it
		/// records the current selection under the parent before moving up.
		/// </summary>
		bool MoveUpOneDirectory()
		{
			DirectoryItem firstItem = Items[ 0 ] as DirectoryItem;
			
			// At the top level, the first item is the config entry, so the cast gives null and
			// Back is left to the base list.
			if ( firstItem == null || firstItem.DirectoryType != DirectoryType.UpPath )
				return false;

			if ( SelectedIndex != -1 )
			{
				IFileListItem itemWithFullPath = SelectedItem as IFileListItem;
				// The key is the up entry's path, which LoadItems and LoadDvd set to the folder or
				// DVD being shown, so the same key is read when it is reopened.
				PreferencesCrm.LastSelectedList.SetSelected( firstItem.FullPath, itemWithFullPath.FullPath );
			}

			SelectedIndex = 0;
			// Selecting the up entry and sending Enter through the base list lets that item
			// perform the move itself.
			HandleKey( new RemoteKeyArgs( RemoteKey.Enter ) );
			return true;
		}

		/// <summary>
		/// Each event starts with an empty handler, so raising it needs no null check.
		/// </summary>
		public event EventHandler StartGlobalConfig = delegate { };
		protected virtual void OnStartGlobalConfig(object sender, EventArgs args)
		{
			StartGlobalConfig(this, args);
		}

		public event MovieTrackEvent ConfigureMovieTrack = delegate { };
		protected virtual void OnConfigureMovieTrack(object sender, MovieTrackArgs args)
		{
			ConfigureMovieTrack(this, args);
		}

		public event MovieTrackEvent PlayMovieTrack = delegate { };
		protected virtual void OnPlayMovieTrack(object sender, MovieTrackArgs args)
		{
			PlayMovieTrack(this, args);
		}

		public event MovieTrackEvent DvdTrackSelected = delegate { };
		protected virtual void OnPlayDvdTrack(object sender, MovieTrackArgs args)
		{
			DvdTrackSelected(this, args);
		}

		/// <summary>
		/// Serves DVD items and multi-track files. The disc is scanned only when the config has no
		/// tracks yet. The list is ordered as the up entry, then the main film or the episodes,
		/// then every other track in index order. With no tracks, only the up entry is shown and
		/// selected.
		/// </summary>
		public void LoadDvd(object sender, MovieConfigArgs args)
		{
			if ( SelectedIndex != -1 )
			{
				IFileListItem itemWithFullPath = SelectedItem as IFileListItem;
				PreferencesCrm.LastSelectedList.SetSelected( currentDirectory, itemWithFullPath.FullPath );
			}

			MovieConfig dvdConfig = args.MovieConfig;

			if ( dvdConfig.Tracks.Count == 0 )
			{
				GetDvdTracks( this, new MovieConfigArgs( dvdConfig ) );
			}

			// A path of three characters or fewer, such as "D:\", is a drive root, so
			// MoveUpDirectoryChain given this path returns to the top level.
			if ( dvdConfig.FilePath.Length <= 3 )
			{
				// If a drive, change the top of chain to the current drive
				topOfChain = dvdConfig.FilePath;
			}

			List<IRemoteListItem> items = new List<IRemoteListItem>();
			
			items.Add( NewDirectoryItem( dvdConfig.FilePath, DirectoryType.UpPath, /*isTopPath*/ false ) );

			if ( dvdConfig.Tracks.Count == 0 )
			{
				SetItems( items );
				SelectedIndex = 0;
				return;
			}

			int mainMovieIndex = -1;
			Dictionary<int, object> episodeIndices = new Dictionary<int, object>();

			FindSpecialTracks( dvdConfig, ref mainMovieIndex, ref episodeIndices );

			if ( mainMovieIndex != -1 )
			{
				items.Add( NewDvdTrackItem( dvdConfig, mainMovieIndex, /*isMainMovie*/ true, /*isEpisode*/ false ) );
			}
			else
			{
				foreach ( int episodeIndex in episodeIndices.Keys )
				{
					items.Add( NewDvdTrackItem( dvdConfig, episodeIndex, /*isMainMovie*/ false, /*isEpisode*/ true ) );
				}
			}

			// Every track not already added is listed here, so the list holds one item per track
			// plus the up entry.
			for ( int i = 0; i < dvdConfig.Tracks.Count; i++ )
			{
				if ( i != mainMovieIndex && !episodeIndices.ContainsKey( i ) )
					items.Add( NewDvdTrackItem( dvdConfig, i, /*isMainMovie*/ false, /*isEpisode*/ false ) );
			}

			SetItems( items );
			
			bool selectedFound = false;
			string fullPath = null;
			if ( PreferencesCrm.LastSelectedList.TryFindSelected( dvdConfig.FilePath, out fullPath ) )
			{
				for ( int i = 0; i < Items.Count; i++ )
				{
					IFileListItem item = Items[ i ] as IFileListItem;
					if ( item.FullPath == fullPath )
					{
						selectedFound = true;
						SelectedIndex = i;
						break;
					}
				}
			}

			// Index 1 exists here, because at least one track was listed after the up entry.
			if ( !selectedFound )
			{
				// Select the next
				SelectedIndex = 1;
			}
		}

		/// <summary>
		/// The box is laid out over the top-level window bounds, and only Yes counts as agreement.
		/// </summary>
		private bool ShowConfirmDeleteDialog( string caption )
		{
			using ( RemoteMessageBox warning = new RemoteMessageBox(
				TopLevelControl.Bounds, Font, RemoteMessageBoxType.YesNo, "CmPlayer", caption ) )
			{
				return warning.ShowDialog( this ) == DialogResult.Yes;
			}
		}
	}

	enum OptionSelected { None, TopPath, FileName, DeleteButton, ConfigureButton };
	enum ItemButtonType { Label, Button, CheckBox };

	/// <summary>
	/// Items whose FullPath is matched against the saved selection when a listing is rebuilt.
	/// </summary>
	interface IFileListItem : IRemoteListItem
	{
		String FullPath
		{
			get;
		}
	}
}
