using System;

namespace JaldeNia.UI
{
    /// <summary>
    /// Lets a subscriber say whether files in the subfolders of a chosen folder are added too.
    /// </summary>
    public class ProcessSubfoldersEventArgs : EventArgs
    {
        #region Properties

        public bool ProcessSubfolders { get; set; }

        #endregion
    }
}
