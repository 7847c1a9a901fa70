namespace CustomHardwareMonitorLib.Plugin
{
    /// <summary>
    /// 位置情報を変更できるControl用のInterface
    /// </summary>
    public interface IMoveControl
    {

        /// <summary>
        /// 選択されているか設定する
        /// </summary>
        bool Select { set; }

        /// <summary>
        /// Controlの情報
        /// </summary>
        string Data { get; set; }

        /// <summary>
        /// Controlが削除されるときの動作
        /// </summary>
        void Delete();

    }
}
