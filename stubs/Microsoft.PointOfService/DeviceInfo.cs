// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.

namespace Microsoft.PointOfService
{
    /// <summary>
    /// One installed device: its type, logical name and service object name.
    /// </summary>
    public class DeviceInfo
    {
        internal DeviceInfo(string type, string logicalName, PosCommon device)
        {
            Type = type;
            LogicalName = logicalName;
            ServiceObjectName = "Simulated " + type;
            Device = device;
        }

        public string Type { get; private set; }

        public string LogicalName { get; private set; }

        public string ServiceObjectName { get; private set; }

        /// <summary>
        /// The simulated device itself, which holds what is physical; it is never handed out.
        /// </summary>
        internal PosCommon Device { get; private set; }
    }
}
