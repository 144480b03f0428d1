using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SyraTro.HMI.Utilities
{
    /// <summary>
    /// Holds the result of a message box and whether its check box was checked.
    /// </summary>
    public class TouchMessageBoxResult
    {
        /// <summary>
        /// Leaves MessageBoxResult at None and IsChecked at false.
        /// </summary>
        public TouchMessageBoxResult()
        {
        }

        /// <summary>
        /// Pairs the chosen answer with the check box state so both are returned together.
        /// </summary>
        public TouchMessageBoxResult(MessageBoxResult msgBoxResult, bool isChecked)
        {
            MessageBoxResult = msgBoxResult;
            IsChecked = isChecked;
        }

        public MessageBoxResult MessageBoxResult { get; set; }
        public bool IsChecked { get; set; }
    }
}
