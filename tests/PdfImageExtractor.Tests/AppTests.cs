/*
 * Checks that error records reach the per-user log file in the expected layout and order, and that
 * the about box shows the title and version. Each record is expected as one timestamped,
 * tab-separated line followed by a separator line. A GUID in every message keeps a test's records
 * apart from those left in the shared log by earlier runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JaldeNia.Logging;
using Xunit;

namespace PdfImageExtractor.Tests
{
    public class AppTests
    {
        /// <summary>
        /// The line of 50 equals signs expected after every record.
        /// </summary>
        private static readonly string Separator = new string('=', 50);

        [Fact]
        public void ErrorIsLoggedUnderTheUsersApplicationData()
        {
            var exception = new InvalidOperationException("extraction went wrong " + Guid.NewGuid());

            // As AppExceptionHandler writes it, before it shows the message box.
            LogWriter.Instance.WriteToLog(exception.ToString(), LogLevel.Error);

            // Built by hand rather than through AppHelpers, so the location under local
            // application data is pinned.
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                          "PdfImageExtractor", "Log", "Log.txt");
            var lines = File.ReadAllLines(logPath);
            // An exception that was never thrown has no stack trace, so ToString is the single
            // line "type: message" and the record ends with it.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}.*\tError\tSystem.InvalidOperationException: " + exception.Message + "$",
                           lines[lines.Length - 2]);
            Assert.Equal(Separator, lines[lines.Length - 1]);
        }

        [Fact]
        public void EachRecordIsAppendedOnceInOrder()
        {
            string first = "first " + Guid.NewGuid(), second = "second " + Guid.NewGuid();

            LogWriter.Instance.WriteToLog(first, LogLevel.Error);
            LogWriter.Instance.WriteToLog(second, LogLevel.Error);

            var lines = File.ReadAllLines(AppHelpers.GetUserFilePath("Log", "Log.txt"));
            // The last four lines are the two records, each followed by its separator.
            var tail = lines.Skip(lines.Length - 4).ToArray();
            Assert.EndsWith("\tError\t" + first, tail[0]);
            Assert.Equal(Separator, tail[1]);
            Assert.EndsWith("\tError\t" + second, tail[2]);
            Assert.Equal(Separator, tail[3]);
            // The unique first message must occur once, so it was not appended twice.
            Assert.Single(lines, line => line.EndsWith(first));
        }

        [Fact]
        public void AboutBoxShowsTheTitleAndVersion()
        {
            using (var about = new AboutBox())
            {
                var texts = about.Controls.Cast<Control>().Select(c => c.Text).ToList();

                Assert.Contains(Properties.Resources.AppTitle, texts);
                Assert.Contains("Version " + typeof(AboutBox).Assembly.GetName().Version, texts);
            }
        }
    }
}
