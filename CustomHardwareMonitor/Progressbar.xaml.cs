/*
 * A movable bar control that shows a hardware reading as a percentage of the range set by the
 * first and last entries of ColorChenge. Side switches between a horizontal and a vertical bar by
 * swapping width and height. Select tints the background while the control is selected, and the
 * size handler keeps each side at 20 or more.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using CustomHardwareMonitorLib;
using CustomHardwareMonitorLib.Plugin;

namespace CustomHardwareMonitor
{
  [ControlAttribute("プログレスバー", typeof(ProgressSetting),"1.3.0")]
  partial class ProgressBar : UserControl, IValueControl, IMoveControl
  {
    private Size AfterSize;
    private HardwareInfoBase _Hardware;

    public string Data
    {
      get
      {
        // Reads always return an empty string and writes are discarded, so the Data that
        // MainData.SaveSetting passes to ControlData is empty.
        return "";
      }

      set
      {
      }
    }

    public void ValueNone()
    {
      // Zero goes through the value mapping, so the bar shows zero only when the last entry is 0,
      // the ends are equal, or there are fewer than two entries; with entries 100 and 20 it
      // assigns -25.
      this.value = 0;
    }

    private List<ValueData> _ColorChenge = new List<ValueData>();
    private bool Chenge = true;
    private bool _Side = true;

    public ProgressBar()
    {
      this.InitializeComponent();
    }

    public string DisplayName
    {
      get
      {
        return "プログレスバー";
      }
    }

    public Type Setting
    {
      get
      {
        return typeof(ProgressSetting);
      }
    }

    public void Delete()
    {
    }

    public bool Select
    {
      set
      {
        if (value)
          Grid.Background = new SolidColorBrush() { Color = System.Windows.Media.Color.FromArgb(40, 255, 25, 25) };
        else
          this.Grid.Background = null;
      }
    }

    public System.Windows.Media.Brush VarBackColor
    {
      get
      {
        return this.varbar.Background;
      }

      set
      {
        this.varbar.Background = value;
        // The control's own background gets the same brush, so it matches the bar.
        this.Background = value;
      }
    }


    public System.Windows.Media.Brush VarFrontColor
    {
      get
      {
        return this.varbar.Foreground;
      }

      set
      {
        this.varbar.Foreground = value;
      }
    }

    public double value
    {
      get
      {
        return this.varbar.Value;
      }

      set
      {
        // The last entry is the 0% end and the first entry is the 100% end. With first 100 and
        // last 20, the value 60 gives (60-20)/80*100 = 50. With fewer than two entries, or first
        // and last equal, the bar shows 0.
        if (this.ColorChenge.Count >= 2)
        {
          double range = this.ColorChenge[0].Value - this._ColorChenge[this.ColorChenge.Count - 1].Value;

          this.varbar.Value = range == 0 ? 0 : (value - this._ColorChenge[this._ColorChenge.Count - 1].Value) / range * 100;
        }
        else
          this.varbar.Value = 0;

      }
    }



    public List<ValueData> ColorChenge
    {
      get
      {
        return this._ColorChenge;
      }

      set
      {
        this._ColorChenge = value;
      }
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Chenge is cleared during the adjustment so that a SizeChanged raised meanwhile does
      // nothing. Only one side is raised per event: when both are under 20, the width is fixed
      // first and the height stays until another SizeChanged finds it still under 20.
      if (this.Chenge)
      {
        this.Chenge = false;

        if (this.Width < 20)
        {
          this.Width = 20;
        }
        else if (this.Height < 20)
        {
          this.Height = 20;
        }

        this.Chenge = true;
      }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      this.AfterSize = new Size(this.Width, this.Height);
    }

    public HardwareInfoBase InfoData
    {
      get
      {
        return this._Hardware;
      }

      set
      {
        this._Hardware = value;
      }
    }

    public Type CustomSettings
    {
      get
      {
        return null;
      }
    }

    internal bool Side
    {
      get
      {
        return this._Side;
      }

      set
      {
        // Width and height are swapped only when the orientation actually changes, so a 200 by 20
        // horizontal bar becomes 20 by 200; setting the same value just reapplies the orientation.
        if (value != this._Side)
        {
          double height = this.Height;

          this.Height = this.Width;
          this.Width = height;
        }

        if (value)
        {
          this.varbar.Orientation = System.Windows.Controls.Orientation.Horizontal;
        }
        else
        {
          this.varbar.Orientation = System.Windows.Controls.Orientation.Vertical;
        }

        this._Side = value;
      }
    }
  }
}
