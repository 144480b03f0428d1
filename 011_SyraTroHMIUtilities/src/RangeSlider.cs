/*
 * A range selector built from two sliders, LowerSlider and UpperSlider, with three rectangles
 * shading the parts below the lower thumb, between the thumbs and above the upper thumb. The
 * sliders work in their own units, and Minimum and Maximum set a real range that slider positions
 * are mapped to linearly and rounded to two decimals. Each value-change handler first pushes the
 * other slider so lower never exceeds upper, then resizes the rectangles and raises its event with
 * the real value. Set Minimum and Maximum before LowerValue or UpperValue, since those setters
 * scale by the real range.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;

using SyraTro.HMI.Utilities.EventArguments;

namespace SyraTro.HMI.Utilities
{
    public partial class RangeSlider : UserControl, IComponentConnector
    {
        /// <summary>
        /// These are the real range ends set through Minimum and Maximum. Both start at 0, and
        /// while they are equal every mapped value equals Minimum.
        /// </summary>
        private double _realMinValue;
        private double _realMaxValue;

        public RangeSlider()
        {
            InitializeComponent();
            // ActualWidth is 0 until layout has run, so the first rectangle sizes are computed on
            // Loaded rather than here.
            Loaded += Slider_Loaded;
        }

        public static readonly DependencyProperty LowerValueProperty =
                    DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty UpperValueProperty =
          DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(100.0));

        public static readonly DependencyProperty SliderSelectedProperty =
          DependencyProperty.Register("SliderSelected", typeof(SliderSelectionStatus), typeof(RangeSlider),
                                      new PropertyMetadata(SliderSelectionStatus.BOTH));

        /// <summary>
        /// Both events carry the real-range value, not the slider position, and are raised only
        /// when a handler is attached.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> LowerValueChangedEvent;

        public event EventHandler<ValueChangedEventArgs> UpperValueChangedEvent;

        /// <summary>
        /// Shading example: with ActualWidth 200, Maximum 100, lower at 25 and upper at 80,
        /// RectLowRange is 50 wide and RectHighRange is 40 wide, and the middle margin is 50 on the
        /// left and 40 on the right.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            //Width value assinment
            RectLowRange.Width = LowerSlider.ActualWidth * (LowerSlider.Value / LowerSlider.Maximum);
            RectHighRange.Width = UpperSlider.ActualWidth * ((UpperSlider.Maximum - UpperSlider.Value) / UpperSlider.Maximum);

            //Margin value assinment
            RectMiddleRange.Margin = new Thickness(
                    LowerSlider.ActualWidth * (LowerSlider.Value / LowerSlider.Maximum),
                    0,
                    UpperSlider.ActualWidth - UpperSlider.ActualWidth * (UpperSlider.Value / UpperSlider.Maximum),
                    0);
        }

        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Keeps upper at or above lower; if this moves UpperSlider, that slider's own
            // ValueChanged fires too.
            UpperSlider.Value = Math.Max(UpperSlider.Value, LowerSlider.Value);

            //Width value assinment
            RectLowRange.Width = LowerSlider.ActualWidth * (LowerSlider.Value / LowerSlider.Maximum);

            //Margin value assinment
            RectMiddleRange.Margin = new Thickness(
                    LowerSlider.ActualWidth * (LowerSlider.Value / LowerSlider.Maximum),
                    0,
                    UpperSlider.ActualWidth - UpperSlider.ActualWidth * (UpperSlider.Value / UpperSlider.Maximum),
                    0);
            
            if (LowerValueChangedEvent != null)
            {
                // Maps slider position to the real range: with Minimum 10, Maximum 50 and a 0 to
                // 100 slider, position 25 gives 40 / 100 * 25 + 10 = 20.
                double value = Math.Round(((_realMaxValue - _realMinValue) / (LowerSlider.Maximum - LowerSlider.Minimum) * LowerSlider.Value) + _realMinValue, 2);

                LowerValueChangedEvent(this, new ValueChangedEventArgs(value));
            }
        }

        void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Mirror of the lower handler: this drags lower down so it never exceeds upper.
            LowerSlider.Value = Math.Min(UpperSlider.Value, LowerSlider.Value);

            //Width value assinment
            RectHighRange.Width = UpperSlider.ActualWidth * ((UpperSlider.Maximum - UpperSlider.Value) / UpperSlider.Maximum);

            //Margin value assinment
            RectMiddleRange.Margin = new Thickness(
                    LowerSlider.ActualWidth * (LowerSlider.Value / LowerSlider.Maximum),
                    0,
                    UpperSlider.ActualWidth - UpperSlider.ActualWidth * (UpperSlider.Value / UpperSlider.Maximum),
                    0);
            
            if (UpperValueChangedEvent != null)
            {
                double value = Math.Round(((_realMaxValue - _realMinValue) / (UpperSlider.Maximum - UpperSlider.Minimum) * UpperSlider.Value) + _realMinValue, 2);
                UpperValueChangedEvent(this, new ValueChangedEventArgs(value));
            }
        }

        public double Minimum
        {
            get
            {
                return _realMinValue;
            }
            set
            {
                _realMinValue = value;
            }
        }

        public double LowerValue
        {
            get
            {
                // Uses the same mapping as the lower event, read straight from LowerSlider.Value
                // and clamped to no less than Minimum.
                return Math.Round(Math.Max(_realMinValue, (_realMaxValue - _realMinValue)/(LowerSlider.Maximum - LowerSlider.Minimum) * LowerSlider.Value+_realMinValue), 2);
            }
            // This applies the inverse mapping: 20 in a 10 to 50 range on a 0 to 100 slider stores
            // 25. The result goes into LowerValueProperty, not into LowerSlider.Value.
            set
            {
                // A zero range would divide by zero and a negative one would flip the scale, so
                // the stored position falls back to 0.
                if (_realMaxValue - _realMinValue <= 0)
                    SetValue(LowerValueProperty, 0.0);
                else
                    SetValue(LowerValueProperty, ((value - _realMinValue)/(_realMaxValue - _realMinValue) * (LowerSlider.Maximum - LowerSlider.Minimum) ));
            }
        }

        public double UpperValue
        {
            get
            {
                return Math.Round(Math.Min(_realMaxValue, (_realMaxValue - _realMinValue) / (UpperSlider.Maximum - UpperSlider.Minimum) * UpperSlider.Value + _realMinValue), 2);
            }
            set
            {
                // With no usable real range, the stored position falls back to 100, the property's
                // default.
                if (_realMaxValue - _realMinValue <= 0)
                    SetValue(UpperValueProperty, 100.0);
                else
                    SetValue(UpperValueProperty, ((value - _realMinValue)/(_realMaxValue - _realMinValue) * (UpperSlider.Maximum - UpperSlider.Minimum) ));

            }
        }

        public double Maximum
        {
            get
            {
                return _realMaxValue;
            }
            set
            {
                _realMaxValue = value;
            }
        }

        public SliderSelectionStatus SliderSelected
        {
            get
            {
                return (SliderSelectionStatus)GetValue(SliderSelectedProperty);
            }
            set
            {
                SetValue(SliderSelectedProperty, value);
            }
        }

        /// <summary>
        /// Recomputes the low and high shading widths when the slider is resized, since both scale
        /// with ActualWidth.
        /// </summary>
        private void LowerSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Width value assinment
            RectLowRange.Width = LowerSlider.ActualWidth * (LowerSlider.Value / LowerSlider.Maximum);
            RectHighRange.Width = UpperSlider.ActualWidth * ((UpperSlider.Maximum - UpperSlider.Value) / UpperSlider.Maximum);
        }

        private void UpperSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Width value assinment
            RectHighRange.Width = UpperSlider.ActualWidth * ((UpperSlider.Maximum - UpperSlider.Value) / UpperSlider.Maximum);

            //Margin value assinment
            RectMiddleRange.Margin = new Thickness(
                    LowerSlider.ActualWidth * (LowerSlider.Value / LowerSlider.Maximum),
                    0,
                    UpperSlider.ActualWidth - UpperSlider.ActualWidth * (UpperSlider.Value / UpperSlider.Maximum),
                    0);
        }
    }
}
