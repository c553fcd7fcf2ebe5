/*
 * Tests static helpers for powers of two, float comparison and Windows Forms controls. The
 * controls covered are a numeric key filter, hyperlink detection in link labels, read-only text
 * boxes, status-bar panel borders, and saving, disabling and restoring enabled states on a form.
 * Each fact builds controls in memory, calls one helper and asserts the properties it leaves.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JaldeNia.Math;
using JaldeNia.UI;
using Xunit;

namespace PdfImageExtractor.Tests
{
    public class HelperTests
    {
        [Fact]
        public void PowerOfTwoAcceptsOnlyPowersThatFitAnInt()
        {
            Assert.Equal(1, MathHelpers.PowerOfTwo(0));
            // Exponent 30 is the largest power of two an int holds; 31 would overflow and must
            // throw, as must a negative exponent.
            Assert.Equal(1 << 30, MathHelpers.PowerOfTwo(30));
            Assert.Throws<ArgumentOutOfRangeException>(() => MathHelpers.PowerOfTwo(31));
            Assert.Throws<ArgumentOutOfRangeException>(() => MathHelpers.PowerOfTwo(-1));
            Assert.True(MathHelpers.FloatEqual(0.1f, 0.1f));
            // These differ by 0.0001, so FloatEqual's tolerance must be smaller than that.
            Assert.False(MathHelpers.FloatEqual(1f, 1.0001f));
        }

        /// <summary>
        /// Handled true on the returned args means the filter rejected the key; KeyChar shows any
        /// rewrite.
        /// </summary>
        private static KeyPressEventArgs Press(char key, string existingText, bool allowDecimalPoint)
        {
            var args = new KeyPressEventArgs(key);
            CommonControlHelpers.FilterInvalidNumericControlKeypresses(args, existingText, allowDecimalPoint);
            return args;
        }

        [Fact]
        public void NumericFilterTakesDigitsAndOneDecimalPoint()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The decimal point follows the thread culture, so the invariant culture fixes it to
            // '.', and the finally block restores the old culture for later tests on this thread.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.False(Press('5', "", false).Handled);
                Assert.False(Press('\b', "", false).Handled);
                Assert.True(Press('a', "", true).Handled);
                Assert.True(Press('.', "1", false).Handled);
                // A comma already in the text counts as the decimal point, so a second separator
                // is rejected.
                Assert.True(Press('.', "1,5", true).Handled);

                var comma = Press(',', "12", true);
                Assert.False(comma.Handled);
                // An accepted comma is rewritten to the culture's point.
                Assert.Equal('.', comma.KeyChar);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HyperlinksAreFoundInALinkLabelsText()
        {
            var label = new LinkLabel { Text = "Visit www.site.example/0260. or http://docs.example!" };

            CommonControlHelpers.SetLinkLabelHyperlinks(label, new[] { "www.site.example/", "docs.example", "x" });

            var links = label.Links.Cast<LinkLabel.Link>().Select(l => Tuple.Create(l.Start, l.Length, (string)l.LinkData));
            Assert.Equal(new[] { Tuple.Create(6, 21, "http://www.site.example/0260"), Tuple.Create(32, 19, "http://docs.example") }, links);

            // A base URL found inside a link that another base URL has made is not linked again.
            label.Text = "See www.site.example and site.example.";
            CommonControlHelpers.SetLinkLabelHyperlinks(label, new[] { "www.site.example", "site.example" });
            links = label.Links.Cast<LinkLabel.Link>().Select(l => Tuple.Create(l.Start, l.Length, (string)l.LinkData));
            Assert.Equal(new[] { Tuple.Create(4, 16, "http://www.site.example"), Tuple.Create(25, 12, "http://site.example") }, links);
        }

        [Fact]
        public void ReadOnlyTextboxKeepsItsColour()
        {
            var editable = new TextBox { BackColor = Color.Red };
            var readOnly = new TextBox { ReadOnly = true, BackColor = Color.Red };

            CommonControlHelpers.SetTextboxReadonly(editable);
            CommonControlHelpers.SetTextboxReadonly(readOnly);

            Assert.True(editable.ReadOnly);
            Assert.Equal(Color.Red, editable.BackColor);
            // A box switched to read-only keeps its back colour, while one that was already
            // read-only ends with the window colour.
            Assert.Equal(SystemColors.Window, readOnly.BackColor);
        }

        [Fact]
        public void StatusPanelShowsARightBorderOnlyWithTextAndBeforeTheLastPanel()
        {
            var first = new ToolStripStatusLabel();
            var last = new ToolStripStatusLabel();
            var elsewhere = new ToolStripStatusLabel { Text = "kept" };
            var strip = new StatusStrip();
            strip.Items.AddRange(new ToolStripItem[] { first, last });

            // A panel with text that has another panel after it gets a right border; null text
            // removes the border, and the last panel gets none.
            CommonControlHelpers.SetStatusBarPanelText(first, strip, "Ready");
            Assert.Equal(ToolStripStatusLabelBorderSides.Right, first.BorderSides);
            CommonControlHelpers.SetStatusBarPanelText(first, strip, null);
            Assert.Equal(ToolStripStatusLabelBorderSides.None, first.BorderSides);
            CommonControlHelpers.SetStatusBarPanelText(last, strip, "Done");
            Assert.Equal(ToolStripStatusLabelBorderSides.None, last.BorderSides);
            CommonControlHelpers.SetStatusBarPanelText(elsewhere, strip, "changed");
            Assert.Equal("kept", elsewhere.Text);
        }

        [Fact]
        public void EnabledStatesAreSavedDisabledWithSkipNamesAndRestored()
        {
            using (var form = new Form())
            {
                var a = new Button { Name = "btnA" };
                var b = new Button { Name = "btnB", Enabled = false };
                var progress = new Button { Name = "progress" };
                form.Controls.AddRange(new Control[] { a, b, progress });

                var states = ControlEnabledStates.SaveContainerControlEnabledStates(form);
                // Skip names ignore case, so PROGRESS spares the control named progress.
                ControlEnabledStates.DisableContainerControls(form, new[] { "PROGRESS" });
                Assert.False(a.Enabled);
                Assert.True(progress.Enabled);

                ControlEnabledStates.RestoreContainerControlEnabledStates(form, states);
                Assert.True(a.Enabled);
                // btnB was disabled when saved, so restoring leaves it disabled rather than
                // enabling every control.
                Assert.False(b.Enabled);
            }
        }
    }
}
