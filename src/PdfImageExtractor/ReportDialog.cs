/*
 * Shows the outcome of an extraction run in a resizable dialog. Setting ProcessingResults rebuilds
 * the list with one row per DocumentProcessingResult: the file name, a localized status text, the
 * image count, and either the error message or the image folder. Column widths and control
 * positions are fixed in pixels. The list view is anchored on all sides and the OK button to the
 * bottom right, so both follow the dialog when it is resized. The OK button serves as both the
 * accept and the cancel button.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PdfImageExtractor
{
    /// <summary>
    /// Lists each document of an extraction run with its result.
    /// </summary>
    internal class ReportDialog : Form
    {
        #region Fields

        private readonly ListView lvResults;
        private readonly Button btnOk;
        /// <summary>
        /// Holds the list given to ProcessingResults. Rows are built from it only when the property
        /// is set, so later changes to the same list do not show until it is set again.
        /// </summary>
        private List<DocumentProcessingResult> _processingResults;

        #endregion

        #region Construction and initialization

        public ReportDialog()
        {
            // Set first, so the anchored controls below keep their places.
            ClientSize = new Size(584, 257);

            lvResults = new ListView
                {
                    View = View.Details,
                    FullRowSelect = true,
                    Location = new Point(12, 12),
                    Size = new Size(560, 200),
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
                };
            // The four widths, 150 + 110 + 50 + 245, add up to 555 pixels, just under the list
            // view's width of 560.
            lvResults.Columns.Add(Properties.Resources.ReportDialog_Column_Document, 150);
            lvResults.Columns.Add(Properties.Resources.ReportDialog_Column_Result, 110);
            lvResults.Columns.Add(Properties.Resources.ReportDialog_Column_Images, 50);
            lvResults.Columns.Add(Properties.Resources.ReportDialog_Column_Details, 245);
            // At x = 497, a button of the default width of 75 ends at 572. This lines its right
            // edge up with the list view's right edge, which is at 12 + 560.
            btnOk = new Button
                {
                    Text = Properties.Resources._Std_Button_OK,
                    Location = new Point(497, 222),
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                    DialogResult = DialogResult.OK
                };

            Controls.Add(lvResults);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            CancelButton = btnOk;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Properties.Resources.ReportDialog_Title;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the results shown, one row a document.
        /// </summary>
        public List<DocumentProcessingResult> ProcessingResults
        {
            get { return _processingResults; }
            set
            {
                _processingResults = value;
                // Old rows are cleared before the null check, so setting null leaves the list
                // empty.
                lvResults.Items.Clear();
                if (value == null) return;
                foreach (var result in value)
                {
                    // An error message, where there is one, stands in place of the image folder.
                    string details = string.IsNullOrEmpty(result.ErrorMessage) ? result.ImagePath : result.ErrorMessage;
                    // The full path goes to the item's ToolTipText, while the first column shows
                    // only the file name. A null ImagePath with no error message becomes an empty
                    // Details cell.
                    lvResults.Items.Add(new ListViewItem(new[]
                        {
                            System.IO.Path.GetFileName(result.FilePath),
                            GetStatusText(result.Result),
                            result.ImageCount.ToString(),
                            details ?? string.Empty
                        }) { ToolTipText = result.FilePath });
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps a status to its resource text. NotStarted, and any value outside the named cases,
        /// falls to the default branch and shows the NotStarted text.
        /// </summary>
        private static string GetStatusText(DocumentProcessingStatus status)
        {
            switch (status)
            {
                case DocumentProcessingStatus.Success:
                    return Properties.Resources.DocumentProcessingStatus_Success;
                case DocumentProcessingStatus.Failed:
                    return Properties.Resources.DocumentProcessingStatus_Failed;
                case DocumentProcessingStatus.FailedPasswordProtected:
                    return Properties.Resources.DocumentProcessingStatus_FailedPasswordProtected;
                case DocumentProcessingStatus.Cancelled:
                    return Properties.Resources.DocumentProcessingStatus_Cancelled;
                default:
                    return Properties.Resources.DocumentProcessingStatus_NotStarted;
            }
        }

        #endregion
    }
}
