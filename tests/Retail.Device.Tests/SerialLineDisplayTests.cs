/*
 * Opens SerialLineDisplay against a DeviceEnd on COM3 and checks the text the display writes after
 * Open and after TopText. It also checks that BottomText writes nothing once SetInfo has resized
 * the display.
 */
using Xunit;

namespace Retail.Device.Tests
{
    public class SerialLineDisplayTests
    {
        [Fact]
        public void ClearsAndShowsText()
        {
            using (var device = new DeviceEnd("COM3"))
            using (var display = new SerialLineDisplay("COM3", "9600", "8", "1", "None", ""))
            {
                display.Open();
                Assert.Equal("\x0B" + new string(' ', 40), device.Received());
                display.TopText("Total", "1,200");
                // The label and value fill a 20-character line: 5 characters, then 10 spaces, then
                // 5.
                Assert.Equal("Total          1,200", device.Received());
            }
        }

        [Fact]
        public void SetInfoChangesTheSizeAndDropsTheBottomLine()
        {
            using (var device = new DeviceEnd("COM3"))
            using (var display = new SerialLineDisplay("COM3", "9600", "8", "1", "None", ""))
            {
                display.Open();
                display.SetInfo(4, 40);
                Assert.Equal(4, display.RowCount);
                Assert.Equal(40, display.ColumnCount);
                // Discards what Open and SetInfo wrote, so the next assertion sees only
                // BottomText's output.
                device.Received();
                display.BottomText("Change", "300");
                Assert.Equal("", device.Received());
            }
        }
    }
}
