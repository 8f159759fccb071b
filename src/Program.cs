using System;
using System.Windows.Forms;

namespace MedinetManager
{
    static class Program
    {
        /// <summary>
        /// Windows Forms common dialogs, such as the folder browser, need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new frmBackup());
        }
    }
}
