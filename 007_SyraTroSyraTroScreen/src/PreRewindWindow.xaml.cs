/*
 * Dialog that asks for an offset, a blockmark count and a direction flag before a rewind, and
 * shows the unit string passed to the constructor. Loading resets both boxes to "0", checks the
 * direction box and focuses the offset. OK parses the offset and then the blockmark count. The
 * first box that fails to parse turns red and the window stays open; only when both parse is
 * DialogResult set to true. Editing a box turns it white again, and with the touchpad enabled each
 * box opens a numeric on-screen keyboard.
 */
using SyraTro.HMI.Utilities;
using InputMode = SyraTro.HMI.Utilities.InputMode;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;


namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for PreRewindWindow.xaml
    /// </summary>
    public partial class PreRewindWindow : Window
    {
        public PreRewindWindow()
        {
            InitializeComponent();
        }

        public PreRewindWindow(string unit)
            : this()
        {
            _unit = unit;
        }

        /// <summary>
        /// Shown in LabelUnit on load; it stays null when the parameterless constructor is used.
        /// </summary>
        private string _unit;
        private double _offset;
        private int _blockmarkCount;

        /// <summary>
        /// Read this only after DialogResult is true, because a failed blockmark parse can still
        /// leave a newly parsed offset here.
        /// </summary>
        public double Offset
        {
            get { return _offset; }
        }

        public int BlockmarkCount
        {
            get { return _blockmarkCount; }
        }

        public bool DirectionTurn
        {
            get
            {
                // Until InitializeComponent has created the check box, this falls back to true,
                // which matches the checked state set on load.
                if (CheckBoxTurnDirection != null)
                {
                    return CheckBoxTurnDirection.IsChecked.Value;
                }
                return true; // default
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LabelUnit.Content = _unit;
            TextboxOffset.Text = "0";
            TextboxBlockmarks.Text = "0";
            CheckBoxTurnDirection.IsChecked = true;
            TextboxOffset.Focus();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // check offset
            double o;
            // Parsing uses the current culture: "1.5" gives 1.5 where '.' is the decimal
            // separator, while "abc" or an empty box fails.
            if (!double.TryParse(TextboxOffset.Text, out o))
            {
                TextboxOffset.Background = Brushes.Red;
                return;
            }
            _offset = o;

            // check blockmarks
            int bm;
            // For example, offset "2" with blockmarks "x" stores 2 in _offset, marks this box red
            // and returns without closing.
            if (!int.TryParse(TextboxBlockmarks.Text, out bm))
            {
                TextboxBlockmarks.Background = Brushes.Red;
                return;
            }
            _blockmarkCount = bm;

            DialogResult = true;
            Close();
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void TextboxOffset_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Clears the red error mark set by ButtonOK_Click as soon as the value is edited.
            TextboxOffset.Background = Brushes.White;
        }

        private void TextboxOffset_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                // The keyboard opens empty, so its result replaces the previous offset rather than
                // editing it.
                var touchkeyboard = new TouchKeyboard(InputMode.Numeric, "");
                touchkeyboard.Show();
                TextboxOffset.Text = touchkeyboard.Text;
            }
        }

        private void TextboxOffset_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                var touchkeyboard = new TouchKeyboard(InputMode.Numeric, "");
                touchkeyboard.Show();
                TextboxOffset.Text = touchkeyboard.Text;
            }
        }

        private void TextboxBlockmarks_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextboxBlockmarks.Background = Brushes.White;
        }

        private void TextboxBlockmarks_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                var touchkeyboard = new TouchKeyboard(InputMode.Numeric, "");
                touchkeyboard.Show();
                TextboxBlockmarks.Text = touchkeyboard.Text;
            }
        }

        private void TextboxBlockmarks_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                var touchkeyboard = new TouchKeyboard(InputMode.Numeric, "");
                touchkeyboard.Show();
                TextboxBlockmarks.Text = touchkeyboard.Text;
            }
        }
    }
}
