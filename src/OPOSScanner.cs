/*
 * Wraps an OPOS scanner found by its logical name and types each scanned label into the focused
 * window. Open starts the device, enables decoded data events and subscribes the handler. Each
 * data event reads the label and its type into ScanData and ScanDataType, enables events again and
 * sends the label, ended by a newline, as keystrokes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.PointOfService;
using Retail.Util;

namespace Retail.Device
{
    public class OPOSScanner : OPOSDevice, IScanner
    {
        private Scanner m_OPOSDevice = null;

        private OPOSScanner() { }
        public OPOSScanner(string ldnname)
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
                m_OPOSDevice = (Scanner)GetOPOSDevice("Scanner");

                if (false == OPOSDeviceStart(m_OPOSDevice))
                    throw new Exception(string.Empty);

                // No data is delivered until DataEventEnabled is set. The device clears it when it
                // delivers an event, which is why the handler sets it again.
                m_OPOSDevice.DataEventEnabled = true;
                // With DecodeData set, the device fills the label and type properties that the
                // handler reads.
                m_OPOSDevice.DecodeData = true;
                m_OPOSDevice.DataEvent += Scanner_DataEvent;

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

        public event EventHandler OnScanned;
        public SendKeyDelegate OnSendString { get; set; }

        public string ScanDataType { get; set; }
        public string ScanData { get; set; }

        /// <summary>
        /// Empties both values before each scan, so no text is left over from the previous label.
        /// </summary>
        public void Clear()
        {
            try
            {
                ScanDataType = string.Empty;
                ScanData = string.Empty;
            }
            catch
            {
                throw;
            }
        }
        
        public void Scanner_DataEvent(object sender, DataEventArgs e)
        {
            try
            {                
                Clear();

                byte[] label = m_OPOSDevice.ScanDataLabel;
                
                // Each byte becomes the char with the same code, so byte 0x41 gives 'A' and bytes
                // above 127 become Latin-1 characters; nothing is decoded.
                for (int i = 0; i < label.Length; i++)
                {
                    ScanData = ScanData + ((char)label[i]).ToString();
                }

                ScanDataType = ConvertUtil.Instance.ToString(m_OPOSDevice.ScanDataType);
                // Re-enabled once the label and its type are read, so the next scan can be
                // delivered without replacing them.
                m_OPOSDevice.DataEventEnabled = true;
                // Any CR and LF in the label are removed, and then one Environment.NewLine is
                // added, so each scan ends with a single line break.
                ScanData = ScanData.Replace("\r", "");
                ScanData = ScanData.Replace("\n", "");
                ScanData = ScanData + Environment.NewLine;

                // SendKeys treats +, ^, %, ~, parentheses, braces and brackets as commands, so each
                // is sent in braces to be typed as written. Errors are swallowed so the scanner
                // keeps running.
                SendKeys.Send(Regex.Replace(ScanData, "[+^%~(){}\\[\\]]", "{$0}"));
            }
            catch 
            { }
        }
    }
}
