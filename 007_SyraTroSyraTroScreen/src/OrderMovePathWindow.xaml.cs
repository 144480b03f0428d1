/*
 * A dialog for editing one path string. Ok closes and keeps the typed text, while Cancel clears it
 * first, so a caller reading Path after closing gets an empty string on cancel. When the app's
 * touchpad setting is on, clicking or tapping the box opens an on-screen keyboard that starts with
 * the current text and writes its result back.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SyraTro.HMI.Utilities;
using InputMode = SyraTro.HMI.Utilities.InputMode;
using SyraTro.Misc;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for OrderMovePathWindow.xaml
    /// </summary>
    public partial class OrderMovePathWindow : Window
    {
        public OrderMovePathWindow()
        {
            InitializeComponent();
        }

        public string Path
        {
            get => TextboxPath.Text;
            set => TextboxPath.Text = value;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs topology)
        {
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs topology)
        {
            // After cancel, Path reads empty, the same as pressing Ok with an empty box.
            TextboxPath.Text = "";
            Close();
        }

        private void TextboxPath_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Touch taps also raise this mouse event, so returning here leaves them to the touch
            // handler and one tap opens just one keyboard.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App) Application.Current).Configuration.UseTouchpad)
            {
                var keyboard = new TouchKeyboard(InputMode.StringWithPeriods, TextboxPath.Text);
                keyboard.Show();
                TextboxPath.Text = keyboard.Text;
            }
        }

        private void TextboxPath_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App) Application.Current).Configuration.UseTouchpad)
            {
                var keyboard = new TouchKeyboard(InputMode.StringWithPeriods, TextboxPath.Text);
                keyboard.Show();
                TextboxPath.Text = keyboard.Text;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When auto focus is disabled, the box can't take focus, so the Focus call below has
            // no effect.
            TextboxPath.Focusable = !GlobalConstants.Instance().AutoFocusDisabled;
            TextboxPath.Focus();
        }
    }
}
