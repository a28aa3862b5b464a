/*
 * Drives a thermal receipt printer by writing raw escape-code byte sequences over the direct port
 * connection that DirectDevice supplies. Open only checks that the port can be opened. Add queues
 * ThermalPrinterObject entries: text, barcodes, image files and stored logos. Each copy that Print
 * makes rebuilds the whole queue into one byte buffer and sends it in a single DirectWrite,
 * between a fresh open and a close. The public string properties return formatting sequences that
 * callers embed in text, and image entries are turned from bitmap files into column-mode bit
 * images. The queue is shared state and is emptied after every Print call.
 */
using Microsoft.PointOfService;
using Retail.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Retail.Device
{
    public class GenericThermalPrinter : DirectDevice, IThermalPrinter
    {
        /// <summary>
        /// Both public constructors run the private one first, so the object list exists before
        /// SetDeviceInfo receives the port settings. This one takes the settings as strings and the
        /// next takes typed values.
        /// </summary>
        public GenericThermalPrinter(string portname, string baudrate, string databits,
            string stopbits, string parity, string deviceName)
            : this()
        {
            try
            {
                SetDeviceInfo(portname, baudrate, databits, stopbits, parity, deviceName);
            }
            catch { throw; }
        }

        public GenericThermalPrinter(string portname, int baudrate, int databits,
            StopBits stopbits, Parity parity, string deviceName)
            : this()
        {
            try
            {
                SetDeviceInfo(portname, baudrate, databits, stopbits, parity, deviceName);
            }
            catch { throw; }
        }

        private GenericThermalPrinter()
        {
            try
            {
                m_PrinterObjectList = new List<ThermalPrinterObject>();
            }
            catch { throw; }
        }

        #region properties

        /// <summary>
        /// True only after Open got a successful DirectOpen. Add, Remove, Print, PrintGDI, CutPaper
        /// and CashDraw all call CheckState and throw while it is false.
        /// </summary>
        public bool State
        {
            get;
            private set;
        }

        /// <summary>
        /// ESC, the prefix for most sequences below. Command(29) supplies the other prefix byte,
        /// used by the size, reverse, barcode and cut commands.
        /// </summary>
        private readonly string m_Command = ((Char)27).ToString();
        /// <summary>
        /// Bare line feed, appended to Normal text lines by Add when endline is set.
        /// </summary>
        private readonly string m_LineEnd = ((Char)10).ToString();

        private List<ThermalPrinterObject> m_PrinterObjectList;
        /// <summary>
        /// Stays null until SetEncoding runs, and PrintStart encodes every Normal line with it, so
        /// SetEncoding has to come before printing text.
        /// </summary>
        private Encoding m_Encoding;

        #endregion

        #region internal command 

        /// <summary>
        /// Switches off what Underline, Bold and ReverseVideo switch on, and resets the size byte
        /// to 0 as Single does, all in one string.
        /// </summary>
        public string Normal
        {
            get { return string.Format("{0}-{1}{0}G{1}{2}B{1}{2}!{1}", m_Command, Command(0), Command(29)); }
        }

        public string LocationNormal
        {
            get { return string.Format("{0}a{1}", m_Command, Command(0)); }
        }

        public string LocationCenter
        {
            get { return string.Format("{0}a{1}", m_Command, Command(1)); }
        }

        public string LocationRight
        {
            get { return string.Format("{0}a{1}", m_Command, Command(2)); }
        }

        /// <summary>
        /// Every size sequence writes one byte after Command(29) and '!'. The horizontal scale goes
        /// in the high four bits as (n - 1) * 16 and the vertical scale in the low four as n - 1,
        /// so ScaleHorizonX3 sends 32 and ScaleVerticalX3 sends 2. DoubleWideHigh uses 17, which is
        /// 16 + 1.
        /// </summary>
        public string Single
        {
            get { return string.Format("{0}!{1}", Command(29), Command(0)); }
        }

        public string DoubleWide
        {
            get { return string.Format("{0}!{1}", Command(29), Command(16)); }
        }

        public string DoubleHigh
        {
            get { return string.Format("{0}!{1}", Command(29), Command(1)); }
        }

        public string DoubleWideHigh
        {
            get { return string.Format("{0}!{1}", Command(29), Command(17)); }
        }

        public string Bold
        {
            get { return string.Format("{0}G{1}", m_Command, Command(1)); }
        }

        public string Underline
        {
            get { return string.Format("{0}-{1}", m_Command, Command(1)); }
        }

        public string ReverseVideo
        {
            get { return string.Format("{0}B{1}", Command(29), Command(1)); }
        }

        public string ScaleHorizonX2
        {
            get { return string.Format("{0}!{1}", Command(29), Command(16)); }
        }

        public string ScaleHorizonX3
        {
            get { return string.Format("{0}!{1}", Command(29), Command(32)); }
        }

        public string ScaleHorizonX4
        {
            get { return string.Format("{0}!{1}", Command(29), Command(48)); }
        }

        public string ScaleHorizonX5
        {
            get { return string.Format("{0}!{1}", Command(29), Command(64)); }
        }

        public string ScaleHorizonX6
        {
            get { return string.Format("{0}!{1}", Command(29), Command(80)); }
        }

        public string ScaleHorizonX7
        {
            get { return string.Format("{0}!{1}", Command(29), Command(96)); }
        }

        public string ScaleHorizonX8
        {
            get { return string.Format("{0}!{1}", Command(29), Command(112)); }
        }

        public string ScaleVerticalX2
        {
            get { return string.Format("{0}!{1}", Command(29), Command(1)); }
        }

        public string ScaleVerticalX3
        {
            get { return string.Format("{0}!{1}", Command(29), Command(2)); }
        }

        public string ScaleVerticalX4
        {
            get { return string.Format("{0}!{1}", Command(29), Command(3)); }
        }

        public string ScaleVerticalX5
        {
            get { return string.Format("{0}!{1}", Command(29), Command(4)); }
        }

        public string ScaleVerticalX6
        {
            get { return string.Format("{0}!{1}", Command(29), Command(5)); }
        }

        public string ScaleVerticalX7
        {
            get { return string.Format("{0}!{1}", Command(29), Command(6)); }
        }

        public string ScaleVerticalX8
        {
            get { return string.Format("{0}!{1}", Command(29), Command(7)); }
        }

        public string EncodingCode { get; set; }

        #endregion

        #region IDeviceBase 멤버

        public bool SupportMultiPaging { get; set; }

        public string PrinterName { get; set; }

        #endregion IDeviceBase 멤버

        /// <summary>
        /// Turns a number into the one char with that code. PrintStart writes such chars through
        /// Latin-1, so values 0 to 255 become that same single byte.
        /// </summary>
        private string Command(int code)
        {
            try
            {
                return ((char)code).ToString();
            }
            catch { throw; }
        }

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
        /// Closes and reopens the port so each copy starts on a fresh connection, builds the whole
        /// job in memory, then sends it with one DirectWrite. The finally closes the port even when
        /// a write fails.
        /// </summary>
        private void PrintStart()
        {
            try
            {
                DirectClose();
                DirectOpen();

                using (MemoryStream mstream = new MemoryStream())
                {
                    // Latin-1 writes each char code 0 to 255 as that one byte.
                    using (BinaryWriter bwriter = new BinaryWriter(mstream, Encoding.GetEncoding(28591)))
                    {
                        foreach (ThermalPrinterObject obj in m_PrinterObjectList)
                        {
                            switch (obj.Type)
                            {
                                case ThermalPrinterObject.LineType.Normal:
                                    // Text goes through m_Encoding, while command strings below
                                    // are written as char arrays, since BinaryWriter.Write(string)
                                    // would prefix each with its length.
                                    bwriter.Write(m_Encoding.GetBytes(obj.NormalString));
                                    break;
                                case ThermalPrinterObject.LineType.Barcode:
                                    // Code93 gets code 72. Every other BarcodeType gets 73, and
                                    // its data needs the two-char selector added below.
                                    int code = obj.BarcodeType == "Code93" ? 72 : 73;
                                    string data = obj.NormalString;
                                    if (code == 73)
                                    {
                                        data = Command(123) + Command(66) + data;
                                    }

                                    // Above maps to 1, Below to 2 and any other position to 0.
                                    // Alignment is matched by enum name ignoring case, so Center
                                    // gives 1, Right gives 2 and anything else gives 0.
                                    int position = obj.Position == ThermalPrinterObject.LinePosition.Above ? 1 : (obj.Position == ThermalPrinterObject.LinePosition.Below ? 2 : 0);
                                    int align = obj.Align.ToString().ToUpper() == "CENTER" ? 1 : (obj.Align.ToString().ToUpper() == "RIGHT" ? 2 : 0);

                                    bwriter.Write(string.Format("{0}a{1}", m_Command, Command(align)).ToCharArray());
                                    // Height is sent as one char, so it must lie within 0 to 255
                                    // to stay a single byte. The 'w' value is fixed at 2.
                                    bwriter.Write(string.Format("{0}h{1}", Command(29), Command(obj.Height)).ToCharArray());
                                    bwriter.Write(string.Format("{0}w{1}", Command(29), Command(2)).ToCharArray());
                                    bwriter.Write(string.Format("{0}H{1}", Command(29), Command(position)).ToCharArray());
                                    // The length byte is taken after the selector is added, so
                                    // "12345" is sent with length 7.
                                    bwriter.Write(string.Format("{0}k{1}{2}{3}", Command(29), Command(code), Command(data.Length), data).ToCharArray());
                                    // ESC @ resets the printer after each barcode, so styles set
                                    // earlier in the text have to be sent again for later lines.
                                    bwriter.Write(string.Format("{0}@", m_Command).ToCharArray());
                                    break;
                                case ThermalPrinterObject.LineType.Image:
                                    // The NormalString of the image entry, which Add ended with
                                    // LocationNormal, decides the horizontal offset written before
                                    // the bit image.
                                    WriteImageAlign(bwriter, obj.NormalString);
                                    bwriter.Write(ImageCommand(obj.ImageString));
                                    bwriter.Write(string.Format("{0}@", m_Command).ToCharArray());
                                    break;
                                case ThermalPrinterObject.LineType.Logo:
                                    // The LocationNormal that Add appended is sent after the logo,
                                    // so the logo keeps the caller's alignment.
                                    bwriter.Write(obj.NormalString.Remove(obj.NormalString.Length - LocationNormal.Length).ToCharArray());
                                    bwriter.Write(obj.ImageString.ToCharArray());
                                    bwriter.Write(LocationNormal.ToCharArray());
                                    break;
                            }
                        }
                        // After all objects, a feed sequence with count 5 runs, then the same cut
                        // sequence that CutPaper sends.
                        bwriter.Write(string.Format("{0}d{1}", m_Command, Command(5)).ToCharArray());
                        bwriter.Write(string.Format("{0}V{1}", Command(29), Command(1)).ToCharArray());

                        bwriter.Flush();

                        // ToArray is called while the writer is still open, after Flush has pushed
                        // every byte into the stream.
                        DirectWrite(mstream.ToArray());
                    }
                }
            }
            catch { throw; }
            finally { DirectClose(); }
        }

        /// <summary>
        /// Converts the image file into bands of 24 rows. For each band it writes a column-image
        /// header with the width as two bytes, then three bytes per pixel column, each byte holding
        /// 8 vertical pixels with the topmost in the high bit. The default BinaryWriter encoding
        /// writes each char below 128 as one byte, so the (char) writes here are single bytes.
        /// </summary>
        private byte[] ImageCommand(string path)
        {
            try
            {
                int w;
                int h;
                BitArray bits = GetBitmapData(path, out w, out h);

                // Only the first two bytes are sent, low byte then high byte as BitConverter lays
                // them out on a little-endian machine, so the width has to fit in 16 bits.
                byte[] wbyte = BitConverter.GetBytes(w);

                using (MemoryStream mstream = new MemoryStream())
                using (BinaryWriter bwriter = new BinaryWriter(mstream))
                {
                    // Line spacing is set to 24, matching the band height, before the bands and
                    // set to 30 after the last one.
                    bwriter.Write((char)27);
                    bwriter.Write((char)51);
                    bwriter.Write((byte)24);

                    for (int j = 0; j < h; j += 24)
                    {
                        bwriter.Write((char)27);
                        bwriter.Write((char)42);
                        bwriter.Write((byte)33);
                        bwriter.Write(wbyte[0]);
                        bwriter.Write(wbyte[1]);

                        for (int i = 0; i < w; i++)
                        {
                            for (int k = 0; k < 3; k++)
                            {
                                byte slice = 0;
                                for (int b = 0; b < 8; b++)
                                {
                                    // Because j steps by 24, (j / 8 + k) * 8 + b equals j + 8k +
                                    // b, the pixel row. For w = 100, j = 24, k = 1, b = 3 that is
                                    // row 35, so the bit index is 3500 + i.
                                    int y = (((j / 8) + k) * 8 + b) * w + i;
                                    bool v = false;
                                    // Rows past the bottom of the image in the last band read as
                                    // unset. A height of 50 therefore becomes three bands, 72
                                    // rows, and the extra 22 rows print blank.
                                    if (y < bits.Length)
                                        v = bits.Get(y);

                                    slice |= (byte)((v ? 1 : 0) << (7 - b));
                                }
                                bwriter.Write(slice);
                            }
                        }
                        // Ends each band with a line feed so the next band prints below it.
                        bwriter.Write('\n');
                    }

                    bwriter.Write((char)27);
                    bwriter.Write((char)51);
                    bwriter.Write((byte)30);

                    bwriter.Flush();

                    return mstream.ToArray();
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Loads the file and flattens it row by row to one bit per pixel, with row y starting at
        /// index y * width.
        /// </summary>
        private BitArray GetBitmapData(string bmpFileName, out int width, out int height)
        {
            using (var bitmap = (Bitmap)Image.FromFile(bmpFileName))
            {
                const int TH = 127;

                int index = 0;
                var bits = new BitArray(bitmap.Width * bitmap.Height);
                for (int y = 0; y < bitmap.Height; ++y)
                {
                    for (int x = 0; x < bitmap.Width; ++x)
                    {
                        var pixel = bitmap.GetPixel(x, y);
                        // Weighted gray level. A bit is set, and so printed, when the level is
                        // below 127: pure red (255, 0, 0) gives 76 and prints, while white stays
                        // blank.
                        var gc = (int)((pixel.R * .3) + (pixel.G * .59) + (pixel.B * .11));
                        bits[index] = gc < TH;
                        ++index;
                    }
                }

                width = bitmap.Width;
                height = bitmap.Height;
                return bits;
            }
        }

        /// <summary>
        /// Writes ESC '$' and a two-byte position before the bit image. The align string is
        /// compared with LocationCenter or LocationRight followed by LocationNormal, because Add
        /// appends LocationNormal to Image entries. A caller who set NormalString to LocationCenter
        /// gets offset 125, LocationRight gets 255, and anything else gets 0.
        /// </summary>
        private void WriteImageAlign(BinaryWriter bwriter, string align)
        {
            try
            {
                bwriter.Write((char)0x1B);
                bwriter.Write((char)0x24);
                if (align == string.Format("{0}{1}", LocationCenter, LocationNormal))
                {
                    // The offset takes two bytes, low byte first.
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
            catch { throw; }
        }

        /// <summary>
        /// Assembles a job as one string and sends it with DirectWrite(string). Unlike PrintStart,
        /// it neither reopens nor closes the port, and it sends Logo entries with their
        /// NormalString unchanged.
        /// </summary>
        private void PrintStart_Origin()
        {
            try
            {
                string outputstring = string.Empty;

                foreach (ThermalPrinterObject obj in m_PrinterObjectList)
                {
                    switch (obj.Type)
                    {
                        case ThermalPrinterObject.LineType.Normal:
                            outputstring += obj.NormalString;
                            break;
                        case ThermalPrinterObject.LineType.Barcode:
                            int code = obj.BarcodeType == "Code93" ? 72 : 73;
                            if (code == 73)
                            {
                                // Here the selector is written back into the object, so the prefix
                                // stays on obj.NormalString after this call.
                                obj.NormalString = Command(123) + Command(66) + obj.NormalString;
                            }

                            int position = obj.Position == ThermalPrinterObject.LinePosition.Above ? 1 : (obj.Position == ThermalPrinterObject.LinePosition.Below ? 2 : 0);
                            int align = obj.Align.ToString().ToUpper() == "CENTER" ? 1 : (obj.Align.ToString().ToUpper() == "RIGHT" ? 2 : 0);
                            outputstring += string.Format("{0}a{1}", m_Command, Command(align));
                            outputstring += string.Format("{0}h{1}", Command(29), Command(obj.Height));
                            outputstring += string.Format("{0}w{1}", Command(29), Command(2));
                            outputstring += string.Format("{0}H{1}", Command(29), Command(position));
                            outputstring += string.Format("{0}k{1}{2}{3}", Command(29), Command(code), Command(obj.NormalString.Length), obj.NormalString);
                            outputstring += string.Format("{0}@", m_Command);
                            break;
                        case ThermalPrinterObject.LineType.Image:
                            outputstring += obj.NormalString;
                            outputstring += ImageCommand(obj.ImageString)?.ToString();
                            break;
                        case ThermalPrinterObject.LineType.Logo:
                            outputstring += obj.NormalString;
                            outputstring += obj.ImageString;
                            break;
                    }
                }
                outputstring += string.Format("{0}d{1}", m_Command, Command(5));
                outputstring += string.Format("{0}V{1}", Command(29), Command(1));

                DirectWrite(outputstring);
            }
            catch { throw; }
        }

        /// <summary>
        /// Builds a raster command string: a Command(29) 'v' header, width / 8 bytes per row, and
        /// the height as a single low byte. The rows are then taken from the end of the
        /// ImageConverter bytes backwards, each byte inverted as 255 minus its value.
        /// </summary>
        private string ImageCommand_Old(string path)
        {
            try
            {
                StringBuilder rcmd = new StringBuilder();
                Image img1 = System.Drawing.Image.FromFile(path);

                int slicheig = img1.Width / 8;
                ImageConverter imgconv = new ImageConverter();
                byte[] imagebytecode = (byte[])imgconv.ConvertTo(img1, typeof(byte[]));

                rcmd.Append(string.Format("{0}v{1}{2}", Command(29), Command(48), Command(0)));
                rcmd.Append(string.Format("{0}{1}", Command(slicheig), Command(0)));
                rcmd.Append(string.Format("{0}{1}", Command(img1.Height), Command(0)));
                byte[] line = new byte[slicheig];
                int remain = imagebytecode.Length;
                for (int j = 0; j < img1.Height; j++)
                {
                    remain -= slicheig;
                    for (int i = 0; i < slicheig; i++)
                    {
                        line[i] = System.Convert.ToByte(Math.Abs(imagebytecode[remain + i] - 255));
                    }
                    rcmd.Append(Encoding.ASCII.GetString(line));
                }

                return rcmd.ToString();
            }
            catch { throw; }
        }

        /// <summary>
        /// Only probes the port. State records whether DirectOpen succeeded and the port is closed
        /// again at once, since each print, cut or drawer command opens its own connection.
        /// </summary>
        public void Open()
        {
            try
            {
                State = DirectOpen();
                DirectClose();
            }
            catch { throw; }
        }

        /// <summary>
        /// Clears State first and ignores any failure from clearing output or closing, so Close and
        /// Dispose never throw.
        /// </summary>
        public void Close()
        {
            try
            {
                State = false;
                ClearOutput();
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

        /// <summary>
        /// Sends the queued objects count times, with count below 1 treated as 1, so Print(0)
        /// prints one copy. The queue is cleared in finally whether printing succeeds or fails, so
        /// objects must be added again for the next job. On failure, pending output is also cleared
        /// before the exception is rethrown.
        /// </summary>
        public void Print(int count)
        {
            try
            {
                CheckState();

                // An empty queue returns without touching the port. The finally still runs.
                if (m_PrinterObjectList.Count == 0)
                    return;

                if (count < 1)
                    count = 1;

                for (int i = 0; i < count; i++)
                {
                    PrintStart();
                }
            }
            catch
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
        /// Repeats DocumentWrite once per copy and neither reads nor clears the object queue.
        /// </summary>
        public void PrintGDI(IDocumentPrinterGDIWriter writer, int count)
        {
            try
            {
                CheckState();

                if (count < 1)
                    count = 1;

                for (int i = 0; i < count; i++)
                {
                    DocumentWrite(writer);
                }
            }
            catch { ClearOutput(); throw; }
        }

        /// <summary>
        /// Changes the passed object before queuing it. Normal lines get a line feed when endline
        /// is true, and Image and Logo entries get LocationNormal appended, which WriteImageAlign
        /// and the Logo branch of PrintStart depend on. Barcodes are queued as given.
        /// </summary>
        public void Add(ThermalPrinterObject thermalprinterline, bool endline)
        {
            try
            {
                CheckState();

                switch (thermalprinterline.Type)
                {
                    case ThermalPrinterObject.LineType.Normal:
                        if (endline)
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
            catch { throw; }
        }

        public void Remove(ThermalPrinterObject thermalprinterline)
        {
            try
            {
                CheckState();
                // List.Remove drops only the first entry equal to the argument and does nothing
                // when none matches.
                m_PrinterObjectList.Remove(thermalprinterline);
            }
            catch { throw; }
        }

        public void ClearOutput()
        {
            try
            {
                DirectClearOutput();
            }
            catch { throw; }
        }

        /// <summary>
        /// Sends the cut sequence on its own short connection, opened here and closed in finally,
        /// without touching the print queue.
        /// </summary>
        public void CutPaper()
        {
            try
            {
                CheckState();
                string cutcmd = string.Format("{0}V{1}", Command(29), Command(1));
                DirectOpen();
                DirectWrite(cutcmd);
            }
            catch { throw; }
            finally { DirectClose(); }
        }

        /// <summary>
        /// Returns a Command(28) 'p' sequence with the index as one char and a trailing 0, so the
        /// index must be 0 to 255 to fit one byte.
        /// </summary>
        public string Logo(int index)
        {
            try
            {
                return string.Format("{0}p{1}{2}", Command(28), Command(index), Command(0));
            }
            catch { throw; }
        }

        public void SetLogoImage(int index, string imagepath)
        {
            // Epson Thermal Console에서 이미지 다운로드/설정 후 출력 사용
        }

        /// <summary>
        /// Writes a fixed ESC 'p' sequence with bytes 0, 5 and 10 on its own connection, which is
        /// closed in finally.
        /// </summary>
        public void CashDraw(string command)
        {
            try
            {
                CheckState();
                string command_drawer = string.Format("{0}p{1}{2}{3}", m_Command, Command(0), Command(5), Command(10));
                DirectOpen();
                DirectWrite(command_drawer);
            }
            catch { throw; }
            finally { DirectClose(); }
        }


        /// <summary>
        /// ConvertUtil turns the text into a number. A result of 0 selects Encoding.Default, and
        /// any other number goes to Encoding.GetEncoding as a code page: "949" selects code page
        /// 949, and a number with no code page throws.
        /// </summary>
        public void SetEncoding(string code)
        {
            try
            {
                int _code = ConvertUtil.Instance.ToInt32(code);
                m_Encoding =  _code == 0 ? Encoding.Default : Encoding.GetEncoding(_code);
            }
            catch { throw; }
        }


    }
}
