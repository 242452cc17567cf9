// Plain stand-in for the maker's playback engine (PlayerCrm), which is not rebuilt here: it only
// measures the source and says where its subtitle files may lie.
using System.Collections.Generic;
using System.IO;
using DvdNavigatorCrm;

namespace PlayerCrm
{
    public class SourceAnalyzer
    {
        private const int SectorSize = 2048;

        /// <summary>The files of a movie, of which the given program is played.</summary>
        public SourceAnalyzer(int program, string[] paths)
        {
            foreach (string path in paths)
                Length += new FileInfo(path).Length;
            SubtitleFileLocations = paths;
        }

        /// <summary>
        /// A DVD title: the cells outside angle blocks and those of the chosen angle.
        /// </summary>
        public SourceAnalyzer(DvdTitleSet titleSet, DvdTitle title, int angle, int bufferSize)
        {
            foreach (TitleCell cell in title.TitleCells)
            {
                if (cell.CellAngle == 0 || cell.CellAngle == angle)
                    Length += (cell.Cell.LastVobuEndSector - cell.Cell.FirstVobuStartSector) * SectorSize;
            }
            if (titleSet.VideoTsFileOffset == -1 && title.TitleCells.Count > 0)
                titleSet.VideoTsFileOffset = title.TitleCells[0].Cell.FirstVobuStartSector;
            string videoTs = Path.GetDirectoryName(Path.GetFullPath(titleSet.IfoFileName));
            SubtitleFileLocations = new string[] { Path.GetDirectoryName(videoTs) };
        }

        /// <summary>In bytes.</summary>
        internal long Length { get; private set; }

        public IList<string> SubtitleFileLocations { get; private set; }
    }
}
