/*
 * Window whose two constructors load the markup, then read the App configuration through
 * Application.Current to decide whether Button4 is shown. The second constructor also stores a
 * TitleBar, which the first leaves null.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for TabButtonBarGlobal.xaml
    /// </summary>
    public partial class TabButtonBarGlobal : Window
    {
        TitleBar theWndTitleBar = null;         //To call the minimize and closing of the parent window
        public TabButtonBarGlobal()
        {
            InitializeComponent();
            if (((App)Application.Current).Configuration.EnableSwitchToApp)
            {
                // Button4 becomes visible only when switching is enabled and either a process name
                // or a window title is set; with both empty it keeps its initial visibility. A
                // null value is not equal to "" and so counts as set.
                if (((App)Application.Current).Configuration.SwitchAppProcName != "" ||
                    ((App)Application.Current).Configuration.SwitchAppWindowTitle != "")
                    Button4.Visibility = Visibility.Visible;
            }
        }

        public TabButtonBarGlobal(TitleBar aWndTitleBar)
        {
            InitializeComponent();
            theWndTitleBar = aWndTitleBar;
            if (((App)Application.Current).Configuration.EnableSwitchToApp)
            {
                if (((App)Application.Current).Configuration.SwitchAppProcName !="" ||
                    ((App)Application.Current).Configuration.SwitchAppWindowTitle != "")
                    Button4.Visibility = Visibility.Visible;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
