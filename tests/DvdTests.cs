/*
 * Checks how the file list turns a DVD folder into tracks, using IFO files made by IfoWriter:
 * which titles are listed and in what order, which audio and subtitle streams are chosen, and how
 * angle blocks shape a track's length and bookmarks. Scans run through the list's Enter and rescan
 * keys or, in Scan, through a direct FileListBox.GetDvdTracks call. Results are read back through
 * new MovieConfig objects, so they come from the saved config.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CmPlayerTenFoot;
using PreferencesCrm;
using Xunit;

namespace Tests
{
    public class DvdTests
    {
        private static DvdTrackItem[] Tracks(Sandbox sandbox)
        {
            // The cast requires every item after the first to be a DvdTrackItem.
            return sandbox.List.Items.Skip(1).Cast<DvdTrackItem>().ToArray();
        }

        [Fact]
        public void EnterScansTheDvdListsTheMainTrackFirstAndBackReturnsToTheFolder()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string dvd = sandbox.Folder("Movies/Film");
                // Titles of 600, 3600, 5 and 900 seconds: the 5-second title gets no track, the
                // other three take indices 0, 1 and 2, and the longest (index 1) is listed first
                // as the main track, named Track 2 after its index plus one; index 2, the
                // 900-second title, is Track 3 (15:00).
                string ifo = new IfoWriter().Audio("en").Title(600).Title(3600).Title(5).Title(900).Write(dvd);
                sandbox.Start(sandbox.Folder("Movies"));

                sandbox.Select(dvd);
                sandbox.Press(Keys.Enter);
                Assert.Equal(new[] { 1, 0, 2 }, Tracks(sandbox).Select(track => track.TrackIndex));
                Assert.True(Tracks(sandbox)[0].IsMainTrack);
                Assert.Equal("Main Track - Film - Track 2 (1:00:00)", Tracks(sandbox)[0].FullPath);
                Assert.Equal("Film - Track 3 (15:00)", Tracks(sandbox)[2].FullPath);
                Assert.Equal(3, new MovieConfig(dvd).Tracks.Count);

                // Back goes to the containing folder and reselects the DVD, whose text now starts
                // with DVD, unlike the * the unscanned DVD shows in the browse test.
                sandbox.Press(Keys.Back);
                Assert.Equal(dvd, ((IFileListItem)sandbox.List.SelectedItem).FullPath);
                Assert.StartsWith("DVD", Sandbox.Get<string>(sandbox.List.SelectedItem, "text"));

                // The saved tracks are listed without reading the disc again.
                File.Delete(ifo);
                sandbox.Press(Keys.Enter);
                Assert.Equal(3, Tracks(sandbox).Length);
            }
        }

        [Fact]
        public void RescanReadsTheDvdAgain()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string dvd = sandbox.Folder("Movies/Film");
                new IfoWriter().Title(600).Write(dvd);
                sandbox.Start(sandbox.Folder("Movies"));
                sandbox.Select(dvd);
                sandbox.Press(Keys.Enter, Keys.Back);

                // With a second title written, the row's second action (Right, Enter) scans again,
                // and the saved config goes from the first scan's 1 track to 2.
                new IfoWriter().Title(600).Title(700).Write(dvd);
                sandbox.Press(Keys.Right, Keys.Enter);
                Assert.Equal(2, new MovieConfig(dvd).Tracks.Count);
            }
        }

        [Fact]
        public void StartingWithADvdFolderShowsItsEpisodes()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string dvd = sandbox.Folder("Series");
                // Titles of 1500, 1400, 700 and 1450 seconds: the three close lengths at indices
                // 0, 1 and 3 are episodes listed first in index order, the 700-second title comes
                // last and is no episode, and no track is marked main.
                new IfoWriter().Title(1500).Title(1400).Title(700).Title(1450).Write(dvd);
                sandbox.Start(dvd);

                Assert.Equal(new[] { 0, 1, 3, 2 }, Tracks(sandbox).Select(track => track.TrackIndex));
                Assert.Equal(new[] { true, true, true, false }, Tracks(sandbox).Select(track => track.IsEpisodeTrack));
                Assert.DoesNotContain(Tracks(sandbox), track => track.IsMainTrack);
            }
        }

        private static TrackConfig Scan(Sandbox sandbox, IfoWriter ifo)
        {
            // A new folder on each call keeps the tracks saved by an earlier scan from being
            // listed again, which the first test shows happens for a folder already scanned.
            string dvd = sandbox.Folder("Dvd" + System.Guid.NewGuid().ToString("N"));
            ifo.Write(dvd);
            MovieConfig movie = new MovieConfig(dvd);
            // The scan is called with a null sender; the new MovieConfig afterwards reads the
            // tracks the scan saved.
            FileListBox.GetDvdTracks(null, new MovieConfigArgs(movie));
            return new MovieConfig(dvd).Tracks[0];
        }

        [Fact]
        public void AudioInTheDefaultLanguageIsChosenElseItsSubtitles()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // Streams 0x80 German, 0x81 English commentary (extension 3) and 0x82 English with
                // 6 channels: the English stream that is no commentary is chosen, and with
                // matching audio the subtitles stay off at -666.
                TrackConfig english = Scan(sandbox, new IfoWriter().Audio("de").Audio("en", extension: 3).Audio("en", channels: 6)
                    .Subpicture("en").Title(600));
                Assert.Equal(0x82, english.AudioTrack);
                Assert.Equal(-666, english.SubTitleTrack);
                Assert.Equal("x82 AC3 English 6ch", english.AudioTrackNames[3]);
                // The id lists start with -666, so name index 3 belongs to stream 0x82.
                Assert.Equal(new[] { -666, 0x80, 0x81, 0x82 }, english.AudioTrackIds);

                // With no English audio, the chosen audio is the DTS stream with id 0x88, and
                // English subtitles are turned on, the normal 0x21 before the large-character
                // 0x20.
                TrackConfig foreign = Scan(sandbox, new IfoWriter().Audio("de", coding: 6).Audio("fr")
                    .Subpicture("en", extension: 2).Subpicture("en").Subpicture("de").Title(600));
                Assert.Equal(0x88, foreign.AudioTrack);
                Assert.Equal(0x21, foreign.SubTitleTrack);
                Assert.Equal(new[] { -666, 0x20, 0x21, 0x22 }, foreign.SubtitleTrackIds);
            }
        }

        [Fact]
        public void OnlyCellsOutsideAngleBlocksAndOfAngleOneCountInLengthAndBookmarks()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // Cells 0–100 normal, 100–150 first of an angle block, 150–180 its last, 180–280
                // normal, giving two angles. Angle 1 counts 100 + 50 + 100 = 250 sectors of 2048
                // bytes and skips the 30 of angle 2. Bookmarks sit at each counted cell's start
                // after the first, in counted bytes, so the last is at 150 sectors though that
                // cell starts at disc sector 180.
                TrackConfig track = Scan(sandbox, new IfoWriter().Title(600,
                    new long[] { 0, 0, 0, 100 }, new long[] { 1, 1, 100, 150 }, new long[] { 3, 1, 150, 180 }, new long[] { 0, 0, 180, 280 }));
                Assert.Equal(2, track.AngleCount);
                Assert.Equal(1, track.Angle);
                Assert.Equal(250 * 2048, track.Length);
                Assert.Equal(new long[] { 100 * 2048, 150 * 2048 }, track.BookMarkList);
            }
        }
    }
}
