/*
 * Lets the user copy font files into the program folder, preview them and remove them, keeping
 * MainData.FontNames in step. Window_Loaded builds the list box and Families from FontNames.
 * Adding and deleting then change FontNames, Families and the list items at the same index, so the
 * three stay aligned and a selected index addresses the same font in each. A stored name has the
 * form "file#family", and the window turns it into a FontFamily by prefixing ThisDirectryPath;
 * "Meiryo UI" is kept as a plain system font name.
 */
using CustomHardwareMonitor.Properties;
using CustomHardwareMonitorLib.Plugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using Path = System.IO.Path;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// FontManager.xaml の相互作用ロジック
    /// </summary>
    internal partial class FontManager : Window
    {

        private MainData MainData;
        /// <summary>
        /// Parallel to FontList.Items: entry i is the FontFamily shown by list item i.
        /// </summary>
        List<System.Windows.Media.FontFamily> Families = new List<System.Windows.Media.FontFamily>();
        /// <summary>
        /// Paths of font files copied while this window is open; a path leaves it only when
        /// Delete_Click removes its file.
        /// </summary>
        List<string> FontPaths = new List<string>();
        public FontManager(MainData mainData)
        {
            InitializeComponent();
            this.MainData = mainData;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            //[ファイルの種類]ボックスに表示される選択肢を指定する
            ofd.Filter = "フォントファイル(*.ttf;*.otf)|*.ttf;*.otf";
            //[ファイルの種類]ボックスの最初に表示される選択肢を指定する
            ofd.FilterIndex = 1;
            //タイトルを設定する
            ofd.Title = "開くファイルを選択してください";
            //ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
            ofd.RestoreDirectory = true;
            //存在しないファイル名を指定したとき警告を表示する
            //既定値でTrueなので指定する必要はない
            ofd.CheckFileExists = true;
            //存在しないパスが指定されたとき警告を表示する
            //既定値でTrueなので指定する必要はない
            ofd.CheckPathExists = true;

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //OKボタンがクリックされたとき
                FontPath.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Part of a FontFamily source before the first '#': for "dir\Foo.ttf#Foo Sans" this gives
        /// "dir\Foo.ttf", and with no '#' it is the whole source.
        /// </summary>
        public static string GetFontPath(System.Windows.Media.FontFamily font)
        {
            return font.Source.Split('#')[0];
        }

        /// <summary>
        /// Copies the chosen font into ThisDirectryPath under its own file name. It refuses when a
        /// file of that name is already there. A failure is shown in a message.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            //押されたとき
            try
            {
                //パス変数
                string PrivatePath = "";
                //重複確認
                if (!File.Exists(Path.Combine(MainWindow.ThisDirectryPath, Path.GetFileName(FontPath.Text))))
                {
                    //インストール
                    PrivatePath = Path.Combine(MainWindow.ThisDirectryPath, Path.GetFileName(FontPath.Text));
                }
                else
                {
                    //すでにあると失敗
                    System.Windows.MessageBox.Show("同じ名前のフォントファイルがインストールされています", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //ファイル保存
                File.Copy(FontPath.Text, PrivatePath);
                //待機
                System.Threading.Thread.Sleep(100);

                //フォントファミリー取得
                ICollection<System.Windows.Media.FontFamily> collection = System.Windows.Media.Fonts.GetFontFamilies(PrivatePath);

                //リスト追加
                Families.AddRange(collection);
                // A file may hold more than one family; each one gets a list item and a FontNames
                // entry in the order returned, keeping both aligned with Families.
                foreach (System.Windows.Media.FontFamily fontFamily in collection)
                {
                    string[] str = fontFamily.Source.Split('#');
                    FontList.Items.Add(new ListBoxItem() { FontFamily = fontFamily, Content = str[str.Length - 1] });
                    // Stored as the copied file name plus '#' plus the family name, e.g.
                    // "Foo.ttf#Foo Sans", which Window_Loaded later reopens from ThisDirectryPath.
                    MainData.FontNames.Add(Path.GetFileName(PrivatePath) + "#" + str[str.Length - 1]);
                }

                //ファイルパス追加
                FontPaths.Add(PrivatePath);

                //入力欄リセット
                FontPath.Text = "";
            }
            catch (Exception err)
            {
                //もしもなにかあれば
                System.Windows.MessageBox.Show(err.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Family name after the last '#'; a plain name such as "Meiryo UI" has none and is
        /// returned whole.
        /// </summary>
        public static string FontName(System.Windows.Media.FontFamily fontFamily)
        {
            string[] str = fontFamily.Source.Split('#');
            return str[str.Length - 1];
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //リストボックス初期化
            FontList.Items.Clear();
            Families.Clear();
            for (int i = 0; i < MainData.FontNames.Count; i++)
            {
                System.Windows.Media.FontFamily fontFamily;
                if (MainData.FontNames[i] == "Meiryo UI")
                {
                    fontFamily = new System.Windows.Media.FontFamily(MainData.FontNames[i]);
                }
                else
                {
                    // Builds "dir\Foo.ttf#Foo Sans": the file path before '#' and the family in
                    // that file after it.
                    fontFamily = new System.Windows.Media.FontFamily(MainWindow.ThisDirectryPath + "\\" + MainData.FontNames[i]);
                }
                FontList.Items.Add(new ListBoxItem() { FontFamily = fontFamily, Content = FontName(fontFamily) });
                Families.Add(fontFamily);
            }
            // When the list is not empty, selecting the first entry runs
            // FontList_SelectionChanged, which also sets the preview texts.
            FontList.SelectedIndex = 0;
        }

        /// <summary>
        /// Entry 0 can't be deleted, nor anything when no entry is selected; the four preview texts
        /// all take the family at the selected index.
        /// </summary>
        private void FontList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //削除ボタン
            if (FontList.SelectedIndex <= 0)
                Delete.IsEnabled = false;
            else
                Delete.IsEnabled = true;

            //フォント変更
            BoldItalicText.FontFamily = Families[FontList.SelectedIndex];
            BoldText.FontFamily = Families[FontList.SelectedIndex];
            ItalicText.FontFamily = Families[FontList.SelectedIndex];
            DefaultText.FontFamily = Families[FontList.SelectedIndex];
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            //ファイル削除数
            int count = 0;
            //削除するインデックス
            int index = FontList.SelectedIndex;
            // Moving the selection back first keeps it valid after the removal; the selection
            // handler enables Delete only at index 1 or higher, so index - 1 is at least 0.
            FontList.SelectedIndex = index - 1;
            //ファイルパス取得
            string fontPath = GetFontPath(Families[index]);

            //名前削除
            MainData.FontNames.RemoveAt(index);
            // Counts the families, this one included, that come from the same file; a file holding
            // two families gives 2, so deleting one keeps the file.
            for (int i = 0; i < Families.Count; i++)
            {
                //もし同じファイルパスであったら
                if (GetFontPath(Families[i]) == fontPath)
                {
                    count++;
                }
            }
            //削除
            FontList.Items.RemoveAt(index);
            Families.RemoveAt(index);

            //ファイル削除
            if (count == 1)
            {
                // The file is deleted only when no other listed family still uses it.
                File.Delete(fontPath);
                FontPaths.Remove(fontPath);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            //閉じる
            this.Close();
        }
    }
}
