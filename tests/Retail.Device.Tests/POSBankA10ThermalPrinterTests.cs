/*
 * Drives POSBankA10ThermalPrinter over COM7, whose other end is a DeviceEnd. It adds a text line,
 * a barcode and a logo, prints one copy and compares the exact bytes the device received, then
 * does the same for a cash drawer command.
 */
using Xunit;

namespace Retail.Device.Tests
{
    public class POSBankA10ThermalPrinterTests
    {
        [Fact]
        public void PrintsAReceiptAndOpensTheDrawer()
        {
            using (var device = new DeviceEnd("COM7"))
            using (var printer = new POSBankA10ThermalPrinter("COM7", "9600", "8", "1", "None", ""))
            {
                printer.Open();
                printer.SetEncoding("0");
                printer.Add(new ThermalPrinterObject { NormalString = "Coffee 3,000" }, true);
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Barcode, NormalString = "12345", BarcodeType = "Code93", Height = 162 }, true);
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Logo, NormalString = printer.LocationRight, ImageString = printer.Logo(1) }, true);
                printer.Print(1);
                // The expected string starts directly with the text line, so Open and
                // SetEncoding("0") put no bytes on the port ahead of it.
                Assert.Equal("Coffee 3,000\n" + "\x1b" + "a\x00\x1dh\xa2\x1dw\x02\x1dH\x00\x1dkH\x05" + "12345\x1b@"
                    + "\x1b" + "a\x02\x1cp\x01\x00\x1b" + "a\x00\x1b" + "d\x05\x1dV\x01", device.Received());
                printer.CashDraw("");
                // Only the drawer bytes are expected, so Received returns just what arrived since
                // its previous call.
                Assert.Equal("\x1bp\x00\x05\x0a", device.Received());
            }
        }
    }
}
