/*
 * Installs plug-in packages, lists the installed ones and removes them. Button_Click_1 only picks
 * a .cmpl file into FilePath; Button_Click passes that path to SetAssembly. SetAssembly reads the
 * archive twice. The first pass copies every DLL into memory and gives them to the shared
 * plugInClass.CheckDll, whose name lists Setting fills. The second pass reads plugindata.xml,
 * checks the GUID and version against MainData.PluginAssemblyDatas and extracts into a folder
 * under MainWindow.DllsDirectory. AddPlugIns then copies that folder under PlugIns, loads the DLLs
 * and records control names. DllsName.Items and MainData.PluginAssemblyDatas share indexes, so
 * every add or remove must touch both at the same position.
 */
using CustomHardwareMonitorLib.Plugin;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;

namespace CustomHardwareMonitor
{
	/// <summary>
	/// PlugInManager.xaml の相互作用ロジック
	/// </summary>
	public partial class PlugInManager : Window
	{
		/// <summary>
		/// Static, so the name lists Setting builds are filled once per process and shared by every
		/// PlugInManager window.
		/// </summary>
		static PlugInClass plugInClass = new PlugInClass();
		/// <summary>
		/// Set only by the two-argument constructor; SetAssembly, AddPlugIns and the list handlers
		/// all read it, so they need a window built that way.
		/// </summary>
		MainData MainData;
		/// <summary>
		/// Builds the UI and the shared lists but leaves MainData unset.
		/// </summary>
		public PlugInManager()
		{
			InitializeComponent();
			Setting();
		}

