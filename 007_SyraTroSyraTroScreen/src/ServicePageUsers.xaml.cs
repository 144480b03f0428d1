/*
 * Hosts a user-management control and, once the window has loaded, passes it the application's
 * configuration directory, user, archive and profile files, and the remaining user settings.
 */
using System.Windows;

namespace SyraTro.SyraTroScreen
{
    public partial class ServicePageUsers : Window
    {
        public ServicePageUsers()
        {
            InitializeComponent();

            SettingsChanged = false;
        }

        public bool SettingsChanged { get; set; }

        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            this.Init();
            SettingsChanged = false;
        }

        public void Init()
        {
            try
            {
                // The empty catch swallows any failure, so a control that fails to initialise
                // shows no message and nothing is logged.
                UserManagerControl1.Init(((App)Application.Current).Configuration.ConfigDirectory, ((App)Application.Current).Configuration.UserConfigFile, ((App)Application.Current).Configuration.UserArchiveFile, ((App)Application.Current).Configuration.UserProfilesFile, ((App)Application.Current).Configuration.UserFiles_CodingOn, ((App)Application.Current).Configuration.LoggedUser, ((App)Application.Current).Configuration.UseTouchpad);
            }
            catch { }
        }

        public void SaveSettings()
        {
            SettingsChanged = false;
        }
    }
}
