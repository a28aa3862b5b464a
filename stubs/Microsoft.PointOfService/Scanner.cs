// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;
using System.Text;

namespace Microsoft.PointOfService
{
    public class Scanner : PosCommon
    {
        public event EventHandler<DataEventArgs> DataEvent;

        public bool DataEventEnabled { get; set; }

        public bool DecodeData { get; set; }

        public byte[] ScanDataLabel { get; private set; }

        public BarCodeSymbology ScanDataType { get; private set; }

        /// <summary>
        /// The physical side: a label held in front of the scanner. Each open instance reads it
        /// only while it is enabled and its data events are enabled, which the event then turns
        /// off.
        /// </summary>
        public void PresentLabel(string label, BarCodeSymbology type)
        {
            foreach (Scanner scanner in OpenInstances)
                scanner.Read(label, type);
        }

        private void Read(string label, BarCodeSymbology type)
        {
            if (false == DeviceEnabled || false == DataEventEnabled)
                return;

            ScanDataLabel = Encoding.ASCII.GetBytes(label);
            ScanDataType = type;
            DataEventEnabled = false;
            if (null != DataEvent)
                DataEvent(this, new DataEventArgs());
        }
    }
}
