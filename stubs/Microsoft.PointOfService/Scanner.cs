// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.PointOfService
{
    public class Scanner : PosCommon
    {
        private readonly Queue<KeyValuePair<string, BarCodeSymbology>> m_Labels = new Queue<KeyValuePair<string, BarCodeSymbology>>();
        private bool m_DataEventEnabled;
        private int m_PendingEvents;

        public event EventHandler<DataEventArgs> DataEvent;

        public bool DataEventEnabled
        {
            get { return m_DataEventEnabled; }
            set
            {
                m_DataEventEnabled = value;
                Deliver();
            }
        }

        public bool DecodeData { get; set; }

        public byte[] ScanDataLabel { get; private set; }

        public BarCodeSymbology ScanDataType { get; private set; }

        /// <summary>
        /// The physical side: a label held in front of the scanner.
        /// </summary>
        public void PresentLabel(string label, BarCodeSymbology type)
        {
            PresentLabels(type, label);
        }

        /// <summary>
        /// The physical side: labels scanned in quick succession, all read before the application
        /// handles the first. Each open instance queues them while it is enabled.
        /// </summary>
        public void PresentLabels(BarCodeSymbology type, params string[] labels)
        {
            foreach (Scanner scanner in OpenInstances)
            {
                if (false == scanner.DeviceEnabled)
                    continue;
                foreach (string label in labels)
                    scanner.m_Labels.Enqueue(new KeyValuePair<string, BarCodeSymbology>(label, type));
                scanner.Deliver();
            }
        }

        /// <summary>
        /// While data events are enabled, the next queued label goes into ScanDataLabel and
        /// ScanDataType at once and data events turn off. Its event is raised when no other event
        /// is being handled.
        /// </summary>
        private void Deliver()
        {
            if (false == m_DataEventEnabled || 0 == m_Labels.Count)
                return;

            KeyValuePair<string, BarCodeSymbology> next = m_Labels.Dequeue();
            ScanDataLabel = Encoding.ASCII.GetBytes(next.Key);
            ScanDataType = next.Value;
            m_DataEventEnabled = false;
            if (0 < m_PendingEvents++)
                return;

            for (; 0 < m_PendingEvents; m_PendingEvents--)
            {
                if (null != DataEvent)
                    DataEvent(this, new DataEventArgs());
            }
        }
    }
}
