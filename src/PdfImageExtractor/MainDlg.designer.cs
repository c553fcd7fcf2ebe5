namespace PdfImageExtractor
{
    internal partial class MainDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainDlg));
            this.ctlFileSelector = new JaldeNia.UI.FileSelector();
            this.lblFiles = new System.Windows.Forms.Label();
            this.btnExtract = new System.Windows.Forms.Button();
            this.ctlProgressIndicator = new JaldeNia.UI.FormProgressIndicator();
            this.btnAbout = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ctlFileSelector
            // 
            this.ctlFileSelector.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ctlFileSelector.Location = new System.Drawing.Point(6, 25);
            this.ctlFileSelector.MinimumSize = new System.Drawing.Size(250, 100);
            this.ctlFileSelector.Name = "ctlFileSelector";
            this.ctlFileSelector.ShowLocationColumn = true;
            this.ctlFileSelector.Size = new System.Drawing.Size(561, 255);
            this.ctlFileSelector.TabIndex = 1;
            this.ctlFileSelector.ToolTipControl = null;
            // 
            // lblFiles
            // 
            this.lblFiles.AutoSize = true;
            this.lblFiles.Location = new System.Drawing.Point(6, 6);
            this.lblFiles.Name = "lblFiles";
            this.lblFiles.Size = new System.Drawing.Size(256, 13);
            this.lblFiles.TabIndex = 0;
            this.lblFiles.Text = "Select PDF documents from which to extract images:";
            // 
            // btnExtract
            // 
            this.btnExtract.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExtract.Location = new System.Drawing.Point(437, 286);
            this.btnExtract.Name = "btnExtract";
            this.btnExtract.Size = new System.Drawing.Size(130, 23);
            this.btnExtract.TabIndex = 3;
            this.btnExtract.Text = "Extract images";
            this.btnExtract.UseVisualStyleBackColor = true;
            // 
            // ctlProgressIndicator
            // 
            this.ctlProgressIndicator.BorderColor = System.Drawing.Color.Black;
            this.ctlProgressIndicator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ctlProgressIndicator.Location = new System.Drawing.Point(109, 119);
            this.ctlProgressIndicator.MinimumSize = new System.Drawing.Size(100, 4);
            this.ctlProgressIndicator.Name = "ctlProgressIndicator";
            this.ctlProgressIndicator.ShowCancelButton = true;
            this.ctlProgressIndicator.Size = new System.Drawing.Size(288, 94);
            this.ctlProgressIndicator.TabIndex = 4;
            this.ctlProgressIndicator.Text = "formProgressIndicator1";
            // 
            // btnAbout
            // 
            this.btnAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAbout.Location = new System.Drawing.Point(12, 286);
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.Size = new System.Drawing.Size(188, 23);
            this.btnAbout.TabIndex = 2;
            this.btnAbout.Text = "About";
            this.btnAbout.UseVisualStyleBackColor = true;
            // 
            // MainDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(577, 318);
            this.Controls.Add(this.btnAbout);
            this.Controls.Add(this.ctlProgressIndicator);
            this.Controls.Add(this.btnExtract);
            this.Controls.Add(this.lblFiles);
            this.Controls.Add(this.ctlFileSelector);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(350, 250);
            this.Name = "MainDlg";
            this.Text = "PDF Image Extractor";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private JaldeNia.UI.FileSelector ctlFileSelector;
        private System.Windows.Forms.Label lblFiles;
        private System.Windows.Forms.Button btnExtract;
        private JaldeNia.UI.FormProgressIndicator ctlProgressIndicator;
        private System.Windows.Forms.Button btnAbout;
    }
}
