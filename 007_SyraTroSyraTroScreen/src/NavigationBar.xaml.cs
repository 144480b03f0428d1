    /*
     * Window holding a single label that shows the current navigation path. Path reads and writes
     * that label's content as text, and IsBarVisible shows or hides only the label, leaving the
     * window itself as it is.
     */
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    
    namespace SyraTro.SyraTroScreen
    {
        /// <summary>
        /// Interaction logic for NavigationBar.xaml
        /// </summary>
        public partial class NavigationBar : Window
        {
            //-----------------------------------------------------------------------------
            // Constructor
            //-----------------------------------------------------------------------------
            public NavigationBar()
            {                
                InitializeComponent();
            }

            //-----------------------------------------------------------------------------
            // Public Properties
            //-----------------------------------------------------------------------------
            public string Path
            {
                get
                {
                    // Content is turned back into text with ToString, so a string set through Path
                    // comes back unchanged. If Content is null, for example after Path was set to
                    // null, this call throws NullReferenceException.
                    return LabelNavigationPath.Content.ToString();
                }
                set
                {
                    LabelNavigationPath.Content = value;
                }
            }

            public Visibility IsBarVisible
            {
                get
                {
                    return LabelNavigationPath.Visibility;
                }
                set
                {
                    LabelNavigationPath.Visibility = value; 
                }
            }

            private void RootGrid_Loaded(object sender, RoutedEventArgs e)
            {

            }
        }
    }
