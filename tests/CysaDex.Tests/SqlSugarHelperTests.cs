/*
 * Checks SqlSugarHelper's list, table and paging helpers on a Truck table in the program's SQLite
 * file. It also checks how the VersionType app setting picks the static DbType. Filled recreates
 * the table with rows A1 to A7, each Load ten times its row number and each Arrived on day i of
 * one month. The edition test rewrites the exe config and restores it in finally.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using CysaDex.Business;
using CysaDex.DbHelper;
using CysaDex.Utility;
using Xunit;

namespace CysaDex.Tests
{
    /// <summary>
    /// Its properties match the Truck table's columns by name.
    /// </summary>
    public class Truck
    {
        public string Plate { get; set; }
        public double? Load { get; set; }
        public DateTime? Arrived { get; set; }
    }

    /// <summary>Tests that share the program folder, its database file or the environment run here, one at a time.</summary>
    [CollectionDefinition("Shared")]
    public class SharedCollection { }

    [Collection("Shared")]
    public class SqlSugarHelperTests
    {
        static SqlSugarHelper Filled()
        {
            var helper = new SqlSugarHelper();
            // Dropping first gives every test the same seven rows, whatever an earlier run left.
            helper.db.Ado.ExecuteCommand("drop table if exists Truck; create table Truck (ID INTEGER PRIMARY KEY, Plate TEXT, Load REAL, Arrived datetime)");
            for (int i = 1; i <= 7; i++)
                helper.db.Ado.ExecuteCommand("insert into Truck (Plate, Load, Arrived) values (@p, @l, @a)", new { p = "A" + i, l = i * 10.0, a = new DateTime(2026, 12, i) });
            return helper;
        }

        [Fact]
        public void StandaloneEditionUsesTheSqliteFileUnderTheProgramFolder()
        {
            Filled();
            Assert.Equal(DBType.Sqlite, SqlSugarHelper.DbType);
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "DB", "WiseWeight.db")));
        }

        static void SetEdition(string versionType)
        {
            // Saving the config and refreshing appSettings makes ConfigurationManager read the new
            // VersionType in this process.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["VersionType"].Value = versionType;
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        [Fact]
        public void NetworkEditionKeepsItsTypeWhenLocalHelpersAreMade()
        {
            Filled();
            SetEdition("网络版");
            try
            {
                // A helper given Sqlite still reads the local file. Neither it nor the services
                // move the static DbType off SqlServer.
                var local = new SqlSugarHelper(DBType.Sqlite);
                new SqlSugarHelper();
                new CameraSetService();
                new InstrumentSetService();
                var update = new UpdateDBService();
                Assert.Equal(DBType.SqlServer, SqlSugarHelper.DbType);
                Assert.Equal("A1", local.GetList<Truck>("Truck", "Plate", "Plate", 1, null).Single().Plate);

                string msg = "";
                // UpdateDb returns false here and writes a log line under its marker.
                Assert.False(update.UpdateDb(ref msg));
                Assert.Contains("【更新sqlserver数据库】", DeviceTests.TodayLog);
            }
            finally
            {
                SetEdition("单机版");
                // A new helper made after restoring sets the static DbType back to Sqlite for
                // later tests.
                new SqlSugarHelper();
            }
        }

        [Fact]
        public void ListAndTableTakePlaceholdersOrderAndTop()
        {
            var helper = Filled();
            // {0} and {1} take the trailing values in order. Load > 20 and Plate <> A7 leave A3 to
            // A6, and Load desc with top 2 gives A6 and A5.
            var list = helper.GetList<Truck>("Truck", "Plate, Load, Arrived", "Load desc", 2, "Load > {0} and Plate <> {1}", 20.0, "A7");
            Assert.Equal(new[] { "A6", "A5" }, list.Select(x => x.Plate));
            Assert.Equal(new DateTime(2026, 12, 6), list[0].Arrived);

            // Top 0 sets no limit, so all three rows from day 5 come back.
            var table = helper.GetDataTable("Truck", "Plate", "Plate", 0, "Arrived >= {0}", new DateTime(2026, 12, 5));
            Assert.Equal(new[] { "A5", "A6", "A7" }, table.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Plate"]));
        }

        [Fact]
        public void PagesGiveSecondPageAndTotal()
        {
            var helper = Filled();
            // Load >= 20 leaves six rows, A2 to A7. By Load, page 2 of size 3 holds A5 to A7, and
            // count is the full six.
            var page = helper.GetPageList<Truck>("Truck", "*", "Load", 3, 2, out int count, "Load >= {0}", 20.0);
            Assert.Equal(new[] { "A5", "A6", "A7" }, page.Select(x => x.Plate));
            Assert.Equal(6, count);

            // Seven rows, Load desc, in pages of four: page 2 holds the last three.
            var table = helper.GetDataTablePageList("Truck", "Plate", "Load desc", 4, 2, out count, null);
            Assert.Equal(new[] { "A3", "A2", "A1" }, table.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Plate"]));
            Assert.Equal(7, count);
        }

        [Fact]
        public void BadStatementGivesNullZeroCountAndLogLine()
        {
            var helper = Filled();
            // Each helper catches the failing statement, returns null and sets count to 0. It also
            // writes an [ERROR] line tagged with its method name.
            Assert.Null(helper.GetList<Truck>("NoSuchTable", "*", null, 0, null));
            Assert.Null(helper.GetDataTable("Truck", "NoSuchColumn", null, 0, null));
            Assert.Null(helper.GetPageList<Truck>("Truck", "*", "NoSuchColumn", 3, 1, out int count, null));
            Assert.Equal(0, count);
            Assert.Null(helper.GetDataTablePageList("Truck", "*", "Plate", 3, 1, out count, "NoSuchColumn = {0}", 1));
            Assert.Equal(0, count);

            string[] lines = DeviceTests.TodayLog.Split('\n');
            foreach (var marker in new[] { "【GetList<T>】", "【GetDataTable】", "【GetPageList<T>】", "【GetDataTablePageList】" })
                Assert.Contains(lines, l => l.Contains("[ERROR] " + marker) && l.Contains("NoSuch"));
        }
    }
}
