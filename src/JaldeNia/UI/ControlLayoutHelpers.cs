using System.Linq;
using System.Windows.Forms;

namespace JaldeNia.UI
{
    /// <summary>
    /// Helpers that place and size controls. The gaps between controls come from their Margin.
    /// </summary>
    internal static class ControlLayoutHelpers
    {
        #region Public static methods

        /// <summary>
        /// Gives the buttons one width, wide enough for the longest single-line text but no wider
        /// than <paramref name="maxWidth"/>.
        /// </summary>
        public static void AutosizeSinglelineButtonsSameWidth(Button[] buttons, int maxWidth)
        {
            int width = buttons.Max(button => TextRenderer.MeasureText(button.Text, button.Font).Width
                                              + button.Padding.Horizontal + 16);
            width = System.Math.Min(width, maxWidth);
            foreach (var button in buttons)
            {
                button.Width = width;
            }
        }

        /// <summary>
        /// Places the control at the right edge of the container.
        /// </summary>
        public static void OffsetLeftFromContainerEdge(Control ctl, Control container)
        {
            ctl.Left = container.ClientSize.Width - ctl.Width - ctl.Margin.Right;
        }

        /// <summary>
        /// Places the controls one below the other, under and aligned with the first.
        /// </summary>
        public static void ArrangeControlsInColumn(Control[] controls)
        {
            for (int i = 1; i < controls.Length; i++)
            {
                var previous = controls[i - 1];
                controls[i].Left = previous.Left;
                controls[i].Top = previous.Bottom + previous.Margin.Bottom + controls[i].Margin.Top;
            }
        }

        /// <summary>
        /// Widens or narrows the control so that it ends just before the left edge of
        /// <paramref name="edge"/>.
        /// </summary>
        public static void AdjustWidthUpToControlEdge(Control ctl, Control edge)
        {
            ctl.Width = edge.Left - edge.Margin.Left - ctl.Margin.Right - ctl.Left;
        }

        /// <summary>
        /// Makes the control reach down to <paramref name="margin"/> pixels above the bottom of the
        /// container.
        /// </summary>
        public static void AdjustHeightToFillContainer(Control ctl, Control container, int margin)
        {
            ctl.Height = container.ClientSize.Height - ctl.Top - margin;
        }

        #endregion
    }
}
