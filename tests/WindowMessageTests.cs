/*
 * Sends window messages to a started PlayerWindow through the sandbox, then checks the panel or
 * the renderer. Application commands, a hand-built raw input block and system commands each go
 * straight into WndProc, and the returned Result is checked where it matters.
 */
using System;
using System.Runtime.InteropServices;
using CmPlayerTenFoot;
using RendererCrm;
using Xunit;

namespace Tests
{
    public class WindowMessageTests
    {
        private const int WM_SYSCOMMAND = 274;
        private const int WM_APPCOMMAND = 793;
        private const int WM_INPUT = 255;

        [Fact]
        public void MediaCommandsReachThePanelAsRemoteKeys()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movie = sandbox.File("Movies/film.mkv", 100000000);
                PlayerWindow window = sandbox.Start(movie);
                PlayerRenderer renderer = sandbox.Get<PlayerRenderer>("renderer");

                // The command code sits in the upper 16 bits of lParam, where WM_APPCOMMAND
                // carries it; a Result of 1 marks the message as handled.
                Assert.Equal(new IntPtr(1), sandbox.Send(WM_APPCOMMAND, 0, new IntPtr(14 << 16)).Result);
                Assert.True(renderer.IsPaused);
                sandbox.Send(WM_APPCOMMAND, 0, new IntPtr(13 << 16));
                Assert.Equal("FileList", sandbox.Panel);
                sandbox.Send(WM_APPCOMMAND, 0, new IntPtr(1 << 16));
                // After the third command, the list's first entry is the sandbox root folder
                // itself.
                Assert.Equal(sandbox.Root, ((IFileListItem)sandbox.List.Items[0]).FullPath);
            }
        }

        [Theory]
        [InlineData(0x09, 0x02, "GlobalConfig")]
        [InlineData(0x0A, 0x02, "FileList")]
        public void RemoteReportWithCode521OpensTheGlobalSettings(byte low, byte high, string panel)
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Start();
                int header = Marshal.SizeOf(typeof(RemoteWidgets.NativeRawInput.RAWINPUTHEADER));
                int size = header + 8 + 3;
                IntPtr block = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.Copy(new byte[size], 0, block, size);
                    // The zeroed block holds the header's type and total size, then the report
                    // size (3), the report count (1) and the three report bytes.
                    Marshal.WriteInt32(block, 0, 2);
                    Marshal.WriteInt32(block, 4, size);
                    Marshal.WriteInt32(block, header, 3);
                    Marshal.WriteInt32(block, header + 4, 1);
                    // The last two bytes, read little-endian, give the code: 0x09, 0x02 is 0x0209,
                    // or 521, which opens the global settings, while 0x020A, or 522, leaves the
                    // file list.
                    Marshal.Copy(new byte[] { 1, low, high }, 0, block + header + 8, 3);
                    sandbox.Send(WM_INPUT, 0, block);
                }
                finally
                {
                    Marshal.FreeHGlobal(block);
                }
                Assert.Equal(panel, sandbox.Panel);
            }
        }

        [Fact]
        public void ScreensaverIsKeptAwayWhileATrackPlaysAndCloseStopsThePlayer()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string movie = sandbox.File("Movies/film.mkv", 100000000);
                PlayerWindow window = sandbox.Start(movie);
                PlayerRenderer renderer = sandbox.Get<PlayerRenderer>("renderer");

                // Both system commands come back with a zero Result while the movie keeps playing;
                // the close command afterwards stops the renderer.
                Assert.Equal(IntPtr.Zero, sandbox.Send(WM_SYSCOMMAND, 61760 + 2, new IntPtr(1)).Result);
                Assert.Equal(IntPtr.Zero, sandbox.Send(WM_SYSCOMMAND, 61808, new IntPtr(2)).Result);
                Assert.True(renderer.IsPlaying);
                sandbox.Send(WM_SYSCOMMAND, 61536, IntPtr.Zero);
                Assert.False(renderer.IsPlaying);
            }
        }
    }
}
