using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.IO;

using System.Drawing;
using System.Drawing.Imaging;

namespace SyraTro.HMI.Utilities
{
    /// <summary>
    /// Interaction logic for TouchMessageBox.xaml
    /// </summary>
    public partial class TouchMessageBox : Window
    {
        /// <summary>
        /// Single shared window created by the static constructor; Show sets it to null after
        /// closing and recreates it on the next call.
        /// </summary>
        public static TouchMessageBox Instance { get; private set; }
        private static bool _button1Clicked;
        private static bool _button2Clicked;
        private static bool _button3Clicked;

        private static MessageBoxButton _messageBoxButton;
        private static System.Windows.MessageBoxImage _messageBoxImage;

        public TouchMessageBox()
        {
            InitializeComponent();
            _button1Clicked = false;
        }

        static TouchMessageBox()
        {
            Instance = new TouchMessageBox();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Grows the window to fit the wrapped message. For example, a 60 px message gives 60 +
            // 164 = 224 px, which covers the checkbox row, the 60 px buttons and the margins.
            // MinHeight 200 sets the lower bound.
            Instance.Height = Instance.TextBlockMessage.ActualHeight + 164;
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            _button1Clicked = true;
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            _button2Clicked = true;
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            _button3Clicked = true;
        }

        /// <summary>
        /// Shorter forms of Show: an OK box without icon, and boxes without or with a preset check box.
        /// Each hands on to the full form below.
        /// </summary>
        public static TouchMessageBoxResult Show(string message, string caption)
        {
            return Show(message, caption, MessageBoxButton.OK, MessageBoxImage.None, false, false, "");
        }

        public static TouchMessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return Show(message, caption, buttons, image, false, false, "");
        }

