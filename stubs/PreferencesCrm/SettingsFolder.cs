// Replacement for the maker's settings library (PreferencesCrm): every setting is kept as XML in
// one folder under the user's application-data folder.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace PreferencesCrm
{
    static class SettingsFolder
    {
        public static string FolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CmPlayerTenFoot"); }
        }

        /// <summary>
        /// Null when nothing has been saved under that name.
        /// </summary>
        public static T Read<T>(string fileName) where T : class
        {
            string path = Path.Combine(FolderPath, fileName);
            if (!File.Exists(path))
                return null;
            using (XmlReader reader = XmlReader.Create(path))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        public static void Write<T>(string fileName, T value)
        {
            string path = Path.Combine(FolderPath, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(typeof(T)).WriteObject(writer, value);
            }
        }
    }
}
