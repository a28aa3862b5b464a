/*
 * Declares the device contracts for a retail point-of-sale system. IDeviceBase adds Open, Close
 * and a read-only State flag to IDisposable. The cash drawer, line display, scale, scanner and
 * thermal printer interfaces all extend it, so every device shares that lifecycle.
 * IDocumentPrinterGDIWriter does not extend it: it supplies the System.Drawing.Printing handlers
 * and page size that IThermalPrinter.PrintGDI takes along with a copy count.
 */
using System;
using System.Drawing.Printing;

#pragma warning disable 1591

namespace Retail.Device
{
    /// <summary>
    /// Parameterless callback type that IScanner exposes through its settable OnSendString
    /// property, next to the OnScanned event.
    /// </summary>
    public delegate void SendKeyDelegate();

    public interface ICashDrawer : IDeviceBase
    {
        void CashDrawerOpen();

        Boolean DrawerOpened
        {
            get;
        }
    }

    /// <summary>
    /// In POSBankA10ThermalPrinter, Open sets State to the result of a connection attempt and State
    /// gates the later calls; Close and Dispose swallow errors there.
    /// </summary>
    public interface IDeviceBase : IDisposable
    {
        void Open();

        void Close();

        Boolean State
        {
            get;
        }
    }

    /// <summary>
    /// Has no Open or Close of its own; it only hands PrintGDI the page and begin-print handlers
    /// plus a size and a multi-page flag.
    /// </summary>
    public interface IDocumentPrinterGDIWriter
    {
        PrintPageEventHandler PrintPageEventHandler
        {
            get;
        }

        Single Height
        {
            get;
            set;
        }

        Single Width
        {
            get;
            set;
        }

        Boolean IsSupportMultiPaging
        {
            get;
            set;
        }

        PrintEventHandler BeginPrintEventHandler
        {
            get;
            set;
        }
    }

    /// <summary>
    /// TopText and BottomText each take a left part and a right part of a row, while RowCount and
    /// ColumnCount are read-only.
    /// </summary>
    public interface ILineDisplay : IDeviceBase
    {
        Int32 RowCount
        {
            get;
        }

        Int32 ColumnCount
        {
            get;
        }

        void TopText(String left, String right);

        void BottomText(String left, String right);

        void RefreshWindow();

        void Clear();

        void SetInfo(Int32 row, Int32 col);
    }

    public interface IScale : IDeviceBase
    {
        void DisplayText(String text);

        Decimal ReadWeight();

        void ZeroScale();
    }

    public interface IScanner : IDeviceBase
    {
        SendKeyDelegate OnSendString
        {
            get;
            set;
        }

        event EventHandler OnScanned;

        String ScanDataType
        {
            get;
            set;
        }

        String ScanData
        {
            get;
            set;
        }

        void Clear();
    }

    /// <summary>
    /// The style and layout properties return control sequences as strings for callers to embed in
    /// line text. Lines are queued with Add and sent with Print, which in POSBankA10ThermalPrinter
    /// empties the queue afterward.
    /// </summary>
    public interface IThermalPrinter : IDeviceBase
    {
        String Normal
        {
            get;
        }

        String Single
        {
            get;
        }

        String DoubleWide
        {
            get;
        }

        String DoubleHigh
        {
            get;
        }

        String DoubleWideHigh
        {
            get;
        }

        String Bold
        {
            get;
        }

        String Underline
        {
            get;
        }

        String ReverseVideo
        {
            get;
        }

        String LocationNormal
        {
            get;
        }

        String LocationCenter
        {
            get;
        }

        String LocationRight
        {
            get;
        }

        String ScaleHorizonX2
        {
            get;
        }

        String ScaleHorizonX3
        {
            get;
        }

        String ScaleHorizonX4
        {
            get;
        }

        String ScaleHorizonX5
        {
            get;
        }

        String ScaleHorizonX6
        {
            get;
        }

        String ScaleHorizonX7
        {
            get;
        }

        String ScaleHorizonX8
        {
            get;
        }

        String ScaleVerticalX2
        {
            get;
        }

        String ScaleVerticalX3
        {
            get;
        }

        String ScaleVerticalX4
        {
            get;
        }

        String ScaleVerticalX5
        {
            get;
        }

        String ScaleVerticalX6
        {
            get;
        }

        String ScaleVerticalX7
        {
            get;
        }

        String ScaleVerticalX8
        {
            get;
        }

        String PrinterName
        {
            get;
            set;
        }

        Boolean SupportMultiPaging
        {
            get;
            set;
        }

        void Print(Int32 printCount);

        void PrintGDI(IDocumentPrinterGDIWriter writer, Int32 printCount);

        /// <summary>
        /// POSBankA10ThermalPrinter appends a line feed to Normal lines only when endline is true,
        /// and appends LocationNormal to Image and Logo lines in every case.
        /// </summary>
        void Add(ThermalPrinterObject thermalprinterline, Boolean endline);

        void Remove(ThermalPrinterObject thermalprinterline);

        void ClearOutput();

        void CutPaper();

        /// <summary>
        /// Returns a control sequence for a stored logo slot rather than printing anything.
        /// </summary>
        String Logo(Int32 index);

        void SetLogoImage(Int32 index, String imagepath);

        void CashDraw(String command);

        void SetEncoding(String code);
    }
}

#pragma warning restore 1591
