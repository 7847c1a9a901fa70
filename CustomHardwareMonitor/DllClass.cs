/*
 * Finds control types by name or by marker attribute, searching the running program first and then
 * each plugin DLL path given. It also builds those DLL path lists from plugin folders.
 * FolderToDlls or PlugInToDlls produce the paths that the other methods load with
 * Assembly.LoadFrom, in list order. Instances are made with Activator.CreateInstance, so a found
 * type needs a public parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.Concurrent;
using CustomHardwareMonitorLib.Plugin;
using System.Windows.Controls;
using System.IO;

namespace CustomHardwareMonitor
{
    class DllClass
    {
        /// <summary>
        /// Returns a new instance of the named type, looked up first with Type.GetType and then in
        /// each DLL until one yields a UserControl that implements IMoveControl; returns null when
        /// no type of that name is found.
        /// </summary>
        internal static IMoveControl GetValueControl(string name,string[] dlls)
        {
            Type type = Type.GetType(name);
            if (type == null || !type.GetInterfaces().Contains(typeof(IMoveControl)) || !type.IsSubclassOf(typeof(UserControl)))
                for (int i = 0; i < dlls.Length; i++)
                {
                    // DLLs are tried in list order and the loop stops at the first match, so an
                    // earlier DLL with a qualifying type of this name wins over later ones.
                    type = Assembly.LoadFrom(dlls[i]).GetType(name);
                    if (type != null && type.GetInterfaces().Contains(typeof(IMoveControl)) && type.IsSubclassOf(typeof(UserControl)))
                        break;
                }
            if (type == null)
                return null;
            return (IMoveControl)Activator.CreateInstance(type);
        }

        //_Controls内のクラスのインスタンス取得
        internal static ISetting GetSettingControl(string name, string[] dlls)
        {
            // Same search as GetValueControl, but the type must implement ISetting instead.
            Type type = Type.GetType(name);
            if (type == null || !type.GetInterfaces().Contains(typeof(ISetting)) || !type.IsSubclassOf(typeof(UserControl)))
                for (int i = 0; i < dlls.Length; i++)
                {
                    type = Assembly.LoadFrom(dlls[i]).GetType(name);
                    if (type != null && type.GetInterfaces().Contains(typeof(ISetting)) && type.IsSubclassOf(typeof(UserControl)))
                        break;
                }

            if (type == null)
                return null;
            return (ISetting)Activator.CreateInstance(type);
        }

        //_Controls内の全クラスの取得(_Controlsから型へ変換)
        internal static List<Type> GetControls(string[] dlls)
        {
            List<Type> controls = new List<Type>();

            //DLL内の情報取得
            Assembly asm = Assembly.GetExecutingAssembly();

            // Types from this program come first in the result, then those of each DLL in order; a
            // type is added only if it is a UserControl, implements IMoveControl and carries
            // ControlAttribute, and nothing removes duplicates.
            Type[] types = asm.GetTypes();
            for (int i = 0; i < types.Length; i++)
                if (types[i].GetInterfaces().Contains(typeof(IMoveControl))
                    && types[i].IsSubclassOf(typeof(UserControl)) &&
                    Attribute.GetCustomAttribute(types[i], typeof(ControlAttribute)) is ControlAttribute)
                    controls.Add(types[i]);

            for (int i = 0; i < dlls.Length; i++)
            {
                Assembly tempAsm = Assembly.LoadFrom(dlls[i]);
                List<Type> tempTypes = tempAsm.GetTypes().ToList();
                for (int j = 0; j < tempTypes.Count; j++)
                    if (tempTypes[j].GetInterfaces().Contains(typeof(IMoveControl))
                        && tempTypes[j].IsSubclassOf(typeof(UserControl)) &&
                        Attribute.GetCustomAttribute(tempTypes[j], typeof(ControlAttribute)) is ControlAttribute)
                        controls.Add(tempTypes[j]);
            }
            return controls;

        }
        internal static string[] FolderToDlls(string[] Plugins)
        {
            List<string> dlls = new List<string>();
            foreach (string str in Plugins)
            {
                DirectoryInfo di = new DirectoryInfo(str);
                // GetFiles here reads only the folder itself, not subfolders; the extension test
                // is lowercased, so "Gauge.DLL" is kept as well as "gauge.dll".
                foreach (FileInfo fi in di.GetFiles())
                    if (fi.Extension.ToLower() == ".dll")
                        dlls.Add(fi.FullName);
            }
            return dlls.ToArray();
        }
        /// <summary>
        /// Same listing as FolderToDlls, with each folder taken from a plugin entry's Path.
        /// </summary>
        internal static string[] PlugInToDlls(List<PluginAssemblyData> Plugins)
        {
            //データファイル取得
            List<string> dlls = new List<string>();
            foreach (PluginAssemblyData assemblyData in Plugins)
            {
                DirectoryInfo di = new DirectoryInfo(assemblyData.Path);
                foreach (FileInfo fi in di.GetFiles())
                    if (fi.Extension.ToLower() == ".dll")
                        dlls.Add(fi.FullName);
            }
            return dlls.ToArray();
        }
    }
}
