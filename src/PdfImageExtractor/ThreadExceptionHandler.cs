using System.Threading;

namespace PdfImageExtractor
{
    /// <summary>
    /// Receives exceptions that nothing caught on the UI thread.
    /// </summary>
    internal class ThreadExceptionHandler
    {
        #region Event Handlers

        /// <summary>
        /// Hands the exception to <see cref="AppExceptionHandler"/>.
        /// </summary>
        public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            AppExceptionHandler.HandleException(e.Exception);
        }

        #endregion
    }
}
