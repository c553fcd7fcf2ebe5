using System;
using System.IO;

namespace PdfImageExtractor
{
    /// <summary>
    /// Helpers for the program's own files.
    /// </summary>
    internal static class AppHelpers
    {
        #region Public static methods

        /// <summary>
        /// Returns the path of a file in <paramref name="folder"/> under the program's folder in
        /// the user's local application data folder, creating the folder.
        /// </summary>
        public static string GetUserFilePath(string folder, string fileName)
        {
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                             typeof(AppHelpers).Assembly.GetName().Name, folder);
            Directory.CreateDirectory(folderPath);
            return Path.Combine(folderPath, fileName);
        }

        #endregion
    }
}
