/*
 * Event data that pairs an integer level with a boolean status. Both are set in the constructor
 * and read-only to handlers.
 */
using System;

namespace SyraTro.HMI.Utilities.EventArguments
{
   public class DefectStatusChangedEventArgs : EventArgs
   {
      #region constructors
      public DefectStatusChangedEventArgs (int level, bool status)
      {
         Level = level;
         Status = status;
      }
#endregion


      #region properties
      public int Level { get; private set; }

      public bool Status { get; private set; }
      #endregion
   }
}
