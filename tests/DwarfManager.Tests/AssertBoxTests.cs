/*
 * Drives AssertBox without a user. A Shown handler reads the dialog's title and every text box,
 * then presses Ignore so that Fail returns. The test checks that the title names the calling
 * method, that the message and value appear joined, and that an empty message makes the dialog
 * show the calling line's own source text.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DwarfManager;
using Xunit;

namespace DwarfManager.Tests
{
    public class AssertBoxTests
    {
        [Fact]
        public void FailShowsTheCallerAndTheMessage()
        {
            string title = null, text = null;
            EventHandler readAndIgnore = (sender, e) =>
            {
                AssertBox shown = (AssertBox)sender;
                title = shown.Text;
                text = string.Join("\n", shown.Controls.OfType<TextBox>().Select(t => t.Text));
                // Ignore sits inside the dialog's only Panel. Clicking it closes the dialog, so
                // Fail returns and Break stays false.
                shown.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Ignore").PerformClick();
            };
            using (AssertBox assertBox = new AssertBox())
            {
                assertBox.Shown += readAndIgnore;

                assertBox.Fail("Too many dwarves:", "9 of 8");

                // The title names the test method that called Fail, not AssertBox itself.
                Assert.Equal("Assertion failed in AssertBoxTests.FailShowsTheCallerAndTheMessage", title);
                Assert.Contains("Too many dwarves: 9 of 8", text);
                Assert.False(assertBox.Break);
            }
            // With no message, the failing line's own source text shows.
            using (AssertBox assertBox = new AssertBox())
            {
                assertBox.Shown += readAndIgnore;
                assertBox.Fail("", null); // the line shown
                // The expected text includes the trailing comment, so the whole source line is
                // shown. This string and the Fail line above must stay identical.
                Assert.Contains("assertBox.Fail(\"\", null); // the line shown", text);
            }
        }
    }
}
