// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;

namespace Microsoft.PointOfService
{
    public class CashDrawer : PosCommon
    {
        private bool m_DrawerOpened;

        public bool DrawerOpened
        {
            get { return Drawer.m_DrawerOpened; }
        }

        public void OpenDrawer()
        {
            CheckEnabled();
            Drawer.m_DrawerOpened = true;
            Console.WriteLine("[drawer opened]");
        }

        /// <summary>
        /// The physical side: the drawer pushed shut by hand.
        /// </summary>
        public void PushShut()
        {
            Drawer.m_DrawerOpened = false;
        }

        private CashDrawer Drawer
        {
            get { return (CashDrawer)Hardware; }
        }
    }
}
