/*
 * Tests the file-selector control's document list, the folder-scan and unique-item helpers, and
 * MainDlg's extract button. Private fields and handlers are reached by reflection through Field
 * and Call. Tests answer BeforeRemoveSelectedFiles or BeforeClearFiles themselves by setting
 * Cancel. Every test gets its own temporary folder and a selector filtered to *.pdf, both disposed
 * afterwards. Most listed paths never exist on disk, since the list takes them without checking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using JaldeNia.Collections;
using JaldeNia.IO;
using JaldeNia.UI;
using TenTec.Windows.iGridLib;
using Xunit;

namespace PdfImageExtractor.Tests
{
    /// <summary>
    /// The file-list actions, below the modal dialogs that the buttons open: the tests call the
    /// handlers the buttons call and answer the confirmation events themselves.
    /// </summary>
    public class FileListTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly FileSelector _selector = new FileSelector();

        public FileListTests()
        {
            _selector.AddFileFilter("PDF", "*.pdf");
        }

        public void Dispose()
        {
            _selector.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// GetField returns null for a name that does not exist, so a renamed field shows up here
        /// as a NullReferenceException.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Reflection wraps anything the handler throws in a TargetInvocationException.
        /// </summary>
        internal static void Call(object owner, string name, params object[] args)
        {
            owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
        }

        private iGrid Grid
        {
            get { return Field<iGrid>(_selector, "ctlFileList"); }
        }

        private void AddFiles(params string[] names)
        {
            // The private method takes a List<string> of full paths.
            Call(_selector, "AddFilesToFileGrid", names.Select(n => Path.Combine(_folder, n)).ToList());
        }

        [Fact]
        public void AddedFilesShowNameAndFolderOnceEach()
        {
            int changes = 0;
            _selector.FilesChanged += (s, e) => changes++;

            // Of these four names only a.pdf and b.pdf are expected: A.PDF repeats a.pdf ignoring
            // case, and the ~$ name is left out. The second call adds nothing, so FilesChanged is
            // expected once, for the first batch.
            AddFiles("a.pdf", "b.pdf", "A.PDF", "~$temp.pdf");
            AddFiles("b.pdf");

            Assert.Equal(2, _selector.SelectedFileCount);
            Assert.Equal(1, changes);
            // Column 0 holds the file name and column 1 its folder.
            Assert.Equal("a.pdf", Grid.Rows[0].Cells[0].Value);
            Assert.Equal(_folder, Grid.Rows[0].Cells[1].Value);
            Assert.Equal(new[] { "a.pdf", "b.pdf" }, _selector.SelectedFiles.Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void NameCellTooltipIsTheFullPath()
        {
            AddFiles("a.pdf");
            var nameCell = new iGRequestCellToolTipTextEventArgs(0, 0);
            var folderCell = new iGRequestCellToolTipTextEventArgs(0, 1);

            // Only the name column is expected to get a tooltip; the folder column's text stays
            // null.
            Call(_selector, "OnFileGridRequestCellTooltip", Grid, nameCell);
            Call(_selector, "OnFileGridRequestCellTooltip", Grid, folderCell);

            Assert.Equal(Path.Combine(_folder, "a.pdf"), nameCell.Text);
            Assert.Null(folderCell.Text);
        }

        [Fact]
        public void RemoveTakesOnlyTheSelectedRowsOnceConfirmed()
        {
            AddFiles("a.pdf", "b.pdf", "c.pdf");
            Assert.NotEqual(IntPtr.Zero, Grid.Handle);  // the list keeps its selection once it has a window
            // Rows a.pdf and c.pdf are selected, so b.pdf should be the one left.
            Grid.Items[0].Selected = true;
            Grid.Items[2].Selected = true;
            bool confirm = false;
            _selector.BeforeRemoveSelectedFiles += (s, e) => e.Cancel = !confirm;

            // The first click is refused by the handler and leaves all three files; the second,
            // confirmed click removes the two selected.
            Call(_selector, "OnRemoveDocumentButtonClick", null, EventArgs.Empty);
            Assert.Equal(3, _selector.SelectedFileCount);

            confirm = true;
            Call(_selector, "OnRemoveDocumentButtonClick", null, EventArgs.Empty);
            Assert.Equal(new[] { "b.pdf" }, _selector.SelectedFiles.Select(Path.GetFileName));
        }

        [Fact]
        public void ClearEmptiesTheListOnceConfirmedAndAsksNothingWhenEmpty()
        {
            AddFiles("a.pdf", "b.pdf");
            int asked = 0;
            bool confirm = false;
            _selector.BeforeClearFiles += (s, e) => { asked++; e.Cancel = !confirm; };

            Call(_selector, "OnClearDocumentsButtonClick", null, EventArgs.Empty);
            Assert.Equal(2, _selector.SelectedFileCount);

            confirm = true;
            Call(_selector, "OnClearDocumentsButtonClick", null, EventArgs.Empty);
            // The second confirmed click finds the list empty and raises no BeforeClearFiles, so
            // asked stays at 2.
            Call(_selector, "OnClearDocumentsButtonClick", null, EventArgs.Empty);
            Assert.Equal(0, _selector.SelectedFileCount);
            Assert.Equal(2, asked);
        }

        [Fact]
        public void ExtractButtonIsEnabledOnlyWhileFilesAreListed()
        {
            using (var dialog = new MainDlg())
            {
                var selector = Field<FileSelector>(dialog, "ctlFileSelector");
                var extract = Field<Button>(dialog, "btnExtract");
                Assert.False(extract.Enabled);

                // MainDlg ties the button to the selector's file count: off with no files, on
                // after one is added, off again after clearing.
                Call(selector, "AddFilesToFileGrid", new List<string> { Path.Combine(_folder, "a.pdf") });
                Assert.True(extract.Enabled);

                selector.ClearSelectedFiles();
                Assert.False(extract.Enabled);
            }
        }

        [Fact]
        public void ResizingKeepsTheButtonsAtTheRightAndTheGridFillingTheRest()
        {
            using (var form = new Form { ClientSize = new Size(600, 400) })
            {
                form.Controls.Add(_selector);
                // The form is shown so the layout runs before the positions are read.
                form.Show();
                _selector.Size = new Size(560, 300);

                var addFiles = Field<Button>(_selector, "btnAddFiles");
                var clear = Field<Button>(_selector, "btnClearFiles");
                // The add button sits its right margin in from the right edge, and the clear
                // button is below it at the same left. The grid's right edge is the button's left
                // margin plus the grid's right margin away from the button, and its bottom is 4
                // pixels above the client bottom.
                Assert.Equal(_selector.ClientSize.Width - addFiles.Margin.Right, addFiles.Right);
                Assert.Equal(addFiles.Left, clear.Left);
                Assert.True(clear.Top > addFiles.Bottom);
                Assert.Equal(addFiles.Left - addFiles.Margin.Left - Grid.Margin.Right, Grid.Right);
                Assert.Equal(_selector.ClientSize.Height - 4, Grid.Bottom);
            }
        }

        [Fact]
        public void FolderScanMatchesMasksIgnoringCaseAndRecursesWhenAsked()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "sub"));
            // a.pdf and B.PDF match *.pdf ignoring case. notes.txt and x.pdf.txt do not match, as
            // the mask must end the name. The two files in sub match only when recursing.
            foreach (var name in new[] { "a.pdf", "B.PDF", "notes.txt", "x.pdf.txt", "sub/nested.pdf", "sub/c.tiff" })
                File.WriteAllText(Path.Combine(_folder, name), "");
            // Masks are separated by a semicolon, and spaces are allowed.
            var matchers = FileFolderHelpers.GetDocumentExtensionRegexMatchers("*.pdf; *.tiff");

            var top = FileFolderHelpers.GetDirectoryFiles(_folder, false, matchers, CancellationToken.None);
            var all = FileFolderHelpers.GetDirectoryFiles(_folder, true, matchers, CancellationToken.None);

            Assert.True(FileFolderHelpers.DirectoryHasSubfolders(_folder));
            Assert.False(FileFolderHelpers.DirectoryHasSubfolders(Path.Combine(_folder, "sub")));
            Assert.Equal(new[] { "a.pdf", "B.PDF" }, top.Select(Path.GetFileName));
            // The test fixes the order: top-level files first, then those of sub.
            Assert.Equal(new[] { "a.pdf", "B.PDF", "c.tiff", "nested.pdf" }, all.Select(Path.GetFileName));
        }

        [Fact]
        public void CancelledFolderScanThrows()
        {
            File.WriteAllText(Path.Combine(_folder, "a.pdf"), "");
            var matchers = FileFolderHelpers.GetDocumentExtensionRegexMatchers("*.pdf");

            // A token that is already cancelled throws even though a matching file exists.
            Assert.Throws<OperationCanceledException>(
                () => FileFolderHelpers.GetDirectoryFiles(_folder, true, matchers, new CancellationToken(true)));
        }

        [Fact]
        public void FailedFolderScanIsShownAndLogged()
        {
            var failure = new UnauthorizedAccessException("scan denied " + Guid.NewGuid());
            var shown = new List<string>();
            // A message-loop timer that records the title of each modal form open at a tick and
            // closes it, so the error display does not block the test.
            var closer = new System.Windows.Forms.Timer { Interval = 50 };
            closer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown.Add(box.Text);
                        box.Close();
                    }
                };
            closer.Start();
            // The overload taking a Task<List<string>> is picked by its parameter type.
            var finish = typeof(FileSelector).GetMethod("FinishLoadingFilesFromFolder", BindingFlags.Instance | BindingFlags.NonPublic,
                                                       null, new[] { typeof(Task<List<string>>) }, null);

            // A faulted task stands for a failed scan. The list is expected to stay empty, one
            // modal form with the app title is expected, and the failure message should reach the
            // log.
            finish.Invoke(_selector, new object[] { Task.FromException<List<string>>(failure) });
            closer.Dispose();

            Assert.Equal(0, _selector.SelectedFileCount);
            Assert.Equal(new[] { Properties.Resources.AppTitle }, shown);
            Assert.Contains(failure.Message, File.ReadAllText(AppHelpers.GetUserFilePath("Log", "Log.txt")));
        }

        [Fact]
        public void UniqueItemsSkipExistingAndRepeatedItemsWithTheExistingComparer()
        {
            var existing = new HashSet<string>(new[] { "a" }, StringComparer.OrdinalIgnoreCase);

            // With the set's case-insensitive comparer, "A" is skipped as existing and "C" as a
            // repeat of "c". The rest keep their input order, giving c, b.
            var unique = CollectionHelpers.GetUniqueItems(new[] { "A", "c", "b", "C" }, existing);

            Assert.Equal(new[] { "c", "b" }, unique);
        }
    }
}
