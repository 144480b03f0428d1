/*
 * A TextBox that keeps the typed characters in InternalText while, with IsPassword set, showing
 * only FixCharacter repeated once per character. The preview handlers insert each typed character,
 * and Space, into InternalText at the caret before the base control updates Text. OnTextChanged
 * then masks Text, or clears both when their lengths no longer match. Without IsPassword,
 * InternalText simply follows Text. InsertText and RemoveText edit InternalText directly and push
 * it into Text, which then passes through the same masking.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyraTro.HMI.Utilities
{
    public class PasswordTextBox : TextBox
    {
        /// <summary>
        /// A plain field rather than a dependency property, so IsPassword cannot be a binding
        /// target.
        /// </summary>
        private bool _isPassword = false;

        /// <summary>
        /// Default constructor
        /// </summary>
        public PasswordTextBox()
            : base()
        {
        }

        public static readonly DependencyProperty FixCharacterProperty =
          DependencyProperty.Register("FixCharacter", typeof(char), typeof(PasswordTextBox), new UIPropertyMetadata('*'));

        /// <summary>
        /// Defaults to an empty string, so the Insert and Remove calls below have a string to work
        /// on from the start.
        /// </summary>
        public static readonly DependencyProperty InternalTextProperty =
            DependencyProperty.Register("InternalText", typeof(string), typeof(PasswordTextBox), new UIPropertyMetadata(""));

        public bool IsPassword
        {
            set { _isPassword = value; }
            get { return _isPassword; }
        }

        /// <summary>
        /// Property to represent the fix character to be printed
        /// </summary>
        public char FixCharacter
        {
            set { SetValue(FixCharacterProperty, value); }
            get { return (char)GetValue(FixCharacterProperty); }
        }

        /// <summary>
        /// Property to represent the current text base as entered by the user
        /// this is require to fetch the text before the masking
        /// </summary>
        public string InternalText
        {
            set { SetValue(InternalTextProperty, value); }
            get { return (string)GetValue(InternalTextProperty); }
        }

        #region Override Methods

        public void InsertText(string text, int index)
        {
            InternalText = InternalText.Insert(index, text);
            Text = InternalText;
            this.CaretIndex = index + 1;
        }

        public void RemoveText(int index, int count)
        {
            InternalText = InternalText.Remove(index, count);
            Text = InternalText;
            this.CaretIndex = index;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            InternalText = InternalText.Insert(this.CaretIndex, e.Text);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Space)
            {
                // Space does not raise text input, so it is recorded at the caret here.
                InternalText = InternalText.Insert(CaretIndex, " ");
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Replacing Text moves the caret, so its position is saved here and restored at the
            // end.
            var p = this.CaretIndex;
            if (_isPassword)
            {
                // Edits that skip the preview handlers, such as Backspace, change Text's length
                // without touching InternalText. For example, InternalText "ab" is shown as "**";
                // Backspace leaves "*", the lengths 1 and 2 differ, and both are cleared.
                if (InternalText.Length != Text.Length)
                    Text = InternalText = "";
                else
                    this.Text = new string(this.FixCharacter, this.Text.Length);
            }
            else
            {
                if (InternalText != Text)
                    InternalText = Text;
            }
            this.CaretIndex = p;
        }
        #endregion
    }
}
