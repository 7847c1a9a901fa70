/*
 * Edits a plugin control's font family, style, weight and size. Font names from MainData become
 * FontFamily objects, held in FontComboBox and in fontFamilies in the same order, so a selected
 * index maps directly to a family. Choosing a family rebuilds the style and weight choices from
 * that family's typefaces and pushes the family to the control; choosing a style or weight pushes
 * that value, and the numeric up-down pushes the size. MainData should be set before FontControl
 * so the family lookup has entries to search, and OkChenge keeps the up-down from writing the size
 * back while a control is being loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// FontSetting.xaml の相互作用ロジック
    /// </summary>
    partial class FontSetting : UserControl
    {
        private CustomHardwareMonitorLib.Plugin.IFontControl _FontControl;
        private MainData _MainData;
        /// <summary>
        /// Kept parallel to FontComboBox.Items: entry i here is the family shown at combo index i.
        /// </summary>
        private List<System.Windows.Media.FontFamily> fontFamilies = new List<System.Windows.Media.FontFamily>();
        /// <summary>
        /// Distinct styles of the selected family, in the same order as FontStyleComboBox's items.
        /// </summary>
        private List<FontStyle> FontStylesList = new List<FontStyle>();
        /// <summary>
        /// Distinct weights of the selected family, in the same order as FontWeightComboBox's
        /// items.
        /// </summary>
        private List<FontWeight> FontWeightsList = new List<FontWeight>();
        /// <summary>
        /// Gates SizeChenge; it is true only after the setter has loaded a control's size into
        /// FontSizeNumber.
        /// </summary>
        bool OkChenge;
        public FontSetting()
        {
            InitializeComponent();
            FontSizeNumber.ValueChenge += SizeChenge;
        }
        public CustomHardwareMonitorLib.Plugin.IFontControl FontControl
        {
            get
            {
                return _FontControl;
            }
            set
            {
                try
                {
                    if (value == null)
                    {
                        // Later edits no longer reach the control that was set before.
                        _FontControl = null;
                        OkChenge = false;
                        FontComboBox.SelectedIndex = -1;
                        FontStyleComboBox.SelectedIndex = -1;
                        FontWeightComboBox.SelectedIndex = -1;
                    }
                    else
                    {
                        // Style and weight are saved first because selecting a family below runs
                        // FontComboBox_SelectionChanged, which selects index 0 in both lists and
                        // pushes those values to the control.
                        System.Windows.FontStyle FontStyle = value.FontStyle;
                        System.Windows.FontWeight FontWeight = value.FontWeight;
                        _FontControl = value;
                        // With no matching Source, the first family is selected; with duplicates,
                        // the last match wins.
                        int familyIndex = 0;
                        for (int i = 0; i < fontFamilies.Count; i++)
                        {
                            if (fontFamilies[i].Source == value.FontFamily.Source)
                            {
                                familyIndex = i;
                            }
                        }
                        FontComboBox.SelectedIndex = familyIndex;
                        // IndexOf returns -1 when the family has no such style or weight, which
                        // leaves that combo box empty.
                        FontStyleComboBox.SelectedIndex = FontStylesList.IndexOf(FontStyle);
                        FontWeightComboBox.SelectedIndex = FontWeightsList.IndexOf(FontWeight);
                        // Stays false while NumericValue is set, so SizeChenge does not write the
                        // size during loading.
                        OkChenge = false;
                        double fontSize = value.FontSize;
                        FontSizeNumber.NumericValue = value.FontSize;
                        OkChenge = true;
                        // Restores the saved values that the family selection above overwrote.
                        value.FontStyle = FontStyle;
                        value.FontWeight = FontWeight;
                        value.FontSize = fontSize;
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Writes the up-down value to the control and, if the control then reports a different
        /// size, writes it a second time.
        /// </summary>
        void SizeChenge(CustomHardwareMonitor.Controls.NumericUpDown numericUpDown)
        {
            if (OkChenge)
            {
                _FontControl.FontSize = numericUpDown.NumericValue;
                if (_FontControl.FontSize != numericUpDown.NumericValue)
                {
                    _FontControl.FontSize = numericUpDown.NumericValue;
                }
            }
        }
        /// <summary>
        /// "Meiryo UI" is loaded by family name; any other name X is loaded from the path
        /// ThisDirectryPath + "\X".
        /// </summary>
        public MainData MainData
        {
            get
            {
                return _MainData;
            }
            set
            {
                _MainData = value;
                FontComboBox.Items.Clear();
                fontFamilies.Clear();
                for (int i = 0; i < _MainData.FontNames.Count; i++)
                {
                    System.Windows.Media.FontFamily FontFamily;
                    if (_MainData.FontNames[i] == "Meiryo UI")
                    {
                        FontFamily = new System.Windows.Media.FontFamily(_MainData.FontNames[i]);
                    }
                    else
                    {
                        FontFamily = new System.Windows.Media.FontFamily(MainWindow.ThisDirectryPath + "\\" + _MainData.FontNames[i]);
                    }
                    FontComboBox.Items.Add(new ComboBoxItem() { Content = FontManager.FontName(FontFamily), FontFamily = FontFamily });
                    fontFamilies.Add(FontFamily);
                }
            }
        }

        /// <summary>
        /// Clearing the lists raises the style and weight handlers with index -1, which they
        /// ignore. Setting both indexes to 0 at the end pushes the family's first style and weight
        /// to the control.
        /// </summary>
        private void FontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FontComboBox.SelectedIndex != -1)
            {
                try
                {
                    System.Windows.Media.FontFamily FontFamily = new System.Windows.Media.FontFamily(fontFamilies[FontComboBox.SelectedIndex].Source);
                    FamilyTypefaceCollection familyTypefaces = FontFamily.FamilyTypefaces;
                    FontStylesList.Clear();
                    FontWeightsList.Clear();
                    FontStyleComboBox.Items.Clear();
                    FontWeightComboBox.Items.Clear();
                    for (int i = 0; i < familyTypefaces.Count; i++)
                    {
                        if (!FontStylesList.Contains(familyTypefaces[i].Style))
                        {
                            FontStylesList.Add(familyTypefaces[i].Style);
                            FontStyleComboBox.Items.Add(familyTypefaces[i].Style);
                        }
                        if (!FontWeightsList.Contains(familyTypefaces[i].Weight))
                        {
                            FontWeightsList.Add(familyTypefaces[i].Weight);
                            FontWeightComboBox.Items.Add(familyTypefaces[i].Weight);
                        }
                    }
                    _FontControl.FontFamily = FontFamily;
                    FontStyleComboBox.SelectedIndex = 0;
                    FontWeightComboBox.SelectedIndex = 0;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The -1 check skips the event raised when the list is cleared.
        /// </summary>
        private void FontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FontWeightComboBox.SelectedIndex != -1)
            {
                try
                {
                    _FontControl.FontWeight = FontWeightsList[FontWeightComboBox.SelectedIndex];
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// As with weight, the -1 check skips the event raised when the list is cleared.
        /// </summary>
        private void FontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FontStyleComboBox.SelectedIndex != -1)
            {
                try
                {
                    _FontControl.FontStyle = FontStylesList[FontStyleComboBox.SelectedIndex];
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds the list every time it opens, so names added to MainData appear. The old index
        /// is restored by position only; a name that throws is skipped, which shifts every later
        /// index by one.
        /// </summary>
        private void FontComboBox_DropDownOpened(object sender, EventArgs e)
        {
            int index = FontComboBox.SelectedIndex;
            FontComboBox.Items.Clear();
            fontFamilies.Clear();
            for (int i = 0; i < _MainData.FontNames.Count; i++)
            {
                try
                {
                    System.Windows.Media.FontFamily FontFamily;
                    if (_MainData.FontNames[i] == "Meiryo UI")
                    {
                        FontFamily = new System.Windows.Media.FontFamily(_MainData.FontNames[i]);
                    }
                    else
                    {
                        FontFamily = new System.Windows.Media.FontFamily(MainWindow.ThisDirectryPath + "\\" + _MainData.FontNames[i]);
                    }
                    FontComboBox.Items.Add(new ComboBoxItem() { Content = FontManager.FontName(FontFamily), FontFamily = FontFamily });
                    fontFamilies.Add(FontFamily);
                }
                catch
                {

                }
            }
            FontComboBox.SelectedIndex = index;
        }
        /// <summary>
        /// Rebuilds the list and selects the control's current family, or the first one if none
        /// matches; both FontControl and MainData must be set. Because Clear leaves the index at
        /// -1, the selection always raises FontComboBox_SelectionChanged on a non-empty list, which
        /// resets style and weight to the family's first entries.
        /// </summary>
        internal void Setting()
        {
            FontComboBox.Items.Clear();
            fontFamilies.Clear();
            int index = -1;
            for (int i = 0; i < _MainData.FontNames.Count; i++)
            {
                System.Windows.Media.FontFamily FontFamily;
                if (_MainData.FontNames[i] == "Meiryo UI")
                {
                    FontFamily = new System.Windows.Media.FontFamily(_MainData.FontNames[i]);
                }
                else
                {
                    FontFamily = new System.Windows.Media.FontFamily(MainWindow.ThisDirectryPath + "\\" + _MainData.FontNames[i]);
                }
                FontComboBox.Items.Add(new ComboBoxItem() { Content = FontManager.FontName(FontFamily), FontFamily = FontFamily });
                fontFamilies.Add(FontFamily);
                if (_FontControl.FontFamily.Source == FontFamily.Source)
                {
                    index = i;
                }
            }
            if (index != -1)
            {
                FontComboBox.SelectedIndex = index;
            }
            else
            {
                FontComboBox.SelectedIndex = 0;
            }
        }

        private void FontComboBox_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
