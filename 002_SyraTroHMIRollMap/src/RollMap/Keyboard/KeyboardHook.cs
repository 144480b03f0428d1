using System.Windows.Input;
using System.Windows.Threading;
using SyraTro.HMI.RollMap;

namespace RollMap.Keyboard
{
    /// <summary>
    /// Signature that handlers of raw key events must match.
    /// </summary>
    public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);
}
