/*
 * Stores production orders and their reels in a SQLite file named archivDB.db inside a
 * caller-given directory. Each public call builds that file path and opens a fresh DatabaseContext
 * on it. AddOrder creates the schema with raw SQLite commands when the file is absent, then saves
 * the order and its reels through Entity Framework. QueryData and QueryOrder read it back, and
 * RemoveOrder deletes an order with its reels. Times are stored as whole seconds since 1970 in
 * long columns, and the DateTime properties convert through ToEpoch and FromEpoch.
 */
namespace SyraTro.Data.Archiver.DBQuery
{
    using DirectoryInfo = System.IO.DirectoryInfo;
    using FileInfo = System.IO.FileInfo;
    using Path = System.IO.Path;
    using SQLite = System.Data.SQLite;
    using Data = System.Data;
    using EF = System.Data.Entity;
    using LINQ = System.Linq;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data.SQLite;
    using System.Data.Entity;
    using System.Data.Entity.ModelConfiguration.Conventions;
    using System;
    using System.IO;
    using SyraTro.Data.Archiver.DBQuery;

    public partial class DataBaseManage
    {
        #region Context

        /// <summary>
        /// Database Context
        /// </summary>
        private partial class DatabaseContext : DbContext
        {
            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                // Without this convention, Entity Framework would look for pluralized table names;
                // removing it maps the sets to tables named ProtOrder and Reel.
                modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
                base.OnModelCreating(modelBuilder);

                // These DateTime properties are computed from the long columns, so they are left
                // out of the model and only ProductStart, ProductStop and ProductDate are stored.
                modelBuilder.Entity<ProtOrder>().Ignore(y => y.ProductStartTime);
                modelBuilder.Entity<ProtOrder>().Ignore(y => y.ProductStopTime);
                modelBuilder.Entity<Reel>().Ignore(y => y.ProductDateTime);
            }

            public DbSet<ProtOrder> Orders { get; set; }
            public DbSet<Reel> Reels { get; set; }
        }


        #endregion

        private const string DBFNAME = "archivDB.db";

        #region Table

        /// <summary>
        /// ProductionOrder Table
        /// </summary>
        public class ProtOrder
        {
            public int Id { get; set; }
            public string Ordernumber { get; set; }
            public string Ordername { get; set; }
            public int NumberReels { get; set; }
            public double TotalLength { get; set; }
            public string Machine { get; set; }
            public string Job { get; set; }
            public string Customer { get; set; }
            public string ReferenceImg { get; set; }
            public long ProductStart { get; set; }
            public long ProductStop { get; set; }

            /// <summary>
            /// Reading gives a Utc-kind value built from ProductStart; writing replaces
            /// ProductStart with whole seconds.
            /// </summary>
            public DateTime ProductStartTime
            {
                get
                {
                    return DataBaseManage.FromEpoch(ProductStart);
                }
                set
                {
                    ProductStart = DataBaseManage.ToEpoch(value);
                }
            }

            public DateTime ProductStopTime
            {
                get
                {
                    return DataBaseManage.FromEpoch(ProductStop);
                }
                set
                {
                    ProductStop = DataBaseManage.ToEpoch(value);
                }
            }

            /// <summary>
            /// A field, not a property, so Entity Framework does not map it. AddOrder reads it to
            /// insert reels, and QueryData fills it.
            /// </summary>
            public List<Reel> ReelList = new List<Reel>();
        }

        /// <summary>
        /// Reel Table
        /// </summary>
        public class Reel
        {
            public int Id { get; set; }
            /// <summary>
            /// Holds the Id of the owning ProtOrder; AddOrder sets it after the order receives its
            /// generated Id.
            /// </summary>
            public int OrderId { get; set; }
            public string Reelname { get; set; }
            public double Length { get; set; }
            public long ProductDate { get; set; }

            public DateTime ProductDateTime
            {
                get
                {
                    return DataBaseManage.FromEpoch(ProductDate);
                }
                set
                {
                    ProductDate = DataBaseManage.ToEpoch(value);
                }
            }
        }

        #endregion

        public DataBaseManage() { }

        /// <summary>
        /// Returns false if the directory is missing or the schema cannot be created, otherwise
        /// true after saving the order and its reels.
        /// </summary>
        public bool AddOrder(DirectoryInfo path, ProtOrder order)
        {
            if (!path.Exists)
            {
                return false;
            }

            FileInfo dbFile = new FileInfo(System.IO.Path.Combine(path.FullName, DataBaseManage.DBFNAME));
            if (!dbFile.Exists)
            {
                if (!CreateDB(dbFile))
                {
                    return false;
                }
            }

            DatabaseContext context = new DatabaseContext(Path.Combine(path.FullName, DBFNAME));
            AddOrder(order, context);

            return true;
        }

