// Replacement for the maker's sources library (SourcesCrm): the subtitles of an .srt file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SourcesCrm
{
    public class Subtitle
    {
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
        public string Text { get; set; }
    }

    public class SrtFileSource
    {
        private static readonly Regex timeLine = new Regex(@"^\s*(\d+:\d+:\d+[,.]\d+)\s*-->\s*(\d+:\d+:\d+[,.]\d+)");

        /// <summary>
        /// Reads numbered blocks of a time line "hh:mm:ss,mmm --> hh:mm:ss,mmm" and text lines,
        /// separated by blank lines.
        /// </summary>
        public SrtFileSource(string path, Encoding encoding)
        {
            Subtitles = new List<Subtitle>();
            Subtitle current = null;
            foreach (string line in File.ReadAllLines(path, encoding))
            {
                Match match = timeLine.Match(line);
                if (match.Success)
                {
                    current = new Subtitle { Start = ParseTime(match.Groups[1].Value), End = ParseTime(match.Groups[2].Value) };
                    Subtitles.Add(current);
                }
                else if (line.Trim().Length == 0)
                {
                    current = null;
                }
                else if (current != null)
                {
                    current.Text = current.Text == null ? line : current.Text + "\n" + line;
                }
            }
        }

        public List<Subtitle> Subtitles { get; private set; }

        private static TimeSpan ParseTime(string time)
        {
            string[] parts = time.Split(':', ',', '.');
            return new TimeSpan(0, int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3].PadRight(3, '0').Substring(0, 3)));
        }
    }
}
