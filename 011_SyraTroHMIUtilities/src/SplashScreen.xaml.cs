/*
 * Shows one shared splash window, created once when the type loads, with a version label and a
 * status line. Loading sets the status text and makes the dispatcher repaint it before returning.
 */
using System.Windows;
using System.Windows.Threading;

namespace SyraTro.HMI.Utilities
{
    public partial class SplashScreen : Window
    {
        private delegate void RefreshDelegate();
        private static SplashScreen splash = new SplashScreen();

        public SplashScreen()
        {
            InitializeComponent();
        }

        static void Refresh(DependencyObject obj)
        {
            Dispatcher dispatcher = obj.Dispatcher;
            // Invoke blocks until this empty delegate runs at Render priority, so queued layout
            // and render work for the new label text is processed first.
            dispatcher.Invoke(DispatcherPriority.Render, new RefreshDelegate(delegate { return; }));
        }

        public static void BeginDisplay(string version)
        {
            splash.LabelVersion.Content = version;
            splash.Show();
        }

        public static void EndDisplay()
        {
            splash.Close();
        }

        public static void Loading(string test)
        {
            splash.LabelStatus.Content = test;
            Refresh(splash.LabelStatus);
        }
    }
}
