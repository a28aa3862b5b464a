/*
 * Finds and starts OPOS devices for the device wrappers through PosExplorer. A device of the given
 * type is looked up by the logical name in OPOSName, then by an exact match on the service object
 * name. When asked, it also tries each device of that type until one opens, claims and enables.
 * The device found that way and IsDeviceReady stay on the instance between calls.
 */
using System;
using Microsoft.PointOfService;

namespace Retail.Device
{
    public class OPOSDevice
    {
        private PosExplorer PosExplorer { get; set; }
        private PosCommon SearchedDevice { get; set; }

        public string OPOSName { get; set; }

        protected bool IsDeviceReady { get; set; }

		public OPOSDevice()
		{ }

        protected object GetOPOSDevice(string opostype)
        {
            try
            {
                return GetOPOSDevice(opostype, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when no lookup finds a device. Once a connection search has started a
        /// device, IsDeviceReady stays set, and every later call that finds a device returns that
        /// same started instance.
        /// </summary>
        protected object GetOPOSDevice(string opostype, bool searchconnection)
        {
            try
            {
                // A new explorer is made on each call; SearchOPOSDevice reads this property, so it
                // must be set first.
                PosExplorer = new PosExplorer();

                var devinfo = PosExplorer.GetDevice(opostype, OPOSName);

                if (null == devinfo)
                {
                    devinfo = SearchOPOSDevice(opostype, SearchType.Name);
                }

                if (searchconnection && null == devinfo)
                {
                    devinfo = SearchOPOSDevice(opostype, SearchType.Connection);
                }

                if (null == devinfo)
                    return null;

                if (IsDeviceReady)
                {
                    return SearchedDevice;
                }

                return PosExplorer.CreateInstance(devinfo);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A search by name returns the first device whose service object name equals OPOSName
        /// exactly. A search by connection creates and starts each device in turn and keeps the
        /// first that starts in SearchedDevice; one that fails has already been closed by
        /// OPOSDeviceStart before the next is tried.
        /// </summary>
        private DeviceInfo SearchOPOSDevice(string opostype, SearchType searchtype)
        {
            try
            {
                foreach (DeviceInfo info in PosExplorer.GetDevices(opostype))
                {
                    switch (searchtype)
                    {
                        case SearchType.Name:
                            if (OPOSName.Equals(info.ServiceObjectName))
                            {
                                return info;
                            }
                            break;
                        case SearchType.Connection:
                            SearchedDevice = (PosCommon)PosExplorer.CreateInstance(info);
                            if (OPOSDeviceStart(SearchedDevice))
                            {
                                IsDeviceReady = true;
                                return info;
                            }
                            break;
                    }
                }

                return null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Opens the device, claims it with a 1000 ms timeout and enables it. Any failure closes it
        /// again and returns false, so callers get a bool rather than an exception.
        /// </summary>
        protected bool OPOSDeviceStart(PosCommon poscommon)
        {
            try
            {
                poscommon.Open();
                poscommon.Claim(1000);
                poscommon.DeviceEnabled = true;
                return true;
            }
            catch
            {
                OPOSDeviceClose(poscommon);
                return false;
            }
        }

        protected void OPOSDeviceClose(PosCommon poscommon)
        {
            try
            {
                // Releases the claim before closing; the close runs even when the release fails,
                // and errors are ignored so closing always finishes.
                try
                {
                    if (poscommon.Claimed)
                    {
                        poscommon.Release();
                    }
                }
                finally
                {
                    if (ControlState.Closed != poscommon.State)
                        poscommon.Close();
                }
            }
            catch { }
        }

        private enum SearchType
        {
            Name = 0,
            Connection = 1
        }
    }
}
