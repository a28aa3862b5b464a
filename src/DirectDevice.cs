/*
 * Drives a device over one of three paths chosen from the port name: a serial port when the name
 * starts with COM, an installed Windows printer when the name is USB, and otherwise a port written
 * through a Win32 file handle. A subclass first calls one SetDeviceInfo overload, which stores the
 * settings and sets the path flags. It then calls DirectOpen, DirectWrite, DirectClearOutput and
 * DirectClose, and each of these branches on the same flags. Raw bytes for the printer path go
 * through the spooler calls in SendBytesToPrinter, while images and page writers are printed
 * through PrintDocument. Parallel writes run on a background thread, which shares the bytes and
 * any error with LPTWrite through two fields.
 */
using Microsoft.Win32.SafeHandles;
using Retail.Util;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace Retail.Device
{
    public class DirectDevice
    {
        /// <summary>
        /// Gets a spooler handle by printer name through the ANSI entry point; the explicit LPStr
        /// marshalling sends the name as an ANSI string, and the handle must be released with
        /// ClosePrinter.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Level 1 makes the spooler read di as a DOC_INFO_1 structure, whose three string fields
        /// DOCINFOA lays out in the same order.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)]DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// Sends dwCount bytes from unmanaged memory at pBytes into the current page; dwWritten
        /// reports how many the spooler accepted.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        /// <summary>
        /// The layout is sequential, so the field order must match the native structure, and the
        /// ANSI strings pair with the A entry point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        /// <summary>
        /// These flags are set only by SetDeviceInfo; when both are false, writes take the parallel
        /// path. Every branch tests IsSerial first, so a COM name never reaches the USB path.
        /// </summary>
        private bool IsSerial { get; set; }
        private bool IsUSB { get; set; }

        private string m_PortName;
        private string m_DeviceName;
        private int m_BaudRate;
        private int m_DataBits;
        private StopBits m_StopBits;
        private Parity m_Parity;

        /// <summary>
        /// SerialOpen creates this port and SerialClose sets it back to null; subclasses read it
        /// directly, so it is null before a serial open and after a close.
        /// </summary>
        protected SerialPort SerialPort { get; private set; }

        /// <summary>
        /// LPTWrite sets these bytes before it starts the writer thread, and it reads the error
        /// only after the thread has ended or been aborted.
        /// </summary>
        private byte[] m_ParallelSendBytes;
        private Exception m_ParallelWriteError;

        public DirectDevice()
        { }

        /// <summary>
        /// Text settings come from configuration. Stop bits fall back to One and parity to None for
        /// any value not listed, and parity is matched case-insensitively, so "even" works.
        /// </summary>
        protected void SetDeviceInfo(string portname, string baudrate, string databits, string stopbits, string parity, string deviceName)
        {
            // A null port name, device name, stop-bits text or parity text throws here, and the
            // exception is rethrown unchanged.
            try
            {
                m_PortName = portname.Trim();
                m_BaudRate = ConvertUtil.Instance.ToInt32(baudrate);
                m_DataBits = ConvertUtil.Instance.ToInt32(databits);
                m_DeviceName = deviceName.Trim();

                // Only the exact texts listed match, so "1.0" or "0" fall to One.
                switch (stopbits.ToUpper())
                {
                    case "1":
                        m_StopBits = StopBits.One;
                        break;
                    case "1.5":
                        m_StopBits = StopBits.OnePointFive;
                        break;
                    case "2":
                        m_StopBits = StopBits.Two;
                        break;
                    default:
                        m_StopBits = StopBits.One;
                        break;
                }

                switch (parity.ToUpper())
                {
                    case "EVEN":
                        m_Parity = Parity.Even;
                        break;
                    case "MARK":
                        m_Parity = Parity.Mark;
                        break;
                    case "ODD":
                        m_Parity = Parity.Odd;
                        break;
                    case "SPACE":
                        m_Parity = Parity.Space;
                        break;
                    default:
                        m_Parity = Parity.None;
                        break;
                }
                // IndexOf == 0 means the name starts with COM in any case: "com3" is serial, but
                // "LPTCOM" is not.
                IsSerial = m_PortName.ToUpper().IndexOf("COM") == 0;

                // USB must be the whole name, so "USB001" is not matched and goes to the parallel
                // path.
                IsUSB = m_PortName.Equals("USB", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The typed values are stored as given, and the port name is not trimmed, so the COM and
        /// USB tests see it exactly as it was passed.
        /// </summary>
        protected void SetDeviceInfo(string portname, int baudrate, int databits, StopBits stopbits, Parity parity, string deviceName)
        {
            try
            {
                m_PortName = portname;
                m_BaudRate = baudrate;
                m_DataBits = databits;
                m_StopBits = stopbits;
                m_Parity = parity;
                m_DeviceName = deviceName.Trim();

                IsSerial = m_PortName.ToUpper().IndexOf("COM") == 0;

                IsUSB = m_PortName.Equals("USB", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reports whether the device can be used: the result of the serial open; for USB, whether
        /// m_DeviceName is an installed printer, with nothing opened; otherwise whether the port
        /// could be opened as a test. Any earlier connection is closed first, so reopening does not
        /// leave a serial port held.
        /// </summary>
        protected bool DirectOpen()
        {
            try
            {
                DirectClose();

                if (IsSerial)
                    return SerialOpen();

                if (IsUSB)
                {
                    // Installed printers are only listed while the spooler service runs, so it is
                    // started first, and waited for up to 10 seconds, since Start does not wait.
                    var service = new ServiceController("Spooler");
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    }
                    // The match against installed printer names is exact and case-sensitive.
                    return (from string m in PrinterSettings.InstalledPrinters select m).Any(m => m.Equals(m_DeviceName));
                }
                else
                    return LPTOpen();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Every non-serial device takes the LPT branch, which does nothing, because the USB and
        /// parallel paths hold no connection between writes.
        /// </summary>
        protected void DirectClose()
        {
            try
            {
                if (IsSerial)
                    SerialClose();
                else
                    LPTClose();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Each call opens the printer, wraps the bytes in one RAW document with one page and
        /// closes the printer again. An end call runs only when its matching start succeeded, and
        /// the handle is closed even when a start fails. The result is true only when WritePrinter
        /// reports success.
        /// </summary>
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, Int32 dwCount)
        {
            Int32 dwError = 0, dwWritten = 0;
            IntPtr hPrinter = IntPtr.Zero;
            DOCINFOA di = new DOCINFOA();
            bool bSuccess = false;

            di.pDocName = "My C#.NET RAW Document";
            // RAW passes the bytes to the printer without driver rendering, so control codes reach
            // the device as they were sent.
            di.pDataType = "RAW";

            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }

            if (false == bSuccess)
                dwError = Marshal.GetLastWin32Error();

            return bSuccess;
        }


        /// <summary>
        /// Copies the array into unmanaged memory because WritePrinter takes a pointer. The memory
        /// is freed before a failed send is turned into an exception.
        /// </summary>
        private void USBWrite(byte[] bytesToPrint)
        {
            IntPtr pBytes;
            Int32 dwCount = bytesToPrint.Length;

            pBytes = Marshal.AllocHGlobal(bytesToPrint.Length);

            Marshal.Copy(bytesToPrint, 0, pBytes, bytesToPrint.Length);

            bool sent = SendBytesToPrinter(m_DeviceName, pBytes, dwCount);

            Marshal.FreeHGlobal(pBytes);

            if (false == sent)
                throw new Exception("Printer Write Error!");
        }

        /// <summary>
        /// Prints one page through PrintDocument, with the image scaled into the page's visible
        /// clip area on the printer named by m_DeviceName.
        /// </summary>
        private void USBWrite(Image image)
        {
            try
            {
                var pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = m_DeviceName;
                pd.DocumentName = "POPs Retail Print";

                pd.PrintPage += (sender, e) =>
                    {
                        e.Graphics.DrawImage(image, e.Graphics.VisibleClipBounds);
                    };

                pd.Print();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A writer that gives both sizes gets a custom Slip paper of that size with zero margins.
        /// PaperSize counts in hundredths of an inch, so Width 300 and Height 1100 make a paper 3
        /// by 11 inches; fractions are cut off by the int casts.
        /// </summary>
        protected void DocumentWrite(IDocumentPrinterGDIWriter writer)
        {
            var pd = new PrintDocument();
            pd.PrintController = new StandardPrintController();
            pd.PrinterSettings.PrinterName = m_DeviceName;

            // When only one size is set, no custom paper is used: the set value is kept, and the
            // missing one is taken from the default paper and written back to the writer so its
            // handlers can lay out against it.
            if (writer.Height != 0f && writer.Width != 0f)
            {
                pd.DefaultPageSettings.PaperSize = new PaperSize("Slip", (int)writer.Width, (int)writer.Height);
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            }
            else
            {
                if (writer.Height == 0f)
                    writer.Height = pd.DefaultPageSettings.PaperSize.Height;
                if (writer.Width == 0f)
                    writer.Width = pd.DefaultPageSettings.PaperSize.Width;
            }

            // BeginPrint fires before the first PrintPage, so the writer can prepare its state
            // before drawing.
            pd.PrintPage += writer.PrintPageEventHandler;

            pd.BeginPrint += writer.BeginPrintEventHandler;

            pd.Print();

            pd.Dispose();
        }

        protected void DirectClearOutput()
        {
            try
            {
                if (IsSerial)
                    SerialClearOutput();
                else
                    LPTClearOutput();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Text is converted with Encoding.Default, so the bytes for non-ASCII text depend on the
        /// runtime and the machine settings.
        /// </summary>
        protected void DirectWrite(string sendstring)
        {
            try
            {
                DirectWrite(Encoding.Default.GetBytes(sendstring));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Serial is checked before USB, and any other port name goes to the parallel path.
        /// </summary>
        protected void DirectWrite(byte[] sendbytes)
        {
            try
            {
                if (IsSerial)
                    SerialWrite(sendbytes);
                else if (IsUSB)
                    USBWrite(sendbytes);
                else
                    LPTWrite(sendbytes);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Images go through the installed printer named by m_DeviceName whatever the port flags
        /// say.
        /// </summary>
        protected void DirectWrite(Image image)
        {
            try
            {
                USBWrite(image);
            }
            catch
            {
                throw;
            }
        }


        #region From Serial
        /// <summary>
        /// Builds a new port from the stored settings. Any failure, such as a missing or busy port
        /// or an invalid setting, returns false instead of throwing, and SerialPort is left holding
        /// the unopened instance.
        /// </summary>
        private bool SerialOpen()
        {
            try
            {
                SerialPort = new SerialPort();

                SerialPort.PortName = m_PortName;
                SerialPort.BaudRate = m_BaudRate;
                SerialPort.DataBits = m_DataBits;
                SerialPort.StopBits = m_StopBits;
                SerialPort.Parity = m_Parity;

                SerialPort.Open();

                return SerialPort.IsOpen;

            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Disposes the port and clears the property, so the next SerialOpen starts from a new
        /// instance; with no port it returns at once.
        /// </summary>
        private void SerialClose()
        {
            try
            {
                if (null == SerialPort)
                    return;

                if (SerialPort.IsOpen)
                    SerialPort.Close();

                SerialPort.Dispose();

                SerialPort = null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Drops bytes that have not been sent yet; with no port it does nothing.
        /// </summary>
        private void SerialClearOutput()
        {
            try
            {
                if (null != SerialPort)
                    SerialPort.DiscardOutBuffer();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes nothing and raises no error when the port is missing or closed, so writes after a
        /// failed open go nowhere silently.
        /// </summary>
        private void SerialWrite(byte[] sendbytes)
        {
            try
            {
                if (null == SerialPort || false == SerialPort.IsOpen)
                    return;

                SerialPort.Write(sendbytes, 0, sendbytes.Length);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region From LPT
        private bool LPTOpen()
        {
            try
            {
                // Opens for read as a test only; the handle is closed again, since with no sharing
                // allowed it would block the open made later in the writer thread.
                var sFile = WinAPI.CreateFile(m_PortName, 0x80000000u, 0u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);

                // A failed open gives false rather than an exception, and so does any exception
                // thrown by the open.
                if (sFile.IsClosed || sFile.IsInvalid)
                    return false;

                sFile.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// No handle is held between parallel writes, so there is nothing to close or clear.
        /// </summary>
        private void LPTClose()
        { }

        private void LPTClearOutput()
        { }

        /// <summary>
        /// The write runs on a background thread, so a port that never takes the data cannot block
        /// the caller for good. The loop checks every 100 ms, 101 times at most, which is about
        /// 10.1 seconds. A thread still running after that is aborted and an error is thrown;
        /// otherwise an error the thread stored is rethrown as the inner exception.
        /// </summary>
        private void LPTWrite(byte[] sendbytes)
        {
            try
            {
                m_ParallelSendBytes = sendbytes;
                // Cleared before each start so that an error from an earlier write is not reported
                // again.
                m_ParallelWriteError = null;

                var pthread = new Thread(ParallelPortWriteThread) { IsBackground = true };
                pthread.Start();

                var iCount = 0;

                do
                {
                    Thread.Sleep(100);

                    if (false == pthread.IsAlive)
                        break;

                    iCount++;
                }
                while (iCount <= 100);

                // A thread still alive after the wait means the write is stuck on the port.
                if (pthread.IsAlive)
                {
                    pthread.Abort();
                    pthread = null;
                    throw new Exception("Printer Write Error!");
                }

                if (null != m_ParallelWriteError)
                    throw new Exception("Printer Write Error!", m_ParallelWriteError);
            }
            catch { throw; }
        }

        /// <summary>
        /// Every failure, including an invalid handle, ends the thread and is kept for LPTWrite to
        /// throw.
        /// </summary>
        private void ParallelPortWriteThread()
        {
            try
            {
                // The port is opened with no sharing, for this one write only.
                var safeHandle = WinAPI.CreateFile(m_PortName, 0x40000000u, 0u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);
                if (safeHandle.IsInvalid)
                    throw new IOException("Printer Write Error!");

                // The FileStream takes over the handle, so closing the stream also closes it; the
                // check below then skips a second close.
                using (FileStream fsm = new FileStream(safeHandle, FileAccess.Write))
                {
                    fsm.Write(m_ParallelSendBytes, 0, m_ParallelSendBytes.Length);
                    fsm.Close();
                }

                if (!safeHandle.IsInvalid && !safeHandle.IsClosed)
                    safeHandle.Close();

            }
            catch (Exception ex)
            { m_ParallelWriteError = ex; }
        }
        #endregion
    }
}
