/*
 * Shows one label whose text is either a fixed string or the name of a chosen hardware item; with
 * no hardware it shows the machine name or "None". All saved state lives in a Datas object. The
 * Text, Hardware, fontSize and colour setters write into it as they update the label, and the Data
 * getter serializes it to XML. The Data setter deserializes a new Datas and replays it through
 * those setters, so the label and datas agree again. Font family, weight and style pass through
 * IFontControl but are not stored in Datas.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using CustomHardwareMonitorLib.Plugin;
using OpenHardwareMonitor.Hardware;
using System.Xml.Serialization;

namespace CustomHardwareMonitor
{
    [Control("テキスト(ハードウェア名)", typeof(NameTextSetting),"1.3.0")]
    /// <summary>
    /// NameText.xaml の相互作用ロジック
    /// </summary>
    partial class NameText : UserControl, IMoveControl, IFontControl
    {
        #region 初期化
        /// <summary>このコントロールのコンストラクタです。</summary>
        public NameText()
        {
            InitializeComponent();



        }
        #endregion

        #region 編集時、選択
        private bool _Select;
        public bool Select
        {
            get
            {
                return _Select;
            }
            set
            {
                _Select = value;
                if (value)
                {
                    // While selected, the grid shows a translucent red; deselecting restores the
                    // saved background colour, so the tint never overwrites _BackColor.
                    var brush = new SolidColorBrush();
                    brush.Color = Color.FromArgb(40, 255, 25, 25);
                    Grid.Background = brush;
                }
                else
                {
                    Grid.Background = new SolidColorBrush(_BackColor);
                }
            }
        }

        /// <summary>削除のとき呼び出されるメソッド</summary>
        public void Delete()
        {

        }
        #endregion

        public string DisplayName
        {
            get
            {
                return "ハードウェア名";
            }
        }

        private Color _FrontColor = Colors.Black;
        /// <summary>文字の色</summary>
        public Color FrontColor
        {
            get
            {
                return _FrontColor;
            }
            set
            {
                _FrontColor = value;
                // Both colour setters write into datas first, so the next Data read serializes the
                // new colour.
                datas.FrontColor = value;
                NameLabel.Foreground = new SolidColorBrush(value);

            }
        }

        private Color _BackColor = Colors.Transparent;
        /// <summary>背景の色</summary>
        public Color BackColor
        {
            get
            {
                return _BackColor;
            }
            set
            {
                datas.BackColor = value;
                _BackColor = value;
                Grid.Background = new SolidColorBrush(value);
            }
        }

        internal Datas datas = new Datas();
        internal string Text
        {
            set
            {
                // Text mode drops any hardware reference, so a later Data read saves only the
                // string.
                datas.Hard = false;
                datas.Text = value;
                datas.HardwareInfo = null;
                NameLabel.Content = value;
            }
        }
        internal IHardware Hardware
        {
            set
            {
                datas.Hard = true;
                if (value != null)
                {
                    HardwareInfo hardware = new HardwareInfo(value, null);
                    datas.HardwareInfo = hardware;
                    NameLabel.Content = datas.HardwareInfo.Hardware.Name;
                    // Once a hardware is set, None becomes true and stays true until datas is
                    // replaced.
                    datas.None = true;
                }
                else
                {
                    // With no hardware, a label that never had one shows the machine name, while
                    // one that had a hardware before shows "None".
                    if (!datas.None)
                    {
                        NameLabel.Content = System.Environment.MachineName;
                        datas.None = false;
                    }
                    else
                    {
                        NameLabel.Content = "None";
                    }
                }
                // Hardware mode clears the stored text, so a saved hardware label carries no text.
                datas.Text = null;
            }
        }
        /// <summary>
        /// The getter returns the control's own FontStyle, and any assigned value is ignored.
        /// </summary>
        FontStyle IFontControl.FontStyle { get => FontStyle; set { } }




        public Type Setting { get; } = typeof(NameTextSetting);
        public string ToXml(Datas data)
        {
            StringWriter stringWriter = new StringWriter();
            XmlSerializer serializer = new XmlSerializer(typeof(Datas));
            serializer.Serialize(stringWriter, data);
            return stringWriter.ToString();
        }
        public Datas FromXml(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Datas));
            // DTD processing is prohibited and no resolver is set, so the XML may not carry a
            // document type declaration and loads no external resources.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(xml), settings))
            {
                // Malformed or mismatched XML makes Deserialize throw InvalidOperationException,
                // which is not caught here; the Data setter's assignment then never happens, so
                // datas keeps its old object.
                return (Datas)serializer.Deserialize(reader);
            }
        }


        public string Data
        {
            get
            {
                return ToXml(datas);
            }
            set
            {
                datas = FromXml(value);
                // Text mode sets the label directly, leaving the loaded datas exactly as read.
                if (!datas.Hard) NameLabel.Content = datas.Text;
                else
                {
                    // Hardware mode goes through the Hardware setter, which also clears datas.Text
                    // and picks between the machine name and "None" from the loaded None flag.
                    if (datas.HardwareInfo == null) Hardware = null;
                    else Hardware = datas.HardwareInfo.Hardware;
                }
                // Font size and colours are applied after the mode, and each setter writes the
                // same value back into the new datas.
                fontSize = datas.FontSize;
                BackColor = datas.BackColor;
                FrontColor = datas.FrontColor;
            }
        }

        public double fontSize
        {
            get
            {
                return NameLabel.FontSize;
            }
            set
            {
                NameLabel.FontSize = value;
                datas.FontSize = value;
            }
        }
        FontFamily IFontControl.FontFamily
        {
            get => NameLabel.FontFamily;
            set => NameLabel.FontFamily = value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A label whose content is still the string "Label" is put into hardware mode with no
            // hardware.
            if (NameLabel.Content as string == "Label")
            {
                this.Hardware = null;
            }
        }
        /// <summary>
        /// This goes through fontSize, which drives NameLabel and is the value saved in datas.
        /// </summary>
        double IFontControl.FontSize { get => fontSize; set => fontSize = value; }
        /// <summary>
        /// Weight is set on the UserControl rather than on NameLabel and, like FontFamily, is not
        /// kept in datas.
        /// </summary>
        FontWeight IFontControl.FontWeight { get => FontWeight; set => FontWeight = value; }
    }

    /// <summary>
    /// XmlSerializer writes and reads these public fields, so each one is part of the saved Data
    /// string; the initial values stay for fields missing from the XML.
    /// </summary>
    public class Datas
    {
        /// <summary>文字の内容</summary>
        public string Text;
        /// <summary>
        /// Set only while a hardware is chosen; the Text setter sets it to null.
        /// </summary>
        public HardwareInfo HardwareInfo;
        /// <summary>取得対象削除時これを使ってねー</summary>
        public bool None;
        /// <summary>フォントサイズ</summary>
        public Double FontSize= 15;
        /// <summary>ハードウェア取得ならtrue</summary>
        public bool Hard = true;
        /// <summary>文字色</summary>
        public Color FrontColor = Colors.Black;
        /// <summary>背景色</summary>
        public Color BackColor = Colors.Transparent;
    }
}
