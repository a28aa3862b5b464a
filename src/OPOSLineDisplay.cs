/*
 * Wraps an OPOS line display found by its logical name. Open starts the device, turns off the
 * cursor when the device has one, sets State and clears the text, and every display call then
 * checks State first. TopText and BottomText fit a left string and a right string into one row of
 * ColumnCount characters.
 */
using System;
using Microsoft.PointOfService;

namespace Retail.Device
{
    public class OPOSLineDisplay : OPOSDevice, ILineDisplay
    {
        private LineDisplay m_OPOSDevice = null;

        private OPOSLineDisplay() { }
        public OPOSLineDisplay(string ldnname)
        {
            try
            {
                OPOSName = ldnname;
            }
            catch
            {
                throw;
            }
        }

		public bool State { get; private set; }

        /// <summary>
        /// Row and column counts come from the device, and reading them before Open throws.
        /// </summary>
        public int RowCount
        {
            get
            {
                try
                {
                    CheckState();
                    return m_OPOSDevice.Rows;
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
                    return m_OPOSDevice.Columns;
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
                Close();
                m_OPOSDevice = (LineDisplay)GetOPOSDevice("LineDisplay");

                if (false == OPOSDeviceStart(m_OPOSDevice))
                    throw new Exception(string.Empty);

                // The cursor type is set only when the device reports a cursor capability other
                // than none.
                if (DisplayCursors.None != m_OPOSDevice.CapCursorType)
                    m_OPOSDevice.CursorType = DisplayCursors.None;

                // State must be set before Clear, because Clear checks it.
                State = true;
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
                if (null != m_OPOSDevice)
                {
                    OPOSDeviceClose(m_OPOSDevice);
                }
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

        /// <summary>
        /// Keeps the right text at the end of the row. With 20 columns, left "Total" and right
        /// "1,500" pad the left text to 15 characters and make a 20-character row. When the two are
        /// longer together, the end is cut: a 19-character left and right "abc" make 22 characters,
        /// which are cut to 20, losing "bc".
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

                m_OPOSDevice.DisplayTextAt(0, 0, left, DisplayTextMode.Normal);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Uses the same layout on the second row, and does nothing unless the display has exactly
        /// two rows.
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

                m_OPOSDevice.DisplayTextAt(1, 0, left, DisplayTextMode.Normal);
            }
            catch
            {
                throw;
            }
        }

        public void RefreshWindow()
        {
            try
            {
                CheckState();
                m_OPOSDevice.RefreshWindow(0);
            }
            catch
            {
                throw;
            }
        }

        public void Clear()
        {
            try
            {
                CheckState();

                m_OPOSDevice.ClearText();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Row and column counts are read from the device, so these values are ignored.
        /// </summary>
        public void SetInfo(int row, int col)
        {
            //쓰이지 않음.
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
    }
}
