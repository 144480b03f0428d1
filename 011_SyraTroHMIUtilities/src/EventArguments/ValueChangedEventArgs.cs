/*
 * Event data that carries one double value. It is set at construction and read-only afterwards.
 */
using System;

namespace SyraTro.HMI.Utilities.EventArguments
{
   public class ValueChangedEventArgs : EventArgs
   {
      #region constructors
      public ValueChangedEventArgs(double value)
      {
         Value = value;
      }
      #endregion


      #region properties
      public double Value { get; private set; }
      #endregion
   }
}
