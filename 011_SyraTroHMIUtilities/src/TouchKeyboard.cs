/*
 * Holds an input mode and a text value, and Show opens the matching on-screen keyboard dialog
 * seeded with that text, then stores what the dialog returns. Callers set Mode and Text, call
 * Show, and read Text afterwards; the parameterless constructor starts in Alphanumeric mode with
 * empty text.
 */
namespace SyraTro.HMI.Utilities

{
    public class TouchKeyboard
    {
        private InputMode _mode;
        private string _text;

        public TouchKeyboard()
        {
            _mode = InputMode.Alphanumeric;
            _text = "";
        }

        public TouchKeyboard(InputMode mode, string text)
        {
            _mode = mode;
            _text = text;
        }

        public InputMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        
        public void Show()
        {
            // Each password mode opens the same dialog type as its plain mode, passing true as the
            // first argument. Every case waits in ShowDialog, then replaces _text with the
            // dialog's Text however it was closed.
            switch (_mode)
            {
                case InputMode.Numeric:
                    NumericKeyboard numericKeyboard = new NumericKeyboard(false, _text);
                    numericKeyboard.ShowDialog();
                    _text = numericKeyboard.Text;
                    break;
                case InputMode.NumericPassword:
                    NumericKeyboard numericPasswordKeyboard = new NumericKeyboard(true, _text);
                    numericPasswordKeyboard.ShowDialog();
                    _text = numericPasswordKeyboard.Text;
                    break;
                case InputMode.Alphanumeric:
                    AlphanumericKeyboard aplhanumericKeyboard = new AlphanumericKeyboard(false, _text);
                    aplhanumericKeyboard.ShowDialog();
                    _text = aplhanumericKeyboard.Text;
                    break;
                case InputMode.AlphanumericPassword:
                    AlphanumericKeyboard alphanumericPasswordKeyboard = new AlphanumericKeyboard(true, _text);
                    alphanumericPasswordKeyboard.ShowDialog();
                    _text = alphanumericPasswordKeyboard.Text;
                    break;
                // A mode outside the four handled values opens nothing and leaves Text as it was.
                default:
                    break;
            }
        }
    }
}
