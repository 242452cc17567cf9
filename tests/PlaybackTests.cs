/*
 * Plays movie files, transport streams and DVD tracks through the window with key presses. The
 * tests check the panel shown, the renderer's playing, pause and title state, and what playing
 * saves to each movie's config. The helpers reach the renderer, and its player's subtitle
 * renderer, by field name through Sandbox.Get. WriteTransportStream writes a minimal stream that
 * holds only a program table.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CmPlayerTenFoot;
using PlayerCrm;
using PreferencesCrm;
using RemoteWidgets;
using RendererCrm;
using Xunit;

namespace Tests
{
    public class PlaybackTests
    {
        private static PlayerRenderer Renderer(Sandbox sandbox)
        {
            return sandbox.Get<PlayerRenderer>("renderer");
        }

        private static SubTextRenderer Subtitles(Sandbox sandbox)
        {
            // The subtitle renderer is null when the track has no subtitles, as the last subtitle
            // test expects.
            return Sandbox.Get<MoviePlayer>(Renderer(sandbox), "player").SubTextRenderer;
        }

        /// <summary>A transport stream: a null packet, then a PAT with the network PID and the programs.</summary>
        private static string WriteTransportStream(Sandbox sandbox, string name, params int[] programs)
        {
            // Two 188-byte packets filled with 0xFF; the first gets a header for PID 0x1FFF, the
            // null packet, with payload only.
            byte[] stream = Enumerable.Repeat((byte)0xFF, 2 * 188).ToArray();
            new byte[] { 0x47, 0x1F, 0xFF, 0x10 }.CopyTo(stream, 0);
            // The section length counts the 5 bytes after it up to the last section number, 4
            // bytes for the network entry and for each program, and a 4-byte CRC: programs 3 and 7
            // give 5 + 12 + 4 = 21.
            int length = 5 + 4 * (programs.Length + 1) + 4;
            // Second packet: PID 0 with payload start, pointer 0, table id 0, the length, stream
            // id 1, version byte 0xC1, section 0 of 0, then program 0 mapped to network PID
            // 0x0010; program entries begin 17 bytes into the packet.
            new byte[] { 0x47, 0x40, 0x00, 0x10, 0, 0, (byte)(0xB0 | length >> 8), (byte)length, 0, 1, 0xC1, 0, 0, 0, 0, 0xE0, 0x10 }.CopyTo(stream, 188);
            for (int i = 0; i < programs.Length; i++)
                new byte[] { (byte)(programs[i] >> 8), (byte)programs[i], 0xE1, (byte)(0x00 + i) }.CopyTo(stream, 188 + 17 + 4 * i);
            string path = sandbox.File("Movies/" + name);
            File.WriteAllBytes(path, stream);
            return path;
        }

        [Fact]
        public void MovieFilePlaysPausesAndStopsBackToItsEntry()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movie = sandbox.File("Movies/film.mkv", 100000000);
                sandbox.Start(sandbox.Folder("Movies"));
                sandbox.Select(movie);

                // Enter plays the selected file, titled by its name without extension; Space
                // toggles pause.
                sandbox.Press(Keys.Enter);
                Assert.Equal("Player", sandbox.Panel);
                Assert.True(Renderer(sandbox).IsPlaying);
                Assert.Equal("film", Sandbox.Get<string>(Renderer(sandbox), "title"));
                sandbox.Press(Keys.Space);
                Assert.True(Renderer(sandbox).IsPaused);
                sandbox.Press(Keys.Space);
                Assert.False(Renderer(sandbox).IsPaused);

                // S stops and returns to the list with the played file still selected.
                sandbox.Press(Keys.S);
                Assert.Equal("FileList", sandbox.Panel);
                Assert.False(Renderer(sandbox).IsPlaying);
                Assert.Equal(movie, ((IFileListItem)sandbox.List.SelectedItem).FullPath);
            }
        }

        [Fact]
        public void TransportStreamWithSeveralProgramsListsThemAndPlaysTheChosenOne()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string several = WriteTransportStream(sandbox, "news.ts", 3, 7);
                string single = WriteTransportStream(sandbox, "show.tp", 5);
                sandbox.Start(sandbox.Folder("Movies"));

                sandbox.Select(several);
                // With two programs Enter lists one track per program, named by program number and
                // file name, instead of playing, and the programs are saved to the config.
                sandbox.Press(Keys.Enter);
                Assert.Equal(new[] { 3, 7 }, new MovieConfig(several).Tracks.Select(track => track.Program));
                Assert.Equal(new[] { "3 - news", "7 - news" }, sandbox.List.Items.Skip(1).Select(item => ((IFileListItem)item).FullPath));
                sandbox.Press(Keys.Down, Keys.Enter);
                Assert.Equal("Player", sandbox.Panel);
                Assert.Equal("7 - news", Sandbox.Get<string>(Renderer(sandbox), "title"));

                // Back leaves the player, then the program list; a .tp file with a single program
                // plays at once and saves one track.
                sandbox.Press(Keys.Back, Keys.Back);
                sandbox.Select(single);
                sandbox.Press(Keys.Enter);
                Assert.Equal("Player", sandbox.Panel);
                Assert.Equal(5, new MovieConfig(single).Tracks.Single().Program);
            }
        }

        [Fact]
        public void DvdTrackPlaysThroughItsTitleAndSavesTheTitleSector()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string dvd = sandbox.Folder("Movies/Film");
                // The title's only cell starts at sector 40, which playing saves as the config's
                // VideoTsSector.
                new IfoWriter().Title(600, new long[] { 0, 0, 40, 100 }).Write(dvd);
                sandbox.Start(dvd);

                sandbox.Press(Keys.Enter);
                Assert.Equal("Player", sandbox.Panel);
                Assert.Equal(40, new MovieConfig(dvd).VideoTsSector);
            }
        }

        [Fact]
        public void ChannelKeysPlayTheNeighbouringEntries()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string first = sandbox.File("Movies/a.mkv", 100000000);
                string second = sandbox.File("Movies/b.mkv", 100000000);
                sandbox.Start(sandbox.Folder("Movies"));
                sandbox.Select(first);

                // PageDown plays and selects the next entry b; PageUp goes back to a.
                sandbox.Press(Keys.Enter, Keys.PageDown);
                Assert.Equal("b", Sandbox.Get<string>(Renderer(sandbox), "title"));
                Assert.Equal(second, ((IFileListItem)sandbox.List.SelectedItem).FullPath);
                sandbox.Press(Keys.PageUp);
                Assert.Equal("a", Sandbox.Get<string>(Renderer(sandbox), "title"));
                // The first entry is never reached by ChannelUp.
                sandbox.Press(Keys.PageUp);
                Assert.Equal("a", Sandbox.Get<string>(Renderer(sandbox), "title"));
            }
        }

        [Fact]
        public void MissingMovieShowsTheErrorBoxWithItsPath()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movie = sandbox.File("Movies/gone.mkv");
                sandbox.Start(sandbox.Folder("Movies"));
                sandbox.Select(movie);
                File.Delete(movie);
                string shown = null;
                // The Tick handler runs on this thread's message loop while Enter is handled, so
                // it can read the error box's message field and close it with OK; it returns early
                // until the box is visible.
                Timer closer = new Timer { Interval = 100 };
                closer.Tick += delegate
                {
                    RemoteMessageBox box = Application.OpenForms.OfType<RemoteMessageBox>().FirstOrDefault();
                    if (box == null || !box.Visible)
                        return;
                    shown = Sandbox.Get<string>(box, "message");
                    box.DialogResult = DialogResult.OK;
                };
                closer.Start();

                sandbox.Press(Keys.Enter);
                closer.Stop();
                // The message names the deleted path, and the panel stays on the list.
                Assert.Equal(string.Format("The file {0} does not exist.", movie), shown);
                Assert.Equal("FileList", sandbox.Panel);
            }
        }

        [Fact]
        public void ChaptersFileFillsTheBookmarksOnFirstPlayOnly()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movie = sandbox.File("Movies/film.mkv", 100000000);
                // Start 5 s and end 70.5 s; the saved bookmarks are 5000000 and 70000000, a
                // million units a second, with the end's half second not kept.
                string chapters = "<Chapters><Region><start comment=\"00:00:05\"/><end comment=\"00:01:10.5\"/></Region></Chapters>";
                File.WriteAllText(movie + ".chapters.xml", chapters);
                sandbox.Start(sandbox.Folder("Movies"));
                sandbox.Select(movie);

                sandbox.Press(Keys.Enter, Keys.S);
                Assert.Equal(new long[] { 5000000, 70000000 }, new MovieConfig(movie).Tracks[0].BookMarkList);
                // Changing the chapters file after the first play leaves the saved bookmarks as
                // they were.
                File.WriteAllText(movie + ".chapters.xml", chapters.Replace("00:00:05", "00:00:06"));
                sandbox.Press(Keys.Enter, Keys.S);
                Assert.Equal(new long[] { 5000000, 70000000 }, new MovieConfig(movie).Tracks[0].BookMarkList);
            }
        }

        [Fact]
        public void SubtitlesOfTheTrackAreReadInTheCodePageAndShownAtTheirTime()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movie = sandbox.File("Movies/film.mkv", 100000000);
                // The subtitle file is written in the same global code page that is set here for
                // reading it.
                GlobalConfig.SubtitleConfig.CodePage = 28591;
                File.WriteAllText(movie + ".srt", "1\n00:00:01,000 --> 00:00:02,000\nplain\n", Encoding.ASCII);
                // The .srt file holds one cue at 1–2 s; the .1.srt file holds two cues with CRLF
                // line ends.
                File.WriteAllText(movie + ".1.srt", "1\r\n00:00:01,500 --> 00:00:04,250\r\nCaf\u00e9\r\nsecond line\r\n\r\n2\r\n00:01:00,000 --> 00:01:02,000\r\nlater\r\n", Encoding.GetEncoding(28591));
                sandbox.Start(sandbox.Folder("Movies"));
                sandbox.Select(movie);

                sandbox.Press(Keys.Enter);
                SubTextRenderer subtitles = Subtitles(sandbox);
                // At 1.4 s the .srt cue would show plain, so only .1.srt is read; its two text
                // lines are joined with \n without the CRs, and at 62 s, the second cue's end,
                // nothing shows, so a cue's end is exclusive.
                Assert.Null(subtitles.TextAt(TimeSpan.FromSeconds(1.4)));
                Assert.Equal("Caf\u00e9\nsecond line", subtitles.TextAt(TimeSpan.FromSeconds(4.2)));
                Assert.Equal("later", subtitles.TextAt(TimeSpan.FromSeconds(61)));
                Assert.Null(subtitles.TextAt(TimeSpan.FromSeconds(62)));

                // An emptied .1.srt gives no subtitle renderer on the next play, and the .srt file
                // is not used in its place.
                File.WriteAllText(movie + ".1.srt", "");
                sandbox.Press(Keys.S, Keys.Enter);
                Assert.Null(Subtitles(sandbox));
            }
        }

        [Fact]
        public void PlayerReturnsToTheListWhenThePlayingTimeRunsOut()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // A 300000-byte file, against 100000000 elsewhere; Pump waits until the panel is
                // the list again.
                string movie = sandbox.File("Movies/short.mkv", 300000);
                sandbox.Start(sandbox.Folder("Movies"));
                sandbox.Select(movie);

                sandbox.Press(Keys.Enter);
                Assert.Equal("Player", sandbox.Panel);
                sandbox.Pump(() => sandbox.Panel == "FileList");
                Assert.Equal("FileList", sandbox.Panel);
                Assert.False(Renderer(sandbox).IsPlaying);
            }
        }

        [Fact]
        public void StartingWithAMovieFilePlaysItAtOnce()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movie = sandbox.File("Movies/film.mkv", 100000000);
                PlayerWindow window = sandbox.Start(movie);
                Assert.Equal("Player", sandbox.Panel);
                Assert.Equal("film", Sandbox.Get<string>(Renderer(sandbox), "title"));

                // Escape either closes or hides the window; the test accepts both.
                sandbox.Press(Keys.Escape);
                Assert.True(window.IsDisposed || !window.Visible);
            }
        }
    }
}
