// Replacement for the maker's interfaces library (InterfacesCrm): a source of movie bytes.
using System;

namespace InterfacesCrm
{
    public interface ISource : IDisposable
    {
        /// <summary>Reads up to count bytes; 0 at the end of the source.</summary>
        int Read(byte[] buffer, int offset, int count);
    }
}
