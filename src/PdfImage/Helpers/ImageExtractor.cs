/*
 * Saves each image found in a PDF as a separate file and reports the outcome as a
 * DocumentProcessingResult. ExtractImagesFromFile opens the file, builds one listener and has the
 * iText content parser walk every page, setting the listener's current page before each one so
 * RenderImage can name files by page. RenderImage writes each image's bytes and counts it, and
 * that count goes into the success result. Encrypted files, wrong passwords and unsupported
 * content become failed results, and the reader is disposed on every path.
 */
using iTextSharp.text.exceptions;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using PdfImageExtractor.Properties;
using System;
using System.IO;

namespace PdfImage.Helpers
{
    /// <summary>
    /// Handles iText events when an image is encountered while processing a PDF
    /// </summary>
    class ImageExtractor : IRenderListener
    {
        int _imageCount;
        readonly string _outputFilePrefix;
        readonly string _outputFolder;
        readonly bool _overwriteExistingFiles;

        int _currentPage = 1;

        /// <summary>
        /// Private, so listeners are made only by ExtractImagesFromFile.
        /// </summary>
        ImageExtractor(string outputFilePrefix, string outputFolder, bool overwriteExistingFiles)
        {
            _outputFilePrefix = outputFilePrefix;
            _outputFolder = outputFolder;
            _overwriteExistingFiles = overwriteExistingFiles;
        }

        public static PdfImageExtractor.DocumentProcessingResult ExtractImagesFromFile(string pdfPath, string outputFilePrefix, string outputFolder, bool overwriteExistingFiles)
        {
            // Only a null prefix is replaced by the PDF's file name, and an empty one is kept. A
            // null or empty folder becomes the PDF's own directory.
            outputFilePrefix = outputFilePrefix ?? Path.GetFileNameWithoutExtension(pdfPath);
            outputFolder = string.IsNullOrEmpty(outputFolder) ? Path.GetDirectoryName(Path.GetFullPath(pdfPath)) : outputFolder;

            var listener = new ImageExtractor(outputFilePrefix, outputFolder, overwriteExistingFiles);
            PdfReader reader = null;
            try
            {
                reader = new PdfReader(pdfPath);
                // Encrypted files are reported as password protected without parsing any page, and
                // the finally block still disposes the reader.
                if (reader.IsEncrypted())
                {
                    return new PdfImageExtractor.DocumentProcessingResult
                        {
                            FilePath = pdfPath,
                            ImageCount = 0,
                            ImagePath = outputFolder,
                            Result = PdfImageExtractor.DocumentProcessingStatus.FailedPasswordProtected
                        };
                }
                var parser = new PdfReaderContentParser(reader);
                while (listener._currentPage <= reader.NumberOfPages)
                {
                    parser.ProcessContent(listener._currentPage, listener);
                    listener._currentPage++;
                }
            }
            catch (BadPasswordException)
            {
                return new PdfImageExtractor.DocumentProcessingResult
                    {
                        FilePath = pdfPath,
                        ImageCount = 0,
                        ImagePath = outputFolder,
                        Result = PdfImageExtractor.DocumentProcessingStatus.FailedPasswordProtected
                    };
            }
            catch (UnsupportedPdfException ex)
            {
                // The exception message is cut at its first null character before it goes into the
                // resource format string.
                var error = TrimNulls(ex.Message);
                return new PdfImageExtractor.DocumentProcessingResult
                    {
                        FilePath = pdfPath,
                        ImageCount = 0,
                        ImagePath = outputFolder,
                        Result = PdfImageExtractor.DocumentProcessingStatus.Failed,
                        ErrorMessage = string.Format(Resources.PDF_Error_Unsupported, error)
                    };
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }
            // Reached only after every page has been parsed; exceptions of other types pass to the
            // caller after the reader is disposed.
            return new PdfImageExtractor.DocumentProcessingResult
                {
                    FilePath = pdfPath,
                    ImageCount = listener._imageCount,
                    ImagePath = outputFolder,
                    Result = PdfImageExtractor.DocumentProcessingStatus.Success
                };
        }

        #region IRenderListener Members

        /// <summary>
        /// Text callbacks are required by IRenderListener but do nothing, since only images are
        /// saved.
        /// </summary>
        public void BeginTextBlock()
        {
        }

        public void EndTextBlock()
        {
        }

        public void RenderText(TextRenderInfo renderInfo)
        {
        }

        public void RenderImage(ImageRenderInfo renderInfo)
        {
            PdfImageObject image = renderInfo.GetImage();
            // With prefix report, page 3, counter 7 and type jpg, the name is report_p03_7.jpg;
            // the page is padded to at least two digits, and the counter runs across the whole
            // document.
            String fileName = string.Format("{0}_p{1:00}_{2}.{3}", _outputFilePrefix, _currentPage, _imageCount,
                                            image.GetFileType());
            string path = Path.Combine(_outputFolder, fileName);
            // Existing files are skipped unless overwriting is allowed, but the counter still
            // advances, so ImageCount counts images found rather than files written.
            if (_overwriteExistingFiles || !File.Exists(path))
            {
                // The folder is created only when a file is about to be written.
                if (!Directory.Exists(_outputFolder))
                    Directory.CreateDirectory(_outputFolder);
                byte[] bytes = image.GetImageAsBytes();
                File.WriteAllBytes(path, bytes);
            }
            _imageCount++;
        }

        /// <summary>
        /// Returns the text before its first null character, or an empty string for null, empty or
        /// leading-null input.
        /// </summary>
        private static string TrimNulls(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var index = text.IndexOf('\0');
            if (index == 0) return string.Empty;
            if (index > 0) return text.Substring(0, index);
            return text;
        }
        #endregion
    }
}
