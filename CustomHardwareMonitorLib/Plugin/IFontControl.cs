using System.Windows;
using System.Windows.Media;

namespace CustomHardwareMonitorLib.Plugin
{
    /// <summary>
    /// フォント関係を弄れるControl用のInterface
    /// </summary>
    public interface IFontControl
    {
        /// <summary>
        /// フォントをセット/取得
        /// </summary>
        FontFamily FontFamily { get; set; }

        /// <summary>
        /// フォントの大きさを取得/設定
        /// </summary>
        double FontSize { get; set; }

        /// <summary>
        /// フォントのスタイルを取得/設定
        /// </summary>
        FontStyle FontStyle { get; set; }

        /// <summary>
        /// フォントの線の太さを取得/設定
        /// </summary>
        FontWeight FontWeight { get; set; }
    }
}
