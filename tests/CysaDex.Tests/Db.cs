using System;
using System.IO;
using CysaDex.Business;
using Microsoft.Data.Sqlite;
using Xunit;

namespace CysaDex.Tests
{
    internal static class Db
    {
        public static string Folder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "DB");

        /// <summary>A new standalone database, built from the shipped schema and initial rows.</summary>
        public static void Fresh()
        {
            SqliteConnection.ClearAllPools();
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            string msg = "";
            Assert.True(new UpdateDBService().UpdataSqliteDb(ref msg), msg);
        }
    }
}
