/*
 * Holds the application's settings and the visitor that refreshes hardware readings. MainData
 * keeps the live controls in ValueControls, which the XmlIgnore attribute keeps out of XML
 * serialization. SaveSetting turns those controls into controlDatas, and LoadSetting rebuilds
 * controls from controlDatas using the plugin assemblies in PluginAssemblyDatas. UpdateVisitor
 * walks an OpenHardwareMonitor computer and calls Update on each hardware node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;


using CustomHardwareMonitorLib;
using CustomHardwareMonitorLib.Plugin;

using OpenHardwareMonitor.Hardware;

using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;

namespace CustomHardwareMonitor
{
  public class UpdateData
  {
    public DateTime UpdateTime = DateTime.Now;
    public bool SkipUpdate;
  }

  public class MainData
  {
    public int Display = -1;
    public string Version = "1.4.0.0";

    public bool TaskBar = true;
    public bool VisibleButton = true;

    public List<string> ValueNames = new List<string>();

    public List<ControlData> controlDatas = new List<ControlData>();

    public bool Desktop;
    public double Height = 450;
    public double Width = 800;

    public bool Fixed;
    public bool Corner = false;
    public System.Windows.Media.Color BackColor;
    public double Transparency;

    /// <summary>
    /// Only magnification has an initializer; X and Y start at 0.
    /// </summary>
    public double X, Y, magnification = 0.55;

    public bool Scale;

    public System.Windows.Size BaseSize;
    public bool RatioRetention;

    public bool TopMost;
    public bool Open;
    public bool Administrator;
    public bool AutoSave;

    public bool VisibleTaskBar;
    public bool IsMax = false;

    public List<string> FontNames = new List<string>();

    [System.Xml.Serialization.XmlIgnore]
    public List<System.Windows.Controls.UserControl> ValueControls = new List<System.Windows.Controls.UserControl>();
    public List<PluginAssemblyData> PluginAssemblyDatas = new List<PluginAssemblyData>();

    internal void SaveSetting()
    {
      // Clearing first means each save holds only the current controls; controls that do not
      // implement IMoveControl are left out.
      this.controlDatas.Clear();
      for (int i = 0; i < this.ValueControls.Count; i++)
      {
        if (this.ValueControls[i] is IMoveControl moveControl)
        {
          this.controlDatas.Add(new ControlData(moveControl, moveControl.Data));
        }
      }
    }

    internal void LoadSetting()
    {
      if (FontNames.Count == 0)
      {
        FontNames.Add("Meiryo UI");
      }
      // Appends to ValueControls without clearing it, so calling this twice duplicates every
      // control. Each result must be a UserControl, or null for a type that was not found,
      // or the cast throws.
      for (int i = 0; i < this.controlDatas.Count; i++)
      {
        var data = this.controlDatas[i].Load(PluginAssemblyDatas);
        this.ValueControls.Add((System.Windows.Controls.UserControl)data);
      }
    }



    public double RelativeY;

    public double RelativeX;


    public bool VisibleLoadWindow;
  }

  public class UpdateVisitor : IVisitor
  {
    public void VisitComputer(IComputer computer)
    {
      // Traverse calls back into VisitHardware for each top-level hardware item.
      computer.Traverse(this);
    }
    public void VisitHardware(IHardware hardware)
    {
      // Each node is updated before its sub-hardware, and the recursion through Accept reaches any
      // depth; the sensor and parameter visits do nothing.
      hardware.Update();
      foreach (IHardware subHardware in hardware.SubHardware) subHardware.Accept(this);
    }
    public void VisitSensor(ISensor sensor) { }
    public void VisitParameter(IParameter parameter) { }
  }
}
