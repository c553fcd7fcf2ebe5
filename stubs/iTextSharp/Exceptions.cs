// Stand-in for the iText 5 exceptions (iTextSharp.text.exceptions) that ImageExtractor catches.
using System;

namespace iTextSharp.text.exceptions
{
    /// <summary>
    /// Thrown when a document cannot be opened without a password.
    /// </summary>
    public class BadPasswordException : Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public BadPasswordException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when a document holds content that cannot be read, such as an image in an
    /// unsupported format.
    /// </summary>
    public class UnsupportedPdfException : Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public UnsupportedPdfException(string message) : base(message)
        {
        }
    }
}
