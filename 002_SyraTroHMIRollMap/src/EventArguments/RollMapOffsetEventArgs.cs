/*
 * Event arguments carrying one roll map offset value, fixed once constructed.
 */
using System;

namespace SyraTro.HMI.RollMap.EventArguments
{
    public class RollMapOffsetEventArgs : EventArgs
    {
        public RollMapOffsetEventArgs(double offset)
        {
            Offset = offset;
        }

        public double Offset { get; private set; }
    }
}
