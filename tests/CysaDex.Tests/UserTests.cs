/*
 * Tests for database setup and schema updates driven by the shipped XML schema files, and for user
 * login, editing, deletion and menu rights. Each test starts from Db.Fresh() and reads the
 * database directly through SqlSugarHelper to check what the services left behind. UpdateWith
 * edits a schema file in the output folder, runs an update against it, and always restores the
 * file afterwards, so later tests see the shipped schema again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CysaDex.Business;
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using Xunit;

namespace CysaDex.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, which matters here because these tests
    /// share the database file and rewrite schema files in place.
    /// </summary>
    [Collection("Shared")]
    public class SetupAndUserTests
    {
        static DataTable Query(string sql) => new SqlSugarHelper().db.Ado.GetDataTable(sql);

        /// <summary>
        /// The table name is double-quoted so reserved names such as User can be counted.
        /// </summary>
        static int Count(string table) => Convert.ToInt32(Query($"select count(*) from \"{table}\"").Rows[0][0]);

        /// <summary>Runs an update while a shipped schema file holds a change, then puts the file back.</summary>
        static bool UpdateWith(string file, Action<XElement> change, Func<UpdateDBService, bool> update)
        {
            // The schema files are read from the test output folder, so only the copies there are
            // changed.
            string xmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SQL", file);
            string original = File.ReadAllText(xmlPath);
            try
            {
                XElement schema = XElement.Parse(original);
                change(schema);
                // The update reads the file from disk, so the changed schema must be saved before
                // the update runs.
                schema.Save(xmlPath);
                return update(new UpdateDBService());
            }
            finally { File.WriteAllText(xmlPath, original); }
        }

        /// <summary>
        /// Builds one nullable string column of length 50, using the attribute names these schema
        /// files carry; several calls with the same name give a table with a repeated column.
        /// </summary>
        static XElement Field(string name) => new XElement("Field", new XAttribute("FiledName", name), new XAttribute("DataType", "string"), new XAttribute("Length", 50),
            new XAttribute("DecimalLength", 0), new XAttribute("IsNULL", 1), new XAttribute("PrimaryKey", 0));

        [Fact]
        public void SetupCreatesEveryTableAndIsSafeToRunAgain()
        {
            Db.Fresh();
            // The expected tables are the union of every Table element in both schema files,
            // sorted so they compare with the sorted table list from sqlite_master.
            string[] expected = new[] { "LocalCfg.xml", "WiseWeight.xml" }
                .SelectMany(f => XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SQL", f)).Elements("Table"))
                .Select(t => (string)t.Attribute("TableName")).OrderBy(x => x).ToArray();
            // Names starting with sqlite_ are SQLite's own tables and are left out.
            Assert.Equal(expected, Query("select name from sqlite_master where type = 'table' and name not like 'sqlite_%'").Rows.Cast<DataRow>().Select(r => (string)r[0]).OrderBy(x => x));
            var counts = new[] { "SystemConfig", "WeighField", "User", "InstrumentSet" }.Select(Count).ToArray();
            // These are the seeded row counts a fresh setup must leave behind.
            Assert.Equal(new[] { 11, 16, 1, 1 }, counts);

            string msg = "";
            // Adding the Origin field to Goods checks that an update adds a new column to an
            // existing table.
            Assert.True(UpdateWith("WiseWeight.xml", s => s.Elements("Table").Single(t => (string)t.Attribute("TableName") == "Goods").Add(Field("Origin")),
                update => update.UpdataSqliteDb(ref msg)), msg);

            Assert.Contains(Query("PRAGMA table_info(Goods)").Rows.Cast<DataRow>(), r => (string)r["name"] == "Origin");
            // The row counts must be unchanged, so running the update again does not seed the rows
            // a second time.
            Assert.Equal(counts, new[] { "SystemConfig", "WeighField", "User", "InstrumentSet" }.Select(Count));

            // The standalone edition's update builds the business tables as well as the local ones.
            new SqlSugarHelper().db.Ado.ExecuteCommand("drop table CameraSet; drop table Goods");
            string message = "";
            Assert.True(new UpdateDBService().UpdateDb(ref message), message);
            // Count would fail if the table were missing, so a count of zero shows both tables
            // were rebuilt and start empty.
            Assert.Equal(0, Count("CameraSet"));
            Assert.Equal(0, Count("Goods"));
        }

        [Fact]
        public void SchemaThatCannotBeAppliedFailsTheUpdate()
        {
            Db.Fresh();
            string msg = "";
            // A table that declares column A twice cannot be created, which makes the update fail.
            XElement RepeatedColumn() => new XElement("Table", new XAttribute("TableName", "Extra"), Field("A"), Field("A"));
            // A business table that cannot be created, and a local one before the SQL Server part.
            Assert.False(UpdateWith("WiseWeight.xml", s => s.Add(RepeatedColumn()), update => update.UpdataSqliteDb(ref msg)));
            Assert.False(UpdateWith("LocalCfg.xml", s => s.Add(RepeatedColumn()), update => update.UpdataSqlserverDb(ref msg)));
            // A field that does not read leaves the schema unread.
            Assert.False(UpdateWith("WiseWeight.xml", s => s.Element("Table").Element("Field").SetAttributeValue("Length", "long"), update => update.UpdataSqliteDb(ref msg)));
            Assert.Equal("XML表结构不正确。", msg);
        }

        [Fact]
        public void LoginChecksPasswordAndDeletionAndLogsIt()
        {
            Db.Fresh();
            var users = new UserService();
            string msg = "";
            Assert.True(users.CheckLogin(new User { UserName = "admin", PassWord = "123456" }, ref msg));
            Assert.Equal("登录成功", msg);
            Assert.False(users.CheckLogin(new User { UserName = "admin", PassWord = "654321" }, ref msg));
            Assert.Equal("密码错误", msg);
            Assert.False(users.CheckLogin(new User { UserName = "nobody", PassWord = "123456" }, ref msg));
            Assert.Equal("该用户不存在", msg);

            // Ordering by ID gives the log entries in the order they were written; the attempt by
            // an unknown user adds no entry, so there are only two.
            var logs = new OperationLogService().GetList(new QueryParam { Orders = "ID" });
            Assert.Equal(new[] { "admin 登录成功 登录", "admin 登录失败 密码错误" }, logs.Select(l => $"{l.UserName} {l.EventName} {l.DoWhat}"));
            Assert.True(logs[0].CreateTime > DateTime.Now.AddMinutes(-1));

            // After DeleteIsFixed the row still exists (see IsHasTheUserName below), yet login
            // reports the user as missing.
            Assert.True(users.DeleteIsFixed("admin"));
            Assert.False(users.CheckLogin(new User { UserName = "admin", PassWord = "123456" }, ref msg));
            Assert.Equal("该用户不存在", msg);
        }

        [Fact]
        public void UsersAreEditedListedAndDeleted()
        {
            Db.Fresh();
            var users = new UserService();
            // Stored passwords are DES-encrypted, while EditUser and CheckLogin take the plain
            // text.
            users.AddEntity2(new User { UserName = "ann", PassWord = CysaDex.Utility.Secret.DESEncryption("a1"), IsDelete = "0", CreateTime = DateTime.Now.AddDays(1) });
            users.AddEntity2(new User { UserName = "bob", PassWord = CysaDex.Utility.Secret.DESEncryption("b1"), IsDelete = "0", CreateTime = DateTime.Now.AddDays(2) });
            string msg = "";

            Assert.False(users.EditUser(new User { UserName = "ann", PassWord = "a2" }, "wrong", ref msg));
            Assert.Equal("旧密码错误，无法修改", msg);
            Assert.False(users.EditUser(new User { UserName = "zed", PassWord = "a2" }, "a1", ref msg));
            Assert.Equal("该用户不存在，修改失败", msg);
            Assert.True(users.EditUser(new User { UserName = "ann", PassWord = "a2" }, "a1", ref msg));
            Assert.True(users.CheckLogin(new User { UserName = "ann", PassWord = "a2" }, ref msg));

            Assert.True(users.IsHasTheUserName("bob"));
            Assert.True(users.DeleteIsFixed("bob"));
            Assert.False(users.DeleteIsFixed("zed"));
            // DeleteIsFixed keeps the row, so the name still counts as taken but drops out of
            // GetUsers; only DeleteName removes it, and a second DeleteName finds nothing and
            // returns false.
            Assert.True(users.IsHasTheUserName("bob"));
            Assert.Equal(new[] { "admin", "ann" }, users.GetUsers().Select(u => u.UserName));
            Assert.True(users.DeleteName("bob"));
            Assert.False(users.IsHasTheUserName("bob"));
            Assert.False(users.DeleteName("bob"));
        }

        [Fact]
        public void RightsAreReplacedInOneTransaction()
        {
            Db.Fresh();
            var auths = new UserAuthService();
            List<UserAuth> Rights(params string[] menus) => menus.Select(m => new UserAuth { UserName = "ann", MenuName = m }).ToList();
            // Each call replaces the user's whole set of rights: after the second call "称重" is
            // gone and only "报表" and "设置" remain.
            Assert.True(auths.addUserAuthListUseTran(Rights("称重", "报表"), "ann"));
            Assert.True(auths.addUserAuthListUseTran(Rights("报表", "设置"), "ann"));
            Assert.Equal(new[] { "报表", "设置" }, auths.GetUserAuth("ann").Select(a => a.MenuName));
            Assert.Equal("设置", auths.GetEntityByMenuName("设置", "ann").MenuName);
            Assert.Null(auths.GetEntityByMenuName("称重", "ann"));

            // An empty list takes every right away.
            Assert.True(auths.addUserAuthListUseTran(Rights(), "ann"));
            // The empty list still succeeds and leaves the user with no rights.
            Assert.Empty(auths.GetUserAuth("ann"));
        }
    }
}