		/// <summary>
		/// Fills the type-name list, the namespace list and the CanNotUseClassName list on the
		/// shared plugInClass; SetAssembly then calls plugInClass.CheckDll on the package's DLLs.
		/// </summary>
		internal void Setting()
		{
			// UseNameSpace is filled only further down this block, so after the first call it is
			// non-empty and later windows skip the block instead of appending the same names again
			// to the static lists.
			if (plugInClass.UseNameSpace.Count == 0)
			{
				// Types from the application's own AddOns namespace, given by full name.
				plugInClass.UseClassName.Add("System.Configuration.ApplicationSettingsBase");
				plugInClass.UseClassName.Add("CustomHardwareMonitor.AddOns.IFontControl");
				plugInClass.UseClassName.Add("CustomHardwareMonitor.AddOns.IMoveControl");
				plugInClass.UseClassName.Add("CustomHardwareMonitor.AddOns.ISetting");
				plugInClass.UseClassName.Add("CustomHardwareMonitor.AddOns.IValueControl");
				plugInClass.UseClassName.Add("CustomHardwareMonitor.AddOns.ControlData");
				plugInClass.UseClassName.Add("CustomHardwareMonitor.AddOns.HardwareInfo");

				// Core value types and common System classes, each by full name rather than by
				// namespace.
				plugInClass.UseClassName.Add("System.Boolean");
				plugInClass.UseClassName.Add("System.Char");
				plugInClass.UseClassName.Add("System.Byte");
				plugInClass.UseClassName.Add("System.SByte");
				plugInClass.UseClassName.Add("System.Int16");
				plugInClass.UseClassName.Add("System.Int32");
				plugInClass.UseClassName.Add("System.Int64");
				plugInClass.UseClassName.Add("System.Single");
				plugInClass.UseClassName.Add("System.UInt16");
				plugInClass.UseClassName.Add("System.UInt32");
				plugInClass.UseClassName.Add("System.UInt64");
				plugInClass.UseClassName.Add("System.IntPtr");
				plugInClass.UseClassName.Add("System.Double");
				plugInClass.UseClassName.Add("System.Decimal");
				plugInClass.UseClassName.Add("System.Object");
				plugInClass.UseClassName.Add("System.BitConverter");
				plugInClass.UseClassName.Add("System.DBNull");
				plugInClass.UseClassName.Add("System.Enum");
				plugInClass.UseClassName.Add("System.Delegate");
				plugInClass.UseClassName.Add("System.CharEnumerator");
				plugInClass.UseClassName.Add("System.Array");
				plugInClass.UseClassName.Add("System.Console");
				plugInClass.UseClassName.Add("System.Attribute");
				plugInClass.UseClassName.Add("System.CLSCompliantAttribute");
				plugInClass.UseClassName.Add("System.ConsoleCancelEventArgs");
				plugInClass.UseClassName.Add("System.Convert");
				plugInClass.UseClassName.Add("System.EventArgs");
				plugInClass.UseClassName.Add("System.FlagsAttribute");
				plugInClass.UseClassName.Add("System.FormattableString");
				plugInClass.UseClassName.Add("System.Lazy");
				plugInClass.UseClassName.Add("System.LoaderOptimizationAttribute");
				plugInClass.UseClassName.Add("System.LocalDataStoreSlot");
				plugInClass.UseClassName.Add("System.Math");
				plugInClass.UseClassName.Add("System.MulticastDelegate");
				plugInClass.UseClassName.Add("System.NonSerializedAttribute");
				plugInClass.UseClassName.Add("System.Nullable");
				plugInClass.UseClassName.Add("System.ObsoleteAttribute");
				plugInClass.UseClassName.Add("System.ParamArrayAttribute");
				plugInClass.UseClassName.Add("System.Progress");
				plugInClass.UseClassName.Add("System.Random");
				plugInClass.UseClassName.Add("System.ResolveEventArgs");
				plugInClass.UseClassName.Add("System.Guid");
				plugInClass.UseClassName.Add("System.Void");
				plugInClass.UseClassName.Add("System.SerializableAttribute");
				plugInClass.UseClassName.Add("System.STAThreadAttribute");
				plugInClass.UseClassName.Add("System.String");
				plugInClass.UseClassName.Add("System.StringComparer");
				plugInClass.UseClassName.Add("System.ThreadStaticAttribute");
				plugInClass.UseClassName.Add("System.TimeZone");
				plugInClass.UseClassName.Add("System.TimeZoneInfo");
				plugInClass.UseClassName.Add("System.TimeZoneInfo/AdjustmentRule");
				plugInClass.UseClassName.Add("System.Tuple");
				plugInClass.UseClassName.Add("System.UnhandledExceptionEventArgs");
				plugInClass.UseClassName.Add("System.ValueType");
				plugInClass.UseClassName.Add("System.Version");
				plugInClass.UseClassName.Add("System.ConsoleKeyInfo");
				plugInClass.UseClassName.Add("System.DateTime");
				plugInClass.UseClassName.Add("System.DateTimeOffset");
				plugInClass.UseClassName.Add("System.Guid");
				plugInClass.UseClassName.Add("System.Half");
				plugInClass.UseClassName.Add("System.HashCode");
				plugInClass.UseClassName.Add("System.Index");
				plugInClass.UseClassName.Add("System.Range");
				
				// Delegate and interface types from System.
				plugInClass.UseClassName.Add("System.Action");
				plugInClass.UseClassName.Add("System.Func");
				plugInClass.UseClassName.Add("System.EventHandler");
				plugInClass.UseClassName.Add("System.Predicate");
				plugInClass.UseClassName.Add("System.ResolveEventHandler");
				plugInClass.UseClassName.Add("System.Predicate");
				plugInClass.UseClassName.Add("System.UnhandledExceptionEventHandler");
				plugInClass.UseClassName.Add("System.IAsyncResult");
				plugInClass.UseClassName.Add("System.ICloneable");
				plugInClass.UseClassName.Add("System.IComparable");
				plugInClass.UseClassName.Add("System.IConvertible");
				plugInClass.UseClassName.Add("System.ICustomFormatter");
				plugInClass.UseClassName.Add("System.IDisposable");
				plugInClass.UseClassName.Add("System.IEquatable");
				plugInClass.UseClassName.Add("System.IFormatProvider");
				plugInClass.UseClassName.Add("System.IFormattable");
				plugInClass.UseClassName.Add("System.IObservable");
				plugInClass.UseClassName.Add("System.IObserver");
				plugInClass.UseClassName.Add("System.IProgress");
				plugInClass.UseClassName.Add("System.IServiceProvider");

				// Enums from System.
				plugInClass.UseClassName.Add("System.AttributeTargets");
				plugInClass.UseClassName.Add("System.Base64FormattingOptions");
				plugInClass.UseClassName.Add("System.ConsoleColor");
				plugInClass.UseClassName.Add("System.ConsoleModifiers");
				plugInClass.UseClassName.Add("System.DayOfWeek");
				plugInClass.UseClassName.Add("System.DateTimeKind");
				plugInClass.UseClassName.Add("System.MidpointRounding");

				// The Uri family and System.Type.
				plugInClass.UseClassName.Add("System.Uri");
				plugInClass.UseClassName.Add("System.UriTypeConverter");
				plugInClass.UseClassName.Add("System.UriTemplateTable");
				plugInClass.UseClassName.Add("System.UriTemplateMatch");
				plugInClass.UseClassName.Add("System.UriTemplateEquivalenceComparer");
				plugInClass.UseClassName.Add("System.UriTemplate");
				plugInClass.UseClassName.Add("System.UriParser");
				plugInClass.UseClassName.Add("System.UriBuilder");
				plugInClass.UseClassName.Add("System.Type");

				// Whole namespaces, unlike the single type names above.
				plugInClass.UseNameSpace.Add("System.Text");
				plugInClass.UseNameSpace.Add("System.Media");
				plugInClass.UseNameSpace.Add("System.Collections");
				plugInClass.UseNameSpace.Add("System.Collections.Generic");
				plugInClass.UseNameSpace.Add("System.Windows");
				plugInClass.UseNameSpace.Add("System.Windows.Ink");
				plugInClass.UseNameSpace.Add("System.Windows.Input");
				plugInClass.UseNameSpace.Add("System.Windows.Input.StylusPlugIns");
				plugInClass.UseNameSpace.Add("System.Windows.Xps");
				plugInClass.UseNameSpace.Add("System.Windows.Data");
				plugInClass.UseNameSpace.Add("System.Windows.Threading");
				plugInClass.UseNameSpace.Add("System.Windows.Annotations");
				plugInClass.UseNameSpace.Add("System.Windows.Converters");
				plugInClass.UseNameSpace.Add("System.Windows.Navigation");
				plugInClass.UseNameSpace.Add("System.Windows.Automation");
				plugInClass.UseNameSpace.Add("System.Windows.Media.Media3D");
				plugInClass.UseNameSpace.Add("System.Windows.Media");
				plugInClass.UseNameSpace.Add("System.Windows.Forms");
				plugInClass.UseNameSpace.Add("System.Windows.Diagnostics");
				plugInClass.UseNameSpace.Add("System.Windows.Markup");
				plugInClass.UseNameSpace.Add("System.Windows.Shapes");
				plugInClass.UseNameSpace.Add("System.Windows.Documents");
				plugInClass.UseNameSpace.Add("System.Windows.Media.Effects");
				plugInClass.UseNameSpace.Add("System.Windows.Forms.Layout");
				plugInClass.UseNameSpace.Add("System.Windows.Controls");
				plugInClass.UseNameSpace.Add("System.Windows.Controls.Primitives");

				plugInClass.UseNameSpace.Add("System.Net");
				plugInClass.UseNameSpace.Add("System.Net.Http");
				plugInClass.UseNameSpace.Add("System.Net.Mime");
				plugInClass.UseNameSpace.Add("System.Net.Mail");
				plugInClass.UseNameSpace.Add("System.Net.Cache");
				plugInClass.UseNameSpace.Add("System.Net.Sockets");
				plugInClass.UseNameSpace.Add("System.Net.WebSockets");
				plugInClass.UseNameSpace.Add("System.Net.PeerToPeer");
				plugInClass.UseNameSpace.Add("System.Net.Http.Json");
				plugInClass.UseNameSpace.Add("System.Net.Http.Headers");
				plugInClass.UseNameSpace.Add("System.Net.Security");
				plugInClass.UseNameSpace.Add("System.Net.PeerToPeer.Collaboration");
				plugInClass.UseNameSpace.Add("System.Net.NetworkInformation");

				plugInClass.UseNameSpace.Add("System.Linq");
				plugInClass.UseNameSpace.Add("System.Xml");
				plugInClass.UseNameSpace.Add("System.Xml.Xsl");
				plugInClass.UseNameSpace.Add("System.Xml.Serialization");
				plugInClass.UseNameSpace.Add("System.Xml.Linq");
				plugInClass.UseNameSpace.Add("System.Xml.XPath");
				plugInClass.UseNameSpace.Add("System.Xml.Schema");
				plugInClass.UseNameSpace.Add("System.Xml.Resolvers");

				// These types sit inside System.Windows.Forms, which is also added as a whole
				// namespace above, so the two lists overlap for them.
				plugInClass.CanNotUseClassName.Add("System.Windows.Forms.FileDialog");
				plugInClass.CanNotUseClassName.Add("System.Windows.Forms.OpenFileDialog");
				plugInClass.CanNotUseClassName.Add("System.Windows.Forms.OSFeature");
				plugInClass.CanNotUseClassName.Add("System.Windows.Forms.Application");
			}
		}

