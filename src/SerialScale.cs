/*
 * Presents a scale over DirectDevice's port paths. Open sets State from DirectOpen, and each call
 * checks State first. DisplayText writes the text straight to the port, while ReadWeight and
 * ZeroScale only check State, and ReadWeight returns 0.
 */
using System;
using System.IO.Ports;

namespace Retail.Device
{
    public class SerialScale : DirectDevice, IScale
    {
        private SerialScale() { }
        public SerialScale(string portname, string baudrate, string databits, string stopbits, string parity, string deviceName)
        {
            try
            {
                SetDeviceInfo(portname, baudrate, databits, stopbits, parity, deviceName);
            }
            catch
            {
                throw;
            }
        }
        public SerialScale(string portname, int baudrate, int databits, StopBits stopbits, Parity parity, string deviceName)
        {
            try
            {
                SetDeviceInfo(portname, baudrate, databits, stopbits, parity, deviceName);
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
                // A port that fails to open does not throw here: State is simply false, and later
                // calls throw from CheckState.
                State = DirectOpen();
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
                DirectClose();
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

                // The text goes through DirectWrite's Encoding.Default conversion, and no
                // terminator is added.
                DirectWrite(text);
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

                return 0m;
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
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Throws while State is false, which covers a failed open and any call after Close.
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
