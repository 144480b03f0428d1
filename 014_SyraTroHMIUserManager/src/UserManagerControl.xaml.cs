using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyraTro.HMI.Utilities;


namespace SyraTro.HMI.UserManager
{
    /// <summary>
    /// Interaktionslogik für UserManagerControl.xaml
    /// </summary>
    public partial class UserManagerControl : UserControl
    {

        public UserProfiles MyUserProfiles;
        public Users MyUsers;

        private bool _isNewUser;
        private bool _coding_on;
        private bool _useTouch;
        private User _myCurrentUser;

        public UserManagerControl()
        {InitializeComponent();}

        public void Init(string theConfigFileFolder, string theUserConfigFile, string theUserArchiveFile, string theUserProfilesFile, bool theUserFiles_CodingOn, User theCurrentUser, bool useTouch)
        {
            _useTouch = useTouch;

            if (theUserConfigFile.Length==0)
            {theUserConfigFile = "Users.xml";}
            if (theUserProfilesFile.Length==0)
            {theUserProfilesFile = "UserProfiles.xml";} 
            if (theUserArchiveFile.Length==0)
            {theUserArchiveFile = "UsersArchiv.xml";} 

            MyUserProfiles = new UserProfiles(Path.Combine(theConfigFileFolder, theUserProfilesFile), theUserFiles_CodingOn);
            MyUsers = new Users(Path.Combine(theConfigFileFolder, theUserConfigFile), Path.Combine(theConfigFileFolder, theUserArchiveFile), theUserFiles_CodingOn, MyUserProfiles);
            _coding_on = theUserFiles_CodingOn;

            MyUserProfiles.LoadFromFile();

            if (MyUserProfiles.IsLoaded)
            {

                _myCurrentUser = theCurrentUser;

#if U_ADMIN
                InitHMI(true);
#else
                InitHMI(false);
#endif
            }                                
        }

        private void UserManagerControl_Loaded(object sender, RoutedEventArgs e)
        { }

        /// <summary>
        /// shows MyUsers.ModifiedUser (the logged user at first) in the grids and text boxes;
        /// false reloads the users from disc first (dropping unsaved changes), true keeps the list
        /// and lets the name be edited
        /// </summary>
        private void InitHMI(bool editName)
        {
            if (!editName || MyUsers.Count == 0)
            {
                string name = MyUsers.ModifiedUser != null ? MyUsers.ModifiedUser.Name : (_myCurrentUser != null ? _myCurrentUser.Name : "");
                MyUsers.LoadFromDisc();
                MyUsers.CurrendUser = MyUsers.Find(_myCurrentUser != null ? _myCurrentUser.Name : "");
                MyUsers.ModifiedUser = MyUsers.Find(name);
                if (MyUsers.ModifiedUser.Name.Length == 0)
                {
                    MyUsers.ModifiedUser = MyUsers[0];
                }
                _isNewUser = false;
            }

            User user = MyUsers.ModifiedUser;
            UsersGrid.ItemsSource = MyUsers;
            UsersGrid.SelectedItem = user;
            ProfileGrid.ItemsSource = user.Profile;
            TextBoxName.Text = user.Name;
            PWBox.Password = user.PassWord;
            PWBoxConfirm.Password = user.ConfirmPassword;
            AutoCheckBox.IsChecked = user.AutoLogin;

            TextBoxName.IsEnabled = editName;
            UsersGrid.IsEnabled = !user.isModified;
            ButtonNewUser.IsEnabled = !_isNewUser;
            ButtonDeleteUser.IsEnabled = !_isNewUser;
            ButtonUserProfil.IsEnabled = MyUserProfiles.IsLoaded;
            PWBox.IsEnabled = PWBoxConfirm.IsEnabled = AutoCheckBox.IsEnabled = ProfileGrid.IsEnabled = true;
            OK_Button.IsEnabled = CancelButton.IsEnabled = true;
        }

        private void ButtonNewUser_Click(object sender, RoutedEventArgs e)
        {
            MyUsers.InitNewUser("", "", "empty");
            _isNewUser = true;
            InitHMI(true);
        }

