    /*
     * Code-behind for a window with the same handler set as the edit bar. All of these handlers
     * are empty except IsEnabledChanged, which writes the new enabled state back onto the radio
     * button that raised the event.
     */
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    
    namespace SyraTro.SyraTroScreen
    {
        /// <summary>
        /// Interaction logic for TabButtonBarEmpty.xaml
        /// </summary>
        public partial class TabButtonBarEmpty : Window
        {
            public TabButtonBarEmpty()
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
               // The cast throws InvalidCastException for any sender that is not a RadioButton.
               // Unboxing NewValue assumes the changed property holds a bool, as IsEnabled does.
               RadioButton theSender = (RadioButton) sender;
               theSender.IsEnabled = (bool) e.NewValue;
            }
    
            private void RadioButtonReelManager_LayoutUpdated(object sender, System.EventArgs e)
            {
            }

            private void RootGrid_Loaded(object sender, RoutedEventArgs e)
            {
            }
        }
    }
