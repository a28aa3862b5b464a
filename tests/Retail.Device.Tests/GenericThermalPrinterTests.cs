/*
 * Drives GenericThermalPrinter over the COM6 serial pair and checks the exact bytes that DeviceEnd
 * reads back. The tests cover a receipt repeated per copy, a failed print that leaves the queue
 * empty, the drawer and cut commands, and an image sent in bands. Each test opens DeviceEnd before
 * the printer, so the pair is in place and stale bytes are drained.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Retail.Device.Tests
{
    public class GenericThermalPrinterTests
    {
        /// <summary>
        /// The print tests expect Feed then Cut after each copy.
        /// </summary>
        private const string Feed = "\x1b" + "d\x05";
        private const string Cut = "\x1dV\x01";

        [Fact]
        public void PrintsTheSameReceiptForEachCopy()
        {
            using (var device = new DeviceEnd("COM6"))
            using (var printer = new GenericThermalPrinter("COM6", "9600", "8", "1", "None", ""))
            {
                printer.Open();
                printer.SetEncoding("0");
                printer.Add(new ThermalPrinterObject { NormalString = "Coffee 3,000" }, true);
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Barcode, NormalString = "12345", BarcodeType = "Code128", Height = 162 }, true);
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Logo, NormalString = printer.LocationCenter, ImageString = printer.Logo(1) }, true);
                printer.Print(2);

                string sent = device.Received();
                // Print(2) sends the copies back to back, so the sent text must be the first half
                // repeated.
                string receipt = sent.Substring(0, sent.Length / 2);
                Assert.Equal(receipt + receipt, sent);
                // The whole byte sequence is compared, so any change in how a text, barcode or
                // logo line is encoded fails here.
                Assert.Equal("Coffee 3,000\n" + "\x1b" + "a\x00\x1dh\xa2\x1dw\x02\x1dH\x00\x1dkI\x07{B12345\x1b@"
                    + "\x1b" + "a\x01\x1cp\x01\x00\x1b" + "a\x00" + Feed + Cut, receipt);
            }
        }

        [Fact]
        public void PrintWithoutEncodingFailsAndEmptiesTheQueue()
        {
            using (var device = new DeviceEnd("COM6"))
            using (var printer = new GenericThermalPrinter("COM6", "9600", "8", "1", "None", ""))
            {
                printer.Open();
                printer.Add(new ThermalPrinterObject { NormalString = "Tea" }, true);
                // Without SetEncoding the print throws. The later print must then send only Milk,
                // which shows that the failed job's Tea line was dropped.
                Assert.ThrowsAny<Exception>(() => printer.Print(1));
                printer.SetEncoding("0");
                printer.Add(new ThermalPrinterObject { NormalString = "Milk" }, true);
                printer.Print(1);
                Assert.Equal("Milk\n" + Feed + Cut, device.Received());
            }
        }

        [Fact]
        public void CashDrawAndCutPaperReachThePort()
        {
            using (var device = new DeviceEnd("COM6"))
            using (var printer = new GenericThermalPrinter("COM6", "9600", "8", "1", "None", ""))
            {
                printer.Open();
                // Each Received call drains the port, so the drawer command and the cut are each
                // checked on their own.
                printer.CashDraw("");
                Assert.Equal("\x1bp\x00\x05\x0a", device.Received());
                printer.CutPaper();
                Assert.Equal(Cut, device.Received());
            }
        }

        [Fact]
        public void PrintsAnImageInBands()
        {
            string path = Path.Combine(Path.GetTempPath(), "retail-device-test.bmp");
            using (var image = new Bitmap(8, 30))
            {
                using (var graphics = Graphics.FromImage(image))
                    graphics.Clear(Color.White);
                // Only the top-left pixel is black, so the data right after the first band header
                // is expected to start with its set bit.
                image.SetPixel(0, 0, Color.Black);
                image.Save(path);
            }
            using (var device = new DeviceEnd("COM6"))
            using (var printer = new GenericThermalPrinter("COM6", "9600", "8", "1", "None", ""))
            {
                printer.Open();
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Image, ImageString = path }, true);
                printer.Print(1);

                string band = "\x1b*\x21\x08\x00";
                string sent = device.Received();
                Assert.Contains(band + "\x80\x00\x00", sent);
                // Split yields one more piece than there are matches, so Length - 1 counts the
                // band headers: two for the 30 rows.
                Assert.Equal(2, sent.Split(new[] { band }, StringSplitOptions.None).Length - 1);
            }
        }
    }
}
