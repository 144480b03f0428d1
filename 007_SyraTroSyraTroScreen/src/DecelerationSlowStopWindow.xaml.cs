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
    /// Interaction logic for DecelerationSlowStopWindow.xaml
    /// </summary>
    public partial class DeccSlowToStopWindow : Window
    {
        // Slow inspection velocity for calculating deceleration time
        private uint _slowVelocity;

        // Deceleration from slow inspection to stop
        private double _deccSlowToStop;

        public DeccSlowToStopWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both values are only held here and shown once the window has loaded, so they are not
        /// written before Window_Loaded runs.
        /// </summary>
        public DeccSlowToStopWindow(uint slowVelocity, double deccSlowToStop)
        {
            InitializeComponent();
            _slowVelocity = slowVelocity;
            _deccSlowToStop = deccSlowToStop;
        }

        /// <summary>
        /// Parsed from the deceleration box on each read, so read it before the window is gone;
        /// empty or non-numeric text throws FormatException.
        /// </summary>
        public double DeccSlowToStop
        {
            get { return Convert.ToDouble(TextBoxDecc.Text); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LabelSlowVelocity.Content = _slowVelocity.ToString();
            TextBoxDecc.Text = _deccSlowToStop.ToString();
            // Time equals slow velocity divided by deceleration, e.g. 100 / 50 gives 2. The
            // division is done in double, so a deceleration of 0 shows Infinity rather than
            // throwing.
            TextBoxDeccTime.Text = (_slowVelocity / _deccSlowToStop).ToString();
            TextBoxDeccTime.Focus();
        }

        private void Textbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            TextBox textBox = (TextBox)sender;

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
                TextBoxDecc.Text = (_slowVelocity / value).ToString();
            else
                TextBoxDeccTime.Text = (_slowVelocity / value).ToString();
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
