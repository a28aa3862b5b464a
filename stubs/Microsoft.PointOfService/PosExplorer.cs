// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;
using System.Linq;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// Finds the installed devices: one simulated device of each kind.
    /// </summary>
    public class PosExplorer
    {
        private static readonly DeviceInfo[] m_Devices =
        {
            new DeviceInfo("CashDrawer", "CashDrawer1", new CashDrawer()),
            new DeviceInfo("Scale", "Scale1", new Scale()),
            new DeviceInfo("Scanner", "Scanner1", new Scanner()),
            new DeviceInfo("LineDisplay", "LineDisplay1", new LineDisplay()),
            new DeviceInfo("PosPrinter", "PosPrinter1", new PosPrinter()),
        };

        /// <summary>
        /// Null when no device of the type has the logical name.
        /// </summary>
        public DeviceInfo GetDevice(string type, string logicalName)
        {
            return GetDevices(type).FirstOrDefault(info => info.LogicalName == logicalName);
        }

        public DeviceInfo[] GetDevices(string type)
        {
            return m_Devices.Where(info => info.Type == type).ToArray();
        }

        /// <summary>
        /// A new instance on each call, with its own open, claim and enable; every instance of a
        /// device shares the one simulated device behind its DeviceInfo.
        /// </summary>
        public PosCommon CreateInstance(DeviceInfo info)
        {
            PosCommon instance = (PosCommon)Activator.CreateInstance(info.Device.GetType());
            instance.Hardware = info.Device;
            return instance;
        }
    }
}
