// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// Open, claim and enable, in that order, before a device acts.
    /// </summary>
    public abstract class PosCommon
    {
        private bool m_DeviceEnabled;

        public ControlState State { get; private set; }

        public bool Claimed { get; private set; }

        public bool DeviceEnabled
        {
            get { return m_DeviceEnabled; }
            set
            {
                if (value && false == Claimed)
                    throw new InvalidOperationException("Device is not claimed.");
                m_DeviceEnabled = value;
            }
        }

        public void Open()
        {
            State = ControlState.Idle;
        }

        public void Claim(int timeout)
        {
            if (ControlState.Closed == State)
                throw new InvalidOperationException("Device is not open.");
            Claimed = true;
        }

        public void Release()
        {
            DeviceEnabled = false;
            Claimed = false;
        }

        public void Close()
        {
            Release();
            State = ControlState.Closed;
        }

        protected void CheckEnabled()
        {
            if (false == DeviceEnabled)
                throw new InvalidOperationException("Device is not enabled.");
        }
    }
}
