/*
 * Dialog that edits one reel ID in a text box, exposed through ReelId, with an on-screen keyboard
 * when the app configuration enables the touchpad. OK closes and keeps the text. Cancel clears the
 * text first, so the caller reads an empty ReelId after a cancel, because neither button sets
 * DialogResult.
 */
using SyraTro.HMI.Utilities;
using InputMode = SyraTro.HMI.Utilities.InputMode;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;


namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for CustomerReelIdWindow.xaml
    /// </summary>
    public partial class CustomerReelIdWindow : Window
    {
        public CustomerReelIdWindow()
        {
            InitializeComponent();
        }
        public string ReelId
        {
            set { TextboxId.Text = value; }
            get { return TextboxId.Text; }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            TextboxId.Text = "";
            Close();
        }

        private void TextboxId_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Touch input is also promoted to mouse events. Returning here leaves touch to
            // PreviewTouchUp, so one tap opens only one keyboard.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                // The keyboard starts from the current text, so an existing ID is edited rather
                // than replaced.
                var touchkeyboard = new TouchKeyboard(InputMode.AlphaNumericAny, TextboxId.Text);
                touchkeyboard.Show();
                TextboxId.Text = touchkeyboard.Text;
            }
        }

        private void TextboxId_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                var touchkeyboard = new TouchKeyboard(InputMode.AlphaNumericAny, TextboxId.Text);
                touchkeyboard.Show();
                TextboxId.Text = touchkeyboard.Text;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus() returns whether keyboard focus was taken, and that result is stored as
            // Focusable.
            TextboxId.Focusable = TextboxId.Focus();

        }

    }

}
