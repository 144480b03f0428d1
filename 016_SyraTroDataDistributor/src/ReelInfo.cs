using System;
using System.Collections.Generic;

namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// Inherits an object List. Used for storing a list of reel Ids associated with an Order.
    /// </summary>
    internal class ReelInfo : List<String>
    {
        /// <summary>
        /// The list always starts with the given reel id as its first element.
        /// </summary>
        public ReelInfo(string reelDataId)
        {
            this.Add(reelDataId);
        }
    }
}
