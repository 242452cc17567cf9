using System;
using System.Windows.Forms;

namespace CmPlayerTenFoot
{
    static class Program
    {
        /// <summary>
        /// The first argument, when given, is a movie file, a DVD folder or a folder to open.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new PlayerWindow(args));
        }
    }
}
