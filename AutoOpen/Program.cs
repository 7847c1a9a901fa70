using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AutoOpen
{
    class Program
    {
        static void Main(string[] args)
        {
            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melvabex", "CustomHardwareMonitor", "OpenFile")))
            {
                // Splits on '\n' only, so a '\r' stays on each entry.
                List<string> files = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melvabex", "CustomHardwareMonitor", "OpenFile")).Split('\n').ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    if (files[i] == "")
                    {
                        files.RemoveAt(i);
                        // Step back so the entry shifted into slot i is checked too.
                        i--;
                    }
                }
                for (int i = 0; i < files.Count; i++)
                {
                    // Looks for the executable beside this helper, not in the working directory.
                    // The path is quoted so a path with a space arrives as one argument.
                    Process.Start(Path.Combine(Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName, "CustomHardwareMonitor.exe"), "\"" + files[i] + "\"");
                }
            }
        }
    }
}
