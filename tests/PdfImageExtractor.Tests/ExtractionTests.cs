/*
 * Runs ImageExtractor.ExtractImagesFromFile on PDFs built with PdfPig's document builder or
 * written as raw PDF text, and checks the status, image count, file names and decoded sizes it
 * produces. MainDlg's private GetPdfImageFolderPath is reached by reflection to check how the
 * image folder is named, when a shorter name is used and when none is given. Each test instance
 * works in its own temporary folder, which Dispose removes. Parallel test runs are turned off for
 * the assembly, since one test changes the process-wide current directory.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using PdfImage.Helpers;
using PdfImageExtractor;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PdfImageExtractor.Tests
{
    public class ExtractionTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// An 8 x 6 bitmap with one red pixel, encoded in the given format; the extraction test
        /// expects the same 8 x 6 size back.
        /// </summary>
        private static byte[] MakeImage(ImageFormat format)
        {
            using (var bitmap = new Bitmap(8, 6))
            using (var stream = new MemoryStream())
            {
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>Writes a one-page PDF whose page shows one image, with the trailer entries given.</summary>
        private string WriteRawPdf(string name, string imageDictionary, string trailerExtra)
        {
            // Objects are numbered 1 to 5 in array order, and references such as "2 0 R" and "4 0
            // R" rely on that order. The image is 2 x 2 gray at 8 bits, so its data is 4 bytes,
            // matching "abcd" and /Length 4.
            var objects = new[]
                {
                    "<< /Type /Catalog /Pages 2 0 R >>",
                    "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 100 100] /Resources << /XObject << /I1 4 0 R >> >> /Contents 5 0 R >>",
                    "<< /Type /XObject /Subtype /Image /Width 2 /Height 2 /ColorSpace /DeviceGray /BitsPerComponent 8 " + imageDictionary + " /Length 4 >>\nstream\nabcd\nendstream",
                    "<< /Length 20 >>\nstream\nq 9 0 0 9 1 1 cm /I1 Do Q\nendstream"
                };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                // Offset of the object's first byte; character counts equal byte counts only
                // because everything is written as ASCII.
                offsets[i] = pdf.Length;
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = pdf.Length;
            // The subsection starts at object 0 and has one entry more than there are objects;
            // entry 0 is the free-list head. Each entry is 20 bytes: a 10-digit offset, space,
            // 5-digit generation, space, type, space and newline.
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Length + 1);
            foreach (var offset in offsets) pdf.AppendFormat("{0:0000000000} 00000 n \n", offset);
            // trailerExtra is spliced into the trailer dictionary, for example an /Encrypt entry;
            // startxref points at the xref keyword.
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R {1} >>\nstartxref\n{2}\n%%EOF\n", objects.Length + 1, trailerExtra, xref);
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            return path;
        }

        [Fact]
        public void ExtractsEveryImageOfEveryPageInOrder()
        {
            var builder = new PdfDocumentBuilder();
            builder.AddPage(200, 200).AddJpeg(MakeImage(ImageFormat.Jpeg), new PdfRectangle(10, 10, 90, 70));
            builder.AddPage(200, 200).AddPng(MakeImage(ImageFormat.Png), new PdfRectangle(10, 10, 90, 70));
            string pdfPath = Path.Combine(_folder, "two pages.pdf");
            File.WriteAllBytes(pdfPath, builder.Build());
            string imageFolder = Path.Combine(_folder, "two pages_images");

            var result = ImageExtractor.ExtractImagesFromFile(pdfPath, "image", imageFolder, true);

            Assert.Equal(DocumentProcessingStatus.Success, result.Result);
            Assert.Equal(2, result.ImageCount);
            // Each name is the prefix, then _p with a two-digit page number, then an index that
            // runs across the whole document (1 on page 2, not 0). The extension comes from
            // GetFileType: jpg for the DCT-encoded JPEG and png for the other image.
            Assert.Equal(new[] { "image_p01_0.jpg", "image_p02_1.png" },
                         Directory.GetFiles(imageFolder).Select(Path.GetFileName).OrderBy(n => n));
            using (var jpeg = Image.FromFile(Path.Combine(imageFolder, "image_p01_0.jpg")))
            using (var png = Image.FromFile(Path.Combine(imageFolder, "image_p02_1.png")))
            {
                // Both files decode to the 8 x 6 source size, so real image bytes were written.
                Assert.Equal(new Size(8, 6), jpeg.Size);
                Assert.Equal(new Size(8, 6), png.Size);
            }
        }

        [Fact]
        public void DocumentGivenByBareNameHasItsImagesWrittenBesideIt()
        {
            var builder = new PdfDocumentBuilder();
            builder.AddPage(200, 200).AddJpeg(MakeImage(ImageFormat.Jpeg), new PdfRectangle(10, 10, 90, 70));
            File.WriteAllBytes(Path.Combine(_folder, "bare.pdf"), builder.Build());
            string currentDirectory = Environment.CurrentDirectory;
            // A bare name is resolved against the current directory, which the whole process
            // shares; the finally block restores it for the other tests.
            Environment.CurrentDirectory = _folder;
            try
            {
                // With no output folder given, the images are expected beside the document.
                var result = ImageExtractor.ExtractImagesFromFile("bare.pdf", "image", null, true);

                Assert.Equal(DocumentProcessingStatus.Success, result.Result);
                Assert.True(File.Exists(Path.Combine(_folder, "image_p01_0.jpg")));
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
            }
        }

        [Fact]
        public void DocumentThatNeedsAPasswordIsReportedAsPasswordProtected()
        {
            // The trailer's /Encrypt dictionary makes the document need a password. PdfReader
            // rethrows PdfPig's encrypted-document exception as BadPasswordException, and the
            // result is expected as FailedPasswordProtected with no images.
            string pdfPath = WriteRawPdf("locked.pdf", "",
                "/Encrypt << /Filter /Standard /V 1 /R 2 /P -4 /O <" + new string('1', 64) + "> /U <" + new string('2', 64) + "> >> /ID [<00112233445566778899AABBCCDDEEFF><00112233445566778899AABBCCDDEEFF>]");

            var result = ImageExtractor.ExtractImagesFromFile(pdfPath, "image", null, true);

            Assert.Equal(DocumentProcessingStatus.FailedPasswordProtected, result.Result);
            Assert.Equal(0, result.ImageCount);
        }

        [Fact]
        public void ImageInAnUnsupportedFormatFailsWithAMessageNamingIt()
        {
            // JBIG2Decode is neither DCTDecode nor JPXDecode, so GetImageAsBytes tries a PNG
            // conversion. When that fails it throws UnsupportedPdfException naming the filter, and
            // the test expects that name in ErrorMessage.
            string pdfPath = WriteRawPdf("jbig2.pdf", "/Filter /JBIG2Decode", "");

            var result = ImageExtractor.ExtractImagesFromFile(pdfPath, "image", null, true);

            Assert.Equal(DocumentProcessingStatus.Failed, result.Result);
            Assert.Contains("JBIG2Decode", result.ErrorMessage);
        }

        [Fact]
        public void FileThatIsNotAPdfThrows()
        {
            string path = Path.Combine(_folder, "broken.pdf");
            // A header with no objects, xref or trailer. PdfReader converts only the encryption
            // error, so the failure to open is expected to escape as an exception rather than a
            // Failed result.
            File.WriteAllText(path, "%PDF-1.4\nthis is not a pdf body\n");

            Assert.ThrowsAny<Exception>(() => ImageExtractor.ExtractImagesFromFile(path, "image", null, true));
        }

        /// <summary>
        /// Invokes the private method by reflection with the prefix "image"; the out flag is read
        /// back from the args array, where Invoke stores out values.
        /// </summary>
        private string GetPdfImageFolderPath(string pdfPath, out bool imagesExist)
        {
            using (var dialog = new MainDlg())
            {
                var method = typeof(MainDlg).GetMethod("GetPdfImageFolderPath", BindingFlags.Instance | BindingFlags.NonPublic);
                var args = new object[] { pdfPath, "image", null };
                var folder = (string)method.Invoke(dialog, args);
                imagesExist = (bool)args[2];
                return folder;
            }
        }

        [Fact]
        public void ImageFolderIsNamedAfterTheDocumentAndNotLeftBehind()
        {
            string pdfPath = Path.Combine(_folder, "Report 2 final.pdf");
            File.WriteAllText(pdfPath, "");
            bool imagesExist;

            // The expected name is the document name without its extension plus "_images"; the
            // folder is returned but not created.
            Assert.Equal(Path.Combine(_folder, "Report 2 final_images"), GetPdfImageFolderPath(pdfPath, out imagesExist));
            Assert.False(imagesExist);
            Assert.False(Directory.Exists(Path.Combine(_folder, "Report 2 final_images")));
        }

        [Fact]
        public void ImageFolderFallsBackToAShorterNameAndSeesEarlierContent()
        {
            string pdfPath = Path.Combine(_folder, "Report 2 final.pdf");
            File.WriteAllText(pdfPath, "");
            // A file in the way makes the exact folder name unusable.
            File.WriteAllText(Path.Combine(_folder, "Report 2 final_images"), "");
            // With "Report 2 final_images" taken by a file, the next name expected is "Report
            // 2_images", and the image-named file inside it sets imagesExist.
            Directory.CreateDirectory(Path.Combine(_folder, "Report 2_images"));
            File.WriteAllText(Path.Combine(_folder, "Report 2_images", "image_p01_0.jpg"), "");
            bool imagesExist;

            Assert.Equal(Path.Combine(_folder, "Report 2_images"), GetPdfImageFolderPath(pdfPath, out imagesExist));
            Assert.True(imagesExist);
        }

        private static void Run(string command, string arguments)
        {
            using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardError = true }))
                process.WaitForExit();
        }

        [Fact]
        public void NoImageFolderInAFolderThatCannotBeWritten()
        {
            string readOnlyFolder = Directory.CreateDirectory(Path.Combine(_folder, "read only")).FullName;
            string pdfPath = Path.Combine(readOnlyFolder, "Report 2.pdf");
            File.WriteAllText(pdfPath, "");
            // "Report 2_images" cannot be created and "Report_images" lies inside the locked
            // folder, so the test expects no folder at all.
            Directory.CreateDirectory(Path.Combine(readOnlyFolder, "Report_images"));
            // chmod keeps other users out; root is kept out only by the immutable flag.
            Run("chmod", "-R a-w \"" + readOnlyFolder + "\"");
            Run("chattr", "-R +i \"" + readOnlyFolder + "\"");
            try
            {
                bool imagesExist;
                Assert.Null(GetPdfImageFolderPath(pdfPath, out imagesExist));
            }
            finally
            {
                // The immutable flag is removed first because it also blocks chmod; write
                // permission is then restored so Dispose can delete the folder.
                Run("chattr", "-R -i \"" + readOnlyFolder + "\"");
                Run("chmod", "-R u+w \"" + readOnlyFolder + "\"");
            }
        }

        [Fact]
        public void NoImageFolderForAMissingDocumentOrWhenEveryNameIsTaken()
        {
            bool imagesExist;
            Assert.Null(GetPdfImageFolderPath(Path.Combine(_folder, "missing.pdf"), out imagesExist));

            string pdfPath = Path.Combine(_folder, "Single.pdf");
            File.WriteAllText(pdfPath, "");
            // A file takes "Single_images", and with a one-word name no shorter name is expected
            // to be tried, so the result is null.
            File.WriteAllText(Path.Combine(_folder, "Single_images"), "");
            Assert.Null(GetPdfImageFolderPath(pdfPath, out imagesExist));
        }
    }
}
