// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;

namespace Microsoft.PointOfService
{
    public class Scale : PosCommon
    {
        private decimal m_PlatterWeight;
        private decimal m_Zero;

        /// <summary>
        /// The physical side: what lies on the platter.
        /// </summary>
        public decimal PlatterWeight
        {
            get { return Platter.m_PlatterWeight; }
            set { Platter.m_PlatterWeight = value; }
        }

        public bool CapDisplayText
        {
            get { return true; }
        }

        public bool CapZeroScale
        {
            get { return true; }
        }

        public void DisplayText(string data)
        {
            CheckEnabled();
            Console.WriteLine("[scale] " + data);
        }

        public decimal ReadWeight(int timeout)
        {
            CheckEnabled();
            return Platter.m_PlatterWeight - Platter.m_Zero;
        }

        public void ZeroScale()
        {
            CheckEnabled();
            Platter.m_Zero = Platter.m_PlatterWeight;
        }

        private Scale Platter
        {
            get { return (Scale)Hardware; }
        }
    }
}
