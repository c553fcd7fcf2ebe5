using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeNia.UI
{
    /// <summary>
    /// A box shown over a form during a long operation: a message, and a Cancel button when
    /// <see cref="ShowCancelButton"/> is set.
    /// </summary>
    public class FormProgressIndicator : UserControl
    {
        #region Fields

        private readonly Label lblText;
        private readonly Button btnCancel;
        private Color _borderColor = Color.Black;

        #endregion

        #region Constructor

        public FormProgressIndicator()
        {
            lblText = new Label { TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill };
            btnCancel = new Button { Text = PdfImageExtractor.Properties.Resources._Std_Button_Cancel, Dock = DockStyle.Bottom };
            btnCancel.Click += (sender, args) => OnCancelButtonClick(EventArgs.Empty);

            Padding = new Padding(8);
            Controls.Add(lblText);
            Controls.Add(btnCancel);
        }

        #endregion

        #region Properties And Events

        /// <summary>
        /// Occurs when the user clicks the Cancel button.
        /// </summary>
        public event EventHandler CancelButtonClick;

        /// <summary>
        /// Gets or sets the message shown in the box.
        /// </summary>
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return lblText.Text; }
            set { lblText.Text = value; }
        }

        /// <summary>
        /// Gets or sets whether the Cancel button is shown.
        /// </summary>
        public bool ShowCancelButton
        {
            get { return btnCancel.Visible; }
            set { btnCancel.Visible = value; }
        }

        /// <summary>
        /// Gets or sets the colour of the border drawn around the box.
        /// </summary>
        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Moves the box to the centre of its parent's client area.
        /// </summary>
        public void CenterInsideParent()
        {
            if (Parent == null) return;
            Location = new Point((Parent.ClientSize.Width - Width) / 2, (Parent.ClientSize.Height - Height) / 2);
        }

        /// <summary>
        /// Saves the enabled states of the parent's controls.
        /// </summary>
        public Dictionary<string, bool> SaveParentContainerControlEnabledStates()
        {
            return ControlEnabledStates.SaveContainerControlEnabledStates((ContainerControl)Parent);
        }

        /// <summary>
        /// Disables the parent's controls, except those named in <paramref name="skipNames"/>.
        /// </summary>
        public void DisableParentContainerControls(params string[] skipNames)
        {
            ControlEnabledStates.DisableContainerControls((ContainerControl)Parent, skipNames);
        }

        /// <summary>
        /// Restores the enabled states saved by <see cref="SaveParentContainerControlEnabledStates"/>.
        /// </summary>
        public void RestoreParentContainerControlEnabledStates(Dictionary<string, bool> enabledStates)
        {
            ControlEnabledStates.RestoreContainerControlEnabledStates((ContainerControl)Parent, enabledStates);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Raises <see cref="CancelButtonClick"/>.
        /// </summary>
        protected virtual void OnCancelButtonClick(EventArgs e)
        {
            var h = CancelButtonClick;
            if (h != null) h(this, e);
        }

        /// <summary>
        /// Draws the border in <see cref="BorderColor"/>.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, _borderColor, ButtonBorderStyle.Solid);
        }

        #endregion
    }
}
