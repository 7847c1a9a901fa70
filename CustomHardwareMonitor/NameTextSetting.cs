/*
 * Edits one NameText. Assigning Target rebuilds a tree of the machine and its hardware from
 * MainWindow.computer, then copies the label's mode, text, hardware selection and colours into the
 * radio buttons, tree, text box, colour buttons and alpha sliders. While it fills them, Load and
 * SelectChenge are false, so the change handlers raised during filling do not write back into the
 * label. After that, each handler casts Target to NameText and writes into it directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CustomHardwareMonitorLib.Plugin;
using OpenHardwareMonitor.Hardware;
using System.Windows.Media;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// NameTextSetting.xaml の相互作用ロジック
    /// </summary>
    partial class NameTextSetting : UserControl, ISetting
    {
        #region 初期化
        /// <summary>このコントロールのコンストラクタです</summary>
        public NameTextSetting()
        {
            InitializeComponent();
        }

        #region ヘッダ
        /// <summary>コンピュータのヘッダ(簡単にコンピュータのみ選択できるように)</summary>
        TreeViewItem MachineHeader;
        #region Hardwares
        /// <summary>ハードウェアとヘッダの結びつき</summary>
        private Dictionary<TreeViewItem, OpenHardwareMonitor.Hardware.IHardware> Hardwares = new Dictionary<TreeViewItem, OpenHardwareMonitor.Hardware.IHardware>();
        #endregion
        #endregion

        /// <summary>UserControlのLoadedイベントです</summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>設定されている対象</summary>
        private IMoveControl _Target;
        /// <summary>取得する対象</summary>
        public IMoveControl Target
        {
            get
            {
                return _Target;
            }
            set
            {
                // Both flags go off first, muting the handlers that clearing the tree and
                // refilling the controls can raise.
                Load = false;
                SelectChenge = false;
                Tree.Items.Clear();
                // Hardwares is rebuilt with the tree. Its keys are the new TreeViewItems, so stale
                // entries would never match.
                Hardwares.Clear();
                // Same default as NameText on load: content still equal to "Label" switches the
                // label to hardware mode with no hardware.
                if (((NameText)value).NameLabel.Content.ToString() == "Label")
                {
                    ((NameText)value).Hardware = null;
                }
                TreeViewItem item = new TreeViewItem();
                item.Header = Environment.MachineName;

                MachineHeader = item;
                Tree.Items.Add(item);
                // Every hardware node, including sub-hardware, goes under the machine header. The
                // machine header itself has no Hardwares entry.
                GetHard(MainWindow.computer.Hardware, item);
                // _Target is assigned after the tree is built; the handlers stay muted until the
                // end of this setter.
                _Target = value;
                // Filled for every target, so a hardware label doesn't keep the previous label's
                // text for the text button.
                DataText.Text = ((NameText)value).datas.Text;

                if (((NameText)value).datas.Hard)
                {
                    // Hardware mode with no saved hardware selects the machine header.
                    if (((NameText)value).datas.HardwareInfo == null)
                    {
                        MachineHeader.IsSelected = true;
                    }
                    else
                    {
                        ((NameText)this._Target).datas.Hard = true;
                        foreach (KeyValuePair<TreeViewItem, OpenHardwareMonitor.Hardware.IHardware> pair in Hardwares)
                        {
                            // == on the IHardware interface compares references, so only the very
                            // object held in MainWindow.computer gets its item selected; any other
                            // hardware object leaves the tree unselected.
                            if (pair.Value == ((NameText)value).datas.HardwareInfo.Hardware)
                            {
                                pair.Key.IsSelected = true;
                            }
                        }
                    }
                    HardCheck.IsChecked = true;
                }
                else if (((NameText)value).datas.Text != null)
                {
                    Text.IsChecked = true;
                }
                else
                {
                    // With neither hardware nor text, the hardware radio is checked but no tree
                    // item is selected.
                    HardCheck.IsChecked = true;
                    MachineHeader.IsSelected = false;
                }
                // One of the text box and the tree is visible at a time, matching the checked
                // radio.
                if (HardCheck.IsChecked == true)
                {
                    DataText.Visibility = Visibility.Hidden;
                    Tree.Visibility = Visibility.Visible;
                }
                else
                {
                    DataText.Visibility = Visibility.Visible;
                    Tree.Visibility = Visibility.Hidden;
                }
                // Local copies that the dialogs and sliders edit before pushing them to the label.
                FrontColor = ((NameText)value).FrontColor;
                BackColor = ((NameText)value).BackColor;
                // Sliders hold 255 minus alpha, so 0 means opaque; for example, an alpha of 200
                // puts the slider at 55.
                A_BackSlider.Value = 255 - ((NameText)value).BackColor.A;
                A_FrontSlider.Value = 255 - ((NameText)value).FrontColor.A;
                BackButton.Background = new SolidColorBrush(((NameText)value).BackColor);
                FrontButton.Background = new SolidColorBrush(((NameText)value).FrontColor);
                SelectChenge = true;
                // Re-enabled last, after every control holds its value.
                Load = true;
            }
        }
        #region ハードウェア取得
        /// <summary>設定対象のハードをTreeViewで再帰的に取得します</summary>
        /// <param name="hardwares">ハード情報の親</param>
        /// <param name="treeitem">ヘッダー</param>
        private void GetHard(OpenHardwareMonitor.Hardware.IHardware[] hardwares, TreeViewItem treeitem)
        {
            for (int i = 0; i < hardwares.Length; i++)
            {
                TreeViewItem item = new TreeViewItem();
                // Each parent is expanded, so the whole hardware tree shows opened.
                treeitem.IsExpanded = true;
                item.Header = hardwares[i].Name;
                treeitem.Items.Add(item);
                // Keys are fresh TreeViewItems, so no key repeats.
                Hardwares.Add(item, hardwares[i]);
                // Recursion follows SubHardware, so the nesting depth matches the hardware tree;
                // an empty array ends it.
                GetHard(hardwares[i].SubHardware, item);
            }
        }
        #endregion

        /// <summary>ハードウェアから持ってくるか、文字出力するかのRadioButtonのClickイベントです</summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (HardCheck.IsChecked == true)
            {
                DataText.Visibility = Visibility.Hidden;
                Tree.Visibility = Visibility.Visible;
                ((NameText)this._Target).datas.Hard = true;
                // Choosing hardware with nothing selected selects the machine header; its
                // selection change sets no hardware, so the label shows the machine name or
                // "None".
                if (Tree.SelectedItem == null)
                {
                    MachineHeader.IsSelected = true;
                }
            }
            else
            {
                ((NameText)this._Target).Text = DataText.Text;
                ((NameText)this._Target).datas.Hard = false;
                // In text mode the label takes the box's current text; the Text setter has already
                // dropped any hardware reference.
                DataText.Visibility = Visibility.Visible;
                Tree.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>コントロールの選択が別のアイテムに変更されると発生するイベントです</summary>
        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            // Muted while Target refills the tree.
            if (SelectChenge == false) return;
            ((NameText)this._Target).datas.Hard = true;
            // The machine header has no Hardwares entry, so it and an empty selection both mean no
            // hardware.
            if (Tree.SelectedItem != MachineHeader && Tree.SelectedItem != null)
            {
                ((NameText)this._Target).Hardware = Hardwares[(TreeViewItem)Tree.SelectedItem];
            }
            else
            {
                ((NameText)this._Target).Hardware = null;
            }
        }
        private void DataText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores the text that Target loads from the label.
            if (Load == false) return;
            ((NameText)this._Target).datas.Hard = false;
            ((NameText)this._Target).Text = DataText.Text;
        }
        /// <summary>
        /// Color is a struct, so these are separate copies; changing A, R, G or B here leaves the
        /// label alone until the colour is assigned to it.
        /// </summary>
        System.Windows.Media.Color FrontColor;
        System.Windows.Media.Color BackColor;

        #region カラーパレット
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.ColorDialog();
            dialog.AllowFullOpen = true;
            dialog.SolidColorOnly = false;
            dialog.FullOpen = true;
            dialog.AnyColor = false;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //フォントカラーの透明設定
                FrontColor.A = (byte)(255 - A_FrontSlider.Value);
                // Only R, G and B come from the dialog; alpha comes from the slider.
                FrontColor.R = dialog.Color.R;
                FrontColor.G = dialog.Color.G;
                FrontColor.B = dialog.Color.B;
                FrontButton.Background = new SolidColorBrush(FrontColor);
                ((NameText)this._Target).FrontColor = FrontColor;
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            //背景色
            var dialog = new System.Windows.Forms.ColorDialog();
            dialog.AllowFullOpen = true;
            dialog.SolidColorOnly = false;
            dialog.FullOpen = true;
            dialog.AnyColor = false;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //背景色の透明設定
                BackColor.A = (byte)(255 - A_BackSlider.Value);
                BackColor.R = dialog.Color.R;
                BackColor.G = dialog.Color.G;
                BackColor.B = dialog.Color.B;
                BackButton.Background = new SolidColorBrush(BackColor);
                ((NameText)this._Target).BackColor = BackColor;
            }
        }

        private void A_BackSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skipped while Target sets the slider from the label.
            if (Load)
            {
                // The subtraction is cast to byte, which truncates a fractional slider value; 55.7
                // gives 199.
                BackColor.A = (byte)(255 - A_BackSlider.Value);
                ((NameText)this._Target).BackColor = BackColor;
                BackButton.Background = new SolidColorBrush(BackColor);
            }
        }

        private void A_FrontSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Load)
            {
                FrontColor.A = (byte)(255 - A_FrontSlider.Value);
                ((NameText)this._Target).FrontColor = FrontColor;
                FrontButton.Background = new SolidColorBrush(FrontColor);
            }
        }
        #endregion

        /// <summary>
        /// False only while Target rebuilds the tree.
        /// </summary>
        bool SelectChenge = true;

        /// <summary>
        /// False only while Target fills the controls; it guards the text box and both alpha
        /// sliders.
        /// </summary>
        bool Load = true;
        #endregion
    }
}
