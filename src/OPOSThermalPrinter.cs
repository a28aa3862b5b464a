/*
 * Drives a receipt printer through the POS for .NET PosPrinter control, found by a logical device
 * name, instead of writing raw bytes to a port. Open claims and starts the device, and Add queues
 * ThermalPrinterObject entries. Print replays the queue inside a transaction print, waiting for
 * the control to go idle before each entry, then feeds, cuts and ends the transaction. The
 * formatting properties return escape sequences that the control reads inside PrintNormal text,
 * while logos and cash-drawer commands go out as raw data through DirectIO. All calls share
 * m_OPOSDevice and State, and Close resets both.
 */
using Microsoft.PointOfService;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace Retail.Device
{
    public class OPOSThermalPrinter : OPOSDevice, IThermalPrinter
    {
        /// <summary>
        /// Stores the logical device name and creates the queue. No device is claimed until Open.
        /// </summary>
        public OPOSThermalPrinter(string ldnname)
            : this()
        {
            try
            {
                OPOSName = ldnname;
                m_PrinterObjectList = new List<ThermalPrinterObject>();
            }
            catch { throw; }
        }

        private OPOSThermalPrinter()
        {
        }

        #region properties

        public bool State
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Null until Open and again after Close. ClearOutput and SetEncoding check it for null,
        /// and the other device calls rely on CheckState.
        /// </summary>
        private Microsoft.PointOfService.PosPrinter m_OPOSDevice;

        private readonly string m_Command = ((Char)27).ToString();
        /// <summary>
        /// CRLF here, where the direct-port printer uses a bare line feed.
        /// </summary>
        private readonly string m_LineEnd = "\r\n";

        private List<ThermalPrinterObject> m_PrinterObjectList;

        public string Normal
        {
            get { return string.Format("{0}|N", m_Command); }
        }

        /// <summary>
        /// Empty, so it adds nothing to text. GetDirectCommandAlignment maps it, like any
        /// unrecognised string, to 0.
        /// </summary>
        public string LocationNormal
        {
            get { return string.Empty; }
        }

        public string LocationCenter
        {
            get { return string.Format("{0}|cA", m_Command); }
        }

        public string LocationRight
        {
            get { return string.Format("{0}|rA", m_Command); }
        }

        public string Single
        {
            get { return string.Format("{0}|1C", m_Command); }
        }

        public string DoubleWide
        {
            get { return string.Format("{0}|2C", m_Command); }
        }

        public string DoubleHigh
        {
            get { return string.Format("{0}|3C", m_Command); }
        }

        public string DoubleWideHigh
        {
            get { return string.Format("{0}|4C", m_Command); }
        }

        public string Bold
        {
            get { return string.Format("{0}|bC", m_Command); }
        }

        public string Underline
        {
            get { return string.Format("{0}|uC", m_Command); }
        }

        public string ReverseVideo
        {
            get { return string.Format("{0}|rvC", m_Command); }
        }

        public string ScaleHorizonX2
        {
            get { return string.Format("{0}|2hC", m_Command); }
        }

        public string ScaleHorizonX3
        {
            get { return string.Format("{0}|3hC", m_Command); }
        }

        public string ScaleHorizonX4
        {
            get { return string.Format("{0}|4hC", m_Command); }
        }

        public string ScaleHorizonX5
        {
            get { return string.Format("{0}|5hC", m_Command); }
        }

        public string ScaleHorizonX6
        {
            get { return string.Format("{0}|6hC", m_Command); }
        }

        public string ScaleHorizonX7
        {
            get { return string.Format("{0}|7hC", m_Command); }
        }

        public string ScaleHorizonX8
        {
            get { return string.Format("{0}|8hC", m_Command); }
        }

        public string ScaleVerticalX2
        {
            get { return string.Format("{0}|2vC", m_Command); }
        }

        public string ScaleVerticalX3
        {
            get { return string.Format("{0}|3vC", m_Command); }
        }

        public string ScaleVerticalX4
        {
            get { return string.Format("{0}|4vC", m_Command); }
        }

        public string ScaleVerticalX5
        {
            get { return string.Format("{0}|5vC", m_Command); }
        }

        public string ScaleVerticalX6
        {
            get { return string.Format("{0}|6vC", m_Command); }
        }

        public string ScaleVerticalX7
        {
            get { return string.Format("{0}|7vC", m_Command); }
        }

        public string ScaleVerticalX8
        {
            get { return string.Format("{0}|8vC", m_Command); }
        }

        #region IDeviceBase 멤버

        public bool SupportMultiPaging { get; set; }

        public string PrinterName { get; set; }

        #endregion IDeviceBase 멤버

        private void CheckState()
        {
            try
            {
                if (State == false)
                    throw new Exception("Device Open Error!");
            }
            catch { throw; }
        }

        /// <summary>
        /// Runs one copy as a transaction. TransactionPrint with Transaction starts buffering, then
        /// the queue is printed, five blank lines are fed and the paper is cut. TransactionPrint
        /// with Normal ends the transaction.
        /// </summary>
        private void PrintStart()
        {
            try
            {
                m_OPOSDevice.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Transaction);

                foreach (ThermalPrinterObject obj in m_PrinterObjectList)
                {
                    // Sleeps in 1 ms steps until the control is idle before each entry.
                    while (m_OPOSDevice.State != ControlState.Idle)
                    {
                        Thread.Sleep(1);
                    }

                    switch (obj.Type)
                    {
                        case ThermalPrinterObject.LineType.Normal:
                            m_OPOSDevice.PrintNormal(PrinterStation.Receipt, obj.NormalString);
                            break;

                        case ThermalPrinterObject.LineType.Barcode:
                            // BarcodeType and the name of the Position value are parsed by name,
                            // so they must match BarCodeSymbology and BarCodeTextPosition member
                            // names exactly or Enum.Parse throws. The barcode is given the full
                            // receipt line width.
                            m_OPOSDevice.PrintBarCode(PrinterStation.Receipt, obj.NormalString,
                                (BarCodeSymbology)(Enum.Parse(typeof(BarCodeSymbology), obj.BarcodeType)), obj.Height, m_OPOSDevice.RecLineWidth, (int)obj.Align,
                                (BarCodeTextPosition)Enum.Parse(typeof(BarCodeTextPosition), obj.Position.ToString()));
                            break;

                        case ThermalPrinterObject.LineType.Image:
                            // ImageString holds a file path, and an empty path prints nothing.
                            if (!obj.ImageString.Equals(""))
                            {
                                m_OPOSDevice.PrintBitmap(PrinterStation.Receipt, obj.ImageString, PosPrinter.PrinterBitmapAsIs, (int)obj.Align);
                            }

                            break;

                        case ThermalPrinterObject.LineType.Logo:
                            // Ending the transaction prints the entries buffered so far before the
                            // raw alignment and logo bytes go out through DirectIO. A new
                            // transaction is then started for the remaining entries.
                            m_OPOSDevice.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Normal);

                            m_OPOSDevice.DirectIO(100, 0, GetDirectCommandAlignment(obj.NormalString));
                            m_OPOSDevice.DirectIO(100, 0, obj.ImageString);

                            m_OPOSDevice.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Transaction);
                            break;
                    }
                }
                m_OPOSDevice.PrintNormal(PrinterStation.Receipt, "\r\n\r\n\r\n\r\n\r\n");
                CutPaper();
                m_OPOSDevice.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Normal);
            }
            catch { throw; }
        }

        /// <summary>
        /// Prints one centered bitmap copy of the image, then feeds and cuts. It uses no
        /// transaction and no queue, and the Bitmap copy is disposed once printed.
        /// </summary>
        private void PrintStart(Image image)
        {
            try
            {
                using (Bitmap bitmap = new Bitmap(image))
                    m_OPOSDevice.PrintMemoryBitmap(PrinterStation.Receipt, bitmap, PosPrinter.PrinterBitmapAsIs, PosPrinter.PrinterBitmapCenter);
                m_OPOSDevice.PrintNormal(PrinterStation.Receipt, "\r\n\r\n\r\n\r\n\r\n");
                CutPaper();
            }
            catch { throw; }
        }

        /// <summary>
        /// Turns the alignment text stored in a Logo entry into a raw ESC 'a' sequence for
        /// DirectIO. Exactly LocationCenter gives 1 and exactly LocationRight gives 2; anything
        /// else, including extra text, gives 0.
        /// </summary>
        private string GetDirectCommandAlignment(string align)
        {
            try
            {
                int index = 0;

                if (align.Equals(LocationCenter))
                {
                    index = 1;
                }
                else if (align.Equals(LocationRight))
                {
                    index = 2;
                }
                else
                {
                    index = 0;
                }

                return string.Format("{0}a{1}", m_Command, (char)index);
            }
            catch { throw; }
        }

        /// <summary>
        /// Close runs first, so a second Open releases the previous device. State becomes true only
        /// after the device has started and letter quality is set, so any failure leaves it false.
        /// </summary>
        public void Open()
        {
            try
            {
                Close();

                m_OPOSDevice = (PosPrinter)GetOPOSDevice("PosPrinter");

                // A failed start comes out as an exception with an empty message.
                if (OPOSDeviceStart(m_OPOSDevice) == false)
                    throw new Exception(string.Empty);

                m_OPOSDevice.RecLetterQuality = true;

                State = true;
            }
            catch { throw; }
        }

        /// <summary>
        /// Never throws; State is cleared first so a half-finished close still blocks further
        /// printing, and the device is closed even when clearing its output fails.
        /// </summary>
        public void Close()
        {
            try
            {
                State = false;

                try
                {
                    ClearOutput();
                }
                finally
                {
                    if (m_OPOSDevice != null)
                        OPOSDeviceClose(m_OPOSDevice);
                }

                // Cleared so ClearOutput and SetEncoding skip the device from now on.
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

        public void Print()
        {
            try
            {
                Print(1);
            }
            catch { throw; }
        }

        /// <summary>
        /// Follows the same rules as the direct-port printer. A count below 1 prints once, the
        /// queue is emptied in finally, and a failure clears device output before rethrowing.
        /// </summary>
        public void Print(int count)
        {
            try
            {
                CheckState();

                if (m_PrinterObjectList.Count == 0)
                    return;

                if (count < 1)
                    count = 1;

                for (int i = 0; i < count; i++)
                {
                    PrintStart();
                }
            }
            catch { ClearOutput(); throw; }
            finally
            {
                m_PrinterObjectList.Clear();
            }
        }

        [Obsolete("Use GenericThermalPrinter instead")]
        public void PrintGDI(IDocumentPrinterGDIWriter writer, int printCount)
        {
            throw new NotImplementedException("No need to implement, Use GenericThermalPrinter instead");
        }

        /// <summary>
        /// Prints an image directly, without CheckState and without the queue. A null image returns
        /// silently, and a count below 1 prints once.
        /// </summary>
        public void Print(Image receiptImage, int count)
        {
            try
            {
                if (receiptImage == null)
                    return;

                if (count < 1)
                    count = 1;

                for (int i = 0; i < count; i++)
                {
                    PrintStart(receiptImage);
                }
            }
            catch { throw; }
        }

        public void Add(ThermalPrinterObject thermalprinterline, bool endline)
        {
            try
            {
                CheckState();

                // Only Normal lines take the CRLF. Other entries are queued unchanged, so Logo
                // alignment text stays exactly what the caller set.
                if (endline && thermalprinterline.Type == ThermalPrinterObject.LineType.Normal)
                    thermalprinterline.NormalString += m_LineEnd;

                m_PrinterObjectList.Add(thermalprinterline);
            }
            catch { throw; }
        }

        public void Remove(ThermalPrinterObject thermalprinterline)
        {
            try
            {
                CheckState();
                m_PrinterObjectList.Remove(thermalprinterline);
            }
            catch { throw; }
        }

        public void ClearOutput()
        {
            try
            {
                if (m_OPOSDevice != null)
                    m_OPOSDevice.ClearOutput();
            }
            catch { throw; }
        }

        public void CutPaper()
        {
            try
            {
                CheckState();

                // When the receipt station reports cut support, the control's cut is called with
                // 90. Otherwise the '|fP' escape sequence is sent through PrintNormal.
                if (m_OPOSDevice.CapRecPaperCut == true)
                {
                    m_OPOSDevice.CutPaper(90);
                }
                else
                {
                    m_OPOSDevice.PrintNormal(PrinterStation.Receipt, string.Format("{0}|fP", m_Command));
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Builds '|nB' after ESC with the index in decimal: index 2 gives ESC "|2B", the same
        /// index under which SetLogoImage stores a bitmap.
        /// </summary>
        public string Logo(int index)
        {
            try
            {
                return string.Format("{0}|{1}B", m_Command, index);
            }
            catch { throw; }
        }

        public void SetLogoImage(int index, string imagepath)
        {
            try
            {
                CheckState();
                // Registers the file under index for the receipt station, centered.
                m_OPOSDevice.SetBitmap(index, PrinterStation.Receipt, imagepath, PosPrinter.PrinterBitmapAsIs, PosPrinter.PrinterBitmapCenter);
            }
            catch { throw; }
        }

        public void CashDraw(string command)
        {
            try
            {
                CheckState();
                // Passes the caller's command unchanged through DirectIO 100, the same channel the
                // logo bytes use.
                m_OPOSDevice.DirectIO(100, 0, command);
            }
            catch { throw; }
        }

        public void SetEncoding(string code)
        {
            try
            {
                // Ignored while the device is closed or when code isn't a whole number. Otherwise
                // the number becomes the control's CharacterSet, so "949" sets 949.
                if (m_OPOSDevice == null || State == false) return;
                int _code = 0;
                if (!int.TryParse(code, out _code)) return;

                m_OPOSDevice.CharacterSet = _code;
            }
            catch { throw; }
        }
    }
}
