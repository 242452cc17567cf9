// Stand-in for the Windows raw-input API (user32), which Mono lacks: registering always succeeds,
// and a raw-input handle is taken as the address of a RAWINPUT block in memory.
using System;
using System.Runtime.InteropServices;

namespace RemoteWidgets
{
    public static class NativeRawInput
    {
        public enum RawInputCommand
        {
            Input = 0x10000003,
            Header = 0x10000005,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RAWINPUTDEVICE
        {
            public ushort usUsagePage;
            public ushort usUsage;
            public uint dwFlags;
            public IntPtr hwndTarget;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RAWINPUTHEADER
        {
            public uint dwType;
            public uint dwSize;
            public IntPtr hDevice;
            public IntPtr wParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RAWHID
        {
            public int Size;
            public int Count;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RAWINPUT
        {
            public RAWINPUTHEADER header;
            public RAWHID HID;
        }

        public static bool RegisterRawInputDevices(RAWINPUTDEVICE[] devices, int count, int size)
        {
            return true;
        }

        /// <summary>
        /// With a zero data pointer only the size of the block (header.dwSize) is given back;
        /// otherwise size bytes are copied and their count returned.
        /// </summary>
        public static int GetRawInputData(IntPtr hRawInput, RawInputCommand command, IntPtr data, ref int size, int headerSize)
        {
            if (data == IntPtr.Zero)
            {
                size = command == RawInputCommand.Header ? headerSize : Marshal.ReadInt32(hRawInput, 4);
                return 0;
            }
            byte[] block = new byte[size];
            Marshal.Copy(hRawInput, block, 0, size);
            Marshal.Copy(block, 0, data, size);
            return size;
        }
    }
}
