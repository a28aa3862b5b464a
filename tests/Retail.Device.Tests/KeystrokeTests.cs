using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.PointOfService;
using Xunit;

namespace Retail.Device.Tests
{
    /// <summary>
    /// Scans typed as keystrokes into the focused window of the POS application.
    /// </summary>
    public class KeystrokeTests
    {
        /// <summary>
        /// What the scan types into the focused TextBox of a shown form.
        /// </summary>
        internal static string Typed(Action scan)
        {
            using (var form = new Form())
            using (var box = new TextBox())
            {
                form.Controls.Add(box);
                form.Show();
                form.Activate();
                Pump(() => Form.ActiveForm == form);
                box.Focus();
                Pump(() => false);
                box.Text = "";
                scan();
                Pump(() => false);
                return box.Text;
            }
        }

        /// <summary>
        /// Handles the window's events for up to a second, or until done.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 50 && false == done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void OPOSScannerTypesTheLabelOnceAfterReopening()
        {
            var device = (Scanner)Simulated.Device("Scanner", "Scanner1");
            using (var scanner = new OPOSScanner("Scanner1"))
            {
                scanner.Open();
                scanner.Close();
                scanner.Open();
                Assert.Equal("4901234567894", Typed(() => device.PresentLabel("4901234567894", BarCodeSymbology.EanJan13)));
            }
        }

        [Fact]
        public void SerialScannerTypesTheLabel()
        {
            using (var device = new DeviceEnd("COM5"))
            using (var scanner = new SerialScanner("COM5", "9600", "8", "1", "None", ""))
            {
                scanner.Open();
                device.Send("4901234567894\r\n");
                SerialScannerTests.RaiseDataReceived(scanner);
                Assert.Equal("4901234567894", Typed(() => scanner.OnSendString()));
            }
        }
    }
}
