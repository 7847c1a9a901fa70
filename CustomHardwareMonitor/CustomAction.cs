using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Configuration.Install;
using System.ComponentModel;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// プロジェクトインストーラ1
    /// </summary>
    [RunInstaller(true)]
    public class CustomAction : Installer
    {

        /// <summary>
        /// インストールするときの動作を記述します。
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);



            string Extension = ".cmoni";
            // The shell replaces %1 with the opened file's path. The quotes keep paths with spaces
            // in one argument.
            string File_Open_Command = "\"" + Context.Parameters["dir"] + "\\CustomHardwareMonitor.exe\" \"%1\"";
            MessageBox.Show(File_Open_Command);
            // The ProgID is "CustomHardwareMonitor0". Uninstall builds the same string and must
            // stay in step with this.
            string ProgID = "CustomHardwareMonitor0";
            string Description = "MyApplication File";
            string Verb = "open";
            string MenuText = "MyApplicationで開く(&O)";
            string IconPath = Context.Parameters["dir"] + "\\CustomHardwareMonitor.exe";
            int IconIndex = 0;
            //拡張子をProgIDに関連づける
            RegistryKey keyClass = Registry.CurrentUser;
            // Keys go under HKEY_CURRENT_USER, so the association applies only to the user who ran
            // the installer.
            RegistryKey key = keyClass.CreateSubKey(@"SOFTWARE\Classes\" + Extension);
            key.SetValue("", ProgID);
            key.Close();
            
            //ProgID

            key = keyClass.CreateSubKey(@"SOFTWARE\Classes\" + ProgID);
            key.SetValue("", Description);
            key.Close();
            //メニュー項目名とそれを選択すると動作するファイル
            key = keyClass.CreateSubKey(@"SOFTWARE\Classes\" +
                ProgID + @"\shell\" + Verb);
            key.SetValue("", MenuText);
            key.Close();
            key = keyClass.CreateSubKey(@"SOFTWARE\Classes\" +
                ProgID + @"\shell\" + Verb + @"\command");
            // The command key holds the command line the shell runs for the verb.
            key.SetValue("", File_Open_Command);
            key.Close();
            //ファイルのアイコンに使用するファイル
            key = keyClass.CreateSubKey(@"Software\Classes\" +
                ProgID + @"\DefaultIcon");
            // The "path,index" form picks icon index 0 from the executable.
            key.SetValue("",IconPath + "," + IconIndex.ToString());
            key.Close();

        }

        /// <summary>
        /// コミットするときの動作を記述します。
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        /// <summary>
        /// ロールバックするときの動作を記述します。
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// アンインストールするときの動作を記述します。
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            // These must match the names written in Install. Registry key names are
            // case-insensitive, so "Software" matches "SOFTWARE". A key that is already gone is
            // skipped.
            string Extension = ".cmoni";
            string ProgID = "CustomHardwareMonitor0";
            //拡張子キーの消去
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + Extension, false);
            //ProgIDキーの消去
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + ProgID, false);
            MessageBox.Show("Uninstall");

        }
    }
}
