/*
 * Extends a movable control with two brushes, a current value, its hardware source and a list of
 * ValueData entries.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace CustomHardwareMonitorLib.Plugin
{
    public interface IValueControl: IMoveControl
    {
        Brush VarBackColor { get; set; }
        Brush VarFrontColor { get; set; }

        double value { get; set; }
        HardwareInfoBase InfoData { get; set; }
        /// <summary>
        /// Each entry pairs a value with a front colour and a back colour.
        /// </summary>
        List<ValueData> ColorChenge { get; set; }

        /// <summary>
        /// ハードウェアのデータがないときの動作
        /// </summary>
        void ValueNone();
    }
}
