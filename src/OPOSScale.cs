/*
 * Wraps an OPOS scale found by its logical name. Open gets the device, starts it and sets State,
 * and each call checks State before it uses the device. Text display and zeroing are skipped
 * silently when the device reports no capability for them.
 */
using System;
using Microsoft.PointOfService;

namespace Retail.Device
{
    public class OPOSScale : OPOSDevice, IScale
    {
        private Scale m_OPOSDevice = null;

        private OPOSScale() { }
        public OPOSScale(string ldnname)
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



        public void Open()
        {
            try
            {
                Close();
                m_OPOSDevice = (Scale)GetOPOSDevice("Scale");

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
                if (null != m_OPOSDevice)
                {
                    OPOSDeviceClose(m_OPOSDevice);
                }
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

        public void DisplayText(string text)
        {
            try
            {
                CheckState();

                if (false == m_OPOSDevice.CapDisplayText)
                    return;

                m_OPOSDevice.DisplayText(text);
            }
            catch
            {
                throw;
            }
        }

        public decimal ReadWeight()
        {
            try
            {
                CheckState();
                // Waits up to 1000 ms for a stable weight; errors from the device, such as a
                // timeout, pass to the caller.
                return m_OPOSDevice.ReadWeight(1000);
            }
            catch
            {
                throw;
            }
        }

        public void ZeroScale()
        {
            try
            {
                CheckState();

                if (false == m_OPOSDevice.CapZeroScale)
                    return;

                m_OPOSDevice.ZeroScale();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Throws when Open has not succeeded or Close has run since, because Close clears State
        /// first.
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