		/// <summary>
		/// MainData is set before the list is filled from it, and Setting runs before
		/// InitializeComponent here.
		/// </summary>
		internal PlugInManager(MainData mainData, ControlWindow controlWindow)
		{
			MainData = mainData;
			Setting();
			InitializeComponent();
			// The list shares its indexes with MainData.PluginAssemblyDatas.
			foreach (PluginAssemblyData item in MainData.PluginAssemblyDatas)
			{
				// Only the display name goes in; the item's position is what links it to its
				// PluginAssemblyData.
				DllsName.Items.Add(item.Name);
			}
		}

		/// <summary>
		/// Works in two passes over the archive: the first only checks the DLLs and finds
		/// plugindata.xml, and the second, reached only if the check passed and the XML was found,
		/// asks about reinstalling, checks the host version, extracts and registers.
		/// </summary>
		void SetAssembly(string path)
		{
			// Holds an in-memory copy of every DLL entry in the archive, whatever folder it sits
			// in.
			List<System.IO.Stream> streams = new List<System.IO.Stream>();
			// An empty string stands for "no plugindata.xml in the package"; if several entries
			// match, the last one read wins.
			string plugInDataXml = "";
			using (var archive = ZipFile.Open(path, ZipArchiveMode.Read))
			{
				foreach (ZipArchiveEntry item in archive.Entries)
				{
					// Entry Name has no folder part, so DLLs in subfolders count too; lowercasing
					// lets "Foo.DLL" match.
					if (Path.GetExtension(item.Name).ToLower() == ".dll")
					{
						// An entry read from the package can't seek, and the check needs a stream
						// that can, so each DLL is copied into memory.
						System.IO.Stream AssmStream = new MemoryStream();
						using (System.IO.Stream entryStream = item.Open())
						{
							entryStream.CopyTo(AssmStream);
						}
						// Rewinds after the copy so the check reads each DLL from its first byte.
						AssmStream.Position = 0;
						streams.Add(AssmStream);
					}
					// Matched by entry name only, so a plugindata.xml in any folder is read here.
					if (item.Name.ToLower() == "plugindata.xml")
					{
						using (var reader = new System.IO.StreamReader(item.Open()))
						{
							plugInDataXml = reader.ReadToEnd();
						}
					}
				}
				// All DLLs are checked together; null means they passed, and any other value is
				// text that is put into the error message.
				var error = plugInClass.CheckDll(streams.ToArray());
				if (error != null)
				{
					// Tells the user the plug-in can't be loaded because its safety couldn't be
					// confirmed; nothing is extracted or registered.
					MessageBox.Show("このプラグインは" + error + "で\n安全性を確認できませんので読み込みできません。\nプラグインの開発者である場合はMelvabexへ要望をお願いします","読み込みの問題",MessageBoxButton.OK,MessageBoxImage.Error);
					return;
				}
				// The memory copies are no longer needed once the check has passed.
				for (int i = 0; i < streams.Count; i++)
				{
					streams[i].Close();
				}
			}
			// A package whose DLLs pass but which has no plugindata.xml gets an error, and nothing
			// is installed.
			if (plugInDataXml == "")
			{
				MessageBox.Show("プラグインの定義ファイル「plugindata.xml」が見つかりませんでした。", "プラグインが無効です", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			else
			{
				// Opened again so that extraction starts from a fresh set of entries.
				using (var archive = ZipFile.Open(path, ZipArchiveMode.Read))
				{
					string directrypath = null;
					// The XML element names come from the XmlElement attributes on PlugInData.
					var plugInData = XMLClass.FromXml<PlugInData>(plugInDataXml);
					// -1 means the GUID is not installed yet; the loop keeps the last match.
					int installed = -1;
					for (int i = 0; i < MainData.PluginAssemblyDatas.Count; i++)
					{
						if (MainData.PluginAssemblyDatas[i].PlugInData.PlugInGuid.ToString() == plugInData.PlugInGuid.ToString())
						{
							installed = i;
						}
					}
					if (installed != -1)
					{
						var Message = "";
						// System.Version compares part by part as numbers, so "1.10" counts as
						// newer than "1.2", which a string comparison would not give; a malformed
						// version string makes the Version constructor throw.
						if (new Version(MainData.PluginAssemblyDatas[installed].PlugInData.Version) == new Version(plugInData.Version))
							Message = "存在するプラグインです\n等しいバージョンですがインストールしますか?";
						else if (new Version(MainData.PluginAssemblyDatas[installed].PlugInData.Version) <= new Version(plugInData.Version))
							Message = "存在するプラグインです\nバージョンアップしますか";
						else
							Message = "存在するプラグインです\n現在より古いバージョンですがインストールしますか？";

						// Any answer other than Yes leaves the installed plug-in untouched.
						var result = MessageBox.Show(Message, "確認", MessageBoxButton.YesNo, MessageBoxImage.Question);
						if (result != MessageBoxResult.Yes)
						{
							return;
						}
					}
					if (Assembly.GetExecutingAssembly().GetName().Version<new Version(plugInData.TargetVersion))
					{
						MessageBox.Show("最小動作バージョンを満たしていませんのでアップデートしてください", "確認", MessageBoxButton.OK, MessageBoxImage.Question);
						return;
					}
					// The installed folder is replaced only once the user has confirmed and the version
					// fits.
					if (!Directory.Exists(Path.Combine(MainWindow.DllsDirectory,plugInData.PlugInGuid.ToString())))
					{
						// The install folder is named after the plug-in's GUID.
						directrypath = Directory.CreateDirectory(Path.Combine(MainWindow.DllsDirectory,plugInData.PlugInGuid.ToString())).FullName;
					}
					else
					{
						// Deleting and recreating gives an empty folder. If the delete throws, for
						// example because files in the folder are in use, numbered folders
						// GUID(0), GUID(1) and so on are tried instead.
						try
						{
							Directory.Delete(Path.Combine(MainWindow.DllsDirectory, plugInData.PlugInGuid.ToString()), true);
							directrypath = Directory.CreateDirectory(Path.Combine(MainWindow.DllsDirectory, plugInData.PlugInGuid.ToString())).FullName;
						}
						catch
						{
							// Has no end condition and stops only at a break, when a numbered
							// folder was created; for example, if GUID(0) exists and can't be
							// deleted, GUID(1) is tried next.
							for (int i = 0; true; i++)
							{
								if (!Directory.Exists(Path.Combine(MainWindow.DllsDirectory, plugInData.PlugInGuid.ToString()+"("+i.ToString()+")")))
								{
									directrypath = Directory.CreateDirectory(Path.Combine(MainWindow.DllsDirectory, plugInData.PlugInGuid.ToString() + "(" + i.ToString() + ")")).FullName;
									break;
								}
								else
								{
									try
									{
										Directory.Delete(Path.Combine(MainWindow.DllsDirectory, plugInData.PlugInGuid.ToString() + "(" + i.ToString() + ")"), true);
										directrypath = Directory.CreateDirectory(Path.Combine(MainWindow.DllsDirectory, plugInData.PlugInGuid.ToString() + "(" + i.ToString() + ")")).FullName;
										break;
									}
									catch
									{
									}
								}
							}
						}
					}
					// Entries are extracted flat under their Name, so folder structure is dropped.
					// ExtractToFile does not overwrite, so two DLLs with the same name in
					// different folders make the second extraction throw IOException.
					foreach (ZipArchiveEntry item in archive.Entries)
					{
						if (Path.GetExtension(item.FullName).ToLower() == ".dll")
						{
							ZipFileExtensions.ExtractToFile(item, Path.Combine(directrypath, item.Name));
						}
						// Compares FullName here, so only a plugindata.xml at the archive's root
						// is extracted, although the first pass matched one in any folder.
						if (item.FullName.ToLower() == "plugindata.xml")
						{
							ZipFileExtensions.ExtractToFile(item, Path.Combine(directrypath, item.Name));
						}
					}
					// Registers the folder just filled.
					AddPlugIns(plugInData, directrypath);
				}
			}
		}
		/// <summary>
		/// Does nothing if the typed path doesn't exist; the box is cleared after an install
		/// attempt whatever its outcome.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (System.IO.File.Exists(FilePath.Text))
			{
				SetAssembly(FilePath.Text);
				FilePath.Text = "";
			}
		}
		/// <summary>
		/// Replaces any entry with the same GUID, copies every file in dllDirectry to PlugIns under
		/// ThisDirectryPath, and loads each DLL to collect the display names of its IMoveControl
		/// types. The entry is listed only once some type carries a ControlAttribute. It returns
		/// true when listed, so a package without such a type is copied but not listed.
		/// </summary>
		bool AddPlugIns(PlugInData plugInData, string dllDirectry)
		{
			var DInfo = new System.IO.DirectoryInfo(dllDirectry);
			var FileInfos = DInfo.GetFiles();
			bool IsAdded = false;

			var Assm = new PluginAssemblyData();
			Assm.Name = plugInData.Name;
			Assm.Path = dllDirectry;
			Assm.PlugInData = plugInData;
			// Holds only the GUID text, used as a folder name under PlugIns.
			Assm.CopySourcePath = plugInData.PlugInGuid.ToString();
			for (int i = 0; i < MainData.PluginAssemblyDatas.Count; i++)
			{
				if (MainData.PluginAssemblyDatas[i].PlugInData.PlugInGuid.ToString() == Assm.PlugInData.PlugInGuid.ToString())
				{
					// Removing at the same position from both keeps their indexes aligned.
					MainData.PluginAssemblyDatas.RemoveAt(i);
					DllsName.Items.RemoveAt(i);
					break;
				}
			}
			// Clears the old copy so files from an earlier version don't remain beside the new
			// ones.
			if (Directory.Exists(Path.Combine(MainWindow.ThisDirectryPath, "PlugIns", Assm.CopySourcePath)))
			{
				Directory.Delete(Path.Combine(MainWindow.ThisDirectryPath, "PlugIns", Assm.CopySourcePath),true);
			}
			Directory.CreateDirectory(Path.Combine(MainWindow.ThisDirectryPath, "PlugIns", Assm.CopySourcePath));
			for (int i = 0; i < FileInfos.Length; i++)
			{
				// Overwrites any file already there.
				FileInfos[i].CopyTo(Path.Combine(MainWindow.ThisDirectryPath, "PlugIns", Assm.CopySourcePath, FileInfos[i].Name),true);
				bool IsAddLst = false;
				if ((FileInfos[i].Exists) && (FileInfos[i].Extension.ToLower() == ".dll"))
				{
					// Loads from the extracted folder, not from the copy just made. GetTypes
					// throws ReflectionTypeLoadException if some types can't be loaded, and
					// nothing here catches it.
					Type[] types = Assembly.LoadFrom(FileInfos[i].FullName).GetTypes();
					for (int j = 0; j < types.Length; j++)
					{
						if (types[j].GetInterfaces().Contains(typeof(CustomHardwareMonitorLib.Plugin.IMoveControl)))
						{
							CustomHardwareMonitorLib.Plugin.ControlAttribute attr = Attribute.GetCustomAttribute(types[j], typeof(CustomHardwareMonitorLib.Plugin.ControlAttribute)) as CustomHardwareMonitorLib.Plugin.ControlAttribute;
							if (attr != null)
							{
								// A type without ControlAttribute is not named in the list, but it
								// is still instantiated below.
								Assm.ControlNames.Add(attr.DisplayName);
								IsAddLst = true;
							}
							try
							{
								// The instance is discarded, and any exception from its
								// constructor is ignored so the scan goes on with the next type.
								Activator.CreateInstance(types[j]);
							}
							catch
							{

							}
						}

					}
				}
				// A package of several DLLs with controls is listed once.
				if (IsAddLst && !MainData.PluginAssemblyDatas.Contains(Assm))
				{
					// Contains compares by reference, as PluginAssemblyData does not override
					// Equals, so once the first DLL adds Assm, later DLLs of the package skip
					// this.
					DllsName.Items.Add(plugInData.Name);
					MainData.PluginAssemblyDatas.Add(Assm);
					IsAdded = true;
				}
			}
			return IsAdded;
		}
		/// <summary>
		/// Only fills FilePath; installing still needs Button_Click.
		/// </summary>
		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
			ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			//[ファイルの種類]に表示される選択肢を指定する
			//指定しないとすべてのファイルが表示される
			ofd.Filter = "CMPLファイル(*.cmpl)|*.cmpl";
			// FilterIndex counts from 1, so this selects the only filter.
			ofd.FilterIndex = 1;
			//タイトルを設定する
			ofd.Title = "開くファイルを選択してください";
			//ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
			ofd.RestoreDirectory = true;
			//存在しないファイルの名前が指定されたとき警告を表示する
			//デフォルトでTrueなので指定する必要はない
			ofd.CheckFileExists = true;
			//存在しないパスが指定されたとき警告を表示する
			//デフォルトでTrueなので指定する必要はない
			ofd.CheckPathExists = true;

			//ダイアログを表示する
			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Nothing is installed until Button_Click runs on this path.
				FilePath.Text = ofd.FileName;
			}
		}

