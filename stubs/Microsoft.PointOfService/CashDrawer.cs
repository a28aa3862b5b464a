// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;

namespace Microsoft.PointOfService
{
    public class CashDrawer : PosCommon
    {
        public bool DrawerOpened { get; private set; }

        public void OpenDrawer()
        {
            CheckEnabled();
            DrawerOpened = true;
            Console.WriteLine("[drawer opened]");
        }
    }
}
