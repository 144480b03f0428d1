using System.Windows;
using System.Windows.Controls;

namespace SyraTro.HMI.UserManager
{
    /// <summary>
    /// Interaction logic for UserProfilesWindow.xaml
    /// </summary>
    public partial class UserProfilesWindow : Window
    {
        public UserProfilesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// set the list of available profile and current profile 
        /// to be shown and selected
        /// </summary>
        /// <param name="theProfiles"></param>
        /// <param name="theUserprofile"></param>
        public void SetProfile(UserProfiles theProfiles, UserProfile theUserprofile)
        {
            myUserProfiles = theProfiles;
            CurrentUserProfile = theUserprofile;
            // Until the user picks another row, the current profile's name is the answer.
            _SelectedProfile = CurrentUserProfile.Name;
        }

        private UserProfiles myUserProfiles;
        private UserProfile CurrentUserProfile;
        private string _SelectedProfile;
        /// <summary>
        /// return the selected profile
        /// </summary>
        /// <returns></returns>
        public string SelectedProfile()
        {
            return _SelectedProfile;
        }
        /// <summary>
        /// on loading the windows init datagrid with list of profiles
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid1_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds the live collection, so profiles added to it later show up in the grid.
            DataGrid1.ItemsSource = myUserProfiles;
        }

        /// <summary>
        /// capture the change of selectaion and override it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is tracked by name only; a cleared selection keeps the last chosen name.
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] != null)
                {
                    // Rows that are not a UserProfile give null here and would throw on the next
                    // line.
                    UserProfile aProifle = e.AddedItems[0] as UserProfile;
                    _SelectedProfile = aProifle.Name;
                }
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel restores the name given to SetProfile, so SelectedProfile then reports no
            // change.
            _SelectedProfile = CurrentUserProfile.Name;
            this.Close();

        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // OK keeps whatever name the grid last selected.
            this.Close();
        }
    }
}
