using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace JaldeNia.IO
{
    /// <summary>
    /// Helpers for finding files in folders.
    /// </summary>
    internal static class FileFolderHelpers
    {
        #region Public static methods

        /// <summary>
        /// Returns true when the folder has at least one subfolder.
        /// </summary>
        public static bool DirectoryHasSubfolders(string path)
        {
            return Directory.EnumerateDirectories(path).Any();
        }

        /// <summary>
        /// Turns masks such as "*.pdf; *.tiff" into case-insensitive regular expressions that
        /// match a whole file name.
        /// </summary>
        public static List<Regex> GetDocumentExtensionRegexMatchers(string masks)
        {
            return masks.Split(';')
                        .Select(mask => mask.Trim())
                        .Where(mask => mask.Length > 0)
                        .Select(mask => new Regex("^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                                                  RegexOptions.IgnoreCase))
                        .ToList();
        }

        /// <summary>
        /// Returns the files of the folder, and of its subfolders when asked, whose names match
        /// any of the matchers. A cancelled token throws OperationCanceledException.
        /// </summary>
        public static List<string> GetDirectoryFiles(string folder, bool includeSubfolders, List<Regex> matchers, CancellationToken cancellationToken)
        {
            var files = new List<string>();
            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var fileName = Path.GetFileName(file);
                if (matchers.Any(matcher => matcher.IsMatch(fileName)))
                    files.Add(file);
            }
            if (includeSubfolders)
            {
                foreach (var subfolder in Directory.GetDirectories(folder).OrderBy(d => d))
                {
                    files.AddRange(GetDirectoryFiles(subfolder, true, matchers, cancellationToken));
                }
            }
            return files;
        }

        #endregion
    }
}
