/*
 * Groups AvailableReels under string keys and counts as in use once any of its reels is not
 * loadable, the same per-reel test Order applies across all its units.
 */
using SyraTro.Data;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SyraTro.HMI.Utilities
{
    public class ProductionUnit
    {
        private Dictionary<string, AvailableReel> _reelList;

        public ProductionUnit()
        {
            _reelList = new Dictionary<string, AvailableReel>();
        }

        public ProductionUnit(bool isInUse)
        {
            _reelList = new Dictionary<string, AvailableReel>();
        }

        public Dictionary<string, AvailableReel> ReelList { get { return _reelList; } }

        public bool IsInUse
        {
            get
            {
                // An empty reel list falls through to false.
                foreach (var reel in ReelList.Values)
                {
                    if (!reel.IsLoadable)
                    return true;
                }
                return false;
            }
        }
    }    
}
