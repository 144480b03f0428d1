/*
 * Event data that carries one AvailableReel. It is set once in the constructor, and handlers
 * cannot replace it.
 */
using System;
using SyraTro.Data;

namespace SyraTro.HMI.Utilities.EventArguments
{
   #region class
   public class ReelEventArgs : EventArgs
   {
      #region constructor
      public ReelEventArgs(AvailableReel reel)
      {
         this.Reel = reel;
      }
      #endregion


      #region properties
      public AvailableReel Reel { get; private set; }
      #endregion
   }
   #endregion
}
