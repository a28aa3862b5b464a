// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.

namespace Microsoft.PointOfService
{
    public enum ControlState { Closed, Idle }

    public enum PrinterStation { Receipt }

    public enum PrinterTransactionControl { Transaction, Normal }

    public enum DisplayCursors { None, Block }

    public enum DisplayTextMode { Normal }

    public enum BarCodeTextPosition { None, Above, Below }

    public enum BarCodeSymbology { Code39, Code93, Code128, EanJan13, Upca }
}
