/*
 * Checks that OPOSScale reads the simulated platter, zeroes it, and shows text on the scale.
 */
using Microsoft.PointOfService;
using Xunit;

namespace Retail.Device.Tests
{
    public class OPOSScaleTests
    {
        [Fact]
        public void ReadsZeroesAndShowsText()
        {
            var platter = (Scale)Simulated.Device("Scale", "Scale1");
            using (var scale = new OPOSScale("Scale1"))
            {
                scale.Open();
                platter.PlatterWeight = 1.25m;
                Assert.Equal(1.25m, scale.ReadWeight());
                // ZeroScale records the current 1.25 as zero, so the next read gives 1.25 - 1.25 =
                // 0.
                scale.ZeroScale();
                Assert.Equal(0m, scale.ReadWeight());
                Assert.Contains("[scale] Apples", Simulated.Output(() => scale.DisplayText("Apples")));
            }
        }
    }
}
