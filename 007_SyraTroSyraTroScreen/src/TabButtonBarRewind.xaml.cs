/*
 * Window that only loads its markup in the constructor; its Loaded handler is empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for TabButtonBarRewind.xaml
    /// </summary>
    public partial class TabButtonBarRewind : Window
    {
        public TabButtonBarRewind()
        {
            InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
