/*
 * Exercises the file list through key presses in a Sandbox: what a folder shows of folders, DVDs
 * and movie files, moving in and out of folders, scrolling, the top-folder checkbox, deleting, the
 * mapping of keyboard keys to remote keys, and closing at the top level. One test drops file
 * access through libc calls, so it expects to run as root on Linux: it switches the filesystem
 * user away and back to 0. It restores the folder's mode and the user in a finally block before
 * asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CmPlayerTenFoot;
using PreferencesCrm;
using RemoteWidgets;
using Xunit;

namespace Tests
{
    public class FileListTests
    {
        /// <summary>
        /// Sets a path's permission bits; mode 0 removes every access for other users.
        /// </summary>
        [DllImport("libc")]
        private static extern int chmod(string path, int mode);

        /// <summary>Checks this thread's file access as another user, so that root is refused too.</summary>
        [DllImport("libc")]
        private static extern int setfsuid(int uid);

        [Fact]
        public void BrowseListsFoldersDvdsAndMovieFilesAndWalksUpAndDown()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movies = sandbox.Folder("Movies");
                string sub = sandbox.Folder("Movies/Sub");
                sandbox.Folder("Movies/Film/VIDEO_TS");
                sandbox.Folder("Movies/.cache");
                // Of these entries the listing should hold the up entry, the folders Sub and Film
                // (a DVD through its VIDEO_TS), a.mkv and B.AVI: the dot-named folder and file and
                // the .txt file are left out, and the upper-case .AVI extension still counts.
                string movie = sandbox.File("Movies/a.mkv");
                sandbox.File("Movies/B.AVI");
                sandbox.File("Movies/.hidden.mkv");
                sandbox.File("Movies/notes.txt");
                sandbox.Start(movies);

                string[] names = sandbox.List.Items.Select(item => Path.GetFileName(((IFileListItem)item).FullPath)).ToArray();
                Assert.Equal(new[] { "Movies", "a.mkv", "B.AVI" }, names.Take(1).Concat(names.Skip(3)));
                // The test does not fix the folders' order, so their two names are sorted before
                // comparing.
                Assert.Equal(new[] { "Film", "Sub" }, names.Skip(1).Take(2).OrderBy(name => name));
                DvdItem dvd = (DvdItem)sandbox.List.Items[sandbox.IndexOf(Path.Combine(movies, "Film"))];
                Assert.StartsWith("*", Sandbox.Get<string>(dvd, "text"));
                Assert.Equal(DirectoryType.UpPath, ((DirectoryItem)sandbox.List.Items[0]).DirectoryType);

                sandbox.Select(sub);
                // The empty Sub shows only its up entry, whose path is Sub itself; Back then
                // reselects Sub within Movies.
                sandbox.Press(Keys.Enter);
                Assert.Equal(new[] { sub }, sandbox.List.Items.Select(item => ((IFileListItem)item).FullPath));
                sandbox.Press(Keys.Back);
                Assert.Equal(sub, ((IFileListItem)sandbox.List.SelectedItem).FullPath);
                sandbox.Select(movie);
                sandbox.Press(Keys.Up, Keys.Down);
                Assert.Equal(movie, ((IFileListItem)sandbox.List.SelectedItem).FullPath);

                sandbox.Select(movies);
                sandbox.Press(Keys.Enter);
                Assert.Equal(movies, ((IFileListItem)sandbox.List.SelectedItem).FullPath);

                string locked = sandbox.Folder("Movies/Locked");
                // Enter on the up entry left Movies selected; this Enter goes into Movies again,
                // so the Locked folder made after the first listing appears.
                sandbox.Press(Keys.Enter);
                sandbox.Select(locked);
                // With mode 0 and the filesystem user switched away from root, reading Locked
                // fails; the expected result is that Enter still opens it, showing only its up
                // entry.
                chmod(locked, 0);
                setfsuid(65534);
                try
                {
                    sandbox.Press(Keys.Enter);
                }
                finally
                {
                    // The user goes back to 0 before chmod, since the mode change is checked
                    // against the filesystem user; octal 700, which is 448, gives the owner full
                    // access again.
                    setfsuid(0);
                    chmod(locked, Convert.ToInt32("700", 8));
                }
                Assert.Equal(new[] { locked }, sandbox.List.Items.Select(item => ((IFileListItem)item).FullPath));
            }
        }

        [Fact]
        public void ListScrollsToKeepTheSelectionInView()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                for (int i = 0; i < 30; i++)
                    sandbox.File(string.Format("Many/{0:d2}.mkv", i));
                sandbox.Start(sandbox.Folder("Many"));
                FileListBox list = sandbox.List;
                // Rows that fit, less one: with room for 10 rows this is 9, so after reaching the
                // last file the first visible index must lie in 1 to 23.
                int lines = list.ClientSize.Height / list.Font.Height - 1;

                // The 30 files sit at indices 1 to 30 after the up entry; 29 Downs reach 30, so
                // the selection starts on the first file at index 1.
                sandbox.Press(Enumerable.Repeat(Keys.Down, 29).ToArray());
                Assert.Equal(30, list.SelectedIndex);
                Assert.InRange(list.FirstVisibleIndex, 1, 30 - lines + 2);
                // 30 Ups reach index 0, and the list must scroll back to the very top.
                sandbox.Press(Enumerable.Repeat(Keys.Up, 30).ToArray());
                Assert.Equal(0, list.FirstVisibleIndex);
            }
        }

        [Fact]
        public void TopFolderCheckboxAddsAndRemovesTheFolderAtTheTopLevel()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movies = sandbox.Folder("Movies");
                string sub = sandbox.Folder("Movies/Sub");
                sandbox.Start(movies);
                sandbox.Select(sub);

                // Right, Enter toggles the selected folder's top-folder checkbox;
                // GlobalConfig.Load reads the saved list back.
                sandbox.Press(Keys.Right, Keys.Enter);
                GlobalConfig.Load();
                Assert.Equal(new[] { sub }, GlobalConfig.TopDirectories);
                // At the top level the added folder follows item 0, the entry that opens the
                // global settings.
                sandbox.List.LoadTopDirectory();
                Assert.Equal(DirectoryType.TopLevel, ((DirectoryItem)sandbox.List.Items[1]).DirectoryType);
                Assert.Equal(sub, ((IFileListItem)sandbox.List.Items[1]).FullPath);

                // Entering a top folder starts a chain; Back at its start returns to the top level.
                sandbox.Press(Keys.Down, Keys.Enter);
                Assert.Equal(sub, ((IFileListItem)sandbox.List.Items[0]).FullPath);
                sandbox.Press(Keys.Back);
                Assert.Equal(sub, ((IFileListItem)sandbox.List.SelectedItem).FullPath);

                // The same Right, Enter on the top-level row unchecks it and empties the saved
                // list, leaving only item 0.
                sandbox.Press(Keys.Right, Keys.Enter);
                Assert.Empty(GlobalConfig.TopDirectories);
                sandbox.List.LoadTopDirectory();
                Assert.Single(sandbox.List.Items);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DeleteAsksAndRemovesTheMovieWithItsChaptersOrTheDvdFolder(bool confirmed)
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movies = sandbox.Folder("Movies");
                string movie = sandbox.File("Movies/a.mkv");
                string chapters = sandbox.File("Movies/a.mkv.chapters.xml");
                string dvd = sandbox.Folder("Movies/Film/VIDEO_TS");
                sandbox.Start(movies);
                string asked = null;

                sandbox.Select(movie);
                ((FileItem)sandbox.List.SelectedItem).ConfirmDelete = caption => { asked = caption; return confirmed; };
                // Right twice reaches the row's delete action.
                sandbox.Press(Keys.Right, Keys.Right, Keys.Enter);
                Assert.Equal(CmPlayerTenFoot.Properties.Resources.Do_you_really_want_to_delete, asked);
                Assert.Equal(!confirmed, File.Exists(movie));
                // The chapters file beside the movie is removed together with it.
                Assert.Equal(!confirmed, File.Exists(chapters));

                sandbox.Select(Path.GetDirectoryName(dvd));
                ((DvdItem)sandbox.List.SelectedItem).ConfirmDelete = caption => confirmed;
                sandbox.Press(Keys.Right, Keys.Right, Keys.Enter);
                Assert.Equal(!confirmed, Directory.Exists(dvd));
                // What remains is the up entry alone when both deletes went through, else the up
                // entry, Film and a.mkv; the chapters .xml is never listed.
                Assert.Equal(confirmed ? 1 : 3, sandbox.List.Items.Count);
            }
        }

        [Fact]
        public void EveryRemoteKeyHasAKeyboardKey()
        {
            // Every Keys value, bare and with Alt, is mapped; the remote keys reached must cover
            // every RemoteKey except None.
            var pressed = from Keys key in System.Enum.GetValues(typeof(Keys))
                          from modifier in new[] { Keys.None, Keys.Alt }
                          select new RemoteKeyArgs(key, modifier).Key;
            var all = System.Enum.GetValues(typeof(RemoteKey)).Cast<RemoteKey>().Where(key => key != RemoteKey.None);
            Assert.Empty(all.Except(pressed));
            Assert.Equal(RemoteKey.Maximize, new RemoteKeyArgs(Keys.Enter, Keys.Alt).Key);
        }

        [Fact]
        public void BackAtTheTopLevelClosesTheWindow()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                PlayerWindow window = sandbox.Start();
                // Back on the top level closes the window; the disposal can come later, so Pump
                // waits for it.
                sandbox.Press(Keys.Back);
                sandbox.Pump(() => window.IsDisposed);
                Assert.True(window.IsDisposed);
            }
        }
    }
}
