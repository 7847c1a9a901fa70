/*
 * Prepares the WPF application when it starts. It hooks the domain and process exception and exit
 * events, and registers the .cmoni file association and a per-user Run entry under HKCU whenever
 * the stored open command differs from the current executable. It also ensures the local data
 * folder exists and chooses the file to open. The Administrator property caches elevation state;
 * setting it true while not elevated relaunches the entry assembly with the RunAs verb on
 * MainWindow.ThisFilePath and shuts this instance down. On exit it calls SystemParametersInfo with
 * SPI_SETDESKWALLPAPER and a null path, then clears the IPC client's remote Edit flag.
 */
using CustomHardwareMonitor.Ipc;
using CustomHardwareMonitorLib;
using OpenHardwareMonitor.Hardware;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Diagnostics;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Assigned in Application_Startup to a folder under LocalApplicationData; it is null until
        /// then.
        /// </summary>
        internal static string AppDataPath;

        internal static App app;
        /// <summary>
        /// Neither IPC endpoint is assigned in this class; the Administrator setter null-checks
        /// ipcServer, while Application_Exit relies on a catch for ipcClient.
        /// </summary>
        internal static IpcServer ipcServer;
        internal static IpcClient ipcClient;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            app = this;

            // キャッチしていない例外発生
            Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(App_UnhandledException);
            Thread.GetDomain().DomainUnload += new EventHandler(App_DomainUnload);
            Thread.GetDomain().ProcessExit += new EventHandler(App_ProcessExit);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;

            //ファイル関連付け
            string extension = ".cmoni";
            // Both parts are quoted so that an executable path or opened file path containing
            // spaces stays one argument; the shell substitutes %1 with the file being opened.
            string command = "\"" + System.Windows.Forms.Application.ExecutablePath + "\" \"%1\"";
            string keyName = System.Windows.Forms.Application.ProductName + "0";
            string friendlyName = "CustomHardwareMonitor File";

            string verbName = "open";
            string verbRelativePath = "CustomHardwareMonitorで開く(&O)";

            string AsocIcon = System.Windows.Forms.Application.ExecutablePath;
            int AsocIconNum = 0;


            RegistryKey oldSoftwareKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\" + keyName + @"\shell\" + verbName + @"\command");
            // The whole registration, including the Run entry, is rewritten only when the command
            // value is missing or names a different executable, for example after the program
            // folder has moved.
            if (oldSoftwareKey == null || oldSoftwareKey.GetValue("") == null || oldSoftwareKey.GetValue("").ToString() != command)
            {
                RegistryKey rkTop = Registry.CurrentUser;


                // Maps the extension to the ProgID keyName, whose subkeys below hold the display
                // name, verb, command and icon.
                RegistryKey rkApp = rkTop.CreateSubKey(@"SOFTWARE\Classes\" + extension);
                rkApp.SetValue("", keyName);
                rkApp.Close();


                RegistryKey rk = rkTop.CreateSubKey(@"SOFTWARE\Classes\" + keyName);
                rk.SetValue("", friendlyName);
                rk.Close();

                rk = rkTop.CreateSubKey(@"SOFTWARE\Classes\" + keyName + @"\shell\" + verbName);
                rk.SetValue("", verbRelativePath);
                rk.Close();

                rk = rkTop.CreateSubKey(@"SOFTWARE\Classes\" + keyName + @"\shell\" + verbName + @"\command");
                rk.SetValue("", command);
                rk.Close();

                rk = rkTop.CreateSubKey(@"Software\Classes\" + keyName + @"\DefaultIcon");
                // The ",0" suffix selects the first icon resource in the executable.
                rk.SetValue("", AsocIcon + "," + AsocIconNum.ToString());
                rk.Close();



                RegistryKey StartUpKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                // The Run entry launches a separate startup executable from the same folder, not
                // this program.
                StartUpKey.SetValue(System.Windows.Forms.Application.ProductName, Path.Combine(Directory.GetParent(System.Windows.Forms.Application.ExecutablePath).FullName, "CustomHardwareMonitorStartUp.exe"));
                StartUpKey.Close();
            }
            oldSoftwareKey?.Close();

            AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melvabex", "CustomHardwareMonitor");
            // Fills the cache eagerly so that later reads of Administrator skip the role check.
            Ad = IsAdministrator();

            if (!Directory.Exists(AppDataPath))
            {
                Directory.CreateDirectory(AppDataPath);
            }

            // With no command-line file, Default.cmoni in the data folder is opened instead.
            if (e.Args.Length == 0)
            {
                Args = new[] { Path.Combine(AppDataPath, "Default.cmoni") };
            }
            else
            {
                Args = e.Args;
            }
        }

        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {

        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
        }

        private void App_ProcessExit(object sender, EventArgs e)
        {
        }

        private void App_DomainUnload(object sender, EventArgs e)
        {
        }


        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        private void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This is the only exception or exit handler here that acts; the others are empty.
            Shutdown();
        }

        /// <summary>
        /// Cached elevation result; null means it has not been checked yet. The setter never writes
        /// it.
        /// </summary>
        internal static bool? Ad = null;
        internal static bool Administrator
        {
            get
            {
                if (!Ad.HasValue) Ad = IsAdministrator();
                return Ad.Value;
            }
            set
            {
                bool now = IsAdministrator();
                // Elevation happens only when true is requested, this process is not elevated, and
                // no relaunch is pending. After a relaunch NowOk is false, so the next set call
                // only resets it and requests nothing.
                if (NowOk && value && !now)
                {
                    ReStart = true;
                    // Turns off the server-side Edit flag before this instance exits.
                    if(ipcServer != null)ipcServer.RemoteObject.Edit = false;

                    Process p = new Process();
                    p.StartInfo.FileName = System.Reflection.Assembly.GetEntryAssembly().Location;
                    // Quoted, so a path with spaces stays one argument.
                    p.StartInfo.Arguments = "\"" + CustomHardwareMonitor.MainWindow.ThisFilePath + "\"";
                    p.StartInfo.Verb = "RunAs";
                    p.StartInfo.CreateNoWindow = false;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                    try
                    {
                        // Process.Start throws if the elevation prompt is declined; the message
                        // box reports it, but shutdown below still runs.
                        p.Start();
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("管理者で実行できませんでした", "エラー", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }

                    // Shuts down whether or not the elevated copy started, so the new instance
                    // replaces this one.
                    App.app.Shutdown();
                    CustomHardwareMonitor.MainWindow.CloseOk = false;
                    NowOk = false;

                }
                else if (!NowOk)
                {
                    NowOk = true;
                }
            }
        }
        static bool NowOk = true;
        internal static bool ReStart = false;

        public static bool IsAdministrator()
        {
            // Without this policy Thread.CurrentPrincipal is not a WindowsPrincipal and the cast
            // below would throw.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            return ((WindowsPrincipal)Thread.CurrentPrincipal).IsInRole(WindowsBuiltInRole.Administrator);
        }

        internal static bool Edit;
        internal static string[] Args;

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marks every UI-thread exception as handled, so the dispatcher keeps running instead
            // of terminating the application.
            e.Handled = true;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Win32.SystemParametersInfo(Win32.SPI_SETDESKWALLPAPER, 0, null, Win32.SPIF_UPDATEINIFILE);

            try
            {
                // ipcClient may be null or its remote end gone; either failure is swallowed so
                // exit continues.
                ipcClient.RemoteObject.Edit = false;
            }
            catch { }

        }

        internal static LoadingWindow LoadingWindow;
    }
}
