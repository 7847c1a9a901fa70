/*
 * Holds a double that the user edits through a text box, two buttons and the mouse wheel.
 * NumericValue writes the number into the text. The TextChanged handler parses the text back,
 * reports it through ValueChenge, and rolls back any text that does not parse to the last valid
 * text and caret position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CustomHardwareMonitor.Controls
{
  /// <summary>
  /// NumericUpDown.xaml の相互作用ロジック
  /// </summary>
  public partial class NumericUpDown : UserControl
  {
    private double _value;
    private String After = "0";

    //変更通知のデリゲートの宣言
    public Action<NumericUpDown> ValueChenge;
    int caretIndex;
    bool Chenge = false;

    public NumericUpDown()
    {
      // Subscribing an empty handler lets TextBox1_TextChanged invoke the delegate without a null
      // check while no caller has subscribed.
      ValueChenge += this.None;
      InitializeComponent();
    }

    public double NumericValue
    {
      get
      {
        return _value;
      }

      set
      {
        // Equal values are skipped so the text is not rewritten; a changed value raises
        // TextChanged, which parses the new text, stores it in After and calls ValueChenge.
        if (_value != value)
        {
          this.TextBox1.Text = value.ToString();
          _value = value;
        }
      }
    }

    private void TextBox_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
      if (e.Delta > 0)
      {
        NumericValue++;
      }
      else
      {
        NumericValue--;
      }
    }

    private void UpButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      this.NumericValue++;
    }

    private void DownButton_Click(object sender, RoutedEventArgs e)
    {
      NumericValue--;
    }

    private void TextBox1_TextInput(object sender, TextCompositionEventArgs e)
    {

    }

    public bool ReadOnly
    {
      get
      {
        return this.TextBox1.IsReadOnly;
      }

      set
      {
        this.TextBox1.IsReadOnly = value;
      }
    }

    private void TextBox1_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (!this.Chenge)
      {
        if (double.TryParse(this.TextBox1.Text, out double number))
        {
          this.After = this.TextBox1.Text;
          this.NumericValue = number;
          this.caretIndex = this.TextBox1.CaretIndex;
          this.ValueChenge(this);
          this.Chenge = false;
        }
        else
        {
          // Restoring After raises TextChanged again, and the flag makes that second call only
          // clear itself instead of parsing. Empty text or a lone minus sign fails the parse, so
          // clearing the box snaps back to the last valid number.
          this.Chenge = true;
          this.TextBox1.Text = After;
          this.TextBox1.CaretIndex = caretIndex;
        }
      }
      else
      {
        this.Chenge = false;
      }
    }

    private void TextBox1_KeyDown(object sender, KeyEventArgs e)
    {

    }

    private void TextBox1_SelectionChanged(object sender, RoutedEventArgs e)
    {
      this.caretIndex = this.TextBox1.CaretIndex;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void None(object o)
    {

    }
  }
}
