/*
 * Holds one reel's number, length and production time, and copies them into the database layer's
 * reel object.
 */
using System;
using SyraTro.Data.Archiver.DBQuery;

namespace SyraTro.Data.Archiver
{
    public class Reel
    {
        public Reel()
        {
        }

        public string Reelnumber { get; set; }
        
        public double Length { get; set; }
        
        public DateTime ProductDate { get; set; }
        
        /// <summary>
        /// Reelnumber is copied into Reelname, and ProductDate into ProductDateTime.
        /// </summary>
        public DataBaseManage.Reel ToDBReel()
        {
            DataBaseManage.Reel dbreel = new DataBaseManage.Reel();
            dbreel.Length = Length;
            dbreel.ProductDateTime = ProductDate;
            dbreel.Reelname = Reelnumber;

            return (dbreel);
        }

    }
}
