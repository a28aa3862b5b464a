/*
 * Checks that OPOSScanner exposes each scanned label through ScanData and ScanDataType, including
 * two labels scanned before the first is handled.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.PointOfService;
using Xunit;

namespace Retail.Device.Tests
{
    public class OPOSScannerTests
    {
        [Fact]
        public void ScannedLabelSetsScanDataAndType()
        {
            var device = (Scanner)Simulated.Device("Scanner", "Scanner1");
            using (var scanner = new OPOSScanner("Scanner1"))
            {
                scanner.Open();
                device.PresentLabel("4901234567894\r\n", BarCodeSymbology.EanJan13);
                // The label ends in CR LF, and ScanData is expected to end in Environment.NewLine.
                Assert.Equal("4901234567894" + Environment.NewLine, scanner.ScanData);
                Assert.Equal("EanJan13", scanner.ScanDataType);
            }
        }

        [Fact]
        public void LabelsScannedInQuickSuccessionAreEachRead()
        {
            var device = (Scanner)Simulated.Device("Scanner", "Scanner1");
            using (var scanner = new OPOSScanner("Scanner1"))
            {
                scanner.Open();
                // Reflection reads the private m_OPOSDevice so the test can attach its own
                // DataEvent handler; renaming that field breaks this test.
                var own = (Scanner)typeof(OPOSScanner).GetField("m_OPOSDevice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scanner);
                var read = new List<string>();
                own.DataEvent += (sender, e) => read.Add(scanner.ScanData);
                device.PresentLabels(BarCodeSymbology.EanJan13, "4901234567894", "4901234567900");
                // The simulated scanner raises the second event only after the first handler
                // returns, so each handler sees its own label.
                Assert.Equal(new[] { "4901234567894" + Environment.NewLine, "4901234567900" + Environment.NewLine }, read);
            }
        }
    }
}
