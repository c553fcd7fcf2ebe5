/*
 * Starts the Windows Forms application with the main dialog, after routing unhandled UI-thread
 * exceptions to a ThreadExceptionHandler.
 */
using System;
using System.Windows.Forms;

namespace PdfImageExtractor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var h = new ThreadExceptionHandler();
            // Hooked before Application.Run, so it covers the dialog from the start.
            Application.ThreadException += h.Application_ThreadException;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainDlg());
        }
    }
}
