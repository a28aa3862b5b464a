/*
 * Reads scans from a serial port and types them into the focused window. Open opens the port
 * through DirectDevice, subscribes to the port's data event and points OnSendString at SendString.
 * On each arrival the handler waits briefly, reads whatever text is buffered into ScanData and
 * raises OnScanned with that text as the sender. SendString, reached through OnSendString, types
 * ScanData as keystrokes followed by Enter.
 */
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Retail.Device
{
    public class SerialScanner : DirectDevice, IScanner
    {
        private SerialScanner() { }
        public SerialScanner(string portname, string baudrate, string databits, string stopbits, string parity, string deviceName)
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
        public SerialScanner(string portname, int baudrate, int databits, StopBits stopbits, Parity parity, string deviceName)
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
                State = DirectOpen();
                // SerialPort is set only for a COM port name, so Open needs one. After a failed
                // serial open, the handler attaches to the unopened instance.
                SerialPort.DataReceived += SerialPort_DataReceived;
                OnSendString = SendString;
            }
            catch
            {
                throw;
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                try
                {
                    // The pause lets the rest of a scan arrive, so one ReadExisting gets the whole
                    // label rather than a part of it. The port raises this event on a secondary
                    // thread, so OnScanned subscribers run off the UI thread.
                    Thread.Sleep(100);
                }
                catch { }

                ScanData = SerialPort.ReadExisting();

                if (string.IsNullOrEmpty(ScanData))
                    return;

                if (null != OnScanned)
                {
                    // ScanData is passed as the sender, and no event arguments are given.
                    OnScanned(ScanData, null);
                }
            }
            catch { }
        }

        public void Close()
        {
            try
            {
                State = false;
                // Clear throws once the port is already gone; DirectClose still runs, and that
                // error is swallowed here.
                try
                {
                    Clear();
                }
                finally
                {
                    DirectClose();
                }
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

        public event EventHandler OnScanned;
        public SendKeyDelegate OnSendString { get; set; }

        public string ScanDataType { get; set; }
        public string ScanData { get; set; }

        /// <summary>
        /// Also drops unread input, so part of an old scan is not read later; it throws when
        /// SerialPort is null.
        /// </summary>
        public void Clear()
        {
            try
            {
                ScanDataType = string.Empty;
                ScanData = string.Empty;
                SerialPort.DiscardInBuffer();
            }
            catch
            {
                throw;
            }
        }

        public void SendString()
        {
            try
            {
                ScanData = ScanData.Replace("\r", "");
                ScanData = ScanData.Replace("\n", "");
                // CR and LF are removed first so each scan ends with exactly one Enter. Characters
                // that SendKeys treats as commands are sent in braces to be typed as written.
                SendKeys.Send(Regex.Replace(ScanData, "[+^%~(){}\\[\\]]", "{$0}"));
                SendKeys.Send("{Enter}");
            }
            catch
            {
                throw;
            }
        }
    }
}
