/*
 * Pairs a number with a front colour and a back colour. Each colour is stored as four byte fields,
 * and a new Color is built from them on every get.
 */
using System;
using System.Windows.Media;

namespace CustomHardwareMonitorLib
{
    /// <summary>
    /// 色指定用の値のクラス
    /// </summary>
    [Serializable]
    public class ValueData
    {
        public double Value = 0;
        byte FA = 170;
        byte FR = 140;
        byte FG = 255;
        /// <summary>
        /// FB keeps its default of zero, so the default front colour is A=170, R=140, G=255, B=0.
        /// </summary>
        byte FB;
        byte BA = 170;
        byte BR = 200;
        byte BG = 200;
        byte BB = 200;

        public Color FrontColor
        {
            // The getter returns a new struct, so changing one channel on it leaves this object
            // unchanged. Assign a whole Color instead.
            get { return new Color() { A = FA, R = FR, G = FG, B = FB }; }
            set
            {
                FA = value.A;
                FR = value.R;
                FG = value.G;
                FB = value.B;
            }
        }

        public Color BackColor
        {
            get { return new Color() { A = BA, R = BR, G = BG, B = BB }; }
            set
            {
                BA = value.A;
                BR = value.R;
                BG = value.G;
                BB = value.B;
            }
        }
    }
}
