namespace SyraTro.Data.Archiver.DBQuery
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    public partial class DataBaseManage
    {
        private const string CreateProtOrderTable =
            "CREATE TABLE ProtOrder (Id INTEGER PRIMARY KEY AUTOINCREMENT, Ordernumber TEXT, Ordername TEXT, NumberReels INTEGER NOT NULL, " +
            "TotalLength REAL NOT NULL, Machine TEXT, Job TEXT, Customer TEXT, ReferenceImg TEXT, ProductStart INTEGER NOT NULL, ProductStop INTEGER NOT NULL)";
        private const string CreateReelTable =
            "CREATE TABLE Reel (Id INTEGER PRIMARY KEY AUTOINCREMENT, OrderId INTEGER NOT NULL, Reelname TEXT, Length REAL NOT NULL, ProductDate INTEGER NOT NULL)";
        private const string CreateIndex = "CREATE INDEX IX_Reel_OrderId ON Reel (OrderId)";

        [DbConfigurationType(typeof(SQLiteConfiguration))]
        private partial class DatabaseContext
        {
            /// <summary>Opens the SQLite database file given by its full path (tables made by CreateDB; no ambient transaction, as in OpenConnection).</summary>
            public DatabaseContext(string file) : base(new SQLiteConnection("Data Source=" + file + ";Enlist=False"), true) { }
        }

        /// <summary>
        /// Registers the SQLite provider for EF6 in code, as a library reads no App.config.
        /// </summary>
        private class SQLiteConfiguration : DbConfiguration, IDbProviderFactoryResolver
        {
            public SQLiteConfiguration()
            {
                SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
                SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
                SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
                SetProviderFactoryResolver(this);
                SetDatabaseInitializer<DatabaseContext>(null);
            }

            // The SQLite connection names no provider factory of its own; other connections name theirs.
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