		/// <summary>
		/// Closes only this window; installed plug-ins stay registered in MainData.
		/// </summary>
		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// Removes the selected plug-in: both of its folders are deleted with errors ignored, and
		/// the entry leaves the list and MainData even if a delete failed.
		/// </summary>
		private void Button_Click_3(object sender, RoutedEventArgs e)
		{
			if (DllsName.SelectedIndex != -1)
			{
				int index = DllsName.SelectedIndex;
				DirectoryInfo DInfo = new DirectoryInfo(MainData.PluginAssemblyDatas[index].Path);
				DInfo.GetFiles();
				try
				{
					// The layout's copy goes too, so the next open doesn't bring the plug-in back.
					Directory.Delete(Path.Combine(MainWindow.ThisDirectryPath, "PlugIns", MainData.PluginAssemblyDatas[index].CopySourcePath), true);
					// Path is the extracted folder under DllsDirectory, or the numbered folder
					// used instead of it.
					Directory.Delete(MainData.PluginAssemblyDatas[index].Path, true);
				}
				catch
				{

				}
				// The list shares its indexes with MainData.PluginAssemblyDatas.
				MainData.PluginAssemblyDatas.RemoveAt(index);
				DllsName.Items.RemoveAt(index);
			}
		}

		/// <summary>
		/// Also runs when a removal clears the selection; SelectedIndex is then -1 and Del is
		/// disabled.
		/// </summary>
		private void DllsName_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ClassName.Items.Clear();
			Del.IsEnabled = true;
			if (DllsName.SelectedIndex == -1)
			{
				Del.IsEnabled = false;
				return;
			}
			foreach (var item in MainData.PluginAssemblyDatas[DllsName.SelectedIndex].ControlNames)
			{
				ClassName.Items.Add(item);
			}
		}

		private void FilePath_TextChanged(object sender, TextChangedEventArgs e)
		{

		}
	}
	/// <summary>
	/// Shape of plugindata.xml, with the XML element names given by the attributes; Version and
	/// TargetVersion must be text that System.Version can parse.
	/// </summary>
	public class PlugInData
	{
		[System.Xml.Serialization.XmlElement("PlugInVersion")]
		public string Version;
		[System.Xml.Serialization.XmlElement("TargetVersion")]
		public string TargetVersion;
		[System.Xml.Serialization.XmlElement("PlugInName")]
		public string Name;
		[System.Xml.Serialization.XmlElement("PlugInGuid")]
		public Guid PlugInGuid;
	}
	/// <summary>
	/// Path is the extracted folder, CopySourcePath the GUID folder name under PlugIns, and
	/// ControlNames the display names shown when the entry is selected.
	/// </summary>
	public class PluginAssemblyData
	{
		public string Path;
		public string CopySourcePath;
		public PlugInData PlugInData;
		public string Version;
		public string Name;
		public List<string> ControlNames = new List<string>();
	}
}