        /// <summary>
        /// Returns false if the directory or database file is missing and never creates a file; it
        /// still returns true when no order has this id.
        /// </summary>
        public bool RemoveOrder(DirectoryInfo path, int orderId)
        {
            if (!path.Exists)
            {
                return false;
            }

            FileInfo dbFile = new FileInfo(Path.Combine(path.FullName, DataBaseManage.DBFNAME));
            if (!dbFile.Exists)
            {
                return false;
            }

            DatabaseContext context = new DatabaseContext(dbFile.FullName);
            RemoveOrder(orderId, context);

            return true;
        }

        /// <summary>
        /// Loads every order, then attaches each reel to the order whose Id equals its OrderId. A
        /// reel with no matching order is dropped. The lookup is a linear Find per reel.
        /// </summary>
        public List<ProtOrder> QueryData(DirectoryInfo path)
        {

            List<ProtOrder> orders = new List<ProtOrder>();
            DatabaseContext context = new DatabaseContext(Path.Combine(path.FullName, DBFNAME));
            foreach (ProtOrder o in context.Orders)
            {
                orders.Add(o);
            }

            foreach (Reel r in context.Reels)
            {
                ProtOrder order = orders.Find(x => x.Id == r.OrderId);
                if (order != null)
                {
                    order.ReelList.Add(r);
                }
            }

            return orders;
        }

        /// <summary>
        /// Returns null when no order has the id. The returned order's ReelList stays empty,
        /// because reels are not loaded here.
        /// </summary>
        public ProtOrder QueryOrder(DirectoryInfo path, int orderId)
        {
            ProtOrder order = null;
            DatabaseContext context = new DatabaseContext(Path.Combine(path.FullName, DBFNAME));
            var result = context.Orders.Where(x => x.Id == orderId);
            if (result.Count() == 1)
            {
                order = result.First();
            }

            return order;
        }

        /// <summary>
        /// Returns null when the parent directory is missing. Otherwise it opens the connection,
        /// and System.Data.SQLite creates an empty file if none exists.
        /// </summary>
        private SQLiteConnection OpenConnection(FileInfo dbFile)
        {
            SQLiteConnection connection = null;
            if (!dbFile.Directory.Exists)
            {
                return connection;
            }

            connection = new SQLite.SQLiteConnection();
            // Enlist=False: the archive database never joins an ambient transaction (Mono leaves one
            // open on a thread that has opened a WCF service host).
            connection.ConnectionString = "Data Source= " + dbFile.FullName + ";Enlist=False";
            connection.Open();

            return connection;
        }

        private void CloseConnection(SQLiteConnection connection)
        {
            connection.Close();
            connection.Dispose();
        }

        /// <summary>
        /// Runs the CreateProtOrderTable, CreateReelTable and CreateIndex statements in that order
        /// on a new connection. It returns false only when no connection could be opened.
        /// </summary>
        private bool CreateDB(FileInfo dbFile)
        {
            bool _ret = false;
            using (SQLiteConnection connection = OpenConnection(dbFile))
            {
                if (connection == null)
                {
                    return false;
                }

                SQLiteCommand cmd = new SQLiteCommand(connection);

                cmd.CommandText = CreateProtOrderTable;
                cmd.ExecuteNonQuery();

                cmd.CommandText = CreateReelTable;
                cmd.ExecuteNonQuery();

                cmd.CommandText = CreateIndex;
                cmd.ExecuteNonQuery();

                CloseConnection(connection);
                _ret = true;
            }

            return _ret;
        }

        private void AddOrder(ProtOrder order, DatabaseContext context)
        {
            // The first SaveChanges inserts the order so that its database-generated Id is known
            // before the reels reference it.
            ProtOrder newOrder = context.Orders.Add(order);
            context.SaveChanges();
            foreach (Reel r in order.ReelList)
            {
                // For example, if the order is stored with Id 7, every reel in its list gets
                // OrderId 7 and is inserted by the second SaveChanges.
                r.OrderId = newOrder.Id;
                context.Reels.Add(r);
            }

            context.SaveChanges();
        }

        private void RemoveOrder(int orderId, DatabaseContext context)
        {
            // Reels are marked before their order, and both deletions are written by the single
            // SaveChanges.
            context.Reels.RemoveRange(context.Reels.Where(x => x.OrderId == orderId));
            context.Orders.RemoveRange(context.Orders.Where(x => x.Id == orderId));
            context.SaveChanges();
        }

        /// <summary>
        /// Subtracts 1970-01-01 from the clock reading without converting by Kind, and the cast
        /// truncates fractions. For example, 00:01:30.9 on that day gives 90.
        /// </summary>
        public static long ToEpoch(DateTime dateTime)
        {
            return (long)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public static DateTime FromEpoch(long epoch)
        {
            // Always returns a Utc-kind value. For example, 90 gives 1970-01-01 00:01:30 UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(epoch);
        }

        public static long? ToEpoch(DateTime? dateTime)
        {
            // A null input passes through as null; any other value uses the non-nullable
            // conversion.
            return dateTime.HasValue ? ToEpoch(dateTime.Value) : (long?)null;
        }

        public static DateTime? FromEpoch(long? epoch)
        {
            return epoch.HasValue ? FromEpoch(epoch.Value) : (DateTime?)null;
        }
    }
}
