using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyraTro.HMI.Utilities;
using InputMode = SyraTro.HMI.Utilities.InputMode;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for DecelerationWindow.xaml
    /// </summary>
    public partial class DeccFullToSlowWindow : Window
    {
        // Maximum inspection velocity for calculating deceleration time
        private uint _maxVelocity;

        // Deceleration from full inspection position to slow inspection
        private double _deccFullToSlow;

        public DeccFullToSlowWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both values are only held here and shown once the window has loaded, so they are not
        /// written before Window_Loaded runs.
        /// </summary>
        public DeccFullToSlowWindow(uint maxVelocity, double deccFullToSlow)
        {
            InitializeComponent();
            _maxVelocity = maxVelocity;
            _deccFullToSlow = deccFullToSlow;
        }

        /// <summary>
        /// Parsed from the deceleration box on each read, so read it before the window is gone;
        /// empty or non-numeric text throws FormatException.
        /// </summary>
        public double DeccFullToSlow
        {
            get { return Convert.ToDouble(TextBoxDecc.Text); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LabelMaxVelocity.Content = _maxVelocity.ToString();
            TextBoxDecc.Text = _deccFullToSlow.ToString();
            // Time equals velocity divided by deceleration, e.g. 1200 / 400 gives 3. The uint is
            // widened to double, so a deceleration of 0 shows Infinity rather than throwing.
            TextBoxDeccTime.Text = (_maxVelocity / _deccFullToSlow).ToString();
            TextBoxDeccTime.Focus();
        }

        private void Textbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            TextBox textBox = (TextBox)sender;

            // Without the touchpad setting, the box keeps normal keyboard entry and nothing else
            // happens here.
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                // create and open touch keyboard
                TouchKeyboard keyboard = new TouchKeyboard(InputMode.Numerical, "");
                // Show waits until the keypad is closed, so the text copied below is what the
                // keypad held when it closed.
                keyboard.Show();

                // set textbox text to keyboard string
                textBox.Text = keyboard.Text;
            }
        }

        private void Textbox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                // create and open touch keyboard
                TouchKeyboard keyboard = new TouchKeyboard(InputMode.Numerical, "");
                keyboard.Show();

                // set textbox text to keyboard string
                textBox.Text = keyboard.Text;
            }
        }

        // Set while one box is filled from the other, so the second TextChanged does not answer.
        private bool _updating;

        /// <summary>
        /// Keeps the two boxes in step (time = velocity / deceleration): an edited time gives the
        /// deceleration, an edited deceleration the time. Text that is not a positive number
        /// leaves the other box as it is.
        /// </summary>
        private void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value;
            if (_updating || !IsLoaded || !double.TryParse(((TextBox)sender).Text, out value) || value <= 0)
                return;
            _updating = true;
            if (sender == TextBoxDeccTime)
                TextBoxDecc.Text = (_maxVelocity / value).ToString();
            else
                TextBoxDeccTime.Text = (_maxVelocity / value).ToString();
            _updating = false;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
        }
    }
}
