// Stand-in for POS for .NET (Microsoft.PointOfService) and its simulated devices, written for
// this project: only the members Retail.Device calls. What a real device would show goes to
// standard output.
using System;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// A 2 x 20 display; every change shows its rows, each between brackets.
    /// </summary>
    public class LineDisplay : PosCommon
    {
        private readonly char[][] m_Cells = { new string(' ', 20).ToCharArray(), new string(' ', 20).ToCharArray() };

        public int Rows
        {
            get { return Cells.Length; }
        }

        public int Columns
        {
            get { return Cells[0].Length; }
        }

        public DisplayCursors CapCursorType
        {
            get { return DisplayCursors.Block; }
        }

        public DisplayCursors CursorType { get; set; }

        public void DisplayTextAt(int row, int column, string data, DisplayTextMode attribute)
        {
            CheckEnabled();
            for (int i = 0; i < data.Length && column + i < Columns; i++)
                Cells[row][column + i] = data[i];
            Show();
        }

        public void ClearText()
        {
            CheckEnabled();
            foreach (char[] row in Cells)
                for (int i = 0; i < row.Length; i++)
                    row[i] = ' ';
            Show();
        }

        public void RefreshWindow(int window)
        {
            CheckEnabled();
            Show();
        }

        /// <summary>
        /// The display's cells, which all instances show on.
        /// </summary>
        private char[][] Cells
        {
            get { return ((LineDisplay)Hardware).m_Cells; }
        }

        private void Show()
        {
            foreach (char[] row in Cells)
                Console.WriteLine("[" + new string(row) + "]");
        }
    }
}
