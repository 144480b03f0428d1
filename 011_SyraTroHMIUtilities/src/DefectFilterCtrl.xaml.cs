/*
 * Shows one editable row per defect class, with a coloured name label, a range slider and two text
 * boxes, and keeps slider positions, text and class thresholds in step. Sliders work on a 0..1
 * scale mapped linearly onto each class's min..max range, while the text boxes show thresholds
 * divided by the unit divider. Callers fill DefectClassInfos and call UpdateDisplay to rebuild the
 * rows. Later changes from dragging, from key presses or from touch-keyboard entry are written
 * straight back into the same DefectClassInfo objects and reported through ValueChangedEvent. The
 * relevance buttons raise DefectStatusChangedEvent instead, and _sliderLocked is shared between
 * the text-entry handlers and the slider handlers to suppress one recalculation.
 */
using SyraTro.HMI.Utilities.EventArguments;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyraTro.HMI.Utilities
{
  public partial class DefectFilterCtrl : UserControl
  {
    /// <summary>
    /// Event for thresholds value changed
    /// </summary>
    public event EventHandler<EventArgs> ValueChangedEvent;
    /// <summary>
    /// Event raised by the Relevant/Non relevant buttons
    /// </summary>
    public event EventHandler<DefectStatusChangedEventArgs> DefectStatusChangedEvent;
    /// <summary>
    /// Defect class info. It contains thresholds for each part of the filter control.
    /// </summary>
    public Dictionary<string, DefectClassInfo> DefectClassInfos { get; set; }

    private bool _isEditAllowed;
    /// <summary>
    /// Is edit of the filter buttons allowed true or false
    /// </summary>
    public bool IsEditAllowed
    {
      get
      {
        return _isEditAllowed;
      }

      set
      {
        _isEditAllowed = value;

        // Hiding works by collapsing both button columns to zero width; the width restored here is
        // the one captured in the constructor.
        if (_isEditAllowed)
        {
          ColumnButtonNotRelevant.Width = _columnButtonWidth;
          ColumnButtonRelevant.Width = _columnButtonWidth;
        }
        else
        {
          ColumnButtonNotRelevant.Width = new GridLength(0.0);
          ColumnButtonRelevant.Width = new GridLength(0.0);
        }
      }
    }

    /// <summary>
    /// Set just before a programmatic LowerValue change so the next slider change handler skips its
    /// recalculation; both handlers clear it again on every call, so it guards only a single event.
    /// </summary>
    private bool _sliderLocked;
    /// <summary>
    /// Width the button columns had when the control was built, kept so IsEditAllowed can restore
    /// it after collapsing them to zero.
    /// </summary>
    private GridLength _columnButtonWidth;
    /// <summary>
    /// Encodes the keyboard-selected thumb: index / 2 is the slider row and index % 2 picks the
    /// thumb, 0 for the lower (left) and 1 for the upper (right); for example 5 selects the upper
    /// thumb of row 2.
    /// </summary>
    private int _selectedSliderIndex;

    /// <summary>
    /// Constructor
    /// </summary>
    public DefectFilterCtrl()
    {
      InitializeComponent();

      // Must run after InitializeComponent, since the column only has its markup width once the
      // XAML is loaded.
      _columnButtonWidth = ColumnButtonNotRelevant.Width;

      _sliderLocked = false;
      _selectedSliderIndex = 0;
    }

    /// <summary>
    /// Update of all the UI elements.
    /// </summary>
    public void UpdateDisplay()
    {
      if (DefectClassInfos != null)
      {
        // Each row gets 90 units plus a 10 unit margin, with 150 as a floor: three classes give 3
        // * 90 + 10 = 280, one class gives 150.
        Height = Math.Max(150, DefectClassInfos.Count * 90 + 10);

        // Rebuilding from scratch keeps row i, its slider and its text boxes aligned with entry i
        // of DefectClassInfos; the key handler relies on the sliders appearing in row order.
        SubGrid1.Children.Clear();
        SubGrid1.RowDefinitions.Clear();

        for (int i = 0; i < DefectClassInfos.Count; ++i)
        {
          // Rows follow the dictionary's enumeration order of its values.
          DefectClassInfo info = DefectClassInfos.Values.ElementAt(i);

          SubGrid1.RowDefinitions.Add(new RowDefinition());

          Label label = new Label();
          label.Focusable = false;
          label.Name = "m_defectLabel" + i.ToString();
          // A class with a unit shows as "Name, (unit)", otherwise just the name.
          if (info.DefectClassUnit != string.Empty)
          {
            label.Content = string.Format("{0}, ({1})", info.DefectClassName, info.DefectClassUnit);
          }
          else
          {
            label.Content = info.DefectClassName;
          }
          label.Tag = info;
          // The first three entries of DefectClassColor are used as red, green and blue.
          label.Foreground = new SolidColorBrush(Color.FromRgb((byte)info.DefectClassColor[0], (byte)info.DefectClassColor[1], (byte)info.DefectClassColor[2]));

          label.HorizontalAlignment = HorizontalAlignment.Stretch;
          label.VerticalAlignment = VerticalAlignment.Stretch;
          label.Padding = new Thickness(10, 1, 10, 1);
          label.FontSize = 24;
          label.FontWeight = FontWeights.Bold;

          Grid.SetColumn(label, 0);
          Grid.SetRow(label, SubGrid1.RowDefinitions.Count - 1);

          SubGrid1.Children.Add(label);

          RangeSlider slider = new RangeSlider();
          slider.Focusable = false;
          slider.LowerValueChangedEvent += new System.EventHandler<EventArguments.ValueChangedEventArgs>(this.RangeSlider_LowerValueChangedEvent);
          slider.UpperValueChangedEvent += new System.EventHandler<EventArguments.ValueChangedEventArgs>(this.RangeSlider_UpperValueChangedEvent);
          slider.Name = "m_defectRange" + i.ToString();
          // The DefectClassInfo in Tag is how the change handlers find which thresholds to update.
          slider.Tag = info;
          slider.VerticalAlignment = VerticalAlignment.Center;

          // Only the row encoded by _selectedSliderIndex gets a selected thumb, so the keyboard
          // selection is kept across a rebuild.
          if ((_selectedSliderIndex / 2) == i)
          {
            if ((_selectedSliderIndex % 2) == 0)
            {
              slider.SliderSelected = SliderSelectionStatus.LeftSelected;
            }
            else
            {
              slider.SliderSelected = SliderSelectionStatus.RightSelected;
            }
          }
          else
          {
            slider.SliderSelected = SliderSelectionStatus.NotSelected;
          }

          // The slider always works on 0..1; thresholds are mapped into it as |threshold - min| /
          // |max - min|. With min 0, max 200 and thresholds [50, 150] this gives LowerValue 0.25
          // and UpperValue 0.75.
          slider.Minimum = 0.0;
          slider.Maximum = 1.0;

          // Thresholds are only mapped when exactly two are present; otherwise the slider keeps
          // its default positions and the text boxes stay empty.
          if (info.DefectClassThresholds != null)
          {
            if (info.DefectClassThresholds.Length == 2)
            {
              double diff = Math.Abs(info.DefectClassMaxValue - info.DefectClassMinValue);
              slider.UpperValue = Math.Abs(info.DefectClassThresholds[1] - info.DefectClassMinValue) / diff;
              slider.LowerValue = Math.Abs(info.DefectClassThresholds[0] - info.DefectClassMinValue) / diff;
            }
          }

          Grid.SetColumn(slider, 1);
          Grid.SetRow(slider, SubGrid1.RowDefinitions.Count - 1);

          SubGrid1.Children.Add(slider);

          TextBox textBoxLowerValue = new TextBox();
          // The text box keeps its slider in Tag; both the text-entry handlers and the slider
          // handlers match boxes to sliders through this reference.
          textBoxLowerValue.Tag = slider;
          textBoxLowerValue.PreviewMouseLeftButtonDown += TmpLowerValueText_MouseLeftButtonUp;
          textBoxLowerValue.Focusable = false;
          textBoxLowerValue.Name = "m_defectLowerValue" + i.ToString();
          if (info.DefectClassThresholds != null)
          {
            if (info.DefectClassThresholds.Length == 2)
            {
              // Any infinity, or a value at Double.MaxValue, shows as the infinity sign; finite
              // values are shown divided by DefectClassUnitDivider.
              if (double.IsInfinity(info.DefectClassThresholds[0]) || double.IsPositiveInfinity(info.DefectClassThresholds[0]) || info.DefectClassThresholds[0] >= Double.MaxValue)
              {
                textBoxLowerValue.Text = "\u221e";
              }
              else
              {
                textBoxLowerValue.Text = DoubleToExpString(info.DefectClassThresholds[0] / info.DefectClassUnitDivider);
              }
            }
          }

          textBoxLowerValue.HorizontalAlignment = HorizontalAlignment.Stretch;
          textBoxLowerValue.VerticalAlignment = VerticalAlignment.Stretch;
          textBoxLowerValue.TextAlignment = TextAlignment.Left;
          textBoxLowerValue.Margin = new Thickness(0, 0, 0, 1);

          Grid.SetColumn(textBoxLowerValue, 2);
          Grid.SetRow(textBoxLowerValue, SubGrid1.RowDefinitions.Count - 1);

          SubGrid1.Children.Add(textBoxLowerValue);

          TextBox textBoxUpperValue = new TextBox();
          textBoxUpperValue.Tag = slider;
          textBoxUpperValue.PreviewMouseLeftButtonDown += TmpUpperValueText_MouseLeftButtonUp;
          textBoxUpperValue.Focusable = false;
          textBoxUpperValue.Name = "m_defectUpperValue" + i.ToString();
          if (info.DefectClassThresholds != null)
          {
            if (info.DefectClassThresholds.Length == 2)
            {
              // Same infinity rule as the lower box, applied to the second threshold.
              if (double.IsInfinity(info.DefectClassThresholds[1]) || double.IsPositiveInfinity(info.DefectClassThresholds[1]) || info.DefectClassThresholds[1] >= Double.MaxValue)
              {
                textBoxUpperValue.Text = "\u221e";
              }
              else
              {
                textBoxUpperValue.Text = DoubleToExpString(info.DefectClassThresholds[1] / info.DefectClassUnitDivider);
              }
            }
          }

          textBoxUpperValue.HorizontalAlignment = HorizontalAlignment.Stretch;
          textBoxUpperValue.VerticalAlignment = VerticalAlignment.Stretch;
          textBoxUpperValue.TextAlignment = TextAlignment.Left;
          textBoxUpperValue.Margin = new Thickness(0, 0, 0, 1);

          Grid.SetColumn(textBoxUpperValue, 3);
          Grid.SetRow(textBoxUpperValue, SubGrid1.RowDefinitions.Count - 1);

          SubGrid1.Children.Add(textBoxUpperValue);
        }
      }
    }

    /// <summary>
    /// Opens the touch keyboard with the current text and, if the text read back parses as a
    /// double, takes it as the new lower threshold in display units, widens the range downward if
    /// needed and repositions both thumbs for the new range.
    /// </summary>
    private void TmpLowerValueText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      TextBox tmpBox = null;
      if (sender.GetType() == typeof(TextBox))
      {
        tmpBox = (TextBox)sender;
      }
      if (tmpBox != null)
      {
        TouchKeyboard tmpKeyboard = new TouchKeyboard(InputMode.Double, tmpBox.Text);
        tmpKeyboard.Show();

        RangeSlider slider = (RangeSlider)tmpBox.Tag;

        double newValue = 0.0;
        if (double.TryParse(tmpKeyboard.Text, out newValue))
        {
          if (slider != null)
          {
            if (slider.Tag.GetType() == typeof(DefectClassInfo))
            {
              DefectClassInfo info = (DefectClassInfo)slider.Tag;

              // The text is in display units, so multiplying by the divider undoes the division
              // used when filling the box.
              newValue *= info.DefectClassUnitDivider;
              info.DefectClassThresholds[0] = newValue;
              // The minimum becomes 0 unless the new threshold is negative, in which case the
              // range starts at that threshold. Example: max 200, thresholds [50, 150], typing -20
              // gives min -20, diff 220, LowerValue 0 and UpperValue 170 / 220 ≈ 0.773.
              info.DefectClassMinValue = Math.Min(0.0, newValue);

              double diff = Math.Abs(info.DefectClassMaxValue - info.DefectClassMinValue);

              // The lock makes RangeSlider_LowerValueChangedEvent skip recalculating threshold 0
              // from the slider position, which would otherwise round over the typed value.
              _sliderLocked = true;
              slider.LowerValue = Math.Abs(info.DefectClassThresholds[0] - info.DefectClassMinValue) / diff;
              // The lock is cleared before setting UpperValue, so any upper change event raised
              // here is handled normally and rewrites the upper box and the last threshold for the
              // changed range.
              _sliderLocked = false;
              slider.UpperValue = Math.Abs(info.DefectClassThresholds[1] - info.DefectClassMinValue) / diff;

              tmpBox.Text = DoubleToExpString(info.DefectClassThresholds[0] / info.DefectClassUnitDivider);

              ValueChangedEvent?.Invoke(this, new EventArgs());
            }
          }
        }
      }
    }

    /// <summary>
    /// Counterpart of the lower-threshold entry for the second threshold; here the range is only
    /// ever widened upward, never shrunk.
    /// </summary>
    private void TmpUpperValueText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      TextBox tmpBox = null;
      if (sender.GetType() == typeof(TextBox))
      {
        tmpBox = (TextBox)sender;
      }
      if (tmpBox != null)
      {
        TouchKeyboard tmpKeyboard = new TouchKeyboard(InputMode.Double, tmpBox.Text);
        tmpKeyboard.Show();

        RangeSlider slider = (RangeSlider)tmpBox.Tag;

        double newValue = 0.0;
        if (double.TryParse(tmpKeyboard.Text, out newValue))
        {
          if (slider != null)
          {
            if (slider.Tag.GetType() == typeof(DefectClassInfo))
            {
              DefectClassInfo info = (DefectClassInfo)slider.Tag;

              newValue *= info.DefectClassUnitDivider;
              info.DefectClassThresholds[1] = newValue;
              // Example: max 200, min 0, typing 300 raises max to 300, giving UpperValue 1.0 and
              // LowerValue scaled by 300 instead of 200; typing 100 leaves max at 200.
              info.DefectClassMaxValue = Math.Max(info.DefectClassMaxValue, newValue);

              double diff = Math.Abs(info.DefectClassMaxValue - info.DefectClassMinValue);

              // Only the LowerValue reassignment is guarded, since the changed range moves the
              // lower thumb while the lower threshold itself stays the same.
              _sliderLocked = true;
              slider.LowerValue = Math.Abs(info.DefectClassThresholds[0] - info.DefectClassMinValue) / diff;
              _sliderLocked = false;
              slider.UpperValue = Math.Abs(info.DefectClassThresholds[1] - info.DefectClassMinValue) / diff;

              tmpBox.Text = DoubleToExpString(info.DefectClassThresholds[1] / info.DefectClassUnitDivider);

              ValueChangedEvent?.Invoke(this, new EventArgs());
            }
          }
        }
      }
    }

    /// <summary>
    /// Down moves the selection forward through every lower and upper thumb in row order,
    /// Shift+Down moves it backward, and the keypad plus and minus keys nudge the selected thumb.
    /// </summary>
    private void DefectFilter_KeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        // One step is 1e-6 of the normalised 0..1 slider range, not of the threshold's own units.
        double stepSize = 1e-6;

        int sliderCount = SubGrid1.Children.OfType<RangeSlider>().Count();
        if (sliderCount == 0)
        {
          return;
        }
        // The slider count can shrink after UpdateDisplay, so a stale selection is reset to the
        // first thumb before it is used.
        if (_selectedSliderIndex >= 2 * sliderCount)
        {
          _selectedSliderIndex = 0;
        }

        if (e.Key == Key.Down)
        {
          RangeSlider slider = Enumerable.ElementAt(SubGrid1.Children.OfType<RangeSlider>(), _selectedSliderIndex / 2);
          slider.SliderSelected = SliderSelectionStatus.NotSelected;

          if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
          {
            // Wraps around: going back from 0 lands on the upper thumb of the last row, 2 *
            // sliderCount - 1; going forward from the last thumb returns to 0.
            _selectedSliderIndex -= 1;

            if (_selectedSliderIndex < 0)
            {
              _selectedSliderIndex = 2 * sliderCount - 1;
            }
          }
          else
          {
            _selectedSliderIndex += 1;

            if (_selectedSliderIndex >= 2 * sliderCount)
            {
              _selectedSliderIndex = 0;
            }
          }

          RangeSlider slider2 = Enumerable.ElementAt(SubGrid1.Children.OfType<RangeSlider>(), _selectedSliderIndex / 2);

          if ((_selectedSliderIndex % 2) == 0)
          {
            slider2.SliderSelected = SliderSelectionStatus.LeftSelected;
          }
          else
          {
            slider2.SliderSelected = SliderSelectionStatus.RightSelected;
          }
        }
        else if (e.Key == Key.Add)
        {
          RangeSlider slider = Enumerable.ElementAt(SubGrid1.Children.OfType<RangeSlider>(), _selectedSliderIndex / 2);

          // On increase the lower thumb is clamped so it never passes the upper thumb, and the
          // upper thumb is clamped at 1.0.
          if ((_selectedSliderIndex % 2) == 0)
          {
            if (slider.LowerValue <= (slider.UpperValue - stepSize))
            {
              slider.LowerValue += stepSize;
            }
            else
            {
              slider.LowerValue = slider.UpperValue;
            }
          }
          else
          {
            if (slider.UpperValue <= (1.0 - stepSize))
            {
              slider.UpperValue += stepSize;
            }
            else
            {
              slider.UpperValue = 1.0;
            }
          }
        }
        else if (e.Key == Key.Subtract)
        {
          RangeSlider slider = Enumerable.ElementAt(SubGrid1.Children.OfType<RangeSlider>(), _selectedSliderIndex / 2);

          // On decrease the lower thumb stops at 0.0 and the upper thumb stops at the lower
          // thumb's value.
          if ((_selectedSliderIndex % 2) == 0)
          {
            if (slider.LowerValue >= stepSize)
            {
              slider.LowerValue -= stepSize;
            }
            else
            {
              slider.LowerValue = 0.0;
            }
          }
          else
          {
            if (slider.UpperValue >= (slider.LowerValue + stepSize))
            {
              slider.UpperValue -= stepSize;
            }
            else
            {
              slider.UpperValue = slider.LowerValue;
            }
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Converts the new normalised upper position back to a threshold, writes it into the matching
    /// upper text box and into the last threshold entry, then raises ValueChangedEvent; all of this
    /// is skipped while _sliderLocked is set.
    /// </summary>
    private void RangeSlider_UpperValueChangedEvent(object sender, EventArguments.ValueChangedEventArgs e)
    {
      if (sender != null)
      {
        if (!_sliderLocked)
        {
          double value = e.Value;

          RangeSlider slider = (RangeSlider)sender;
          if (slider != null)
          {
            if (slider.Tag != null)
            {
              if (slider.Tag.GetType() == typeof(DefectClassInfo))
              {
                DefectClassInfo info = (DefectClassInfo)slider.Tag;

                // The upper box for this slider is found by its name prefix and by its Tag holding
                // this same slider instance.
                foreach (UIElement child in this.SubGrid1.Children)
                {
                  if (child.GetType() == typeof(TextBox))
                  {
                    TextBox tb = (TextBox)child;
                    if (tb.Name.Contains("m_defectUpperValue"))
                    {
                      if (tb.Tag != null)
                      {
                        if (tb.Tag == slider)
                        {
                          // Inverse of the mapping in UpdateDisplay. With min 0, max 200 and value
                          // 0.75 this gives 150; for an inverted range with min 100 and max 0 it
                          // counts down from min, giving 100 - 75 = 25.
                          double number = value * Math.Abs(info.DefectClassMaxValue - info.DefectClassMinValue);
                          if (info.DefectClassMaxValue >= info.DefectClassMinValue)
                          {
                            number += info.DefectClassMinValue;
                          }
                          else
                          {
                            number = info.DefectClassMinValue - number;
                          }

                          if ((double.IsInfinity(number) || double.IsPositiveInfinity(number) || number >= Double.MaxValue))
                          {
                            tb.Text = "\u221e";
                          }
                          else
                          {
                            tb.Text = DoubleToExpString(number / info.DefectClassUnitDivider);
                          }

                          if (info.DefectClassThresholds != null && info.DefectClassThresholds.Length >= 2)
                          {
                            // Rounding to 10 decimals trims floating-point noise from the
                            // conversion; the upper threshold is written to the last entry of the
                            // array.
                            info.DefectClassThresholds[info.DefectClassThresholds.Length - 1] = Math.Round(number, 10);
                          }
                        }
                      }
                    }
                  }
                }
                // Raised once per slider change whenever the tag is a DefectClassInfo, even if no
                // matching text box was found.
                ValueChangedEvent?.Invoke(this, new EventArgs());
              }
            }
          }
        }
      }

      // Cleared on every call, skipped ones included, so a lock set before one programmatic change
      // does not block a later one.
      _sliderLocked = false;
    }

    /// <summary>
    /// Same as the upper handler but for the lower thumb, the lower text box and threshold index 0.
    /// </summary>
    private void RangeSlider_LowerValueChangedEvent(object sender, EventArguments.ValueChangedEventArgs e)
    {
      if (sender != null)
      {
        if (!_sliderLocked)
        {
          double value = e.Value;

          RangeSlider slider = (RangeSlider)sender;
          if (slider != null)
          {
            if (slider.Tag != null)
            {
              if (slider.Tag.GetType() == typeof(DefectClassInfo))
              {
                DefectClassInfo info = (DefectClassInfo)slider.Tag;

                foreach (UIElement child in this.SubGrid1.Children)
                {
                  if (child.GetType() == typeof(TextBox))
                  {
                    TextBox tb = (TextBox)child;
                    if (tb.Name.Contains("m_defectLowerValue"))
                    {
                      if (tb.Tag != null)
                      {
                        if (tb.Tag == slider)
                        {
                          double number = value * Math.Abs(info.DefectClassMaxValue - info.DefectClassMinValue);
                          if (info.DefectClassMaxValue >= info.DefectClassMinValue)
                          {
                            number += info.DefectClassMinValue;
                          }
                          else
                          {
                            number = info.DefectClassMinValue - number;
                          }

                          if ((double.IsInfinity(number) || double.IsPositiveInfinity(number) || number >= Double.MaxValue))
                          {
                            tb.Text = "\u221e";
                          }
                          else
                          {
                            tb.Text = DoubleToExpString(number / info.DefectClassUnitDivider);
                          }

                          if (info.DefectClassThresholds != null && info.DefectClassThresholds.Length >= 2)
                          {
                            info.DefectClassThresholds[0] = Math.Round(number, 10);
                          }
                        }
                      }
                    }
                  }
                }
                ValueChangedEvent?.Invoke(this, new EventArgs());
              }
            }
          }
        }
      }

      _sliderLocked = false;
    }

    /// <summary>
    /// Both buttons of a colour report the same class index, red 0, orange 1 and yellow 2, with
    /// true for relevant and false for not relevant.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      Button button = (Button)sender;

      if (button == ButtonYellowDefectsNonRelevant)
      {
        DefectStatusChangedEvent?.Invoke(this, new DefectStatusChangedEventArgs(2, false));
      }
      else if (button == ButtonOrangeDefectsNonRelevant)
      {
        DefectStatusChangedEvent?.Invoke(this, new DefectStatusChangedEventArgs(1, false));
      }
      else if (button == ButtonRedDefectsNonRelevant)
      {
        DefectStatusChangedEvent?.Invoke(this, new DefectStatusChangedEventArgs(0, false));
      }
      else if (button == ButtonYellowDefectsRelevant)
      {
        DefectStatusChangedEvent?.Invoke(this, new DefectStatusChangedEventArgs(2, true));
      }
      else if (button == ButtonOrangeDefectsRelevant)
      {
        DefectStatusChangedEvent?.Invoke(this, new DefectStatusChangedEventArgs(1, true));
      }
      else if (button == ButtonRedDefectsRelevant)
      {
        DefectStatusChangedEvent?.Invoke(this, new DefectStatusChangedEventArgs(0, true));
      }
    }

    /// <summary>
    /// Formats a threshold for the text boxes, choosing the format by magnitude.
    /// </summary>
    private string DoubleToExpString(double value)
    {
      // spezial case for doubles close to 0 or huge values
      if (value != 0.0 && (value >= 1000.0f || value < 0.0001f))
      {
        // Nonzero values of 1000 or more, or below 0.0001, use exponent notation with up to six
        // decimals: 12345 gives "1.2345E+04". Negative values are also below 0.0001, so -20 gives
        // "-2E+01".
        return value.ToString("0.######E+00");
      }
      else if (value != 0.0 && value < 1.0f)
      {
        // Values from 0.0001 up to 1 keep up to twelve decimals, so 0.25 gives "0.25".
        return value.ToString("0.############");
      }

      // Zero and values from 1 to below 1000 show at least one decimal: 150 gives "150.0" and 0
      // gives "0.0".
      return value.ToString("0.0#########");
    }
  }
}
