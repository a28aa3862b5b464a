/*
 * Runs PrintGDI on GenericThermalPrinter and POSBankA10ThermalPrinter with a stub writer. The
 * writer's handlers count begin-print and page events and keep the last page settings. The tests
 * then check those counts, the paper size and margins the printer applied, and, through Jobs, how
 * many jobs reached the queue. Each printer is opened with a DeviceEnd already on the same port.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using Xunit;

namespace Retail.Device.Tests
{
    /// <summary>
    /// Printing through System.Drawing.Printing to the CUPS queue Receipt that the test command
    /// adds.
    /// </summary>
    public class PrintGDITests
    {
        /// <summary>
        /// Stands in for a real document writer: PrintGDI takes its size and handlers, and the
        /// fields record what the printer did with them.
        /// </summary>
        private sealed class Writer : IDocumentPrinterGDIWriter
        {
            public int Begun;
            public int Pages;
            public PageSettings Page;

            public Writer()
            {
                // With two copies the test expects this to reach 2, so each copy begins its own
                // print run.
                BeginPrintEventHandler = (sender, e) => Begun++;
                PrintPageEventHandler = (sender, e) =>
                {
                    Pages++;
                    Page = e.PageSettings;
                    e.Graphics.DrawString("Total 4,500", SystemFonts.DefaultFont, Brushes.Black, 0, 0);
                };
            }

            public PrintPageEventHandler PrintPageEventHandler { get; private set; }
            public float Height { get; set; }
            public float Width { get; set; }
            public bool IsSupportMultiPaging { get; set; }
            public PrintEventHandler BeginPrintEventHandler { get; set; }
        }

        /// <summary>
        /// Counts the jobs lpstat lists for Receipt. Output ends with a newline, so "a\nb\n" splits
        /// into three parts and gives 2, and empty output gives 0.
        /// </summary>
        private static int Jobs()
        {
            var lpstat = Process.Start(new ProcessStartInfo("lpstat", "-W all -o Receipt") { RedirectStandardOutput = true, UseShellExecute = false });
            string jobs = lpstat.StandardOutput.ReadToEnd();
            lpstat.WaitForExit();
            return jobs.Split('\n').Length - 1;
        }

        [Fact]
        public void PrintsEachCopyOnTheWritersPage()
        {
            using (new DeviceEnd("COM6"))
            using (var printer = new GenericThermalPrinter("COM6", "9600", "8", "1", "None", "Receipt"))
            {
                printer.Open();
                var writer = new Writer { Width = 300, Height = 400 };
                int before = Jobs();
                printer.PrintGDI(writer, 2);
                Assert.Equal(2, writer.Begun);
                Assert.Equal(2, writer.Pages);
                // The page the printer used takes its paper size from the writer's Width and
                // Height.
                Assert.Equal(new Size(300, 400), new Size(writer.Page.PaperSize.Width, writer.Page.PaperSize.Height));
                Assert.Equal(new Margins(0, 0, 0, 0), writer.Page.Margins);
                // Each copy adds its own job to the queue.
                Assert.Equal(before + 2, Jobs());
            }
        }

        [Fact]
        public void ZeroWidthTakesThePrintersDefaultPaper()
        {
            using (new DeviceEnd("COM7"))
            using (var printer = new POSBankA10ThermalPrinter("COM7", "9600", "8", "1", "None", "Receipt"))
            {
                printer.Open();
                var writer = new Writer { Width = 0, Height = 400 };
                printer.PrintGDI(writer, 1);
                // When Width is 0, PrintGDI writes the queue's default paper width back into the
                // writer.
                var paper = new PrinterSettings { PrinterName = "Receipt" }.DefaultPageSettings.PaperSize;
                // A zero default would make the next equality pass without proving anything.
                Assert.NotEqual(0, paper.Width);
                Assert.Equal(paper.Width, writer.Width);
                Assert.Equal(1, writer.Pages);
            }
        }
    }
}
