/*
 * Checks the text that OPOSLineDisplay puts on the simulated 2 x 20 display, which prints both
 * rows in brackets after each change.
 */
using Xunit;

namespace Retail.Device.Tests
{
    public class OPOSLineDisplayTests
    {
        private const string Blank = "[                    ]";

        [Fact]
        public void ShowsTextOnTheRows()
        {
            using (var display = new OPOSLineDisplay("LineDisplay1"))
            {
                // Replace strips carriage returns, so the check holds for either newline form.
                Assert.Equal(Blank + "\n" + Blank + "\n", Simulated.Output(display.Open).Replace("\r", ""));
                Assert.StartsWith("[Total          1,200]", Simulated.Output(() => display.TopText("Total", "1,200")));
                Assert.EndsWith("[Change           300]", Simulated.Output(() => display.BottomText("Change", "300")).TrimEnd());
                // The 25-character label is cut to the 20 columns, so the row shows only its first
                // 20 characters.
                Assert.StartsWith("[A long item name cut]", Simulated.Output(() => display.TopText("A long item name cut here", "")));
                Assert.Contains("[Change           300]", Simulated.Output(display.RefreshWindow));
                Assert.Equal(Blank + "\n" + Blank + "\n", Simulated.Output(display.Clear).Replace("\r", ""));
            }
        }
    }
}
