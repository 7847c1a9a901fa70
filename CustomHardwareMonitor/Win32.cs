/*
 * Declares the user32 calls and flags that MainWindow uses to place its window behind the desktop
 * icons. GetWorkerW first asks Progman for that layer, then walks all top-level windows to find
 * it. The caller reparents its window into the returned handle with SetParent and sizes it with
 * SetWindowPos.
 */
using System;
using System.Runtime.InteropServices;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// Windows API の呼び出し
    /// </summary>
    internal static class Win32
    {
        internal const uint SPI_SETDESKWALLPAPER = 0x0014;
        internal const uint SPIF_UPDATEINIFILE = 0x01;
        /// <summary>
        /// Used together with SWP_NOACTIVATE, SetWindowPos moves and sizes the window without
        /// changing its z-order or taking focus.
        /// </summary>
        internal const uint SWP_NOZORDER = 0x0004;
        internal const uint SWP_NOACTIVATE = 0x0010;

        internal delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// With SPI_SETDESKWALLPAPER and a null path the current wallpaper is drawn again.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, string pvParam, uint fWinIni);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);

        [DllImport("user32.dll")]
        internal static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// The WorkerW window that lies behind the desktop icons. Message 0x052C makes Progman
        /// create it; it is the WorkerW that follows the window holding SHELLDLL_DefView.
        /// </summary>
        internal static IntPtr GetWorkerW()
        {
            // The 1000 ms timeout stops the wait if Progman does not answer, instead of blocking
            // the UI thread.
            SendMessageTimeout(FindWindow("Progman", null), 0x052C, IntPtr.Zero, IntPtr.Zero, 0, 1000, out IntPtr result);
            IntPtr workerW = IntPtr.Zero;
            // The callback always returns true, so enumeration runs through every window and the
            // last match wins.
            EnumWindows((hWnd, lParam) =>
            {
                if (FindWindowEx(hWnd, IntPtr.Zero, "SHELLDLL_DefView", null) != IntPtr.Zero)
                {
                    // Searches the top-level WorkerW windows that come after hWnd in z-order,
                    // giving IntPtr.Zero if none follows.
                    workerW = FindWindowEx(IntPtr.Zero, hWnd, "WorkerW", null);
                }
                return true;
            }, IntPtr.Zero);
            // This is IntPtr.Zero when no window held SHELLDLL_DefView.
            return workerW;
        }
    }
}
