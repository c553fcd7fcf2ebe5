// Stand-in for the iText 5 content parser (iTextSharp.text.pdf.parser) that ImageExtractor uses.
// Only the members it calls; the page images are found and converted by PdfPig.
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.exceptions;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Tokens;

namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// Receives the content found on a page.
    /// </summary>
    public interface IRenderListener
    {
        /// <summary>Called when a text block begins.</summary>
        void BeginTextBlock();

        /// <summary>Called when a text block ends.</summary>
        void EndTextBlock();

        /// <summary>Called for text.</summary>
        void RenderText(TextRenderInfo renderInfo);

        /// <summary>Called once for each image.</summary>
        void RenderImage(ImageRenderInfo renderInfo);
    }

    /// <summary>
    /// Text found on a page. The stand-in reports no text.
    /// </summary>
    public class TextRenderInfo
    {
    }

    /// <summary>
    /// An image found on a page.
    /// </summary>
    public class ImageRenderInfo
    {
        private readonly IPdfImage _image;

        internal ImageRenderInfo(IPdfImage image)
        {
            _image = image;
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        public PdfImageObject GetImage()
        {
            return new PdfImageObject(_image);
        }
    }

    /// <summary>
    /// An image and its encoded data.
    /// </summary>
    public class PdfImageObject
    {
        private readonly IPdfImage _image;
        private readonly string _filter;

        internal PdfImageObject(IPdfImage image)
        {
            _image = image;
            // The last filter of a chain decides the format of the data.
            IToken token;
            image.ImageDictionary.TryGet(NameToken.Filter, out token);
            var array = token as ArrayToken;
            var name = (array != null ? array.Data.LastOrDefault() : token) as NameToken;
            _filter = name != null ? name.Data : string.Empty;
        }

        /// <summary>
        /// Gets the extension of the file the image is saved as: "jpg" for DCTDecode, "jp2" for
        /// JPXDecode, otherwise "png".
        /// </summary>
        public string GetFileType()
        {
            if (_filter == NameToken.DctDecode.Data || _filter == NameToken.DctDecodeAbbreviation.Data)
                return "jpg";
            if (_filter == NameToken.JpxDecode.Data)
                return "jp2";
            return "png";
        }

        /// <summary>
        /// Gets the file's bytes: the stream data for JPEG and JPEG 2000 images, otherwise the
        /// image converted to PNG.
        /// </summary>
        public byte[] GetImageAsBytes()
        {
            if (GetFileType() != "png")
                return _image.RawMemory.ToArray();
            byte[] png;
            if (!_image.TryGetPng(out png))
                throw new UnsupportedPdfException("The image filter is not supported: " + _filter);
            return png;
        }
    }

    /// <summary>
    /// Walks the content of a document's pages.
    /// </summary>
    public class PdfReaderContentParser
    {
        private readonly PdfReader _reader;

        /// <summary>
        /// Creates a parser for the reader's document.
        /// </summary>
        public PdfReaderContentParser(PdfReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Calls the listener's RenderImage once for each image on the page (1-based), in page
        /// order.
        /// </summary>
        public void ProcessContent(int pageNumber, IRenderListener listener)
        {
            IEnumerable<IPdfImage> images = _reader.Document.GetPage(pageNumber).GetImages();
            foreach (var image in images)
            {
                listener.RenderImage(new ImageRenderInfo(image));
            }
        }
    }
}
