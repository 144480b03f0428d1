using System;
using System.Windows.Input;
using System.Windows.Threading;
using SyraTro.HMI.RollMap;

namespace RollMap.Keyboard
{
    /// <summary>
    /// Signature that handlers of raw key events must match.
    /// </summary>
    public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);

    /// <summary>
    /// A raw key event: the virtual key code and the WPF key it stands for.
    /// </summary>
    public class RawKeyEventArgs : EventArgs
    {
        public readonly int VKCode;
        public readonly Key Key;

        public RawKeyEventArgs(int vkCode)
        {
            VKCode = vkCode;
            Key = KeyInterop.KeyFromVirtualKey(vkCode);
        }
    }
}
