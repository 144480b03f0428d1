using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic controlling the login process.
    /// </summary>
    public partial class LoginWindow : Window
    {
        private HMI.UserManager.Users _myUsers;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();
            // Gives Window_Loaded an operator whose Name it can read when no current user is
            // passed.
            SelectedOperator = new HMI.UserManager.User();
        }

        /// <summary>
        /// Constructor used for a change as operator during production.
        /// </summary>
        /// <param name="CurrentUser">Currently logged operator.</param>
        public LoginWindow(HMI.UserManager.User CurrentUser):this()
        {
            // The chained constructor has already run InitializeComponent, so this only replaces
            // the default operator.
            SelectedOperator = CurrentUser;
        }

        /// <summary>
        /// Gets or sets the selected or active operator.
        /// </summary>
        public HMI.UserManager.User SelectedOperator { get; set; }

        /// <summary>
        /// Event handling the loading of the login window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool Loaded;

            _myUsers = new HMI.UserManager.Users(System.IO.Path.Combine(((App)App.Current).Configuration.ConfigDirectory, 
                                ((App)App.Current).Configuration.UserConfigFile),
                                System.IO.Path.Combine(((App)App.Current).Configuration.ConfigDirectory, ((App)App.Current).Configuration.UserArchiveFile),
                                ((App)App.Current).Configuration.UserFiles_CodingOn);

            // If loading fails the grid stays empty, but the default user lookup below still runs.
            Loaded = _myUsers.LoadFromDisc();
            if (Loaded)
            {
                UsersGrid.ItemsSource = _myUsers;
            }

            TextboxPwd.Background = System.Windows.Media.Brushes.White;
            TextboxPwd.Password = "";
            TextboxPwd.IsEnabled = false;
            ButtonOK.IsEnabled = false;

            // When a default user exists and no operator was handed in, login is skipped and the
            // window closes with the default user. The rest of this method still runs after Close.
            HMI.UserManager.User DefaultUser = _myUsers.GetDefaultUser();
            if (DefaultUser.Name.Length > 0)
            {
                // Only a fresh login takes the default user. A change of operator during
                // production always shows the list.
                if (SelectedOperator.Name.Length == 0)
                {
                    _myUsers.CurrendUser = DefaultUser;
                    TextboxPwd.Password = DefaultUser.PassWord;
                    SelectedOperator = DefaultUser;
                    Close();
                }
            }

            // Preselects the current operator. The resulting SelectionChanged enables the password
            // box and the OK button.
            UsersGrid.SelectedIndex = _myUsers.GetSelectedIndex(SelectedOperator.Name);
        }

        /// <summary>
        /// Event handling the selection of a user from the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UsersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TextboxPwd.Background = System.Windows.Media.Brushes.White;
            TextboxPwd.Password = "";

            // A cleared selection or a null item leaves password entry and OK disabled.
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] != null)
                {
                    _myUsers.CurrendUser = e.AddedItems[0] as SyraTro.HMI.UserManager.User;
                    TextboxPwd.IsEnabled = true;
                    ButtonOK.IsEnabled = true;
                    TextboxPwd.Focus();
                    return;
                }
            }

            TextboxPwd.IsEnabled = false;
            ButtonOK.IsEnabled = false;
        }

        /// <summary>
        /// Event handling  the closing of the window. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is never cancelled, so the outcome rests only on SelectedOperator.
            e.Cancel = false;
        }

        /// <summary>
        /// Event handling the click on the OK button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (UsersGrid.SelectedItem != null)
            {
                // The exact type is compared, so an item of a type derived from User is not
                // accepted.
                if (UsersGrid.SelectedItem.GetType() == typeof(SyraTro.HMI.UserManager.User))
                {
                    HMI.UserManager.User SelectedUser = (HMI.UserManager.User)UsersGrid.SelectedItem;
                    // An empty entry is always rejected, even for a user whose stored password is
                    // empty.
                    if (TextboxPwd.Password != string.Empty)
                    {
                        if (TextboxPwd.Password == SelectedUser.PassWord)
                        {
                            TextboxPwd.Background = System.Windows.Media.Brushes.White;
                            SelectedOperator = SelectedUser;
                            Close();
                            return;
                        }
                    }

                    // A wrong or empty password marks the box red and clears SelectedOperator. The
                    // window stays open for another try, and the caller reads null if it is then
                    // closed.
                    TextboxPwd.Background = System.Windows.Media.Brushes.Red;
                    SelectedOperator = null;
                }
            }
        }

        /// <summary>
        /// Event handling the mouse click on the password textbox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextboxPwd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A button-up promoted from a touch is left to the touch handler below, which has
            // opened the keyboard already; WPF promotes it even when the touch event is handled.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App)App.Current).Configuration.UseTouchpad)
            {
                HMI.Utilities.TouchKeyboard Keyboard = new HMI.Utilities.TouchKeyboard(HMI.Utilities.InputMode.Numerical, "");
                Keyboard.Show();
                TextboxPwd.Background = System.Windows.Media.Brushes.White;
                // The keyboard's text replaces the whole password rather than appending to it.
                TextboxPwd.Password = Keyboard.Text;
            }
        }

        /// <summary>
        /// Event handling the touching of the password textbox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextboxPwd_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App)App.Current).Configuration.UseTouchpad)
            {
                HMI.Utilities.TouchKeyboard Keyboard = new HMI.Utilities.TouchKeyboard(HMI.Utilities.InputMode.Numerical, "");
                Keyboard.Show();
                TextboxPwd.Background = System.Windows.Media.Brushes.White;
                TextboxPwd.Password = Keyboard.Text;
            }
        }

        /// <summary>
        /// Event handling the change of the password.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextboxPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any edit clears the red mark left by a failed attempt.
            TextboxPwd.Background = System.Windows.Media.Brushes.White;
        }
    }
}