        public static TouchMessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image, bool isCheckBoxVisible)
        {
            return Show(message, caption, buttons, image, isCheckBoxVisible, false, "");
        }

        public static TouchMessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image, bool isCheckBoxVisible, bool isCheckBoxChecked)
        {
            return Show(message, caption, buttons, image, isCheckBoxVisible, isCheckBoxChecked, "");
        }

        /// <summary>
        /// Show the TouchMessageBox, which is a Modal window that closes when one of the buttons have been pressed.
        /// The TouchMessageBox has a minimum height and width, but is sized like a regular WPF screen (not a regular WPF MessageBox)
        /// </summary>
        /// <param name="message">Message to display on the screen</param>
        /// <param name="caption">The caption to be displayed in the window</param>
        /// <param name="buttons">The type of buttons to use on the TouchMessageBox screen</param>
        /// <param name="image">The type of icon to display for the message box</param>
        /// <param name="isCheckBoxVisible">Flag to indicate whether the checkbox is visible</param>
        /// <param name="isCheckBoxChecked">Flag to indicate whether the checkbox is default checked</param>
        /// <param name="checkBoxContent">The text to display next to the checkbox on the screen</param>
        /// <returns>TouchMessageBoxResult</returns>
        public static TouchMessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image, bool isCheckBoxVisible, bool isCheckBoxChecked, string checkBoxContent)
        {
            if (Instance == null)
                Instance = new TouchMessageBox();

            // The click flags are static and carry over from the previous dialog, so they must be
            // cleared before the buttons are rebuilt.
            _button1Clicked = false;
            _button2Clicked = false;
            _button3Clicked = false;

            _messageBoxButton = buttons;
            _messageBoxImage = image;
            TouchMessageBoxResult returnResult = new TouchMessageBoxResult();

            switch (_messageBoxButton)
            {
                // Every button has IsCancel set, so any button click closes the modal dialog.
                // Escape also closes it through IsCancel, without setting any flag.
                case MessageBoxButton.OK:
                    Instance.Button1.Visibility = System.Windows.Visibility.Visible;
                    Instance.Button1.Content = Instance.FindResource("OK").ToString();
                    Instance.Button2.Visibility = System.Windows.Visibility.Collapsed;
                    Instance.Button3.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                // Button1 is always the leftmost visible button, and the result mapping further
                // down depends on this order: Cancel first, then OK.
                case MessageBoxButton.OKCancel:
                    Instance.Button1.Visibility = System.Windows.Visibility.Visible;
                    Instance.Button1.Content = Instance.FindResource("CANCEL").ToString();
                    Instance.Button2.Visibility = System.Windows.Visibility.Visible;
                    Instance.Button2.Content = Instance.FindResource("OK").ToString();
                    Instance.Button3.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    Instance.Button1.Visibility = System.Windows.Visibility.Visible;
                    Instance.Button1.Content = Instance.FindResource("YES").ToString();
                    Instance.Button2.Visibility = System.Windows.Visibility.Visible;
                    Instance.Button2.Content = Instance.FindResource("NO").ToString();
                    Instance.Button3.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                // Here Button1 is Cancel, Button2 is Yes and Button3 is No. The result switch
                // below must follow the same layout.
                case MessageBoxButton.YesNoCancel:
                    Instance.Button1.Visibility = System.Windows.Visibility.Visible;
                    Instance.Button1.Content = Instance.FindResource("CANCEL").ToString();
                    Instance.Button2.Visibility = System.Windows.Visibility.Visible;
                    Instance.Button2.Content = Instance.FindResource("YES").ToString();
                    Instance.Button3.Visibility = System.Windows.Visibility.Visible;
                    Instance.Button3.Content = Instance.FindResource("NO").ToString();
                    break;
                default:
                    break;
            }

            if (isCheckBoxVisible)
            {
                Instance.CheckBox1.Visibility = System.Windows.Visibility.Visible;
                Instance.CheckBox1.IsChecked = isCheckBoxChecked;
                Instance.CheckBox1.Content = checkBoxContent;
            }
            else
            {
                Instance.CheckBox1.Visibility = System.Windows.Visibility.Collapsed;
            }

            Bitmap bmp = null;

            // Hand maps to the same enum value as Error, and Asterisk to the same value as
            // Information, so only the first matching branch of each pair runs.
            if (image == MessageBoxImage.Asterisk)
            {
                bmp = System.Drawing.Bitmap.FromHicon(System.Drawing.SystemIcons.Asterisk.Handle);
            }
            else if (image == MessageBoxImage.Error)
            {
                bmp = System.Drawing.Bitmap.FromHicon(System.Drawing.SystemIcons.Error.Handle);
            }
            else if (image == MessageBoxImage.Exclamation)
            {
                bmp = System.Drawing.Bitmap.FromHicon(System.Drawing.SystemIcons.Exclamation.Handle);
            }
            else if (image == MessageBoxImage.Hand)
            {
                bmp = System.Drawing.Bitmap.FromHicon(System.Drawing.SystemIcons.Hand.Handle);
            }
            else if (image == MessageBoxImage.Information)
            {
                bmp = System.Drawing.Bitmap.FromHicon(System.Drawing.SystemIcons.Information.Handle);
            }
            else if (image == MessageBoxImage.Question)
            {
                bmp = System.Drawing.Bitmap.FromHicon(System.Drawing.SystemIcons.Question.Handle);
            }
            else if (image == MessageBoxImage.Warning)
            {
                bmp = System.Drawing.Bitmap.FromHicon(System.Drawing.SystemIcons.Warning.Handle);
            }

            if (bmp != null)
            {

                var ms = new MemoryStream();
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinds the stream after the PNG is written, so BitmapImage reads the image from
                // its start.
                ms.Position = 0;
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = ms;
                bi.EndInit();
                Instance.ImageIcon.Source = bi;
            }
            else
            {
                Instance.ImageIcon.Source = null;
            }

            Instance.TextBlockMessage.Text = message;
            Instance.Title = caption;

            // Blocks here until the window closes. Closing by the title bar or Escape sets no
            // button flag directly; Window_Closing then counts it as Button1 (Button2 for YesNo).
            Instance.ShowDialog();

            // Wait for one of the buttons to be pressed
            while (!_button1Clicked)
            {
                if (_button2Clicked || _button3Clicked)
                    break;
                else
                    DoEventsMimic.DoEvents();
            }

            // When the checkbox is hidden, the result is always false, whatever state was left
            // over from an earlier call.
            returnResult.IsChecked = (bool)Instance.CheckBox1.IsChecked && isCheckBoxVisible;
            Instance.Close();
            // The window cannot be shown again after Close, so the instance is dropped here and a
            // fresh one is built on the next Show.
            Instance = null;

            switch (_messageBoxButton)
            {
                case MessageBoxButton.OK:
                    // OK has a single button, so any close of the window, including one without a
                    // click, gives OK.
                    if (_button1Clicked)
                        returnResult.MessageBoxResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    if (_button1Clicked)
                        returnResult.MessageBoxResult = MessageBoxResult.Cancel;
                    else if (_button2Clicked)
                        returnResult.MessageBoxResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.YesNo:
                    if (_button1Clicked)
                        returnResult.MessageBoxResult = MessageBoxResult.Yes;
                    else if (_button2Clicked)
                        returnResult.MessageBoxResult = MessageBoxResult.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    if (_button1Clicked)
                        returnResult.MessageBoxResult = MessageBoxResult.Cancel;
                    else if (_button2Clicked)
                        returnResult.MessageBoxResult = MessageBoxResult.Yes;
                    else if (_button3Clicked)
                        returnResult.MessageBoxResult = MessageBoxResult.No;
                    break;
                // For button sets not handled above, the buttons keep their previous layout and
                // the result is None.
                default:
                    returnResult.MessageBoxResult = MessageBoxResult.None;
                    break;
            }

            return returnResult;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A close without any button click is counted as Button1, or as Button2 for YesNo.
            // Depending on the button set, that means OK, Cancel or No.
            if (!(_button1Clicked || _button2Clicked || _button3Clicked))
            {
                if (_messageBoxButton == MessageBoxButton.YesNo)
                    _button2Clicked = true;
                else
                    _button1Clicked = true;
            }
        }
    }
}
