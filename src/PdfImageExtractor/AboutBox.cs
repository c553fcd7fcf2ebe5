/*
 * Builds a fixed-size dialog in code: the constructor creates and places a bold title label, a
 * version label and an OK button, sets how the dialog behaves, then fills every text from
 * resources through LocalizeUi. The OK button is both the accept and the cancel button and returns
 * DialogResult.OK, so Enter, Escape and a click all close the dialog the same way.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PdfImageExtractor
{
    /// <summary>
    /// Shows the program's title and version.
    /// </summary>
    internal class AboutBox : Form
    {
        #region Fields

        private readonly Label lblTitle;
        private readonly Label lblVersion;
        private readonly Button btnOk;

        #endregion

        #region Construction and initialization

        public AboutBox()
        {
            ClientSize = new Size(284, 99);
            lblTitle = new Label { AutoSize = true, Location = new Point(12, 12) };
            // The bold font is derived from the form's own Font, so the title keeps the form's
            // family and size and only adds bold.
            lblTitle.Font = new Font(Font, FontStyle.Bold);
            lblVersion = new Label { AutoSize = true, Location = new Point(12, 36) };
            btnOk = new Button { Location = new Point(197, 64), DialogResult = DialogResult.OK };

            Controls.Add(lblTitle);
            Controls.Add(lblVersion);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            CancelButton = btnOk;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            // This runs last because it writes to every control, so all of them must exist first.
            LocalizeUi();
        }

        #endregion

        #region Private Methods

        private void LocalizeUi()
        {
            Text = string.Format(Properties.Resources.AboutBox_Title, Properties.Resources.AppTitle);
            lblTitle.Text = Properties.Resources.AppTitle;
            lblVersion.Text = string.Format(Properties.Resources.AboutBox_Version, GetType().Assembly.GetName().Version);
            btnOk.Text = Properties.Resources._Std_Button_OK;
        }

        #endregion
    }
}
