/*
 * Provides an on-screen keyboard window that edits a string in PasswordTextBox through insert,
 * remove and caret-move calls instead of a physical keyboard. The initial value is held in _text
 * until Window_Loaded clears the box, inserts that value and puts the caret at its end. The
 * KeyboardType resource chosen at load decides which of five extra keys are shown. Each key press
 * inserts one of the three labels drawn on the key, picked by which modifier toggles are checked,
 * at the current caret. Every editing handler then returns focus to the text box, and the Text
 * property reads the result back.
 */
namespace SyraTro.HMI.Utilities
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// 英数字入力用ソフトウェアキーボード画面
    /// </summary>
    public partial class AlphanumericKeyboard : Window
    {
        /// <summary>
        /// 入力内容取得用
        /// </summary>
        private string _text;
        
        /// <summary>
        /// デフォルト クラスコンストラクタ
        /// </summary>
        public AlphanumericKeyboard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// クラスコンストラクタ
        /// </summary>
        /// <param name="isPassword">パスワード表示モード</param>
        /// <param name="text">初期値</param>
        public AlphanumericKeyboard(bool isPassword, string text)
        {
            this.InitializeComponent();

            // Applied before the window is shown, so the mask mode is in place before
            // Window_Loaded inserts the initial value.
            this.PasswordTextBox.IsPassword = isPassword;
            // Window_Loaded clears the box and inserts this value; the Text setter keeps it
            // current, so anything assigned through Text before the window loads is kept.
            this._text = text;
        }

        /// <summary>
        /// パスワード表示モード取得/設定処理
        /// </summary>
        public bool IsPassword
        {
            get
            {
                return this.PasswordTextBox.IsPassword;
            }

            set
            {
                this.PasswordTextBox.IsPassword = value;
            }
        }

        /// <summary>
        /// 入力内容取得/設定処理
        /// </summary>
        public string Text
        {
            get
            {
                // Reads InternalText, the same content that the insert and remove calls in this
                // class change.
                return this.PasswordTextBox.InternalText;
            }

            set
            {
                // Clears first so the new value replaces the content rather than being inserted in
                // front of it.
                this.PasswordTextBox.InternalText = string.Empty;
                this.PasswordTextBox.InsertText(value, 0);
                this._text = value;
            }
        }

        /// <summary>
        /// 初期処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // FindResource searches the window's resource chain and then application resources, so
            // the keyboard type can be set from outside this window; the string value picks one of
            // the layouts below.
            string keyboardType = this.FindResource("KeyboardType").ToString();

            switch (keyboardType)
            {
                case "AlphanumericLowerKeyboard":
                    {
                        // Collapsed removes these five keys from layout so the remaining keys can
                        // take their space, unlike Hidden in the numeric cases, which keeps the
                        // gaps.
                        this.Button1_13.Visibility = Visibility.Collapsed;
                        this.Button2_14.Visibility = Visibility.Collapsed;
                        this.Button3_13.Visibility = Visibility.Collapsed;
                        this.Button4_12.Visibility = Visibility.Collapsed;
                        this.Button4_13.Visibility = Visibility.Collapsed;
                        break;
                    }

                case "AlphanumericUpperKeyboard":
                    {
                        // The upper-case and symbol layouts both show all five keys.
                        this.Button1_13.Visibility = Visibility.Visible;
                        this.Button2_14.Visibility = Visibility.Visible;
                        this.Button3_13.Visibility = Visibility.Visible;
                        this.Button4_12.Visibility = Visibility.Visible;
                        this.Button4_13.Visibility = Visibility.Visible;
                        break;
                    }

                case "AlphanumericSymbolKeyboard":
                    {
                        this.Button1_13.Visibility = Visibility.Visible;
                        this.Button2_14.Visibility = Visibility.Visible;
                        this.Button3_13.Visibility = Visibility.Visible;
                        this.Button4_12.Visibility = Visibility.Visible;
                        this.Button4_13.Visibility = Visibility.Visible;
                        break;
                    }

                case "NumericKeyboard":
                    {
                        // Hidden keeps each key's slot in the layout while making it invisible and
                        // unclickable.
                        this.Button1_13.Visibility = Visibility.Hidden;
                        this.Button2_14.Visibility = Visibility.Hidden;
                        this.Button3_13.Visibility = Visibility.Hidden;
                        this.Button4_12.Visibility = Visibility.Hidden;
                        this.Button4_13.Visibility = Visibility.Hidden;
                        break;
                    }

                case "TenKey":
                    {
                        this.Button1_13.Visibility = Visibility.Hidden;
                        this.Button2_14.Visibility = Visibility.Hidden;
                        this.Button3_13.Visibility = Visibility.Hidden;
                        this.Button4_12.Visibility = Visibility.Hidden;
                        this.Button4_13.Visibility = Visibility.Hidden;
                        break;
                    }

                default:
                    {
                        // Any unlisted keyboard type hides only Button2_14 and shows three others;
                        // Button1_13 keeps whatever visibility the XAML gave it.
                        this.Button2_14.Visibility = Visibility.Hidden;
                        this.Button3_13.Visibility = Visibility.Visible;
                        this.Button4_12.Visibility = Visibility.Visible;
                        this.Button4_13.Visibility = Visibility.Visible;
                        break;
                    }
            }

            // Resetting from _text here makes the loaded window start with the constructor value
            // or the last value assigned through Text.
            this.PasswordTextBox.InternalText = string.Empty;
            this.PasswordTextBox.InsertText(this._text, 0);
            this.PasswordTextBox.Focus();
            // A zero-length selection at the end places the caret after the initial text, so
            // typing appends. For example, with "abc" the caret goes to index 3.
            this.PasswordTextBox.Select(this.PasswordTextBox.Text.Length, 0);
        }

        /// <summary>
        /// 通常ボタン クリック時にキーコード名貼り付け処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Button button = (Button)sender;
            // Each character key is expected to hold a Canvas whose three children are Labels:
            // index 0 is the top label, 1 the main label and 2 the bottom label.
            Canvas canvas = (Canvas)button.Content;

            try
            {
                if (canvas.Children.Count == 3)
                {
                    Label labelTop = (Label)canvas.Children[0];
                    Label labelMain = (Label)canvas.Children[1];
                    Label labelBottom = (Label)canvas.Children[2];

                    if ((labelMain != null) && (labelTop != null) && (labelBottom != null))
                    {
                        string addedText = string.Empty;

                        // Modifiers are checked in a fixed priority: Button4_1 or Button4_14
                        // first, then Button3_1, then Button5_1, and the top label when none is
                        // checked. If Button4_1 and Button5_1 are both checked, the main label is
                        // used and Button5_1 stays checked.
                        if ((this.Button4_1.IsChecked == true) || (this.Button4_14.IsChecked == true))
                        {
                            addedText = labelMain.Content.ToString();

                            // Both halves of the Button4_1/Button4_14 pair are cleared, so this
                            // modifier applies to one key press only, while Button3_1 and
                            // Button5_1 stay checked until toggled off.
                            this.Button4_1.IsChecked = false;
                            this.Button4_14.IsChecked = false;
                        }
                        else if (this.Button3_1.IsChecked == true)
                        {
                            addedText = labelMain.Content.ToString();
                        }
                        else if (this.Button5_1.IsChecked == true)
                        {
                            addedText = labelBottom.Content.ToString();
                        }
                        else
                        {
                            addedText = labelTop.Content.ToString();
                        }

                        // Inserting at SelectionStart puts the character at the caret rather than
                        // at the end. For example, "ac" with the caret at 1 becomes "abc" after
                        // pressing b.
                        int selectionStart = this.PasswordTextBox.SelectionStart;
                        this.PasswordTextBox.InsertText(addedText, selectionStart);

                        // A clicked button can take keyboard focus, so focus is handed back to
                        // keep the caret active in the text box.
                        this.PasswordTextBox.Focus();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// CTRLキー　クリック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Button_ClickCtrlKeys(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleButton toggleButton = (ToggleButton)sender;
                // Button4_1 and Button4_14 are matched by Name and their IsChecked values are
                // copied each way, so the two keys act as one toggle whichever is pressed.
                if (toggleButton.Name == this.Button4_1.Name)
                {
                    this.Button4_14.IsChecked = this.Button4_1.IsChecked;
                }
                else if (toggleButton.Name == this.Button4_14.Name)
                {
                    this.Button4_1.IsChecked = this.Button4_14.IsChecked;
                }

                this.PasswordTextBox.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// タブボタン クリック時にタブキーコード貼り付け処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Button_Tab_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectionStart = this.PasswordTextBox.SelectionStart;

                // Inserts a literal tab character at the caret, because pressing the on-screen key
                // does not move focus the way the Tab key would.
                this.PasswordTextBox.InsertText("\t", selectionStart);

                this.PasswordTextBox.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Delボタン クリック時に文字列削除処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectionStart = this.PasswordTextBox.SelectionStart;

                // Removes the character after the caret only when one exists. With "abc" and the
                // caret at 1, 'b' is removed; with the caret at 3, nothing changes.
                if ((selectionStart) < this.PasswordTextBox.InternalText.Length)
                {
                    this.PasswordTextBox.RemoveText(selectionStart, 1);
                }

                this.PasswordTextBox.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clearボタン クリック時に全文字列削除処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes from index 0 for the full current length; empty text removes zero
                // characters.
                this.PasswordTextBox.RemoveText(0, this.PasswordTextBox.InternalText.Length);

                this.PasswordTextBox.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// BackSpaceボタン クリック時に文字列削除処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Button_Backspace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectionStart = this.PasswordTextBox.SelectionStart;

                // Removes the character before the caret only when the caret is past index 0. With
                // "abc" and the caret at 2, the character at index 1 ('b') is removed.
                if (selectionStart >= 1)
                {
                    this.PasswordTextBox.RemoveText(selectionStart - 1, 1);
                }

                this.PasswordTextBox.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 左カーソルボタン クリック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Button_ArrowLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectionStart = this.PasswordTextBox.SelectionStart;
                
                if (selectionStart >= 1)
                {
                    // Select with length 0 moves the caret one position left and collapses any
                    // selection; at index 0 the caret stays put.
                    this.PasswordTextBox.Select(selectionStart - 1, 0);
                }

                this.PasswordTextBox.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 右カーソルボタン クリック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント変数</param>
        private void Button_ArrowRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectionStart = this.PasswordTextBox.SelectionStart;

                // The caret moves right only while it is before the end of Text. With "abc" it can
                // reach index 3 but goes no further.
                if (selectionStart < this.PasswordTextBox.Text.Length)
                {
                    this.PasswordTextBox.Select(selectionStart + 1, 0);
                }

                this.PasswordTextBox.Focus();
            }
            catch
            {
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Closing does not clear PasswordTextBox, so Text still returns the edited value after
            // the window closes.
            this.Close();
        }

        private void ButtonSpace_Click(object sender, RoutedEventArgs e)
        {
            int selectionStart = this.PasswordTextBox.SelectionStart;

            // Inserts a single space at the caret. Unlike the other editing handlers, this one has
            // no try block, so an exception from the insert call is not caught here.
            this.PasswordTextBox.InsertText(" ", selectionStart);

            this.PasswordTextBox.Focus();
        }
    }
}
