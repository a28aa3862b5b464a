/*
 * Shows text on SerialScale and reads the weight while the device sends nothing. It then checks
 * that ReadWeight fails after Close.
 */
using System;
using Xunit;

namespace Retail.Device.Tests
{
    public class SerialScaleTests
    {
        [Fact]
        public void ShowsTextAndReadsNoWeight()
        {
            using (var device = new DeviceEnd("COM4"))
            using (var scale = new SerialScale("COM4", "9600", "8", "1", "None", ""))
            {
                scale.Open();
                scale.DisplayText("Apples");
                Assert.Equal("Apples", device.Received());
                // With no data from the device, the weight read back is zero.
                Assert.Equal(0m, scale.ReadWeight());
                scale.Close();
                Assert.Equal("Device Open Error!", Assert.ThrowsAny<Exception>(() => scale.ReadWeight()).Message);
            }
        }
    }
}
