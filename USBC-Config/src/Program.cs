using System;
using System.Windows.Forms;

namespace USBClipboard
{
    static class Program
    {
        /// <summary>
        /// The start of USBC-Config: the configuration wizard
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Both calls must come before the first window is created, so MainForm is built last.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
