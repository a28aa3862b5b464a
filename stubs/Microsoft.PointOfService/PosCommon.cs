// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;
using System.Collections.Generic;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// Open, claim and enable, in that order, before a device acts.
    /// </summary>
    public abstract class PosCommon
    {
        private bool m_DeviceEnabled;
        private readonly List<PosCommon> m_OpenInstances = new List<PosCommon>();

        /// <summary>
        /// The simulated device behind the DeviceInfo, shared by all its instances.
        /// </summary>
        internal PosCommon Hardware { get; set; }

        /// <summary>
        /// The instances of this device that are open now.
        /// </summary>
        protected IEnumerable<PosCommon> OpenInstances
        {
            get { return Hardware.m_OpenInstances.ToArray(); }
        }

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
            if (false == Hardware.m_OpenInstances.Contains(this))
                Hardware.m_OpenInstances.Add(this);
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
            Hardware.m_OpenInstances.Remove(this);
        }

        protected void CheckEnabled()
        {
            if (false == DeviceEnabled)
                throw new InvalidOperationException("Device is not enabled.");
        }
    }
}
