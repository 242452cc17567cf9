// Replacement for the maker's settings library (PreferencesCrm): the global settings, kept in
// global.xml of the settings folder.
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace PreferencesCrm
{
    [DataContract(Namespace = "")]
    public class SubtitleConfig
    {
        [DataMember] public bool AutoShow { get; set; } = true;
        [DataMember] public int CodePage { get; set; } = 65001;
        /// <summary>A trailing "+" means bold.</summary>
        [DataMember] public string FontFamily { get; set; } = "Arial+";
        [DataMember] public int HeightPercent { get; set; } = 6;
        [DataMember] public int SubtitleColor { get; set; } = Color.White.ToArgb();
        /// <summary>Distance of the text's foot from the bottom, in percent of the height.</summary>
        [DataMember] public int Position { get; set; } = 8;
    }

    public static class GlobalConfig
    {
        [DataContract(Name = "GlobalConfig", Namespace = "")]
        private class Settings
        {
            [DataMember] public List<string> TopDirectories = new List<string>();
            [DataMember] public string FileExtensions = "*.avi;*.mpg;*.mpeg;*.vob;*.ts;*.tp;*.mkv;*.mp4;*.wmv;*.AVI;*.MPG;*.MPEG;*.VOB;*.TS;*.TP;*.MKV;*.MP4;*.WMV";
            [DataMember] public int FileListRows = 12;
            [DataMember] public int PaddingLeft, PaddingTop, PaddingRight, PaddingBottom, TvCropTop;
            [DataMember] public int DvdBufferSize = 1024;
            [DataMember] public SubtitleConfig SubtitleConfig = new SubtitleConfig();
        }

        private const string FileName = "global.xml";
        private static Settings settings;

        static GlobalConfig()
        {
            Load();
        }

        /// <summary>
        /// Reads the saved settings, or the defaults when none are saved.
        /// </summary>
        public static void Load()
        {
            settings = SettingsFolder.Read<Settings>(FileName) ?? new Settings();
        }

        public static void Save()
        {
            SettingsFolder.Write(FileName, settings);
        }

        public static string[] TopDirectories { get { return settings.TopDirectories.ToArray(); } }

        public static void AddTopDirectory(string path)
        {
            settings.TopDirectories.Add(path);
            Save();
        }

        public static void RemoveTopDirectory(string path)
        {
            settings.TopDirectories.RemoveAll(p => p.ToUpperInvariant() == path.ToUpperInvariant());
            Save();
        }

        /// <summary>";"-separated file patterns of the movie files listed.</summary>
        public static string FileExtensions { get => settings.FileExtensions; set => settings.FileExtensions = value; }
        public static int FileListRows { get => settings.FileListRows; set => settings.FileListRows = value; }
        public static int PaddingLeft { get => settings.PaddingLeft; set => settings.PaddingLeft = value; }
        public static int PaddingTop { get => settings.PaddingTop; set => settings.PaddingTop = value; }
        public static int PaddingRight { get => settings.PaddingRight; set => settings.PaddingRight = value; }
        public static int PaddingBottom { get => settings.PaddingBottom; set => settings.PaddingBottom = value; }
        public static int TvCropTop { get => settings.TvCropTop; set => settings.TvCropTop = value; }
        public static int DvdBufferSize { get => settings.DvdBufferSize; set => settings.DvdBufferSize = value; }
        public static SubtitleConfig SubtitleConfig { get { return settings.SubtitleConfig; } }
    }
}
