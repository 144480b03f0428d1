/*
 * Draws a status lamp whose look follows the Status property. Each set clears any running opacity
 * animation, then fills the ellipse with a gradient from the state's colour to black, grey shades
 * for None, or a green fill with pulsing opacity for blink.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SyraTro.HMI.Utilities
{
    /// <summary>
    /// Interaction logic for StatusLEDCtrl.xaml
    /// </summary>
    public partial class StatusLEDCtrl : UserControl
    {
        private LEDStatus _status;

        public StatusLEDCtrl()
        {
            InitializeComponent();
        }

        public LEDStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                // Every new state ends a running blink.
                EllipseLED.BeginAnimation(UIElement.OpacityProperty, null);
                switch (_status)
                {
                    case LEDStatus.Green:
                        // RadialGradientBrush runs from the first colour at the centre to the
                        // second at the edge, which gives a lit-lamp look.
                        EllipseLED.Fill = new RadialGradientBrush(Colors.Lime, Colors.Black);
                        break;
                    case LEDStatus.Blue:
                        EllipseLED.Fill = new RadialGradientBrush(Colors.DodgerBlue, Colors.Black);
                        break;
                    case LEDStatus.Yellow:
                        EllipseLED.Fill = new RadialGradientBrush(Colors.Yellow, Colors.Black);
                        break;
                    case LEDStatus.Red:
                        EllipseLED.Fill = new RadialGradientBrush(Colors.Red, Colors.Black);
                        break;
                    case LEDStatus.blink:
                        // The lit lamp fades out and in again, twice a second.
                        EllipseLED.Fill = new RadialGradientBrush(Colors.Lime, Colors.Black);
                        // Opacity goes from 1.0 to 0.2 in 250 ms. AutoReverse brings it back to
                        // 1.0 in another 250 ms, so one full pulse lasts 500 ms and repeats until
                        // the next Status set clears it.
                        EllipseLED.BeginAnimation(UIElement.OpacityProperty,
                            new DoubleAnimation(1.0, 0.2, new Duration(TimeSpan.FromMilliseconds(250))) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever });
                        break;
                    case LEDStatus.None:
                        EllipseLED.Fill = new RadialGradientBrush(Colors.LightGray, Colors.Gray);
                        break;
                    // Any other value keeps the previous fill, now without a blink.
                    default:
                        break;
                }
            }
        }
    }
}
