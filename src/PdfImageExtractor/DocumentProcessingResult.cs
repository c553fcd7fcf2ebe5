namespace PdfImageExtractor
{
    /// <summary>
    /// Outcome of extracting the images of one document.
    /// </summary>
    internal enum DocumentProcessingStatus
    {
        NotStarted,
        Success,
        Failed,
        FailedPasswordProtected,
        Cancelled
    }

    /// <summary>
    /// What happened to one document: its image folder, how many images were written, and any
    /// error.
    /// </summary>
    internal class DocumentProcessingResult
    {
        #region Properties

        public string FilePath { get; set; }

        public string ImagePath { get; set; }

        public int ImageCount { get; set; }

        public DocumentProcessingStatus Result { get; set; }

        public string ErrorMessage { get; set; }

        #endregion
    }
}
