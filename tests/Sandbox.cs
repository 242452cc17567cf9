/*
 * Gives each test its own temporary folder with the settings folder pointed into it, then builds
 * and shows a PlayerWindow and drives it from outside. Keys and window messages go through the
 * window's non-public ProcessDialogKey and WndProc by reflection, and private fields are read the
 * same way. The message loop is pumped after each input so queued work settles before assertions.
 * Dispose closes the window and deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CmPlayerTenFoot;
using PreferencesCrm;
using RemoteWidgets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A temporary folder for a test's files and settings (the settings folder is pointed at it),
    /// and the program's window as Program creates it, driven through its own key handling.
    /// </summary>
    public class Sandbox : IDisposable
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        public Sandbox()
        {
            // The N format gives 32 hex digits without hyphens, so concurrent or leftover
            // sandboxes do not share a folder.
            Root = Path.Combine(Path.GetTempPath(), "cmplayer-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // Set before GlobalConfig.Load so the load sees the sandbox's config folder; the
            // variable is process-wide, which is why the assembly turns off parallel test runs.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            GlobalConfig.Load();
        }

        public string Root { get; private set; }

        public PlayerWindow Window { get; private set; }

        public string Folder(string relative)
        {
            return Directory.CreateDirectory(Path.Combine(Root, relative)).FullName;
        }

        /// <summary>A file of the given size, sparse so that a long movie costs nothing.</summary>
        public string File(string relative, long size = 1000)
        {
            string path = Path.Combine(Root, relative);
            // The parent folder is made first so nested relative paths work, and FileMode.Create
            // truncates a file that already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = new FileStream(path, FileMode.Create))
                stream.SetLength(size);
            return path;
        }

        public PlayerWindow Start(params string[] args)
        {
            Window = new PlayerWindow(args);
            Window.Show();
            Pump();
            return Window;
        }

        public FileListBox List { get { return Get<FileListBox>("fileListBox"); } }

        public string Panel { get { return Get<object>("currentPanel").ToString(); } }

        public T Get<T>(string field)
        {
            // GetField returns null when the window has no non-public instance field of that name,
            // which surfaces here as a NullReferenceException.
            return (T)typeof(PlayerWindow).GetField(field, Hidden).GetValue(Window);
        }

        public static T Get<T>(object owner, string field)
        {
            // Looks up the owner's runtime type, so private fields declared only on a base class
            // are not found.
            return (T)owner.GetType().GetField(field, Hidden).GetValue(owner);
        }

        /// <summary>Presses keys as the keyboard sends them to the window.</summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                typeof(PlayerWindow).GetMethod("ProcessDialogKey", Hidden).Invoke(Window, new object[] { key });
                Pump();
            }
        }

        public Message Send(int msg, long wParam, IntPtr lParam)
        {
            object[] args = { Message.Create(Window.Handle, msg, new IntPtr(wParam), lParam) };
            typeof(PlayerWindow).GetMethod("WndProc", Hidden).Invoke(Window, args);
            Pump();
            // Invoke writes the by-reference Message back into the array, so args[0] now carries
            // the Result that WndProc set.
            return (Message)args[0];
        }

        public int IndexOf(string fullPath)
        {
            for (int i = 0; i < List.Items.Count; i++)
            {
                if (((IFileListItem)List.Items[i]).FullPath == fullPath)
                    return i;
            }
            return -1;
        }

        public void Select(string fullPath)
        {
            List.SelectedIndex = IndexOf(fullPath);
        }

        /// <summary>Runs the window's message loop until the condition holds or 5 s pass.</summary>
        public void Pump(Func<bool> until = null)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            do
            {
                Application.DoEvents();
                // The do-while makes at least one pass even with no condition; on timeout it
                // simply returns, leaving the caller's assertion to report the failure.
                Thread.Sleep(20);
            }
            while (until != null && !until() && DateTime.Now < end);
        }

        public void Dispose()
        {
            if (Window != null && !Window.IsDisposed)
                Window.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
