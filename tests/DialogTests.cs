/*
 * Drives the settings dialogs with key presses and checks what they save: the global settings
 * opened from the first top-level entry, the track settings opened from a DVD track's row, and the
 * track settings opened with C during playback. Each test starts the window in a Sandbox, changes
 * rows with arrow keys, and leaves with Back. It then reads the values back through
 * GlobalConfig.Load or a new MovieConfig, so the assertions show the values reached storage and
 * not only the dialog.
 */
using System.Windows.Forms;
using CmPlayerTenFoot;
using PreferencesCrm;
using RendererCrm;
using Xunit;

namespace Tests
{
    public class DialogTests
    {
        [Fact]
        public void GlobalSettingsAreChangedSavedAndUsedByTheList()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                PlayerWindow window = sandbox.Start();
                // Start without a path shows the top level, where Enter on item 0 opens the global
                // settings; their first row shows 12, the file list row count before the change.
                sandbox.List.SelectedIndex = 0;
                sandbox.Press(Keys.Enter);
                Assert.Equal("GlobalConfig", sandbox.Panel);
                GlobalConfigDialog dialog = sandbox.Get<GlobalConfigDialog>("globalConfigDialog");
                Assert.Equal("12", ((SettingRow)dialog.Items[0]).ValueText);

                // Two Lefts on the first row take the row count from 12 to the asserted 10; the
                // later moves and changes give the asserted AutoShow false and code page 850, and
                // Back closes the dialog.
                sandbox.Press(Keys.Left, Keys.Left);
                sandbox.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Right);
                sandbox.Press(Keys.Down, Keys.Left);
                sandbox.Press(Keys.Back);
                Assert.Equal("FileList", sandbox.Panel);
                // Reloading from storage shows that Back saved the changes.
                GlobalConfig.Load();
                Assert.Equal(10, GlobalConfig.FileListRows);
                Assert.False(GlobalConfig.SubtitleConfig.AutoShow);
                Assert.Equal(850, GlobalConfig.SubtitleConfig.CodePage);
                // The list font follows the row count, one more than the rows: 10 rows give the
                // client height divided by 11.
                Assert.Equal(window.ClientSize.Height / 11, (int)sandbox.List.Font.Size);
            }
        }

        [Fact]
        public void TrackSettingsFromTheListChooseTheAudioStreamAndAreSaved()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string dvd = sandbox.Folder("Movies/Film");
                // Cells {1,1,0,10} and {3,1,10,20} open and close an angle block, so the title has
                // two angles and the angle row can go to 2.
                new IfoWriter().Audio("en").Audio("de").Subpicture("de").Title(600, new long[] { 1, 1, 0, 10 }, new long[] { 3, 1, 10, 20 }).Write(dvd);
                sandbox.Start(dvd);

                sandbox.Press(Keys.Right, Keys.Enter);
                Assert.Equal("Options", sandbox.Panel);
                TrackDialog dialog = sandbox.Get<TrackDialog>("trackDialog");
                // The four values shown are the first English AC3 stream 0x80 with 2 channels,
                // Disabled, angle 1 and crop 0.
                Assert.Equal(new[] { "x80 AC3 English 2ch", "Disabled", "1", "0" }, System.Linq.Enumerable.Select(dialog.Items, row => ((SettingRow)row).ValueText));

                // One change per row, moving down between them: audio to the second stream 0x81,
                // Disabled to the only subpicture 0x20, angle to 2 and crop to 2; Back saves and
                // returns to the list.
                sandbox.Press(Keys.Right, Keys.Down, Keys.Left, Keys.Down, Keys.Right, Keys.Down, Keys.Right, Keys.Back);
                Assert.Equal("FileList", sandbox.Panel);
                TrackConfig track = new MovieConfig(dvd).Tracks[0];
                Assert.Equal(0x81, track.AudioTrack);
                Assert.Equal(0x20, track.SubTitleTrack);
                Assert.Equal(2, track.Angle);
                Assert.Equal(2, track.CroppingTop);
            }
        }

        [Fact]
        public void TrackSettingsWhilePlayingPauseThePlayerAndReturnToIt()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movie = sandbox.File("Movies/film.mkv", 100000000);
                sandbox.Start(movie);
                PlayerRenderer renderer = sandbox.Get<PlayerRenderer>("renderer");

                // C opens the track options over the playing movie and pauses it; Back returns to
                // the player and resumes it.
                sandbox.Press(Keys.C);
                Assert.Equal("Options", sandbox.Panel);
                Assert.True(renderer.IsPaused);
                sandbox.Press(Keys.Right, Keys.Right, Keys.Back);
                Assert.Equal("Player", sandbox.Panel);
                Assert.False(renderer.IsPaused);
                // The two Right presses leave a saved top crop of 4.
                Assert.Equal(4, new MovieConfig(movie).Tracks[0].CroppingTop);
            }
        }
    }
}
