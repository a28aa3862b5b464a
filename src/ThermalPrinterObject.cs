/*
 * Carries one queued printer line: its LineType, text, image path, alignment, barcode text
 * position, size and barcode type. POSBankA10ThermalPrinter.Add adjusts it in place and PrintStart
 * encodes it.
 */
using System;

namespace Retail.Device
{
    public class ThermalPrinterObject
    {
        /// <summary>
        /// Defaults to a left-aligned Normal line with Position None.
        /// </summary>
        public ThermalPrinterObject()
        {
            try
            {
                this.Type = LineType.Normal;
                this.Align = LineAlign.Left;
                this.Position = LinePosition.None;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public enum LineType
        {
            Normal = 0,
            Barcode = 1,
            Image = 2,
            Logo = 3,
        }
        public LineType Type { get; set; }

        public string NormalString { get; set; }

        public string RealString { get; set; }

        // IMAGE
        public string ImageString { get; set; } // PATH

        /// <summary>
        /// PrintStart matches alignment by enum name, so these negative values are never sent to
        /// the printer.
        /// </summary>
        public enum LineAlign
        {
            Left = -1,
            Center = -2,
            Right = -3,
        }
        public LineAlign Align { get; set; }

        /// <summary>
        /// PrintStart maps Above to 1, Below to 2 and None to 0 before sending.
        /// </summary>
        public enum LinePosition
        {
            None = -11,
            Above = -23,
            Below = -13,
        }
        public LinePosition Position { get; set; }

        public int Width { get; set; }
        /// <summary>
        /// Barcode height, sent as a single char.
        /// </summary>
        public int Height { get; set; }
        public string BarcodeType { get; set; }
    }
}
