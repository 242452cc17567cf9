// Replacement for the maker's DVD library (DvdNavigatorCrm): the audio and subpicture stream
// attributes of a title set, and the names of their language codes.
using System.Globalization;
using System.Text;

namespace DvdNavigatorCrm
{
    public enum AudioCodingMode { AC3 = 0, MPEG1 = 2, MPEG2 = 3, LPCM = 4, DTS = 6 }

    public enum AudioCodeExtension { NotDefined, Normal, VisuallyImpaired, DirectorsComments, AlternateDirectorsComments }

    public enum SubpictureFormat { RLE = 0 }

    public enum SubpictureCodeExtension
    {
        NotSpecified = 0, Normal = 1, ForVisuallyImpaired = 2, Children = 3, NormalCaptions = 5,
        BigCaptions = 6, ChildrensCaptions = 7, Forced = 9, DirectorsComments = 13,
        BigDirectorsComments = 14, ChildrensDirectorsComments = 15
    }

    public class AudioAttributes
    {
        internal AudioAttributes(byte[] ifo, int offset)
        {
            CodingMode = (AudioCodingMode)(ifo[offset] >> 5);
            Language = ((ifo[offset] >> 2) & 0x03) == 1 ? Encoding.ASCII.GetString(ifo, offset + 2, 2) : string.Empty;
            Channels = (ifo[offset + 1] & 0x07) + 1;
            CodeExtension = (AudioCodeExtension)ifo[offset + 5];
        }

        public AudioCodingMode CodingMode { get; private set; }

        /// <summary>The two-letter code, e.g. "en"; empty when none is given.</summary>
        public string Language { get; private set; }

        public int Channels { get; private set; }

        public AudioCodeExtension CodeExtension { get; private set; }

        /// <summary>The stream id of stream 0 in this coding.</summary>
        internal int StreamBase
        {
            get
            {
                switch (CodingMode)
                {
                    case AudioCodingMode.AC3: return 0x80;
                    case AudioCodingMode.DTS: return 0x88;
                    case AudioCodingMode.LPCM: return 0xA0;
                    default: return 0xC0;
                }
            }
        }
    }

    public class SubpictureAttributes
    {
        internal SubpictureAttributes(byte[] ifo, int offset)
        {
            SubpictureFormat = (SubpictureFormat)(ifo[offset] >> 5);
            Language = (ifo[offset] & 0x03) == 1 ? Encoding.ASCII.GetString(ifo, offset + 2, 2) : string.Empty;
            CodeExtension = (SubpictureCodeExtension)ifo[offset + 5];
        }

        public SubpictureFormat SubpictureFormat { get; private set; }

        public string Language { get; private set; }

        public SubpictureCodeExtension CodeExtension { get; private set; }
    }

    public static class DvdLanguageCodes
    {
        /// <summary>The English name of the language, or the code itself when it is unknown.</summary>
        public static string GetLanguageText(string code)
        {
            try
            {
                return code.Length == 0 ? code : CultureInfo.GetCultureInfo(code).EnglishName;
            }
            catch (CultureNotFoundException)
            {
                return code;
            }
        }
    }
}
