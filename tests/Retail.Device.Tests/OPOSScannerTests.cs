using System;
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
                Assert.Equal("4901234567894" + Environment.NewLine, scanner.ScanData);
                Assert.Equal("EanJan13", scanner.ScanDataType);
            }
        }
    }
}
