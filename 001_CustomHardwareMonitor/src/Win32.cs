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
        /// With SPI_SETDESKWALLPAPER and a null path the current wallpaper is drawn again.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, string pvParam, uint fWinIni);
    }
}
