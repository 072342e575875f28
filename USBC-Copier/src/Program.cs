using System;
using System.Windows.Forms;

namespace USBClipboard
{
    static class Program
    {
        /// <summary>
        /// The start of USBC-Copier: the tray program that copies the clipboard between the PCs
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The window opens only when this call, given the window caption, returns true.
            if (Misc.AskAndTerminateCopierProcess(Strings.WindowCaption))
            {
                Application.Run(new MainForm());
            }
        }
    }
}
