/*
 * Event data that carries a list of AvailableReel. The list reference is fixed, but the list is
 * the caller's own object and stays mutable.
 */
using System;
using System.Collections.Generic;
using SyraTro.Data;

namespace SyraTro.HMI.Utilities.EventArguments
{
   #region class
   public class ReelListEventArgs : EventArgs
   {
      #region constructor
      public ReelListEventArgs(List<AvailableReel> reels)
      {
         Reels = reels;
      }
      #endregion


      #region properties
      public List<AvailableReel> Reels { get; private set; }
      #endregion
   }
   #endregion
}
