/*
 * Lets the user pick PDF files and extract each one's images into a folder beside it, then shows a
 * per-file report. When Extract is clicked, each path is resolved to an output folder by
 * GetPdfImageFolderPath, which calls TryPdfImageDirectory to probe candidate folders by writing
 * and deleting a test file. If any candidate folder already has content, the user must confirm
 * before anything runs. Files are then extracted one at a time on background tasks while the
 * progress overlay disables the rest of the form. _cancellationTokenSource exists only between
 * StartLongOperation and StopLongOperation, and the Cancel button only requests cancellation,
 * which the loop checks before starting each file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PdfImage.Helpers;
#pragma warning disable 1591

namespace PdfImageExtractor
{
    internal partial class MainDlg : Form
    {
        #region Constants

        /// <summary>
        /// Passed to the extractor and used to build the probe file name: the format
        /// "{0}_p{1:00}_{2}.{3}" with 1, 1 and "png" gives "image_p01_1.png".
        /// </summary>
        private const string IMAGE_PREFIX = "image";

        #endregion

        #region Fields

        /// <summary>
        /// Set only by the Load handler; LayoutControls returns early until then.
        /// </summary>
        private bool _isFormLoaded;
        /// <summary>
        /// True from StartLongOperation until StopLongOperation.
        /// </summary>
        private bool _performingLongOperation;
        /// <summary>
        /// Highest whole percent shown so far in the current run; CreateProgressObject resets it to
        /// 0 so each run's text starts fresh.
        /// </summary>
        private int _lastProgressValue;
        /// <summary>
        /// Null whenever no extraction is running, which is why OnCancelButtonClickImpl checks for
        /// null before cancelling.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Construction and initialization

        /// <summary>
        /// Default constructor
        /// </summary>
        public MainDlg()
        {
            // Must run before LocalizeUi, which sets text on the controls this creates.
            InitializeComponent();
            LocalizeUi();

            // The overlay stays hidden until an extraction starts.
            ctlProgressIndicator.Visible = false;

            // The flag is set before LayoutControls so that its guard lets it proceed.
            Load += delegate(object sender, EventArgs args)
                {
                    this._isFormLoaded = true;
                    LayoutControls();
                };

            // Restricts the file selector to PDF documents.
            ctlFileSelector.AddFileFilter(Properties.Resources._Std_File_FilterName_PDF, "*.pdf");

            // events
            ctlProgressIndicator.CancelButtonClick += OnCancelButtonClick;

            // These Before events let the handlers veto a removal by setting Cancel.
            ctlFileSelector.BeforeClearFiles += OnFileSelectorBeforeClearFiles;
            ctlFileSelector.BeforeRemoveSelectedFiles += OnFileSelectorBeforeRemoveSelectedFiles;
            ctlFileSelector.ProcessSubfoldersPrompt += OnFileSelectorProcessSubfoldersPrompt;
            ctlFileSelector.FilesChanged += OnFileSelectorFilesChanged;

            btnExtract.Click += OnExtractButtonClick;
            btnAbout.Click += OnAboutButtonClick;

            // Re-centres the overlay on resize, but only while it is shown.
            Resize += delegate
            {
                if (ctlProgressIndicator.Visible) ctlProgressIndicator.CenterInsideParent();
            };

            // Derives a bold variant of the form's own font for the main action button.
            btnExtract.Font = new Font(Font, FontStyle.Bold);

            // Sets the Extract button from the current selection before the form is shown.
            EnableDisableControls();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Tries "&lt;name&gt;_images" beside the PDF first; if that fails, drops trailing
        /// whitespace-separated words one at a time. For "Manual v2 draft.pdf" it tries "Manual v2
        /// draft_images", then "Manual v2_images", then "Manual_images". It returns the first
        /// usable folder, or null. After a null from the loop, imagesExist holds the value from the
        /// last candidate tried.
        /// </summary>
        private string GetPdfImageFolderPath(string pdfPath, string imagePrefix, out bool imagesExist)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(pdfPath)) throw new ArgumentNullException(nameof(pdfPath));
            if (string.IsNullOrEmpty(imagePrefix)) throw new ArgumentNullException(nameof(imagePrefix));

            imagesExist = false;  // Default

            // A missing PDF yields null with imagesExist false.
            if (!File.Exists(pdfPath)) return null;  // Edge case - stop
            string pdfFolder = Path.GetDirectoryName(pdfPath);
            // GetDirectoryName gives null for a root path, so there is no folder to place images
            // beside.
            if (string.IsNullOrEmpty(pdfFolder)) return null;  // Edge case - stop
            var pdfFileName = Path.GetFileNameWithoutExtension(pdfPath);

            string imageFolderName = pdfFileName + "_images";
            string imageFolderPath = Path.Combine(pdfFolder, imageFolderName);

            // The probe uses the IMAGE_PREFIX constant, so the imagePrefix argument only takes
            // part in the validation above.
            if (TryPdfImageDirectory(imageFolderPath, IMAGE_PREFIX, out imagesExist))
            {
                return imageFolderPath;
            }

            // Maybe they added a page number or something to it
            var nameParts = Regex.Split(Path.GetFileNameWithoutExtension(pdfPath), @"\s+");
            // A single-word name has no shorter candidates to try.
            if (nameParts.Length > 1)
            {
                // Starts at Length - 2 because the full name was already tried above; i = 0 leaves
                // only the first word.
                for (int i = nameParts.Length - 2; i >= 0; i--)
                {
                    // Words are rejoined with single spaces, so a name containing tabs or repeated
                    // spaces yields candidates that differ from its literal prefix.
                    string partialName = string.Join(" ", nameParts.Take(i + 1));
                    imageFolderName = partialName + "_images";
                    imageFolderPath = Path.Combine(pdfFolder, imageFolderName);

                    if (TryPdfImageDirectory(imageFolderPath, IMAGE_PREFIX, out imagesExist))
                    {
                        return imageFolderPath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true if the folder can receive images. For an existing folder, it returns true
        /// at once when the probe image is already there. Otherwise it sets imagesExist from any
        /// content and tests writability with a create-then-delete. For a missing folder, it
        /// creates it, tests a write, then removes the probe and the folder again.
        /// </summary>
        private bool TryPdfImageDirectory(string directoryPath, string imagePrefix, out bool imagesExist)
        {
            if (string.IsNullOrEmpty(directoryPath)) throw new ArgumentNullException(nameof(directoryPath));
            if (string.IsNullOrEmpty(imagePrefix)) throw new ArgumentNullException(nameof(imagePrefix));

            imagesExist = false;  // Default

            // Check directory option first - if it exists
            if (Directory.Exists(directoryPath))
            {
                // Check for previous extraction
                string testImageName = string.Format("{0}_p{1:00}_{2}.{3}", imagePrefix, 1, 1, "png");
                // The probe is named like the first image of page 1, so a real image from an
                // earlier run is detected here.
                string testImagePath = Path.Combine(directoryPath, testImageName);
                if (File.Exists(testImagePath))
                {
                    imagesExist = true;  // Technically we don't know this for sure because PDF naming is weird, but a guess is good enough for now.
                    return true;
                }
                // Any file or subfolder counts, so a folder holding unrelated content still
                // triggers the overwrite prompt.
                imagesExist = Directory.EnumerateFileSystemEntries(directoryPath).Any();

                // Check if save-able
                bool writeable = false;
                try
                {
                    // Dispose closes the handle at once so the delete in finally is not blocked by
                    // this process.
                    File.Create(testImagePath).Dispose();
                    writeable = true;
                }
                catch (IOException)
                {
                    // Failed to save - Wrong or bad directory
                }
                catch (UnauthorizedAccessException)
                {
                    // No right to write in the directory
                }
                finally
                {
                    // Runs even when Create failed; DeleteFileNoErrors then waits its full retry
                    // time, because a missing file reads as locked.
                    DeleteFileNoErrors(testImagePath);  // Delete the test file
                }

                // A writable existing folder returns true with imagesExist set from whatever it
                // already holds.
                return writeable;
            }
            
            // Otherwise, can the directory be created and written to?
            try
            {
                // CreateDirectory also creates any missing parent folders; only the leaf is
                // deleted again below.
                Directory.CreateDirectory(directoryPath);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            // Same probe name as in the existing-folder branch.
            string testPath = Path.Combine(directoryPath, string.Format("{0}_p{1:00}_{2}.{3}", imagePrefix, 1, 1, "png"));
            bool success = false;
            try
            {
                File.Create(testPath).Dispose();
                success = true;
            }
            catch (IOException)
            {
                // Failed to save - Wrong or bad directory
            }
            catch (UnauthorizedAccessException)
            {
                // No right to write in the directory
            }
            finally
            {
                DeleteFileNoErrors(testPath);  // Delete the test file
            }
            try
            {
                // The non-recursive Delete only removes an empty folder; if it fails with
                // IOException, the folder is left in place.
                Directory.Delete(directoryPath);  // Delete the directory
            }
            catch (IOException)
            {
                // Do nothing at this point
            }

            // For a newly created folder, imagesExist stays false whatever the outcome.
            return success;
        }

        /// <summary>
        /// Opens the file for exclusive read-write access. Any IOException counts as locked,
        /// including FileNotFoundException for a file that does not exist.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None makes the open fail while any other handle on the file is open.
                stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Waits while the file appears locked, then deletes it, returning false only when
        /// File.Delete throws IOException.
        /// </summary>
        private bool DeleteFileNoErrors(string filePath, int timeOutMs = 500, int attemptCount = 5)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));
            // Waits shorter than 20 ms are rejected.
            if (timeOutMs < 20) throw new ArgumentOutOfRangeException(nameof(timeOutMs));

            int tries = 0;
            // Because the test is tries <= attemptCount, up to attemptCount + 1 waits occur: with
            // the defaults, 6 × 500 ms = 3 seconds for a file that stays locked or is absent.
            while (IsFileLocked(filePath) && tries <= attemptCount)
            {
                Thread.Sleep(timeOutMs);
                tries++;
            }

            try
            {
                // File.Delete does not throw for a missing file, so that case still returns true.
                File.Delete(filePath);
                return true;
            }
            catch (IOException)
            {
                // Do nothing
            }

            return false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Shown modally and disposed once closed.
        /// </summary>
        private void OnAboutButtonClickImpl()
        {
            var form = new AboutBox();
            form.ShowDialog();
            form.Dispose();
        }

        /// <summary>
        /// Runs on the UI thread and hands each extraction to a thread-pool task. Each await
        /// resumes on the UI thread, so controls and fields are touched from there. Results are
        /// kept in a list indexed like the selected files.
        /// </summary>
        private async Task OnExtractButtonClickImpl()
        {
            List<string> pdfPaths = ctlFileSelector.SelectedFiles;
            // An empty selection does nothing, which also keeps CreateProgressObject from
            // receiving an empty list.
            if (pdfPaths == null || pdfPaths.Count == 0) return;

            // Prepare tuple of file paths
            var fileInfoList = new List<Tuple<string, string, bool>>(pdfPaths.Count);
            // Tuple holds PDF path, resolved image folder (null when none was usable), and whether
            // that folder already had content.
            foreach (var pdfPath in pdfPaths)
            {
                bool imagesExist;
                var imagePath = GetPdfImageFolderPath(pdfPath, IMAGE_PREFIX, out imagesExist);
                fileInfoList.Add(new Tuple<string, string, bool>(pdfPath, imagePath, imagesExist));
            }

            // Ask about overwriting pdfs images if they exist
            if (fileInfoList.Any(f => f.Item3))  // Item3 is the bool for 'Image directories exist'
            {
                // Lists the PDF paths, not the folder paths, one per line.
                string imageFoldersMessage = string.Join(Environment.NewLine, fileInfoList.Where(f => f.Item3).Select(f => f.Item1));
                DialogResult confirmation = MessageBox.Show(string.Format(Properties.Resources.MainDialogue_Warning_ImageFoldersNotEmpty, imageFoldersMessage), Properties.Resources.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Answering No leaves everything unchanged and shows no progress.
                if (confirmation == DialogResult.No) return;
            }

            // Prepare the list of results in advance
            var processingResults = new List<DocumentProcessingResult>(fileInfoList.Count);
            // Each file starts as NotStarted; slot i pairs with fileInfoList[i], so the loop
            // updates results by position.
            processingResults.AddRange(fileInfoList.Select(
                fileInfo => new DocumentProcessingResult()
                {
                    FilePath = fileInfo.Item1,
                    ImagePath = fileInfo.Item2,
                    Result = DocumentProcessingStatus.NotStarted
                })
            );

            // Prepare progress dialogue
            Dictionary<string, bool> enabledStateDict = null;
            try
            {
                // Saved before disabling so the finally block can put each control back as it was.
                enabledStateDict = ctlProgressIndicator.SaveParentContainerControlEnabledStates();

                ctlProgressIndicator.Text = Properties.Resources._Std_Progress_LoadingWait;
                ctlProgressIndicator.CenterInsideParent();
                // Disables the sibling controls, excluding the indicator by name so its Cancel
                // button stays usable.
                ctlProgressIndicator.DisableParentContainerControls(ctlProgressIndicator.Name);
                ctlProgressIndicator.Visible = true;
                var progress = CreateProgressObject(pdfPaths);

                // Run extraction
                StartLongOperation();
                // Files are processed one after another, never in parallel.
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    var fileInfo = fileInfoList[i];
                    // Checked only before each file starts, so an extraction already running
                    // completes; the current file and all later ones become Cancelled.
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        // Mark rest as cancelled
                        for (int j = i; j < fileInfoList.Count; j++)
                        {
                            processingResults[j].Result = DocumentProcessingStatus.Cancelled;
                        }
                        break; // All done
                    }

                    try
                    {
                        // A null folder from GetPdfImageFolderPath is passed through to the
                        // extractor unchanged.
                        var result = await Task.Factory.StartNew(
                            delegate
                            {
                                return ImageExtractor.ExtractImagesFromFile(fileInfo.Item1, IMAGE_PREFIX, fileInfo.Item2, true);
                            });

                        // Store returned result
                        if (result != null)
                        {
                            // If the extractor returns null, the slot keeps its NotStarted status.
                            processingResults[i].Result = result.Result;
                            processingResults[i].ImageCount = result.ImageCount;
                            processingResults[i].ErrorMessage = result.ErrorMessage;
                        }
                    }
                    catch (Exception extractionException)
                    {
                        // Record the issue, and skip to next doc.
                        processingResults[i].Result = DocumentProcessingStatus.Failed;
                        // One failing file is recorded and the loop moves on to the next.
                        processingResults[i].ErrorMessage = extractionException.Message;
                    }
                    finally
                    {
                        // In finally so that failed files also advance the progress count.
                        progress.Increment();
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors outside the per-file catch skip the report and the list refresh; the
                // finally block still restores the form.
                AppExceptionHandler.HandleException(exception);
                return; // All done
            }
            finally
            {
                // Runs on success, error, or early return, so the form is never left disabled
                // behind the overlay.
                ctlProgressIndicator.RestoreParentContainerControlEnabledStates(enabledStateDict);
                ctlProgressIndicator.Visible = false;
                // Nulling the token source makes later Cancel clicks do nothing.
                StopLongOperation();
            }

            // Summary display
            var reportForm = new ReportDialog();
            // The report shows every file, including those marked Cancelled or NotStarted.
            reportForm.ProcessingResults = processingResults;
            reportForm.ShowDialog();
            reportForm.Dispose();

            // Refresh
            ctlFileSelector.ClearSelectedFiles();
            // Re-evaluates the Extract button after the list has been cleared.
            EnableDisableControls();
        }

        #endregion

        #region Controller Methods

        private void StartLongOperation()
        {
            // A fresh source per run, so a cancel from an earlier run cannot carry over.
            _cancellationTokenSource = new CancellationTokenSource();
            _performingLongOperation = true;
        }

        private void StopLongOperation()
        {
            _performingLongOperation = false;
            _cancellationTokenSource = null;
        }

        private void LayoutControls()
        {
            // Skips layout until the Load event has fired.
            if (!_isFormLoaded) return;
        }

        /// <summary>
        /// Replaces the designer's literal texts with resource strings.
        /// </summary>
        private void LocalizeUi()
        {
            // Main
            Text = Properties.Resources.AppTitle;
            lblFiles.Text = Properties.Resources.MainDialogue_Label_FileList;

            // File Selector
            ctlFileSelector.LocalizableStrings.SelectFilesDialogTitle = Properties.Resources.MainDialogue_AddFiles_Title;
            ctlFileSelector.LocalizableStrings.SelectFolderDialogTitle = Properties.Resources.MainDialogue_AddFromFolder_Title;

            // Controls
            btnExtract.Text = Properties.Resources.MainDialogue_Button_Extract;
            btnAbout.Text = Properties.Resources.MainDialogue_Button_About;

            // Progress indicator
            ctlProgressIndicator.Text = Properties.Resources._Std_Progress_LoadingWait;
        }

        /// <summary>
        /// Enables the extract button when files are selected
        /// </summary>
        private void EnableDisableControls()
        {
            // Extract stays disabled while the list is empty.
            bool canRun = ctlFileSelector.SelectedFileCount > 0;

            btnExtract.Enabled = canRun;
        }

        /// <summary>
        /// Creates the progress object for the selected files
        /// </summary>
        /// <param name="selectedFiles">List of selected files</param>
        /// <returns>JaldeNia.Progress.SimpleProgress object</returns>
        private JaldeNia.Progress.SimpleProgress CreateProgressObject(List<string> selectedFiles)
        {
            if (selectedFiles == null) throw new ArgumentNullException(nameof(selectedFiles));
            // An empty list would give a progress total of zero, so it is refused.
            if (selectedFiles.Count == 0) throw new InvalidOperationException("Document List is empty");

            // Total equals the file count; each Increment in the extraction loop counts one
            // finished file.
            var progress = new JaldeNia.Progress.SimpleProgress(selectedFiles.Count);
            progress.ProgressChanged += (sender, args) =>
                {
                    try
                    {
                        var simpleProgress = sender as JaldeNia.Progress.SimpleProgress;
                        if (simpleProgress == null) return;

                        // Current % completion for the total job
                        int percent = simpleProgress.GetTotalPercentInt(args.Value);
                        // Updates only when the whole percent rises, skipping repeated or lower
                        // values and so limiting repaints.
                        if (percent > _lastProgressValue)
                        {
                            _lastProgressValue = percent;

                            // Format arguments are files done, total files, and percent, in that
                            // order.
                            string message = string.Format(Properties.Resources._Std_Progress_ProcessingMultipleDocuments, simpleProgress.Value, simpleProgress.Total, percent);
                            ctlProgressIndicator.Text = message;

                            // Pumps pending window messages so the new text paints; this can also
                            // run other queued UI events, such as a Cancel click.
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    catch (Exception)
                    {
                        // Not critical
                    }
                };

            // Reset for each run so the first percent of the new run is displayed.
            _lastProgressValue = 0;
            return progress;
        }

        private void OnCancelButtonClickImpl()
        {
            // Only requests cancellation; the extraction loop acts on it before the next file.
            if (_cancellationTokenSource != null) _cancellationTokenSource.Cancel();
        }

        #endregion

        #region UI Event Handlers

        /// <summary>
        /// Like every handler here, wraps its Impl in a catch that routes errors to
        /// AppExceptionHandler, so no exception escapes event dispatch.
        /// </summary>
        private void OnAboutButtonClick(object sender, EventArgs eventArgs)
        {
            try
            {
                OnAboutButtonClickImpl();
            }
            catch (Exception exception)
            {
                AppExceptionHandler.HandleException(exception);
            }
        }

        // ReSharper disable once AsyncVoidMethod
        [SuppressMessage("ReSharper", "AsyncVoidMethod")]
        private async void OnExtractButtonClick(object sender, EventArgs eventArgs)
        {
            try
            {
                // Awaited, so exceptions thrown anywhere in the run, before or after its first
                // await, reach this catch.
                await OnExtractButtonClickImpl();
            }
            catch (Exception exception)
            {
                AppExceptionHandler.HandleException(exception);
            }
        }

        private void OnCancelButtonClick(object sender, EventArgs eventArgs)
        {
            try
            {
                OnCancelButtonClickImpl();
            }
            catch (Exception exception)
            {
                AppExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Setting Cancel tells the selector to keep its list when the user declines.
        /// </summary>
        private void OnFileSelectorBeforeClearFiles(object sender, System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            try
            {
                bool removalConfirmed = System.Windows.Forms.MessageBox.Show(Properties.Resources.MainDialogue_Confirmation_RemoveAllDocuments, Properties.Resources.MainDialogue_Confirmation_RemoveAllDocuments_Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes;
                if (!removalConfirmed)
                {
                    cancelEventArgs.Cancel = true;
                }
            }
            catch (Exception exception)
            {
                AppExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Same veto pattern as clearing all files, applied to removing the selected ones.
        /// </summary>
        private void OnFileSelectorBeforeRemoveSelectedFiles(object sender, System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            try
            {
                bool removalConfirmed = System.Windows.Forms.MessageBox.Show(Properties.Resources.MainDialogue_Confirmation_RemoveSelectedDocs, Properties.Resources.MainDialogue_Confirmation_RemoveSelectedDocs_Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes;
                if (!removalConfirmed)
                {
                    cancelEventArgs.Cancel = true;
                }
            }
            catch (Exception exception)
            {
                AppExceptionHandler.HandleException(exception);
            }
        }

        private void OnFileSelectorProcessSubfoldersPrompt(object sender, JaldeNia.UI.ProcessSubfoldersEventArgs processSubfoldersEventArgs)
        {
            try
            {
                var wantsToProcessSubfolders = System.Windows.Forms.MessageBox.Show(Properties.Resources.MainDialogue_Confirmation_ProcessSubfolders, Properties.Resources.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes;
                // The answer is written back into the event args for the file selector to act on.
                processSubfoldersEventArgs.ProcessSubfolders = wantsToProcessSubfolders;
            }
            catch (Exception exception)
            {
                AppExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Keeps the Extract button's enabled state in step with the file list.
        /// </summary>
        private void OnFileSelectorFilesChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                EnableDisableControls();
            }
            catch (Exception exception)
            {
                AppExceptionHandler.HandleException(exception);
            }
        }

        #endregion
    }  // end of class MainDlg
} // end of namespace
