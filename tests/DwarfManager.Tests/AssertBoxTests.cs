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
            using (AssertBox assertBox = new AssertBox())
            {
                string title = null, text = null;
                assertBox.Shown += (sender, e) =>
                {
                    title = assertBox.Text;
                    text = string.Join("\n", assertBox.Controls.OfType<TextBox>().Select(t => t.Text));
                    assertBox.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Ignore").PerformClick();
                };

                assertBox.Fail("Too many dwarves:", "9 of 8");

                Assert.Equal("Assertion failed in AssertBoxTests.FailShowsTheCallerAndTheMessage", title);
                Assert.Contains("Too many dwarves: 9 of 8", text);
                Assert.False(assertBox.Break);
            }
        }
    }
}
