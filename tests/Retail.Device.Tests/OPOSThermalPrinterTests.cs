/*
 * Checks what OPOSThermalPrinter sends to the simulated PosPrinter, whose output shows ESC as ^[
 * and a bracketed line for each barcode, DirectIO, bitmap and cut. The tests cover copies, queue
 * clearing after success and after failure, the drawer, logos, the character set and image
 * printing.
 */
using System;
using System.Drawing;
using System.Reflection;
using Microsoft.PointOfService;
using Xunit;

namespace Retail.Device.Tests
{
    public class OPOSThermalPrinterTests
    {
        /// <summary>
        /// Ending is expected after every copy: five blank lines and a 90 percent cut.
        /// </summary>
        private const string Ending = "\r\n\r\n\r\n\r\n\r\n[cut 90%]\n";

        [Fact]
        public void PrintsEachCopyAsOneReceipt()
        {
            using (var printer = new OPOSThermalPrinter("PosPrinter1"))
            {
                printer.Open();
                printer.Add(new ThermalPrinterObject { NormalString = printer.LocationCenter + "RECEIPT" }, true);
                // false leaves the line open, so the right-aligned amount follows on the same
                // printed line, as the expected receipt shows.
                printer.Add(new ThermalPrinterObject { NormalString = "Coffee " }, false);
                printer.Add(new ThermalPrinterObject { NormalString = printer.LocationRight + "3,000" }, true);
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Barcode, NormalString = "12345", BarcodeType = "Code128" }, true);
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Logo, NormalString = printer.LocationCenter, ImageString = printer.Logo(1) }, true);

                string paper = Simulated.Output(() => printer.Print(2));

                string receipt = "^[|cARECEIPT\r\nCoffee ^[|rA3,000\r\n[barcode Code128 12345]\n[DirectIO 100 0 ^[a\x01]\n[DirectIO 100 0 ^[|1B]\n" + Ending;
                Assert.Equal(receipt + receipt, paper);
                // The first Print empties the queue, so printing again writes nothing.
                Assert.Equal("", Simulated.Output(() => printer.Print(1)));
            }
        }

        [Fact]
        public void UnknownBarcodeTypeFailsAndEmptiesTheQueue()
        {
            using (var printer = new OPOSThermalPrinter("PosPrinter1"))
            {
                printer.Open();
                printer.Add(new ThermalPrinterObject { NormalString = "Tea" }, true);
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Barcode, NormalString = "1", BarcodeType = "NoSuchCode" }, true);
                // The unknown barcode type throws ArgumentException and the queued Tea line is
                // discarded, so the next print holds only Milk.
                Assert.ThrowsAny<ArgumentException>(() => printer.Print(1));
                printer.Add(new ThermalPrinterObject { NormalString = "Milk" }, true);
                Assert.Equal("Milk\r\n" + Ending, Simulated.Output(() => printer.Print(1)));
            }
        }

        [Fact]
        public void CashDrawLogoAndEncodingReachThePrinter()
        {
            using (var printer = new OPOSThermalPrinter("PosPrinter1"))
            {
                printer.Open();
                // Reflection reaches the private m_OPOSDevice so the test can read CharacterSet
                // directly.
                var device = (PosPrinter)typeof(OPOSThermalPrinter)
                    .GetField("m_OPOSDevice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(printer);
                Assert.Equal("[DirectIO 100 0 open]\n", Simulated.Output(() => printer.CashDraw("open")));

                printer.SetLogoImage(2, "logo.bmp");
                printer.Add(new ThermalPrinterObject { NormalString = printer.Logo(2) }, false);
                // SetLogoImage stores logo.bmp as bitmap 2, and Logo(2) prints it, shown by its
                // file name.
                Assert.StartsWith("[bitmap logo.bmp]\n", Simulated.Output(() => printer.Print(1)));

                printer.SetEncoding("949");
                Assert.Equal(949, device.CharacterSet);
                // Both the code page number and the name ks_c_5601 are expected to set character
                // set 949.
                printer.SetEncoding("ks_c_5601");
                Assert.Equal(949, device.CharacterSet);
            }
        }

        [Fact]
        public void PrintsAReceiptImage()
        {
            using (var printer = new OPOSThermalPrinter("PosPrinter1"))
            using (var image = new Bitmap(8, 4))
            {
                printer.Open();
                Assert.Equal("[bitmap 8x4]\n" + Ending + "[bitmap 8x4]\n" + Ending, Simulated.Output(() => printer.Print(image, 2)));
                // A null image prints nothing, whatever the copy count.
                Assert.Equal("", Simulated.Output(() => printer.Print(null, 2)));
            }
        }
    }
}
