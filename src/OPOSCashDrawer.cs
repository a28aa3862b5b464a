/*
 * Wraps an OPOS cash drawer found by its logical name. Open closes any earlier device, gets one
 * through OPOSDevice and starts it, and only then sets State. CashDrawerOpen and DrawerOpened
 * depend on State, while Close and Dispose swallow errors so teardown does not throw.
 */
using System;
using Microsoft.PointOfService;

namespace Retail.Device
{
    public class OPOSCashDrawer : OPOSDevice, ICashDrawer
    {
        private CashDrawer m_OPOSDevice = null;

        private OPOSCashDrawer() { }
        public OPOSCashDrawer(string ldnname)
        {
            try
            {
                OPOSName = ldnname;
            }
            catch
            {
                throw;
            }
        }

        public bool State { get; private set; }

        public bool DrawerOpened
        {
            get
            {
                // While the drawer is not open, this returns false without touching the device;
                // otherwise it returns the device's own report.
                if (false == State) return false;
                if (null == m_OPOSDevice) return false;
                return m_OPOSDevice.DrawerOpened;
            }
        }

        public void Open()
        {
            try
            {
                Close();
                // GetOPOSDevice returns null when no device matches; the start then fails on the
                // null, and Open throws with an empty message.
                m_OPOSDevice = (CashDrawer)GetOPOSDevice("CashDrawer");

                if (false == OPOSDeviceStart(m_OPOSDevice))
                    throw new Exception(string.Empty);

                State = true;
            }
            catch
            {
                throw;
            }
        }

        public void Close()
        {
            try
            {
                State = false;
                if (null == m_OPOSDevice) return;
                OPOSDeviceClose(m_OPOSDevice);
                m_OPOSDevice = null;
            }
            catch { }
        }

        public void Dispose()
        {
            try
            {
                Close();
            }
            catch { }
        }

        public void CashDrawerOpen()
        {
            try
            {
                CheckState();
                m_OPOSDevice.OpenDrawer();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Throws when Open has not succeeded or Close has run since.
        /// </summary>
        private void CheckState()
        {
            try
            {
                if (false == State)
                    throw new Exception("Device Open Error!");
            }
            catch
            {
                throw;
            }
        }
    }
}
