/*
 * Runs one sale on three devices found by logical name. It shows the total and the cash on the
 * line display, prints a receipt, then opens the cash drawer. The receipt has a centred title,
 * item lines, a bold total and a Code128 barcode. Each device is opened before use, and its using
 * block disposes it at the end.
 */
using Retail.Device;

namespace Example
{
    /// <summary>
    /// A sale as a POS application runs it: the total on the display, a receipt, the drawer.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            using (var display = new OPOSLineDisplay("LineDisplay1"))
            using (var printer = new OPOSThermalPrinter("PosPrinter1"))
            using (var drawer = new OPOSCashDrawer("CashDrawer1"))
            {
                display.Open();
                printer.Open();
                drawer.Open();

                // Per the display test, each row gets its label on the left and its amount
                // right-aligned in 20 columns.
                display.TopText("Total", "4,500");
                display.BottomText("Cash", "5,000");

                printer.Add(new ThermalPrinterObject { NormalString = printer.LocationCenter + "RECEIPT" }, true);
                printer.Add(new ThermalPrinterObject { NormalString = "Coffee            3,000" }, true);
                printer.Add(new ThermalPrinterObject { NormalString = "Bagel             1,500" }, true);
                printer.Add(new ThermalPrinterObject { NormalString = printer.Bold + "Total             4,500" }, true);
                printer.Add(new ThermalPrinterObject { Type = ThermalPrinterObject.LineType.Barcode, NormalString = "20261214001", BarcodeType = "Code128", Height = 60 }, true);
                // Print sends the queued lines, and its argument is the number of copies.
                printer.Print(1);

                drawer.CashDrawerOpen();
            }
        }
    }
}
