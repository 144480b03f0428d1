using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SyraTro.HMI.Utilities
{
    /// <summary>
    /// Interaction logic for NumericPad1.xaml
    /// </summary>
    public partial class NumericKeyboard : System.Windows.Window
    {
        #region Private Variables...
        /// <summary>
        /// Real entry; NumText only shows it, possibly masked, so edits go to this field first and
        /// are then redrawn.
        /// </summary>
        private bool _isPassword;
        private string _text;
        #endregion

        #region Constructors...
        public NumericKeyboard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// text should not be null, because the key handlers call Insert, Contains and Remove on
        /// it; with the parameterless constructor, set Text before showing the window.
        /// </summary>
        public NumericKeyboard(bool isPassword, string text)
        {
            InitializeComponent();

            _isPassword = isPassword;
            _text = text;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Get or sets whether text is password.
        /// </summary>
        public bool IsPassword
        {
            get
            {
                return _isPassword;
            }
            set
            {
                _isPassword = value;
            }
        }

        /// <summary>
        /// Gets the typed text by the user or sets the text to be modified by the user.
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }
        #endregion

        /// <summary>
        /// Shows the decimal separator of the current culture and the text, then focuses the text box and selects its content.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			// Uses the same culture separator string that the decimal-point key inserts and checks
			// for, so the label always matches what is typed.
			ButtonDecimalPoint.Content = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;

			ShowTextString();
            NumText.Focus();
            NumText.SelectAll();
        }

        /// <summary>
        /// Determine which key is pressed and add that character to "typed" variable and then display string depending on whether text is password or not.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A key press that throws is ignored and leaves the entry as it was after the last
            // completed step.
            try
            {
                Button button = (Button)sender;
                // The caret index is used as a position in _text, which lines up because the
                // unmasked box shows _text character for character.
                int caretIndex = NumText.SelectionStart;

				switch (button.Name)
                {
                    case "ButtonNum0":
                        // Each digit goes in at the caret and the caret moves past it, e.g. "12"
                        // with caret 1, press 5 gives "152" with caret 2.
                        _text = _text.Insert(caretIndex, "0");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum1":
                        _text = _text.Insert(caretIndex, "1");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum2":
                        _text = _text.Insert(caretIndex, "2");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum3":
                        _text = _text.Insert(caretIndex, "3");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum4":
                        _text = _text.Insert(caretIndex, "4");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum5":
                        _text = _text.Insert(caretIndex, "5");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum6":
                        _text = _text.Insert(caretIndex, "6");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum7":
                        _text = _text.Insert(caretIndex, "7");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum8":
                        _text = _text.Insert(caretIndex, "8");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonNum9":
                        _text = _text.Insert(caretIndex, "9");
                        ShowTextString();
                        NumText.Select(caretIndex + 1, 0);
                        break;
                    case "ButtonDecimalPoint":
                        // Only one separator is allowed; pressing it again while one exists does
                        // nothing.
                        if (!_text.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)) 
                        {
                            _text = _text.Insert(caretIndex, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
                            ShowTextString();
                            NumText.Select(caretIndex + 1, 0);
                        }
                        break;
                    case "ButtonPlusMinus":
                        // The sign lives only at index 0, and the caret shifts by one so it stays
                        // beside the same digit, e.g. "-12" with caret 2 becomes "12" with caret
                        // 1.
                        if (_text.Length > 0 && _text.Substring(0, 1) == "-")
                        {
                            _text = _text.Remove(0, 1);
                            ShowTextString();
                            NumText.Select(caretIndex - 1, 0);
                            break;
                        }
                        else if (_text.Length > 0 && _text.Substring(0, 1) != "-")
                        {
                            _text = _text.Insert(0, "-");
                            ShowTextString();
                            NumText.Select(caretIndex + 1, 0);
                        }
                        break;
                    case "ButtonBackspace":
                        if (caretIndex >= 1)
                        {
                            _text = _text.Remove(caretIndex - 1, 1);
                            ShowTextString();
                            NumText.Select(caretIndex - 1, 0);
                        }
                        break;
                    case "ButtonDel":
                        if (caretIndex < _text.Length)
                        {
                            _text = _text.Remove(caretIndex, 1);
                            ShowTextString();
                            NumText.Select(caretIndex, 0);
                        }
                        break;
                    case "ButtonClear":
                        // Both the field and the box are emptied here directly, since nothing else
                        // redraws the box for this key.
                        _text = "";
                        NumText.Text = "";
                        break;
                    case "ButtonArrowLeft":
                        if (caretIndex >= 1)
                        {
                            NumText.Select(caretIndex - 1, 0);
                        }
                        break;
                    case "ButtonArrowRight":
                        if (caretIndex < _text.Length)
                        {
                            NumText.Select(caretIndex + 1, 0);
                        }
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// When user presses "ok" button, the typed variable is copied to "text" variable and then the window is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // The result is whatever the box holds at OK, so direct typing in the box counts too
            // and replaces the keypad's copy. A masked box holds only '*', so a password keeps the
            // keypad's copy.
            if (_isPassword == false)
            {
                _text = NumText.Text;
            }
            this.Close();
        }

        /// <summary>
        /// If the text is password then show a mask character instead of actual characters on the text box.
        /// </summary>
        private void ShowTextString()
        {
            // Emptied first so the masked branch starts from an empty string.
            NumText.Text = "";
            if (_isPassword == false)
            {
                NumText.Text = _text;
            }
            else
            {
                char[] chars = _text.ToCharArray();

                for (int i = 0; i < chars.Length; i++)
                {
                    NumText.Text = NumText.Text.Insert(0, "*");
                }
            }
        }
    }
}
