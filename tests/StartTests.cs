/*
 * Starts the window with no arguments and checks the first screen: the file list panel is visible,
 * a GlobalConfigItem comes first and the window is borderless.
 */
using System.Windows.Forms;
using CmPlayerTenFoot;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheFileListWithGlobalConfigurationFirstAndEscapeCloses()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                PlayerWindow window = sandbox.Start();
                Assert.Equal("FileList", sandbox.Panel);
                Assert.True(sandbox.List.Visible);
                Assert.IsType<GlobalConfigItem>(sandbox.List.Items[0]);
                Assert.Equal(FormBorderStyle.None, window.FormBorderStyle);

                // The assertion accepts a hidden window as well as a disposed one.
                sandbox.Press(Keys.Escape);
                Assert.True(window.IsDisposed || !window.Visible);
            }
        }
    }
}
