/*
 * Sets a value control's front and back colors from the first threshold the new value reaches,
 * then stores the value.
 */
using CustomHardwareMonitorLib.Plugin;
using System.Windows.Controls;
using System.Windows.Media;

namespace CustomHardwareMonitor
{
    public class ControlMove
    {
        public static void ChengeValue(IValueControl valueControl, double value)
        {
            for (int i = 0; i < valueControl.ColorChenge.Count; i++)
            {
                // First match wins, so order matters: with thresholds 80 then 50, a value of 60
                // takes 50, and reaching none keeps the old colors.
                if (value >= valueControl.ColorChenge[i].Value)
                {
                    valueControl.VarFrontColor = new SolidColorBrush(valueControl.ColorChenge[i].FrontColor);
                    valueControl.VarBackColor = new SolidColorBrush(valueControl.ColorChenge[i].BackColor);
                    break;
                }
            }
            valueControl.value = value;
        }
    }
}
