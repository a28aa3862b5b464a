/*
 * Drives a serial-port receipt printer by turning queued ThermalPrinterObject lines into one
 * buffer of control bytes and writing it through the DirectDevice base. Open only probes the port
 * and records the result in State. Add, Remove, Print, PrintGDI, CutPaper and CashDraw each call
 * CheckState first, so Open must succeed before them. SetEncoding must run before Normal lines are
 * printed, because only it sets m_Encoding. Print calls PrintStart once per copy; PrintStart
 * reopens the connection, encodes every queued line by its LineType, appends a feed and cut, then
 * closes again. The queue is emptied after every Print, whether it succeeded or not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Text;
using Retail.Util;

namespace Retail.Device
{
    public class POSBankA10ThermalPrinter : DirectDevice, IThermalPrinter
    {
        /// <summary>
        /// Private so the list exists before either public constructor reaches SetDeviceInfo; both
        /// chain here with : this().
        /// </summary>
        private POSBankA10ThermalPrinter()
        {
            try
            {
                m_PrinterObjectList = new List<ThermalPrinterObject>();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Takes the port settings as text and passes them to the base class's string overload of
        /// SetDeviceInfo; the next constructor does the same with typed values.
        /// </summary>
        public POSBankA10ThermalPrinter(string portname, string baudrate, string databits, string stopbits, string parity, string deviceName)
            : this()
        {
            try
            {
                SetDeviceInfo(portname, baudrate, databits, stopbits, parity, deviceName);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public POSBankA10ThermalPrinter(string portname, int baudrate, int databits, StopBits stopbits, Parity parity, string deviceName)
            : this()
        {
            try
            {
                SetDeviceInfo(portname, baudrate, databits, stopbits, parity, deviceName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queued lines in print order: Add appends, Remove drops one, and Print clears the list in
        /// its finally block.
        /// </summary>
        private List<ThermalPrinterObject> m_PrinterObjectList;
        /// <summary>
        /// ASCII ESC (27), the prefix of most sequences below; Command(29) supplies the other
        /// prefix, GS.
        /// </summary>
        private readonly string m_Command = ((char)27).ToString();
        /// <summary>
        /// Line feed (10) that Add appends to Normal lines when endline is true.
        /// </summary>
        private readonly string m_LineEnd = ((char)10).ToString();

        /// <summary>
        /// Set only by Open, from the DirectOpen result, and cleared by Close; CheckState throws
        /// while it is false.
        /// </summary>
        public bool State { get; private set; }

        public string Normal
        {
            get
            {
                // Sends the same command letters as Underline, Bold, ReverseVideo and the GS !
                // size properties, each with argument 0 where those send 1 or a size value.
                return string.Format("{0}-{1}{0}G{1}{2}B{1}{2}!{1}", m_Command, Command(0), Command(29));
            }
        }

        /// <summary>
        /// ESC a followed by 0, 1 or 2. WriteImageAlign compares Image line text against
        /// LocationCenter or LocationRight followed by LocationNormal, so these exact strings
        /// matter.
        /// </summary>
        public string LocationNormal { get { return string.Format("{0}a{1}", m_Command, Command(0)); } }
        public string LocationCenter { get { return string.Format("{0}a{1}", m_Command, Command(1)); } }
        public string LocationRight { get { return string.Format("{0}a{1}", m_Command, Command(2)); } }

        /// <summary>
        /// Single, DoubleWide, DoubleHigh and DoubleWideHigh all use GS ! with one argument;
        /// DoubleWide sends the same bytes as ScaleHorizonX2, and DoubleHigh the same as
        /// ScaleVerticalX2.
        /// </summary>
        public string Single { get { return string.Format("{0}!{1}", Command(29), Command(0)); } }
        public string DoubleWide { get { return string.Format("{0}!{1}", Command(29), Command(16)); } }
        public string DoubleHigh { get { return string.Format("{0}!{1}", Command(29), Command(1)); } }
        public string DoubleWideHigh { get { return string.Format("{0}!{1}", Command(29), Command(17)); } }
        public string Bold { get { return string.Format("{0}G{1}", m_Command, Command(1)); } }
        public string Underline { get { return string.Format("{0}-{1}", m_Command, Command(1)); } }
        public string ReverseVideo { get { return string.Format("{0}B{1}", Command(29), Command(1)); } }

        /// <summary>
        /// ScaleHorizonXn sends (n - 1) × 16 as the GS ! argument, so X4 sends 48.
        /// </summary>
        public string ScaleHorizonX2 { get { return string.Format("{0}!{1}", Command(29), Command(16)); } }
        public string ScaleHorizonX3 { get { return string.Format("{0}!{1}", Command(29), Command(32)); } }
        public string ScaleHorizonX4 { get { return string.Format("{0}!{1}", Command(29), Command(48)); } }
        public string ScaleHorizonX5 { get { return string.Format("{0}!{1}", Command(29), Command(64)); } }
        public string ScaleHorizonX6 { get { return string.Format("{0}!{1}", Command(29), Command(80)); } }
        public string ScaleHorizonX7 { get { return string.Format("{0}!{1}", Command(29), Command(96)); } }
        public string ScaleHorizonX8 { get { return string.Format("{0}!{1}", Command(29), Command(112)); } }

        /// <summary>
        /// ScaleVerticalXn sends n - 1 instead, so X4 sends 3.
        /// </summary>
        public string ScaleVerticalX2 { get { return string.Format("{0}!{1}", Command(29), Command(1)); } }
        public string ScaleVerticalX3 { get { return string.Format("{0}!{1}", Command(29), Command(2)); } }
        public string ScaleVerticalX4 { get { return string.Format("{0}!{1}", Command(29), Command(3)); } }
        public string ScaleVerticalX5 { get { return string.Format("{0}!{1}", Command(29), Command(4)); } }
        public string ScaleVerticalX6 { get { return string.Format("{0}!{1}", Command(29), Command(5)); } }
        public string ScaleVerticalX7 { get { return string.Format("{0}!{1}", Command(29), Command(6)); } }
        public string ScaleVerticalX8 { get { return string.Format("{0}!{1}", Command(29), Command(7)); } }

        public string EncodingCode { get; set; }
        /// <summary>
        /// Encoding for Normal line text; only SetEncoding assigns it.
        /// </summary>
        private Encoding m_Encoding;

        public bool SupportMultiPaging { get; set; }

        public string PrinterName { get; set; }

        /// <summary>
        /// Turns a code into the one-character string that carries it. PrintStart writes these
        /// sequences through its Latin-1 writer, where a code from 0 to 255 becomes exactly that
        /// byte.
        /// </summary>
        private string Command(int code)
        {
            try
            {
                return ((char)code).ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Guard at the start of the queuing and output calls; it throws a plain Exception until
        /// Open has set State.
        /// </summary>
        private void CheckState()
        {
            try
            {
                if (State == false)
                {
                    throw new Exception("Device Open Error!");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds one full copy in memory and sends it with a single DirectWrite. The connection is
        /// closed and reopened first so each copy starts on a fresh DirectOpen.
        /// </summary>
        private void PrintStart()
        {
            try
            {
                DirectClose();
                DirectOpen();

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Latin-1 writes each char code 0 to 255 as that one byte.
                    using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream, Encoding.GetEncoding(28591)))
                    {
                        // Line
                        foreach (ThermalPrinterObject printerobject in m_PrinterObjectList)
                        {
                            // Normal text goes through m_Encoding, Barcode and Logo sequences go
                            // through the Latin-1 writer as chars, and Image lines become raster
                            // bytes from ImageCommand; any other type writes nothing.
                            switch (printerobject.Type)
                            {
                                case ThermalPrinterObject.LineType.Normal:
                                    binaryWriter.Write(m_Encoding.GetBytes(printerobject.NormalString));
                                    break;
                                case ThermalPrinterObject.LineType.Barcode:
                                    // BarcodeType "Code93" selects 72; any other value, including
                                    // null, selects 73, and only 73 gets chars 123 and 66 placed
                                    // before the data.
                                    int printType = printerobject.BarcodeType == "Code93" ? 72 : 73;
                                    string barcodeData = printerobject.NormalString;
                                    if (printType == 73)
                                    {
                                        barcodeData = this.Command(123) + this.Command(66) + barcodeData;
                                    }

                                    // Position maps Above to 1, Below to 2, and None or any other
                                    // value to 0. Align is matched by enum name, so Center gives
                                    // 1, Right gives 2 and Left gives 0.
                                    int printWhere = printerobject.Position == ThermalPrinterObject.LinePosition.Above ? 1 : printerobject.Position == ThermalPrinterObject.LinePosition.Below ? 2 : 0;
                                    int align = printerobject.Align.ToString().ToUpper() == "CENTER" ? 1 : printerobject.Align.ToString().ToUpper() == "RIGHT" ? 2 : 0;

                                    binaryWriter.Write(string.Format("{0}a{1}", m_Command, this.Command(align)).ToCharArray());
                                    // Height goes out as one char, so only values 0 to 255 arrive
                                    // as that single byte; GS w is always sent with 2.
                                    binaryWriter.Write(string.Format("{0}h{1}", this.Command(29), this.Command(printerobject.Height)).ToCharArray());
                                    binaryWriter.Write(string.Format("{0}w{1}", this.Command(29), this.Command(2)).ToCharArray());
                                    binaryWriter.Write(string.Format("{0}H{1}", this.Command(29), this.Command(printWhere)).ToCharArray());
                                    // The length goes out as one char ahead of the data. For
                                    // example, 12 characters of Code93 data give 12, while 12
                                    // characters under type 73 give 14 because of the two prefix
                                    // chars. The count has to stay within 255 to fit that byte.
                                    binaryWriter.Write(string.Format("{0}k{1}{2}{3}", this.Command(29), this.Command(printType), this.Command(barcodeData.Length), barcodeData).ToCharArray());
                                    // Every barcode ends with ESC @, the same trailer that Image
                                    // lines get.
                                    binaryWriter.Write(string.Format("{0}@", m_Command).ToCharArray());
                                    break;
                                case ThermalPrinterObject.LineType.Image:
                                    // NormalString still carries the LocationNormal that Add
                                    // appended, and that suffix is what WriteImageAlign compares
                                    // against; ImageString is the bitmap path.
                                    this.WriteImageAlign(binaryWriter, printerobject.NormalString);
                                    binaryWriter.Write(ImageCommand(printerobject.ImageString));
                                    binaryWriter.Write(string.Format("{0}@", m_Command).ToCharArray());
                                    break;
                                case ThermalPrinterObject.LineType.Logo:
                                    // Logo lines write NormalString and then ImageString with no
                                    // encoding step. The LocationNormal that Add appended is sent
                                    // after the logo, so the logo keeps the caller's alignment.
                                    binaryWriter.Write(printerobject.NormalString.Remove(printerobject.NormalString.Length - LocationNormal.Length).ToCharArray());
                                    binaryWriter.Write(printerobject.ImageString.ToCharArray());
                                    binaryWriter.Write(LocationNormal.ToCharArray());
                                    break;
                                default:
                                    break;
                            }
                        }

                        // After all lines, each copy ends with ESC d 5 and then GS V 1, the same
                        // bytes CutPaper sends.
                        binaryWriter.Write(string.Format("{0}d{1}", m_Command, this.Command(5)).ToCharArray());
                        binaryWriter.Write(string.Format("{0}V{1}", this.Command(29), this.Command(1)).ToCharArray());
                        binaryWriter.Flush();

                        // Nothing is written until the whole buffer is built, so an exception from
                        // any line aborts this copy before any byte reaches the port.
                        DirectWrite(memoryStream.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closed after every copy, even a failed one, so Print(count) reconnects count
                // times.
                DirectClose();
            }
        }

        /// <summary>
        /// Converts a bitmap file into bands 24 pixels high, with the line spacing set to 24 to
        /// match the band height. Each band gets a header carrying the width as two little-endian
        /// bytes, then three bytes per column. Example: a 200×50 image sends width bytes 200 and 0
        /// and three bands, at offsets 0, 24 and 48. Rows 50 to 71 of the last band fall past the
        /// bit array and print blank.
        /// </summary>
        private byte[] ImageCommand(string path)
        {
            try
            {
                int width = 0;
                int height = 0;
                BitArray bits = GetBitmapData(path, out width, out height);

                // Only the low two bytes are sent, which cover widths up to 65535.
                byte[] widthBytes = BitConverter.GetBytes(width);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
                    {
                        binaryWriter.Write((char)27);
                        binaryWriter.Write((char)51);
                        binaryWriter.Write((byte)24);

                        int offset = 0;
                        while (offset < height)
                        {
                            binaryWriter.Write((char)27);
                            binaryWriter.Write((char)42);     // bit-image mode
                            binaryWriter.Write((byte)33);     // 24-dot double-density
                            binaryWriter.Write(widthBytes[0]);    // width low byte
                            binaryWriter.Write(widthBytes[1]);    // width high byte

                            for (int x = 0; x < width; ++x)
                            {
                                for (int k = 0; k < 3; ++k)
                                {
                                    byte slice = 0;
                                    for (int b = 0; b < 8; ++b)
                                    {
                                        // Row of bit b in slice k of this band. For offset 24, k 1
                                        // and b 3, this is ((3 + 1) × 8) + 3 = 35, and the pixel
                                        // index is 35 × width + x in the row-major array.
                                        int y = (((offset / 8) + k) * 8) + b;
                                        int i = (y * width) + x;
                                        bool value = false;
                                        // Rows past the image height index beyond the array and
                                        // stay 0, which pads the last band.
                                        if (i < bits.Length)
                                        {
                                            value = bits[i];
                                        }
                                        // The topmost of the eight rows goes into the high bit.
                                        slice |= (byte)((value ? 1 : 0) << (7 - b));
                                    }
                                    binaryWriter.Write(slice);
                                }
                            }
                            offset += 24;
                            binaryWriter.Write((char)10);
                        }

                        // Restore the line spacing to 30 dots.
                        binaryWriter.Write((char)27);
                        binaryWriter.Write((char)51);
                        binaryWriter.Write((byte)30);
                        binaryWriter.Flush();

                        return memoryStream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Thresholds each pixel into one bit, row by row, so pixel (w, h) lands at index h × width
        /// + w. Brightness is 0.3 R + 0.59 G + 0.11 B, truncated. Grey 100,100,100 gives 100, below
        /// 127, so its bit is set; 200,200,200 stays clear. The image is disposed before returning.
        /// </summary>
        private BitArray GetBitmapData(string bmpFileName, out int width, out int height)
        {
            using (Bitmap bitmap = (Bitmap)Image.FromFile(bmpFileName))
            {
                int threshold = 127;
                int index = 0;

                BitArray bitArray = new BitArray(bitmap.Width * bitmap.Height);

                for (int h = 0; h < bitmap.Height; h++)
                {
                    for (int w = 0; w < bitmap.Width; w++)
                    {
                        Color color = bitmap.GetPixel(w, h);
                        int calcValue = (int)((color.R * 0.3) + (color.G * 0.59) + (color.B * 0.11));
                        bitArray[index] = (calcValue < threshold);

                        index++;
                    }
                }

                width = bitmap.Width;
                height = bitmap.Height;

                return bitArray;
            }
        }

        /// <summary>
        /// Writes ESC $ followed by a 16-bit little-endian value: 125 when the text is
        /// LocationCenter plus LocationNormal, 255 for LocationRight plus LocationNormal, and 0 for
        /// anything else.
        /// </summary>
        private void WriteImageAlign(BinaryWriter bwriter, string align)
        {
            try
            {
                bwriter.Write((char)27);
                bwriter.Write((char)36);

                if (align == string.Format("{0}{1}", LocationCenter, LocationNormal))
                {
                    bwriter.Write((short)125);
                }
                else if (align == string.Format("{0}{1}", LocationRight, LocationNormal))
                {
                    bwriter.Write((short)255);
                }
                else
                {
                    bwriter.Write((short)0);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// State records whether DirectOpen succeeded, and the port is closed at once because each
        /// print, cut or drawer call opens its own connection.
        /// </summary>
        public void Open()
        {
            try
            {
                State = DirectOpen();

                DirectClose();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Errors are swallowed, so Close and Dispose never throw. State is cleared first, so later
        /// guarded calls fail in CheckState until Open runs again.
        /// </summary>
        public void Close()
        {
            try
            {
                State = false;

                ClearOutput();

                DirectClose();
            }
            catch (Exception)
            {
            }
        }
        public void Dispose()
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }

        public void Print()
        {
            try
            {
                Print(1);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Print(0) or Print(-2) prints one copy, and Print(3) runs PrintStart three times over the
        /// same list. On failure the output is cleared and the error rethrown. Either way the
        /// finally block empties the queue, so lines must be added again after a failed print. An
        /// empty queue returns without opening the port.
        /// </summary>
        public void Print(int count)
        {
            try
            {
                CheckState();

                if (m_PrinterObjectList.Count == 0)
                {
                    return;
                }

                if (count < 1)
                {
                    count = 1;
                }

                for (int i = 0; i < count; i++)
                {
                    this.PrintStart();
                }
            }
            catch (Exception)
            {
                ClearOutput();
                throw;
            }
            finally
            {
                m_PrinterObjectList.Clear();
            }
        }

        /// <summary>
        /// Passes the caller's writer to the base class's DocumentWrite once per copy, with the
        /// same count rule as Print; it neither reads nor clears the line queue.
        /// </summary>
        [Obsolete("Use GenericThermalPrinter instead")]
        public void PrintGDI(IDocumentPrinterGDIWriter writer, int count)
        {
            try
            {
                CheckState();

                if (count < 1)
                {
                    count = 1;
                }

                for (int i = 0; i < count; i++)
                {
                    this.DocumentWrite(writer);
                }
            }
            catch (Exception)
            {
                ClearOutput();
                throw;
            }
        }

        /// <summary>
        /// Changes the caller's object in place before queuing it, so adding the same object twice
        /// appends the suffix twice. PrintStart relies on the LocationNormal suffix on Image and
        /// Logo lines when it strips or compares it.
        /// </summary>
        public void Add(ThermalPrinterObject thermalprinterline, bool endline)
        {
            try
            {
                CheckState();

                switch (thermalprinterline.Type)
                {
                    case ThermalPrinterObject.LineType.Normal:
                        if (endline == true)
                        {
                            thermalprinterline.NormalString += m_LineEnd;
                        }
                        break;
                    case ThermalPrinterObject.LineType.Image:
                    case ThermalPrinterObject.LineType.Logo:
                        thermalprinterline.NormalString += LocationNormal;
                        break;
                    default:
                        break;
                }

                m_PrinterObjectList.Add(thermalprinterline);
            }
            catch (Exception)
            {
                throw;
            }

        }
        public void Remove(ThermalPrinterObject thermalprinterline)
        {
            try
            {
                CheckState();

                // List.Remove drops only the first match, and because ThermalPrinterObject
                // declares no Equals, the match is by reference.
                m_PrinterObjectList.Remove(thermalprinterline);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ClearOutput()
        {
            try
            {
                // Does not check State, which lets Close and Print's error path call it.
                this.DirectClearOutput();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Opens the port, sends GS V 1 and closes it in finally; the line queue is not involved.
        /// </summary>
        public void CutPaper()
        {
            try
            {
                CheckState();

                string cutpaper = string.Format("{0}V{1}", this.Command(29), this.Command(1));

                DirectOpen();
                DirectWrite(cutpaper);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                DirectClose();
            }
        }

        public string Logo(int index)
        {
            try
            {
                // Only builds the string from char 28, 'p', the index char and char 0, and sends
                // nothing. The index travels as one char, so values 0 to 255 each map to one byte.
                return string.Format("{0}p{1}{2}", this.Command(28), this.Command(index), this.Command(0));
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void SetLogoImage(int index, string imagepath)
        {
        }

        /// <summary>
        /// Sends ESC p with fixed arguments 0, 5 and 10 over its own open and close.
        /// </summary>
        public void CashDraw(string command)
        {
            try
            {
                CheckState();

                string cashdrawer = string.Format("{0}p{1}{2}{3}", m_Command, this.Command(0), this.Command(5), this.Command(10));

                DirectOpen();
                DirectWrite(cashdrawer);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                DirectClose();
            }
        }

        public void SetEncoding(string code)
        {
            try
            {
                // A value of 0 selects Encoding.Default, and any other number goes to
                // Encoding.GetEncoding, so "1252" gives code page 1252 for later Normal lines.
                int iCode = ConvertUtil.Instance.ToInt32(code);

                m_Encoding = iCode == 0 ? Encoding.Default : System.Text.Encoding.GetEncoding(iCode);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
