/*
 * Holds one archived order's details and its reels, and turns them into the database layer's order
 * and reel objects. ToDBOrder copies the customer, job, machine and order fields, then adds one
 * database reel per entry in ReelList, in list order. GetYearString turns the end time into a
 * year-month key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SyraTro.Data.Archiver.DBQuery;

namespace SyraTro.Data.Archiver
{
    public class Order
    {
        public List<Reel> ReelList = new List<Reel>();

        public Order()
        {
        }
        
        public string Key { get; set; }
        public string DataRoot { get; set; }
        public string Machine { get; set; }
        public string Prot { get; set; }
        public string ProtPath { get; set; }
        public DateTime EndTime { get; set; }

        public string Customer { get; set; }
        public string Ordernumber { get; set; }
        public string Ordername { get; set; }
        public string ReferenceImg { get; set; }

        /// <summary>
        /// Gives four digits of year and then two of month, six digits in all. The invariant
        /// culture keeps the digits the same whatever culture the machine runs under.
        /// </summary>
        public string GetYearString()
        {
            return (this.EndTime.ToString("yyyyMM", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Prot goes into the Job field. Key, DataRoot, ProtPath and EndTime are not copied onto
        /// the database order.
        /// </summary>
        public DataBaseManage.ProtOrder ToDBOrder()
        {
            DataBaseManage.ProtOrder dbOrder = new DataBaseManage.ProtOrder();
            dbOrder.Customer = Customer;
            dbOrder.Job = Prot;
            dbOrder.Machine = Machine;
            dbOrder.Ordername = Ordername;
            dbOrder.Ordernumber = Ordernumber;
            dbOrder.ReferenceImg = ReferenceImg;
            
            foreach (Reel r in ReelList)
            {
                dbOrder.ReelList.Add(r.ToDBReel());
            }

            return (dbOrder);
        }
    }
}
