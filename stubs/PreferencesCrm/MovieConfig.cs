// Replacement for the maker's settings library (PreferencesCrm): the settings of one movie file
// or DVD folder, kept in movies/<hash of its path>.xml of the settings folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace PreferencesCrm
{
    [DataContract(Namespace = "")]
    public class MovieConfig
    {
        private string filePath;
        [DataMember] private List<TrackConfig> tracks = new List<TrackConfig>();
        [DataMember] private long videoTsSector = -1;

        /// <summary>
        /// Loads what was saved for the path, or starts with no tracks.
        /// </summary>
        public MovieConfig(string filePath)
        {
            this.filePath = filePath;
            MovieConfig saved = SettingsFolder.Read<MovieConfig>(StoreName);
            if (saved != null)
            {
                tracks = saved.tracks;
                videoTsSector = saved.videoTsSector;
            }
        }

        public static MovieConfig FromDvdPath(string dvdPath)
        {
            return new MovieConfig(dvdPath);
        }

        public string FilePath
        {
            get { return filePath; }
        }

        /// <summary>The folder or file name, which DVD track names start with.</summary>
        public string DvdTrackBaseName
        {
            get { return Path.GetFileName(TrimmedPath); }
        }

        public IList<TrackConfig> Tracks
        {
            get { return tracks; }
            set { tracks = new List<TrackConfig>(value); }
        }

        /// <summary>-1 while unknown.</summary>
        public long VideoTsSector
        {
            get { return videoTsSector; }
            set { videoTsSector = value; }
        }

        public void Save()
        {
            SettingsFolder.Write(StoreName, this);
        }

        /// <summary>
        /// "hh:mm:ss" in seconds; a fraction of a second is ignored.
        /// </summary>
        public static int ChaptersTimeToSeconds(string time)
        {
            int seconds = 0;
            foreach (string part in time.Split(':'))
                seconds = seconds * 60 + int.Parse(part.Split('.', ',')[0]);
            return seconds;
        }

        private string TrimmedPath
        {
            get
            {
                string fullPath = Path.GetFullPath(filePath);
                return fullPath.Length > 1 ? fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : fullPath;
            }
        }

        private string StoreName
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(TrimmedPath));
                    return Path.Combine("movies", BitConverter.ToString(hash).Replace("-", "") + ".xml");
                }
            }
        }
    }
}