        private void ButtonDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            if (TouchMessageBox.Show(FindResource("UserDelete").ToString() + " " + MyUsers.ModifiedUser.Name, FindResource("UserManagement").ToString(), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question, false, false, "").MessageBoxResult == System.Windows.MessageBoxResult.OK)
            {
                MyUsers.ModifiedUser.isModified = false;
                MyUsers.ModifiedUser.SaveToArchiv("UserDeleted", MyUsers.ArchivName, _coding_on);

                Logging.Log.Save(Logging.Log.LogType.Info, Logging.Log.LogLevel.Full, this, "UserDeleted", MyUsers.ModifiedUser.Name);

                MyUsers.DeleteUser(MyUsers.ModifiedUser);

                MyUsers.SaveToDisc(_coding_on);
            }
            InitHMI(false);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {

            if (_isNewUser)
            {
                if (!MyUsers.CheckNewUserOK())
                {
                    if (TouchMessageBox.Show(FindResource("UserNewUserDublicateConfirm").ToString(), FindResource("UserManagement").ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question, false, false, "").MessageBoxResult == MessageBoxResult.OK)
                        { MyUsers.DeleteUser(MyUsers.ModifiedUser); }
                    else
                        { return; }
                }
            }

            switch (MyUsers.ModifiedUser.ConfirmPassWd())
            {
                case 0:
                    if (_isNewUser)
                    {
                        MyUsers.ModifiedUser.SaveToArchiv("UserCreated", MyUsers.ArchivName, _coding_on);
                        Logging.Log.Save(Logging.Log.LogType.Info, Logging.Log.LogLevel.Full, this, "UserCreated", "UserUser" + MyUsers.ModifiedUser.Name);
                    }
                    else
                    {
                        MyUsers.ModifiedUser.SaveToArchiv("UserChange", MyUsers.ArchivName, _coding_on);
                        Logging.Log.Save(Logging.Log.LogType.Info, Logging.Log.LogLevel.Full, this, "UserCreated", "UserUser" + MyUsers.ModifiedUser.Name);
                    }
                    

                    MyUsers.SaveToDisc(_coding_on);

                    _isNewUser = false;
                    #if U_ADMIN
                        InitHMI(true);
                    #else
                        InitHMI(false);
                    #endif
                    break;
                case 1:
                    TouchMessageBox.Show(FindResource("UserIDMissing").ToString(), FindResource("UserInvalidInput").ToString(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, false, false, "");
                    break;
                case 2:
                    TouchMessageBox.Show(FindResource("UserIDTaken").ToString(), FindResource("UserInvalidInput").ToString(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, false, false, "");
                    break;
                case 3:
                    TouchMessageBox.Show(FindResource("UserPasswordMismatch").ToString(), FindResource("UserInvalidInput").ToString(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, false, false, "");
                    break;
                default:
                    break;
            }
        }

        private void UsersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 )
            {
                if (e.AddedItems[0] != null)
                {
                    User olduser = MyUsers.ModifiedUser;

                    MyUsers.ModifiedUser = e.AddedItems[0] as User;

                    if (MyUsers.ModifiedUser.Name != olduser.Name)
                    {
                        InitHMI(false);
                    }
                }                
            }
        }

        private void TextBoxName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MyUsers.ModifiedUser.Name != TextBoxName.Text)
            {
                MyUsers.ModifiedUser.Name = TextBoxName.Text;
                UsersGrid.IsEnabled = !MyUsers.ModifiedUser.isModified;

            }
        }

        private void PWBox_PasswordChanged(object sender, RoutedEventArgs e)
        {            
            if (MyUsers.ModifiedUser.PassWord != PWBox.Password)
            {
                MyUsers.ModifiedUser.PassWord = PWBox.Password;
                UsersGrid.IsEnabled = !MyUsers.ModifiedUser.isModified;

            }
        }

        private void PWBoxConfirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (MyUsers.ModifiedUser.ConfirmPassword != PWBoxConfirm.Password)
            {
                MyUsers.ModifiedUser.ConfirmPassword = PWBoxConfirm.Password;
                UsersGrid.IsEnabled = !MyUsers.ModifiedUser.isModified;

            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            InitHMI(false);
        }

        private void ButtonUserProfile_Click(object sender, RoutedEventArgs e)
        {
            if (MyUserProfiles.IsLoaded)
            {
                UserProfilesWindow pw = new UserProfilesWindow();

                pw.SetProfile(MyUserProfiles, MyUsers.ModifiedUser.Profile);
                pw.ShowDialog();

                string s = pw.SelectedProfile();

                UserProfile profil = MyUserProfiles.Find(s);

                MyUsers.ModifiedUser.SetProfile(profil);
                ProfileGrid.ItemsSource = MyUsers.ModifiedUser.Profile;
            }
        }

        private void Toolbutton_Click(object sender, RoutedEventArgs e)
        {
            UsermanagerToolWindow tw = new UsermanagerToolWindow(MyUsers, MyUserProfiles ,_coding_on);
            tw.Show_Dialog();
        }

        private void AutoCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            MyUsers.ModifiedUser.AutoLogin = (bool)AutoCheckBox.IsChecked;
        }

        private void TextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (_useTouch == true)
            {
                if (sender != null)
                {
                    if (sender.GetType() == typeof(TextBox))
                    {
                        TextBox tb = (TextBox)sender;
                        TouchKeyboard tk = new TouchKeyboard(SyraTro.HMI.Utilities.InputMode.Text, tb.Text);
                        tk.Show();
                        tb.Text = tk.Text;
                    }
                }
            }
        }

        private void TextBox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (_useTouch == true)
            {
                if (sender != null)
                {
                    if (sender.GetType() == typeof(TextBox))
                    {
                        TextBox tb = (TextBox)sender;
                        TouchKeyboard tk = new TouchKeyboard(SyraTro.HMI.Utilities.InputMode.Text, tb.Text);
                        tk.Show();
                        tb.Text = tk.Text;
                    }
                }
            }
        }

        private void PasswordBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (_useTouch == true)
            {
                if (sender != null)
                {
                    if (sender.GetType() == typeof(PasswordBox))
                    {
                        PasswordBox pb = (PasswordBox)sender;
                        TouchKeyboard tk = new TouchKeyboard(SyraTro.HMI.Utilities.InputMode.Password, pb.Password);
                        tk.Show();
                        pb.Password = tk.Text;
                    }
                }
            }
        }

        private void PasswordBox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (_useTouch == true)
            {
                if (sender != null)
                {
                    if (sender.GetType() == typeof(PasswordBox))
                    {
                        PasswordBox pb = (PasswordBox)sender;
                        TouchKeyboard tk = new TouchKeyboard(SyraTro.HMI.Utilities.InputMode.Password, pb.Password);
                        tk.Show();
                        pb.Password = tk.Text;
                    }
                }
            }
        }
    }
}
