/*
 * Code-behind for a window whose handlers are all empty except IsEnabledChanged. That handler
 * copies a radio button's new enabled state back onto the same button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for TabButtonBarEdit.xaml
    /// </summary>
    public partial class TabButtonBarEdit : Window
    {
        public TabButtonBarEdit()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RadioButtonReelManager_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {

        }

        private void RadioButtonReelManager_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast assumes the handler is attached only to RadioButton controls; any other
            // sender throws InvalidCastException.
            RadioButton theSender = (RadioButton)sender;
            theSender.IsEnabled = (bool)e.NewValue;
        }

        private void RadioButtonReelManager_LayoutUpdated(object sender, System.EventArgs e)
        {
        }

        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
