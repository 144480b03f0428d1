/*
 * An Order maps string keys to ProductionUnits, and each unit maps keys to AvailableReels; the
 * order reports whether any reel is in use and how many reels it holds in total.
 */
using SyraTro.Data;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SyraTro.HMI.Utilities
{
    public class Order
    {
        private Dictionary<string, ProductionUnit> _prodUnitList;

        public Order()
        {
            _prodUnitList = new Dictionary<string, ProductionUnit>();
        }

        public Dictionary<string, ProductionUnit> ProdUnitList { get { return _prodUnitList; } }

        /// <summary>
        /// True as soon as any reel in any unit is not loadable; an order with no units or no reels
        /// reports false.
        /// </summary>
        public bool IsInUse
        {
            get
            {
                foreach (var prodUnit in ProdUnitList.Values)
                {
                    foreach (var reel in prodUnit.ReelList.Values)
                    {
                        if (!reel.IsLoadable)
                            return true;
                    }
                }
                return false;
            }
        }

        public int GetReelCount()
        {
            int count = 0;

            if(_prodUnitList != null)
            {
                foreach(var prod in _prodUnitList.Values)
                {
                    count += prod.ReelList.Count;
                }
            }
            return count;
        }
    }
}
