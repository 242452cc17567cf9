/*
 * Event data holding one directory path, set once by the constructor and read through
 * DirectoryPath.
 */
using System;

namespace CmPlayerTenFoot
{
    public class DirectoryArgs : EventArgs
    {
        private string directoryPath;

        public DirectoryArgs(string directoryPath)
        {
            // Stored unchecked, so a null path passes through.
            this.directoryPath = directoryPath;
        }

        public string DirectoryPath
        {
            get
            {
                return(directoryPath);
            }
        }
    }
}
