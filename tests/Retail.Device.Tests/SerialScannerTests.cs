/*
 * Sends a label from the DeviceEnd to SerialScanner and checks ScanData and the OnScanned event.
 * Clear then empties ScanData. The DataReceived event is raised by hand through reflection.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using Xunit;

namespace Retail.Device.Tests
{
    public class SerialScannerTests
    {
        /// <summary>
        /// Mono's SerialPort never raises DataReceived, so this raises it on the scanner's port as
        /// the host would once the data has arrived.
        /// </summary>
        internal static void RaiseDataReceived(SerialScanner scanner)
        {
            // The port sits in a non-public SerialPort property declared on DirectDevice and is
            // read from the scanner instance.
            var port = (SerialPort)typeof(DirectDevice).GetProperty("SerialPort", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scanner);
            // SerialDataReceivedEventArgs is built through its non-public constructor, with
            // SerialData.Chars as the event type.
            var args = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);
            typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialDataReceivedEventArgs) }, null).Invoke(port, new object[] { args });
        }

        [Fact]
        public void ReceivedLabelIsScanned()
        {
            using (var device = new DeviceEnd("COM5"))
            using (var scanner = new SerialScanner("COM5", "9600", "8", "1", "None", ""))
            {
                object scanned = null;
                // The handler keeps the sender, so the later assertion shows the scanned text
                // itself is passed as sender.
                scanner.OnScanned += (sender, e) => scanned = sender;
                scanner.Open();
                device.Send("4901234567894\r\n");
                // Must follow Send, so the handler finds the label already waiting on the port.
                RaiseDataReceived(scanner);
                Assert.Equal("4901234567894\r\n", scanner.ScanData);
                Assert.Equal("4901234567894\r\n", scanned);
                scanner.Clear();
                Assert.Equal("", scanner.ScanData);
            }
        }
    }
}
