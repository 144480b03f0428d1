/*
 * Root of the hierarchy: Orders keyed by string, each holding ProductionUnits that in turn hold
 * AvailableReels.
 */
using SyraTro.Data;
using System.Collections.Generic;

namespace SyraTro.HMI.Utilities
{
    public class RootPath
    {
        private Dictionary<string, Order> _orderList;

        public RootPath()
        {
            _orderList = new Dictionary<string, Order>();
        }

        public Dictionary<string, Order> OrderList { get { return _orderList; } }
    }
}
