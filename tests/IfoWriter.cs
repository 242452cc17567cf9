/*
 * Builds a DVD IFO image in memory for the DVD tests. Audio, Subpicture and Title collect stream
 * attributes and titles and return the writer for chaining, and Write lays them out in big-endian
 * fields and saves the file. Stream settings apply to every title, and call order gives stream
 * numbers and title numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Writes a DVD title set's VTS_01_0.IFO by the public layout of DVD-Video: the header with the
    /// stream attributes, VTS_PTT_SRPT in sector 1 and VTS_PGCI with one chain a title in sector 2.
    /// Every chain has all the audio and subpicture streams.
    /// </summary>
    public class IfoWriter
    {
        private List<byte[]> audio = new List<byte[]>();
        private List<byte[]> subpictures = new List<byte[]>();
        private List<int> seconds = new List<int>();
        private List<long[][]> cells = new List<long[][]>();

        /// <summary>Coding 0 AC3, 6 DTS; extension 1 normal, 3 director's comments.</summary>
        public IfoWriter Audio(string language, int coding = 0, int extension = 1, int channels = 2)
        {
            byte[] code = Encoding.ASCII.GetBytes(language);
            // Byte 0 holds the coding in bits 7–5 and language type 1 (code present) in bits 3–2;
            // byte 1 holds channels minus one, so 6 channels give 5; the language must have at
            // least two ASCII letters, of which the first two are written, and the extension goes
            // in byte 5.
            audio.Add(new byte[] { (byte)(coding << 5 | 1 << 2), (byte)(channels - 1), code[0], code[1], 0, (byte)extension, 0, 0 });
            return this;
        }

        /// <summary>Extension 1 normal, 2 large characters.</summary>
        public IfoWriter Subpicture(string language, int extension = 1)
        {
            byte[] code = Encoding.ASCII.GetBytes(language);
            // Byte 0 value 1 marks a language code present; the code goes in bytes 2–3 and the
            // extension in byte 5.
            subpictures.Add(new byte[] { 1, 0, code[0], code[1], 0, (byte)extension });
            return this;
        }

        /// <summary>Each cell is { block mode, block type, first sector, last sector }.</summary>
        public IfoWriter Title(int playbackSeconds, params long[][] titleCells)
        {
            seconds.Add(playbackSeconds);
            // A title given no cells gets one normal cell over sectors 0 to 100.
            cells.Add(titleCells.Length == 0 ? new[] { new long[] { 0, 0, 0, 100 } } : titleCells);
            return this;
        }

        public string Write(string dvdFolder)
        {
            int titles = seconds.Count;
            // Three sectors of 2048 bytes for the header, the parts table and the start of the
            // chain table, plus the 0x400 bytes by which Write spaces the chains.
            byte[] ifo = new byte[3 * 2048 + 0x400 * titles];
            Encoding.ASCII.GetBytes("DVDVIDEO-VTS").CopyTo(ifo, 0);
            // Header fields at 0xC0 and 0xC4 give the sectors of the parts table (1) and the chain
            // table (2).
            Put(ifo, 0xC0, 1, 4);
            Put(ifo, 0xC4, 2, 4);
            // Audio count, then 8-byte entries from 0x204; subpicture count at 0x254, then 6-byte
            // entries from 0x256.
            Put(ifo, 0x202, audio.Count, 2);
            for (int i = 0; i < audio.Count; i++)
                audio[i].CopyTo(ifo, 0x204 + 8 * i);
            Put(ifo, 0x254, subpictures.Count, 2);
            for (int i = 0; i < subpictures.Count; i++)
                subpictures[i].CopyTo(ifo, 0x256 + 6 * i);
            Put(ifo, 2048, titles, 2);
            Put(ifo, 4096, titles, 2);
            for (int t = 0; t < titles; t++)
            {
                // Each title's single part entry (chain t+1, program 1) follows the table of
                // 4-byte offsets; with 2 titles the table spans 8–15 and the entries sit at 16 and
                // 20.
                int parts = 8 + 4 * titles + 4 * t;
                Put(ifo, 2048 + 8 + 4 * t, parts, 4);
                Put(ifo, 2048 + parts, t + 1, 2);
                Put(ifo, 2048 + parts + 2, 1, 2);
                // Chain offsets, relative to the chain table at 4096, skip its 8-byte header and
                // the 8-byte search pointers (the offset is in their last 4 bytes), then step by
                // 0x400: with 2 titles the chains start at 24 and 1048.
                int chainOffset = 8 + 8 * titles + 0x400 * t;
                Put(ifo, 4096 + 8 + 8 * t + 4, chainOffset, 4);
                int chain = 4096 + chainOffset;
                // One program and the cell count, then the playing time in BCD hours, minutes and
                // seconds (600 s gives 00, 10, 00), and a frame byte 0x40 that sets the 25 fps
                // rate bits with 0 frames.
                ifo[chain + 2] = 1;
                ifo[chain + 3] = (byte)cells[t].Length;
                int s = seconds[t];
                ifo[chain + 4] = Bcd(s / 3600);
                ifo[chain + 5] = Bcd(s / 60 % 60);
                ifo[chain + 6] = Bcd(s % 60);
                ifo[chain + 7] = 0x40;
                // Each audio control marks its stream available (bit 15) with the stream number in
                // the high byte; each subpicture control's first byte likewise sets bit 7 with the
                // stream number.
                for (int i = 0; i < audio.Count; i++)
                    Put(ifo, chain + 0x0C + 2 * i, 0x8000 | i << 8, 2);
                for (int i = 0; i < subpictures.Count; i++)
                    ifo[chain + 0x1C + 4 * i] = (byte)(0x80 | i);
                // The cell table starts at chain offset 0x100; each 24-byte cell holds the block
                // mode in bits 7–6 and the block type in bits 5–4 of byte 0, the first sector at
                // +0x08 and the last at +0x14.
                Put(ifo, chain + 0xE8, 0x100, 2);
                for (int c = 0; c < cells[t].Length; c++)
                {
                    int cell = chain + 0x100 + 24 * c;
                    ifo[cell] = (byte)(cells[t][c][0] << 6 | cells[t][c][1] << 4);
                    Put(ifo, cell + 0x08, cells[t][c][2], 4);
                    Put(ifo, cell + 0x14, cells[t][c][3], 4);
                }
            }
            string path = Path.Combine(dvdFolder, "VIDEO_TS", "VTS_01_0.IFO");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ifo);
            return path;
        }

        private static byte Bcd(int value)
        {
            // Two decimal digits as nibbles: 59 becomes 0x59; values above 99 do not fit.
            return (byte)(value / 10 << 4 | value % 10);
        }

        private static void Put(byte[] ifo, int offset, long value, int length)
        {
            // Big-endian: the highest of the length bytes goes first, and bits of value beyond
            // them are dropped.
            for (int i = 0; i < length; i++)
                ifo[offset + i] = (byte)(value >> 8 * (length - 1 - i));
        }
    }
}
