// Replacement for the maker's sources library (SourcesCrm): a movie file read as a source.
using System.IO;
using InterfacesCrm;

namespace SourcesCrm
{
    public class FileSource : ISource
    {
        private FileStream stream;

        public FileSource(string path)
        {
            stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
