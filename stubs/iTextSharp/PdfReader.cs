// Stand-in for iText 5's PdfReader (iTextSharp.text.pdf), which no registry here serves. Only the
// members that ImageExtractor calls; the reading is done by PdfPig.
using System;
using iTextSharp.text.exceptions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;

namespace iTextSharp.text.pdf
{
    /// <summary>
    /// Opens a PDF file and gives access to its pages.
    /// </summary>
    public class PdfReader : IDisposable
    {
        /// <summary>
        /// Opens the file. A file that needs a password throws <see cref="BadPasswordException"/>;
        /// any other error (for example, a file that is not a PDF) propagates as it is.
        /// </summary>
        public PdfReader(string filename)
        {
            try
            {
                Document = PdfDocument.Open(filename);
            }
            catch (PdfDocumentEncryptedException ex)
            {
                throw new BadPasswordException(ex.Message);
            }
        }

        /// <summary>
        /// The document that PdfPig opened.
        /// </summary>
        internal PdfDocument Document { get; private set; }

        /// <summary>
        /// Gets the number of pages in the document.
        /// </summary>
        public int NumberOfPages
        {
            get { return Document.NumberOfPages; }
        }

        /// <summary>
        /// Returns true when the document is encrypted.
        /// </summary>
        public bool IsEncrypted()
        {
            return Document.IsEncrypted;
        }

        /// <summary>
        /// Closes the document.
        /// </summary>
        public void Dispose()
        {
            Document.Dispose();
        }
    }
}
