// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// A receipt printer whose paper is standard output: text as given, and a line in brackets for
    /// each barcode, bitmap, DirectIO and cut, with ESC shown as ^[. Inside a transaction the output
    /// is held until the transaction ends.
    /// </summary>
    public class PosPrinter : PosCommon
    {
        /// <summary>
        /// Bitmap width: one bitmap pixel per printer dot.
        /// </summary>
        public const int PrinterBitmapAsIs = -11;

        public const int PrinterBitmapCenter = -2;

        private readonly Dictionary<int, string> m_Bitmaps = new Dictionary<int, string>();
        private StringBuilder m_Transaction;

        public int RecLineWidth
        {
            get { return 576; }
        }

        public bool RecLetterQuality { get; set; }

        public bool CapRecPaperCut
        {
            get { return true; }
        }

        public int CharacterSet { get; set; }

        public void TransactionPrint(PrinterStation station, PrinterTransactionControl control)
        {
            CheckEnabled();
            if (PrinterTransactionControl.Transaction == control)
            {
                m_Transaction = new StringBuilder();
                return;
            }
            if (null != m_Transaction)
                Console.Write(m_Transaction.ToString());
            m_Transaction = null;
        }

        /// <summary>
        /// ESC|nB in the text prints the bitmap that SetBitmap stored as number n.
        /// </summary>
        public void PrintNormal(PrinterStation station, string data)
        {
            Print(Regex.Replace(data, "\x1b\\|(\\d+)B", m => "[bitmap " + m_Bitmaps[int.Parse(m.Groups[1].Value)] + "]\n"));
        }

        public void PrintBarCode(PrinterStation station, string data, BarCodeSymbology symbology, int height, int width, int alignment,
            BarCodeTextPosition textPosition)
        {
            Print(string.Format("[barcode {0} {1}]\n", symbology, data));
        }

        public void PrintBitmap(PrinterStation station, string fileName, int width, int alignment)
        {
            using (Bitmap bitmap = new Bitmap(fileName))
                PrintMemoryBitmap(station, bitmap, width, alignment);
        }

        public void PrintMemoryBitmap(PrinterStation station, Bitmap data, int width, int alignment)
        {
            Print(string.Format("[bitmap {0}x{1}]\n", data.Width, data.Height));
        }

        public void SetBitmap(int bitmapNumber, PrinterStation station, string fileName, int width, int alignment)
        {
            CheckEnabled();
            m_Bitmaps[bitmapNumber] = fileName;
        }

        public void DirectIO(int command, int data, object obj)
        {
            Print(string.Format("[DirectIO {0} {1} {2}]\n", command, data, obj));
        }

        public void CutPaper(int percentage)
        {
            Print(string.Format("[cut {0}%]\n", percentage));
        }

        /// <summary>
        /// Drops what a transaction holds.
        /// </summary>
        public void ClearOutput()
        {
            m_Transaction = null;
        }

        private void Print(string text)
        {
            CheckEnabled();
            text = text.Replace("\x1b", "^[");
            if (null != m_Transaction)
                m_Transaction.Append(text);
            else
                Console.Write(text);
        }
    }
}
