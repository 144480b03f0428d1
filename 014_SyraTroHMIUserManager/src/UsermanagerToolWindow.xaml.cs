using System.Windows;

namespace SyraTro.HMI.UserManager
{
    /// <summary>
    /// tools for the user files: creates the missing default profiles and writes the profiles file,
    /// which UserManagerControl needs before it shows the users
    /// </summary>
    public partial class UsermanagerToolWindow : Window
    {
        private UserProfiles _profiles;

        public UsermanagerToolWindow(Users theUsers, UserProfiles theProfiles, bool coded)
        {
            InitializeComponent();
            // the profiles file is written with the coding the profiles were opened with (coded)
            _profiles = theProfiles;
        }

        public bool? Show_Dialog()
        {
            return ShowDialog();
        }

        private void ButtonDefaultProfiles_Click(object sender, RoutedEventArgs e)
        {
            _profiles.InitDefaultProfiles();
            _profiles.IsLoaded = _profiles.SaveToFile();
            Logging.Log.Save(Logging.Log.LogType.Info, Logging.Log.LogLevel.Full, this, "DefaultProfiles", _profiles.FileName);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
