/*
 * Checks OPOSCashDrawer against the simulated CashDrawer1. The tests cover opening the drawer,
 * lookup by service object name, and failure on an unknown name or on a call made before Open.
 */
using System;
using Microsoft.PointOfService;
using Xunit;

namespace Retail.Device.Tests
{
    public class OPOSCashDrawerTests
    {
        [Fact]
        public void CashDrawerOpenOpensTheDrawerUntilItIsPushedShut()
        {
            // This is the shared simulated drawer, so PushShut on it changes what the wrapper's
            // DrawerOpened reports.
            var device = (CashDrawer)Simulated.Device("CashDrawer", "CashDrawer1");
            using (var drawer = new OPOSCashDrawer("CashDrawer1"))
            {
                drawer.Open();
                Assert.False(drawer.DrawerOpened);
                Assert.Contains("[drawer opened]", Simulated.Output(drawer.CashDrawerOpen));
                Assert.True(drawer.DrawerOpened);
                device.PushShut();
                Assert.False(drawer.DrawerOpened);
            }
        }

        [Fact]
        public void OpenFindsTheDeviceByServiceObjectName()
        {
            // The simulated service object name is "Simulated " plus the type, so this name
            // resolves too.
            using (var drawer = new OPOSCashDrawer("Simulated CashDrawer"))
            {
                drawer.Open();
                Assert.True(drawer.State);
            }
        }

        [Fact]
        public void UnknownNameOrNoOpenFails()
        {
            var unknown = new OPOSCashDrawer("NoSuchDrawer");
            Assert.ThrowsAny<Exception>(() => unknown.Open());
            // A failed Open leaves State false.
            Assert.False(unknown.State);

            var notOpened = new OPOSCashDrawer("CashDrawer1");
            Assert.Equal("Device Open Error!", Assert.ThrowsAny<Exception>(() => notOpened.CashDrawerOpen()).Message);
        }
    }
}
