// Stand-in for the SqlSugar ORM (not served): only the members CysaDex calls, doing the real work
// on SQLite (Microsoft.Data.Sqlite) and SQL Server (System.Data.SqlClient).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// Only SQL Server and SQLite are here; SqlSugar's own DbType also has MySql, Oracle,
    /// PostgreSQL and more, with the same numbers for these two.
    /// </summary>
    public enum DbType
    {
        SqlServer = 1,
        Sqlite = 2
    }

    /// <summary>
    /// SystemTable: primary keys and identity columns are read from the database.
    /// </summary>
    public enum InitKeyType
    {
        SystemTable = 1
    }

    /// <summary>
    /// Only ascending order exists in this stub; SqlSugar's own OrderByType also has Desc.
    /// </summary>
    public enum OrderByType
    {
        Asc = 0
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }

        public DbType DbType { get; set; }

        /// <summary>
        /// Outside a transaction every call opens and closes its own connection.
        /// </summary>
        public bool IsAutoCloseConnection { get; set; }

        public InitKeyType InitKeyType { get; set; }
    }

    public class SugarParameter
    {
        /// <summary>
        /// The name is kept with a leading @, whether or not it was given.
        /// </summary>
        public SugarParameter(string name, object value)
        {
            ParameterName = name.StartsWith("@") ? name : "@" + name;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Entry point: raw SQL through Ado, and entity queries named after the class and its
    /// properties.
    /// </summary>
    public class SqlSugarClient
    {
        public SqlSugarClient(ConnectionConfig config)
        {
            CurrentConnectionConfig = config;
            Ado = new AdoProvider(this);
        }

        internal ConnectionConfig CurrentConnectionConfig { get; private set; }

        public AdoProvider Ado { get; private set; }

        public QueryableProvider<T> Queryable<T>() where T : class, new()
        {
            return new QueryableProvider<T>(this);
        }

        public InsertableProvider<T> Insertable<T>(T entity) where T : class, new()
        {
            return new InsertableProvider<T>(this, new List<T> { entity });
        }

        public InsertableProvider<T> Insertable<T>(List<T> entities) where T : class, new()
        {
            return new InsertableProvider<T>(this, entities);
        }

        public UpdateableProvider<T> Updateable<T>(T entity) where T : class, new()
        {
            return new UpdateableProvider<T>(this, new List<T> { entity });
        }

        public UpdateableProvider<T> Updateable<T>(List<T> entities) where T : class, new()
        {
            return new UpdateableProvider<T>(this, entities);
        }

        public DeleteableProvider<T> Deleteable<T>() where T : class, new()
        {
            return new DeleteableProvider<T>(this);
        }

        public DeleteableProvider<T> Deleteable<T>(T entity) where T : class, new()
        {
            return new DeleteableProvider<T>(this).ByEntity(entity);
        }

        public SimpleClient<T> GetSimpleClient<T>() where T : class, new()
        {
            return new SimpleClient<T>(this);
        }

        internal bool IsSqlServer
        {
            get { return CurrentConnectionConfig.DbType == DbType.SqlServer; }
        }

        internal DbConnection CreateConnection()
        {
            if (IsSqlServer)
                return new SqlConnection(CurrentConnectionConfig.ConnectionString);
            // Keys Microsoft.Data.Sqlite does not know (such as Version=3) are dropped.
            DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = CurrentConnectionConfig.ConnectionString };
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            foreach (string key in given.Keys)
            {
                try { sqlite[key] = given[key]; }
                catch (ArgumentException) { }
            }
            return new SqliteConnection(sqlite.ConnectionString);
        }

        internal string Quote(string name)
        {
            return IsSqlServer ? "[" + name + "]" : "\"" + name + "\"";
        }

        /// <summary>
        /// Columns, primary key and identity of the entity's table, read from the database.
        /// </summary>
        internal TableSchema GetSchema(Type entityType)
        {
            TableSchema schema = new TableSchema { Name = entityType.Name };
            if (IsSqlServer)
            {
                string sql = @"select c.name, c.is_identity, case when exists (select 1 from sys.indexes i join sys.index_columns ic
                    on ic.object_id = i.object_id and ic.index_id = i.index_id where i.object_id = c.object_id and i.is_primary_key = 1
                    and ic.column_id = c.column_id) then 1 else 0 end as pk from sys.columns c where c.object_id = OBJECT_ID(@table) order by c.column_id";
                foreach (System.Data.DataRow row in Ado.GetDataTable(sql, new { table = schema.Name }).Rows)
                {
                    schema.Columns.Add((string)row["name"]);
                    if (Convert.ToInt32(row["pk"]) == 1) schema.PrimaryKeys.Add((string)row["name"]);
                    if (Convert.ToBoolean(row["is_identity"])) schema.Identity = (string)row["name"];
                }
            }
            else
            {
                List<string> integerKeys = new List<string>();
                foreach (System.Data.DataRow row in Ado.GetDataTable("PRAGMA table_info(" + Quote(schema.Name) + ")").Rows)
                {
                    schema.Columns.Add((string)row["name"]);
                    if (Convert.ToInt32(row["pk"]) > 0) schema.PrimaryKeys.Add((string)row["name"]);
                    if (Convert.ToInt32(row["pk"]) > 0 && string.Equals(Convert.ToString(row["type"]), "INTEGER", StringComparison.OrdinalIgnoreCase)) integerKeys.Add((string)row["name"]);
                }
                // A single INTEGER PRIMARY KEY is SQLite's row id, given by the database.
                if (schema.PrimaryKeys.Count == 1 && integerKeys.Count == 1) schema.Identity = integerKeys[0];
            }
            if (schema.Columns.Count == 0)
                throw new InvalidOperationException("表不存在：" + schema.Name);
            return schema;
        }
    }

    internal class TableSchema
    {
        public string Name;
        public List<string> Columns = new List<string>();
        public List<string> PrimaryKeys = new List<string>();
        public string Identity;

        public List<string> KeysOrThrow()
        {
            if (PrimaryKeys.Count == 0)
                throw new InvalidOperationException("表没有主键：" + Name);
            return PrimaryKeys;
        }
    }
}
