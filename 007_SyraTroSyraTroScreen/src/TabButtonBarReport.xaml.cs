/*
 * Code-behind for a window whose event handlers are mostly empty hooks. The only one with a body
 * writes a radio button's new IsEnabled value back onto that button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SyraTro.HMI.UserManager;


namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for TabButtonBarReport.xaml
    /// </summary>
    public partial class TabButtonBarReport : Window
    {
        public TabButtonBarReport()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RadioButtonReelManager_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void RadioButtonReelManager_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var rb = (RadioButton)sender;
            // The value written is the one that has just taken effect, so the button keeps the
            // state WPF already gave it.
            rb.IsEnabled = (bool)e.NewValue;
        }

        private void RadioButtonReelManager_LayoutUpdated(object sender, EventArgs e)
        {
        }

        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
