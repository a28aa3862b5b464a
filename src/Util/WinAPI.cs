using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Retail.Util
{
    /// <summary>
    /// Win32 calls of kernel32. Where there is no kernel32, calling them throws
    /// DllNotFoundException.
    /// </summary>
    public static class WinAPI
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
    }
}
