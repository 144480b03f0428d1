/*
 * Collects a positive whole number in a small dialog, keeping it as text in TextboxBlockmarks and
 * reading it back through NrBlockmarks. Every text change re-validates the entry and enables OK
 * only for an integer above zero. When the configuration enables the touchpad, tapping or clicking
 * the box opens an on-screen keyboard whose text replaces the entry. OK just closes the window, so
 * callers read NrBlockmarks afterwards.
 */
#pragma warning disable CS1591

namespace SyraTro.SyraTroScreen
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SyraTro.Logging;
    using SyraTro.HMI.Utilities;
    using InputMode = SyraTro.HMI.Utilities.InputMode;
    using System.ComponentModel;

    /// <summary>
    /// Interaktionslogik für UsesInLengthWindow.xaml
    /// </summary>
    public partial class UsesInLengthWindow : Window
    {
        public UsesInLengthWindow()
        {
            this.InitializeComponent();
        }

        public UsesInLengthWindow(uint nr)
        {
            this.InitializeComponent();
            // Set after InitializeComponent so the text-changed check runs on it; 0, or a value
            // above int.MaxValue, leaves OK disabled.
            this.TextboxBlockmarks.Text = nr.ToString();
        }

        public int NrBlockmarks
        {
            // Throws on text that is not a valid int, so read it only when OK was enabled.
            get { return Convert.ToInt32(this.TextboxBlockmarks.Text); }

            set { this.TextboxBlockmarks.Text = value.ToString(); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.TextboxBlockmarks.Focus();
        }

        private void TextboxBlockmarks_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text changes can arrive while InitializeComponent is still building the window,
                // before ButtonOk exists.
                if (this.ButtonOk != null)
                {
                    int nr;
                    this.ButtonOk.IsEnabled = int.TryParse(this.TextboxBlockmarks.Text, out nr) && nr > 0;
                }
            }
            catch
            {
                if (this.ButtonOk != null)
                {
                    this.ButtonOk.IsEnabled = false;
                }
            }
        }

        private void TextboxBlockmarks_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks that come from a touch device return here, since the touch-up handler already
            // opens the keyboard for them and a second one would appear.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                TouchKeyboard tg = new TouchKeyboard(InputMode.NotString, string.Empty);
                tg.Show();
                this.TextboxBlockmarks.Text = tg.Text;
            }
        }

        private void TextboxBlockmarks_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                TouchKeyboard tg = new TouchKeyboard(InputMode.NotString, string.Empty);
                tg.Show();
                this.TextboxBlockmarks.Text = tg.Text;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is never blocked, whether the window is left through OK or otherwise.
            e.Cancel = false;
        }
    }
}
