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
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Barcode, NormalString = "12345", BarcodeType = "Code93", Height = 60 }, true);
                printer.Print(1);
                Assert.Equal("Coffee 3,000\n", device.Received().Substring(0, 13));
                printer.CashDraw("");
                Assert.Equal("\x1bp\x00\x05\x0a", device.Received());
            }
        }
    }
}
