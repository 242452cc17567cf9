// Replacement for the maker's MPEG-2 library (Mpeg2Codecs): the program numbers of a transport
// stream, read from its program association table (PAT).
using System.Collections.Generic;
using InterfacesCrm;

namespace Mpeg2Codecs
{
    public class TsProgramFinder
    {
        private const int PacketSize = 188;
        private const byte SyncByte = 0x47;

        /// <summary>
        /// Reads packets until the first PAT section; a stream without one has no programs.
        /// </summary>
        public TsProgramFinder(ISource source)
        {
            ProgramList = new List<int>();
            byte[] packet = new byte[PacketSize];
            while (ReadPacket(source, packet))
            {
                int pid = ((packet[1] & 0x1F) << 8) | packet[2];
                bool unitStart = (packet[1] & 0x40) != 0;
                if (packet[0] != SyncByte || pid != 0 || !unitStart)
                    continue;
                int payload = 4;
                if ((packet[3] & 0x20) != 0)
                    payload += 1 + packet[4]; // adaptation field
                int section = payload + 1 + packet[payload]; // pointer field
                if (section + 8 > PacketSize || packet[section] != 0)
                    continue;
                int sectionLength = ((packet[section + 1] & 0x0F) << 8) | packet[section + 2];
                int end = System.Math.Min(section + 3 + sectionLength - 4, PacketSize);
                for (int entry = section + 8; entry + 4 <= end; entry += 4)
                {
                    int program = (packet[entry] << 8) | packet[entry + 1];
                    if (program != 0)
                        ProgramList.Add(program);
                }
                return;
            }
        }

        public List<int> ProgramList { get; private set; }

        private static bool ReadPacket(ISource source, byte[] packet)
        {
            int read = 0;
            while (read < PacketSize)
            {
                int count = source.Read(packet, read, PacketSize - read);
                if (count == 0)
                    return false;
                read += count;
            }
            return true;
        }
    }
}
