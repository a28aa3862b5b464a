using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Retail.Device.Tests
{
    /// <summary>
    /// The device end of a socat pair whose other end the library opens as its COM port. Bytes
    /// are read as Latin-1 text, one character a byte.
    /// </summary>
    internal sealed class DeviceEnd : IDisposable
    {
        private static readonly Encoding Bytes = Encoding.GetEncoding(28591);
        private readonly SerialPort m_Port;

        public DeviceEnd(string portName)
        {
            m_Port = new SerialPort(portName + ".device") { ReadTimeout = 300, Encoding = Bytes };
            m_Port.Open();
            Received();
        }

        /// <summary>
        /// All that arrives until nothing more comes for ReadTimeout.
        /// </summary>
        public string Received()
        {
            var received = new MemoryStream();
            var buffer = new byte[4096];
            try
            {
                while (true)
                    received.Write(buffer, 0, m_Port.Read(buffer, 0, buffer.Length));
            }
            catch (TimeoutException)
            {
            }
            return Bytes.GetString(received.ToArray());
        }

        public void Send(string text)
        {
            m_Port.Write(text);
        }

        public void Dispose()
        {
            m_Port.Close();
        }
    }
}
