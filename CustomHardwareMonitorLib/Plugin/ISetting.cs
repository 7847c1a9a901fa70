/*
 * Lets a settings object be pointed at the movable control whose settings it edits.
 */
using OpenHardwareMonitor.Hardware;

namespace CustomHardwareMonitorLib.Plugin
{
    /// <summary>
    /// 対象のControlを設定変更できるようにするInterface
    /// </summary>
    public interface ISetting
    {
        IMoveControl Target { get; set; }

    }
}
