// Replacement for the maker's DVD library (DvdNavigatorCrm): reads the titles of a DVD-Video
// title set from its VTS_xx_0.IFO file, by the public layout of DVD-Video (big-endian, 2048-byte
// sectors).
using System;
using System.Collections.Generic;
using System.IO;

namespace DvdNavigatorCrm
{
    public class DvdTitleSet : IDisposable
    {
        private const int SectorSize = 2048;
        private byte[] ifo;

        public DvdTitleSet(string ifoFileName)
        {
            IfoFileName = ifoFileName;
            ifo = File.ReadAllBytes(ifoFileName);
            Titles = new List<DvdTitle>();
            VideoTsFileOffset = -1;
        }

        internal string IfoFileName { get; private set; }

        public bool IsValidTitleSet
        {
            get { return ifo.Length >= 12 && System.Text.Encoding.ASCII.GetString(ifo, 0, 12) == "DVDVIDEO-VTS"; }
        }

        public List<DvdTitle> Titles { get; private set; }

        /// <summary>-1 until a source sets it.</summary>
        public long VideoTsFileOffset { get; set; }

        /// <summary>
        /// Reads the stream attributes of the title set, then each title of VTS_PTT_SRPT with the
        /// program chain of its first part from VTS_PGCI.
        /// </summary>
        public void Parse()
        {
            AudioAttributes[] audio = new AudioAttributes[Math.Min(Word(0x202), 8)];
            for (int i = 0; i < audio.Length; i++)
                audio[i] = new AudioAttributes(ifo, 0x204 + 8 * i);
            SubpictureAttributes[] subpictures = new SubpictureAttributes[Math.Min(Word(0x254), 32)];
            for (int i = 0; i < subpictures.Length; i++)
                subpictures[i] = new SubpictureAttributes(ifo, 0x256 + 6 * i);

            int partTable = (int)DoubleWord(0xC0) * SectorSize;
            int chainTable = (int)DoubleWord(0xC4) * SectorSize;
            Titles.Clear();
            int titleCount = Word(partTable);
            for (int title = 0; title < titleCount; title++)
            {
                int parts = partTable + (int)DoubleWord(partTable + 8 + 4 * title);
                int chainNumber = Word(parts);
                int chain = chainTable + (int)DoubleWord(chainTable + 8 + 8 * (chainNumber - 1) + 4);
                Titles.Add(ReadTitle(chain, audio, subpictures));
            }
        }

        private DvdTitle ReadTitle(int chain, AudioAttributes[] audio, SubpictureAttributes[] subpictures)
        {
            DvdTitle title = new DvdTitle();
            title.PlaybackTime = PlaybackTime(chain + 0x04);
            for (int i = 0; i < 8; i++)
            {
                int control = Word(chain + 0x0C + 2 * i);
                int stream = (control >> 8) & 0x07;
                if ((control & 0x8000) != 0 && stream < audio.Length)
                    title.AddAudioStream(audio[stream].StreamBase + stream, audio[stream]);
            }
            for (int i = 0; i < 32; i++)
            {
                int control = ifo[chain + 0x1C + 4 * i];
                int stream = control & 0x1F;
                if ((control & 0x80) != 0 && stream < subpictures.Length)
                    title.AddSubtitleStream(0x20 + stream, subpictures[stream]);
            }
            int cells = chain + Word(chain + 0xE8);
            int angle = 0;
            for (int i = 0; i < ifo[chain + 0x03]; i++)
            {
                int cell = cells + 24 * i;
                int blockMode = ifo[cell] >> 6;
                bool angleBlock = ((ifo[cell] >> 4) & 0x03) == 1;
                angle = !angleBlock ? 0 : blockMode == 1 ? 1 : angle + 1;
                title.AngleCount = Math.Max(title.AngleCount, angle);
                title.TitleCells.Add(new TitleCell(angle, new CellPlayback(DoubleWord(cell + 0x08), DoubleWord(cell + 0x14))));
            }
            return title;
        }

        /// <summary>
        /// BCD hours, minutes, seconds and frames; the top two bits of the frames give the rate.
        /// </summary>
        private float PlaybackTime(int offset)
        {
            int frames = Bcd(ifo[offset + 3] & 0x3F);
            float rate = (ifo[offset + 3] >> 6) == 3 ? 29.97f : 25f;
            return Bcd(ifo[offset]) * 3600 + Bcd(ifo[offset + 1]) * 60 + Bcd(ifo[offset + 2]) + frames / rate;
        }

        private static int Bcd(int value)
        {
            return (value >> 4) * 10 + (value & 0x0F);
        }

        private int Word(int offset)
        {
            return (ifo[offset] << 8) | ifo[offset + 1];
        }

        private long DoubleWord(int offset)
        {
            return ((long)Word(offset) << 16) | (long)Word(offset + 2);
        }

        public void Dispose()
        {
            ifo = null;
        }
    }

    public class DvdTitle
    {
        private List<int> audioStreams = new List<int>();
        private List<int> subtitleStreams = new List<int>();
        private Dictionary<int, AudioAttributes> audio = new Dictionary<int, AudioAttributes>();
        private Dictionary<int, SubpictureAttributes> subpictures = new Dictionary<int, SubpictureAttributes>();

        public DvdTitle()
        {
            TitleCells = new List<TitleCell>();
        }

        /// <summary>In seconds.</summary>
        public float PlaybackTime { get; internal set; }

        /// <summary>0 when the title has no angles.</summary>
        public int AngleCount { get; internal set; }

        public IList<int> AudioStreams { get { return audioStreams; } }

        public IList<int> SubtitleStreams { get { return subtitleStreams; } }

        public List<TitleCell> TitleCells { get; private set; }

        public AudioAttributes GetAudioStream(int streamId)
        {
            return audio[streamId];
        }

        public SubpictureAttributes GetSubtitleStream(int streamId)
        {
            return subpictures[streamId];
        }

        internal void AddAudioStream(int streamId, AudioAttributes attributes)
        {
            audioStreams.Add(streamId);
            audio[streamId] = attributes;
        }

        internal void AddSubtitleStream(int streamId, SubpictureAttributes attributes)
        {
            subtitleStreams.Add(streamId);
            subpictures[streamId] = attributes;
        }
    }

    public class TitleCell
    {
        public TitleCell(int cellAngle, CellPlayback cell)
        {
            CellAngle = cellAngle;
            Cell = cell;
        }

        /// <summary>1, 2, ... in the order of an angle block; 0 outside one.</summary>
        public int CellAngle { get; private set; }

        public CellPlayback Cell { get; private set; }
    }

    public class CellPlayback
    {
        public CellPlayback(long firstVobuStartSector, long lastVobuEndSector)
        {
            FirstVobuStartSector = firstVobuStartSector;
            LastVobuEndSector = lastVobuEndSector;
        }

        public long FirstVobuStartSector { get; private set; }

        public long LastVobuEndSector { get; private set; }
    }
}
