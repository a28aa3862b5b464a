/*
 * Drives a line display over DirectDevice's port paths, as a 2 by 20 display unless SetInfo says
 * otherwise. Open sets State from DirectOpen and clears the screen. TopText and BottomText each
 * pad a left string and a right string to one row and write it to the port as text, and a zero
 * from SetInfo means the default count.
 */
using System;
using System.IO.Ports;

namespace Retail.Device
{
    public class SerialLineDisplay : DirectDevice, ILineDisplay
    {
        private int m_Row;
        private int m_Column;

        private SerialLineDisplay() { }
        public SerialLineDisplay(string portname, string baudrate, string databits, string stopbits, string parity, string deviceName)
        {
            try
            {
                SetDeviceInfo(portname, baudrate, databits, stopbits, parity, deviceName);
            }
            catch
            {
                throw;
            }
        }

        public SerialLineDisplay(string portname, int baudrate, int databits, StopBits stopbits, Parity parity, string deviceName)
        {
            try
            {
                SetDeviceInfo(portname, baudrate, databits, stopbits, parity, deviceName);
            }
            catch
            {
                throw;
            }
        }

        public bool State { get; private set; }

        public int RowCount
        {
            get
            {
                try
                {
                    CheckState();
                    // Zero means SetInfo has not set a count, so 2 rows are reported.
                    return m_Row == 0 ? 2 : m_Row;
                }
                catch
                {
                    throw;
                }
            }
        }
        public int ColumnCount
        {
            get
            {
                try
                {
                    CheckState();
                    return m_Column == 0 ? 20 : m_Column;
                }
                catch
                {
                    throw;
                }
            }
        }

        public void Open()
        {
            try
            {
                // When the port does not open, State is false and Clear throws, so a failed open
                // shows up as an exception.
                State = DirectOpen();

                Clear();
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
        /// No row is addressed: the padded text goes to the port as it is. With 20 columns, left
        /// "Qty" and right "3" become "Qty" padded to 19 characters plus "3", for 20 characters in
        /// all.
        /// </summary>
        public void TopText(string left, string right)
        {
            try
            {
                CheckState();

                int iPadCnt = ColumnCount;
                iPadCnt = iPadCnt - right.Length;

                if (iPadCnt < 0)
                    iPadCnt = 0;

                left = left.PadRight(iPadCnt, ' ');

                left = left + right;

                if (left.Length > ColumnCount)
                    left = left.Substring(0, ColumnCount);

                DirectWrite(left);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same layout as TopText. It returns early only when RowCount isn't 2, which
        /// cannot happen while SetInfo has not set a row count.
        /// </summary>
        public void BottomText(string left, string right)
        {
            try
            {
                CheckState();

                if (RowCount != 2)
                    return;

                int iPadCnt = ColumnCount;
                iPadCnt = iPadCnt - right.Length;

                if (iPadCnt < 0)
                    iPadCnt = 0;

                left = left.PadRight(iPadCnt, ' ');

                left = left + right;

                if (left.Length > ColumnCount)
                    left = left.Substring(0, ColumnCount);

                DirectWrite(left);
            }
            catch
            {
                throw;
            }
        }

        public void RefreshWindow()
        {
        }

        /// <summary>
        /// Sends the 0x0B byte and then enough spaces to fill every cell, for example 40 spaces for
        /// the default 2 by 20.
        /// </summary>
        public void Clear()
        {
            try
            {
                CheckState();
                DirectWrite(string.Format("{0}{1}", '\x0B'.ToString(), MakeString(RowCount * ColumnCount, " ")));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The values take effect on the next read of RowCount or ColumnCount, and 0 returns to the
        /// default. Call it before Open so that the first Clear fills the right number of cells.
        /// </summary>
        public void SetInfo(int row, int col)
        {
            try
            {
                m_Row = row;
                m_Column = col;
            }
            catch
            {
                throw;
            }
        }

        private void CheckState()
        {
            try
            {
                if (false == State)
                    throw new Exception("Device Open Error!");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns addstring repeated times times; zero or a negative count gives an empty string.
        /// </summary>
        private string MakeString(int times, string addstring)
        {
            try
            {
                string tmpstr = "";

                for (int i = 0; i < times; i++)
                {
                    tmpstr = tmpstr + addstring;
                }

                return tmpstr;
            }
            catch
            {
                throw;
            }
        }
    }
}
