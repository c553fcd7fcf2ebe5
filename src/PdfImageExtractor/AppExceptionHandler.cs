using System;
using System.Windows.Forms;
using JaldeNia.Logging;

namespace PdfImageExtractor
{
    /// <summary>
    /// Handles exceptions that reach the program's event handlers.
    /// </summary>
    internal static class AppExceptionHandler
    {
        #region Public static methods

        /// <summary>
        /// Writes the exception to the log and shows its message to the user.
        /// </summary>
        public static void HandleException(Exception exception)
        {
            LogWriter.Instance.WriteToLog(exception.ToString(), LogLevel.Error);
            MessageBox.Show(exception.Message, Properties.Resources.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion
    }
}
