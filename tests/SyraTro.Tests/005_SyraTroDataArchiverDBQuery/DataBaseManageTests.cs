using System;
using System.Collections.Generic;
using System.IO;
using SyraTro.Data.Archiver.DBQuery;
using Xunit;

namespace SyraTro.Tests
{
    public class DataBaseManageTests : IDisposable
    {
        private readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "syratro-db-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (_dir.Exists) _dir.Delete(true);
        }

        private static DataBaseManage.ProtOrder NewOrder(string number, params string[] reels)
        {
            var order = new DataBaseManage.ProtOrder { Ordernumber = number, Ordername = "name " + number, Machine = "M1", Job = "J" + number, NumberReels = reels.Length, TotalLength = 12.5, ProductStartTime = new DateTime(2024, 3, 1, 6, 0, 0), ProductStopTime = new DateTime(2024, 3, 1, 14, 30, 0) };
            foreach (var r in reels)
                order.ReelList.Add(new DataBaseManage.Reel { Reelname = r, Length = 6.25, ProductDateTime = new DateTime(2024, 3, 1, 8, 0, 0) });
            return order;
        }

        [Fact]
        public void OrdersAreAddedQueriedAndRemovedWithTheirReels()
        {
            var db = new DataBaseManage();
            Assert.True(db.AddOrder(_dir, NewOrder("A", "A-1", "A-2")));
            Assert.True(db.AddOrder(_dir, NewOrder("B", "B-1")));
            Assert.True(File.Exists(Path.Combine(_dir.FullName, "archivDB.db")));

            List<DataBaseManage.ProtOrder> all = db.QueryData(_dir);
            Assert.Equal(new[] { "A", "B" }, all.ConvertAll(o => o.Ordernumber));
            var a = all[0];
            Assert.Equal(new[] { "A-1", "A-2" }, a.ReelList.ConvertAll(r => r.Reelname));
            Assert.All(a.ReelList, r => Assert.Equal(a.Id, r.OrderId));
            Assert.Equal(new DateTime(2024, 3, 1, 14, 30, 0), a.ProductStopTime);
            Assert.Equal(new DateTime(2024, 3, 1, 8, 0, 0), a.ReelList[0].ProductDateTime);

            var b = db.QueryOrder(_dir, all[1].Id);
            Assert.Equal("JB", b.Job);
            Assert.Empty(b.ReelList);
            Assert.Null(db.QueryOrder(_dir, 999));

            Assert.True(db.RemoveOrder(_dir, a.Id));
            var left = Assert.Single(db.QueryData(_dir));
            Assert.Equal("B", left.Ordernumber);
            Assert.Equal("B-1", Assert.Single(left.ReelList).Reelname);
        }

        [Fact]
        public void RemoveWithoutDatabaseAndAddToMissingFolderFail()
        {
            var db = new DataBaseManage();
            Assert.False(db.RemoveOrder(_dir, 1));
            Assert.False(File.Exists(Path.Combine(_dir.FullName, "archivDB.db")));
            Assert.False(db.AddOrder(new DirectoryInfo(Path.Combine(_dir.FullName, "missing")), NewOrder("C")));
        }
    }
}
