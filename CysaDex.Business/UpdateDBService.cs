/*
 * Brings a database schema up to date from XML table descriptions: a table missing from the
 * database is created, and a field missing from an existing table is added as a column; nothing is
 * dropped or retyped. UpdateDb picks the SQLite or SQL Server path from SqlSugarHelper.DbType.
 * Both paths first apply LocalCfg.xml to the SQLite connection, then apply the main schema file to
 * the target database, and finally run a seed SQL script as one command. GetDBTableList parses the
 * XML, and GetSqliteFiledSql and GetSqlServerFiledSql each turn one field into a column
 * definition.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel.Sys;
using CysaDex.Utility;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace CysaDex.Business
{
    public class UpdateDBService : BaseService<DBTable>
    {
        /// <summary>
        /// Helper bound to SQLite; it serves the LocalCfg.xml schema on both paths, and also the
        /// main schema and seed script on the SQLite path.
        /// </summary>
        private SqlSugarHelper dalSqlite;
        /// <summary>
        /// Stays null until UpdataSqlserverDb creates it, and is used only inside that method.
        /// </summary>
        private SqlSugarHelper dalSqlServer;

        /// <summary>
        /// Only the SQLite helper is built here, because both update paths touch SQLite first; the
        /// SQL Server helper is created later, after the database-creation step.
        /// </summary>
        public UpdateDBService()
        {
            dalSqlite = new SqlSugarHelper(DBType.Sqlite);
            TableName = "DBTable";
            ExtendTableName = "DBTable";
        }

        /// <summary>
        /// 更新数据库，如果没建表就先创建表，如果有了表就添加字段
        /// </summary>
        /// <returns></returns>
        public  bool UpdateDb(ref string Msg)
        {
            //判断当前是sqlite还是sqlserver
            if (SqlSugarHelper.DbType == DBType.Sqlite)
            {
                // The SQLite path applies both XML schemas and the Sqlite.sql seed to the same
                // SQLite connection.
                return UpdataSqliteDb(ref Msg);
            }
            else
            {
                // Any other DbType value takes the SQL Server path, which still updates the local
                // SQLite schema before it does anything else.
                return UpdataSqlserverDb(ref Msg);
            }
        }

        /// <summary>
        /// 更新本地数据库
        /// </summary>
        /// <returns></returns>
        private bool UpdateLocSqliteDb(ref string Msg)
        {
            // The schema file is located under the application's base directory in Data\SQL, so
            // the path does not depend on the current working directory.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SQL", "LocalCfg.xml");
            bool result = BaseUpdataSqliteDb(path, ref Msg);
            return result;
        }

        /// <summary>
        /// 更新读写数据库
        /// </summary>
        /// <returns></returns>
        public bool UpdataSqliteDb(ref string Msg)
        {
            bool result = false;
            // The main schema and the seed run only after LocalCfg.xml has been applied; if that
            // step fails, the method returns false and keeps the Msg text it set.
            if (UpdateLocSqliteDb(ref Msg))
            {
                try
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SQL", "WiseWeight.xml");
                    // A schema failure returns false before the seed script runs, so seed
                    // statements never run against tables that may be missing.
                    if (!BaseUpdataSqliteDb(path, ref Msg))
                        return result;

                    #region 更新初始数据

                    string tt;
                    StringBuilder sb = new StringBuilder();
                    string pathsql = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SQL", "Sqlite.sql");
                    // The seed file is read line by line and rejoined with '\n', so the whole
                    // script reaches ExecuteCommand as one text; a missing file throws and ends in
                    // the catch below.
                    using (StreamReader sr = new StreamReader(pathsql))
                    {
                        while ((tt = sr.ReadLine()) != null)
                        {
                            sb.Append(tt + '\n');
                        }
                    }
                    // This runs on every call, so a script that inserts fixed rows will meet rows
                    // from earlier runs; how those rows are handled depends on the script itself.
                    dalSqlite.db.Ado.ExecuteCommand(sb.ToString());

                    #endregion 更新初始数据

                    result = true;
                }
                catch (Exception ex)
                {
                    // Failures in the schema file, the seed file or the script execution all
                    // report this same text; the exception itself goes only to SysLog.
                    Msg = string.Format("更新数据库错误。");
                    SysLog.Error("【更新数据库】" + Msg + ex);
                }
            }
            return result;
        }

        /// <summary>
        /// 更新sqlite数据表
        /// </summary>
        /// <param name="path"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        private bool BaseUpdataSqliteDb(string path, ref string Msg)
        {
            // Statements run one at a time without a transaction, so a failure partway through
            // leaves earlier tables and columns in place; a later run adds only what is still
            // missing, because each step first checks what exists.
            try
            {
                // A null list means the XML could not be read, and Msg already holds that text; an
                // empty list skips all work and still returns true.
                List<DBTable> tables = GetDBTableList(path, ref Msg);
                if (tables == null)
                    return false;
                string sql = "";
                string fieldstr = "";
                DataTable dt;

                List<string> tableNames = new List<string>();
                List<string> fileNames = new List<string>();

                if (tables != null && tables.Count > 0)
                {
                    #region 获取所有表名

                    // sqlite_master lists every schema object, and names starting with sqlite_
                    // belong to SQLite itself, so they are left out. The names are gathered once
                    // before the loop, so a table named twice in the XML would be created twice,
                    // and the second CREATE would fail into the catch.
                    sql = "select name from sqlite_master where name not like 'sqlite_%'";
                    dt = dalSqlite.db.Ado.GetDataTable(sql);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            tableNames.Add(dt.Rows[i]["name"].ToString());
                        }
                    }

                    #endregion 获取所有表名

                    foreach (DBTable tb in tables)
                    {
                        //判断表是否存在
                        if (tableNames.Contains(tb.TableName))
                        {
                            #region 获取所有字段名

                            sql = string.Format("PRAGMA  table_info('{0}')", tb.TableName);
                            dt = dalSqlite.db.Ado.GetDataTable(sql);
                            fileNames.Clear();
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    fileNames.Add(dt.Rows[i]["name"].ToString());
                                }
                            }

                            #endregion 获取所有字段名

                            #region 添加不存在的字段

                            foreach (DBField fi in tb.Fields)
                            {
                                // Matching is by name alone, so a field that exists with a
                                // different type, nullability or default is left unchanged.
                                if (!fileNames.Contains(fi.FiledName))
                                {
                                    // Example: table T lacking field Qty (int, IsNULL 0,
                                    // DefaultValue 0) gives ALTER TABLE T ADD COLUMN Qty INTEGER
                                    // NOT NULL default 0, with extra spaces between the parts.
                                    sql = string.Format("ALTER  TABLE  {0} ADD COLUMN  {1}", tb.TableName, GetSqliteFiledSql(fi));
                                    dalSqlite.db.Ado.ExecuteCommand(sql);
                                }
                            }

                            #endregion 添加不存在的字段
                        }
                        else
                        {
                            sql = "CREATE TABLE " + tb.TableName + " (";
                            fieldstr = "";

                            #region 单个表

                            foreach (DBField fi in tb.Fields)
                            {
                                fieldstr += GetSqliteFiledSql(fi) + ",";
                            }
                            // Each field definition is followed by a comma, and this cut drops the
                            // final one. A table element with no field children leaves an empty
                            // string, so Substring gets length -1, throws, and the method returns
                            // false.
                            fieldstr = fieldstr.Substring(0, fieldstr.Length - 1);

                            #endregion 单个表

                            sql += fieldstr + ");";
                            dalSqlite.db.Ado.ExecuteCommand(sql);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Msg = string.Format("更新数据库错误。");
                SysLog.Error("【更新数据库】" + Msg + ex);
                return false;
            }
        }

        /// <summary>
        /// 更新sqlserver数据
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public bool UpdataSqlserverDb(ref string Msg)
        {
            try
            {
                // On the SQL Server path the local SQLite schema is still updated first; if that
                // fails, the method returns false without touching SQL Server.
                if (UpdateLocSqliteDb(ref Msg))
                {
                    // Server, user and password come from appSettings; the password is passed
                    // through Secret.DESDecrypt before it goes into the connection string.
                    string serverName = System.Configuration.ConfigurationManager.AppSettings["DBIP"];
                    string DBName = "master";
                    string userName = System.Configuration.ConfigurationManager.AppSettings["DBUser"];
                    string password = System.Configuration.ConfigurationManager.AppSettings["DBPassword"];
                    password = Secret.DESDecrypt(password);
                    string strConn = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Pooling=true;Max Pool Size=200;Min Pool Size=5;", serverName, DBName, userName, password);
                    // This client connects to master because the application database may not
                    // exist yet, and it is used only for the creation step.
                    SqlSugarClient db = new SqlSugarClient
                    (
                        new ConnectionConfig()
                        {
                            ConnectionString = strConn,
                            DbType = SqlSugar.DbType.SqlServer,//设置数据库类型
                            IsAutoCloseConnection = true,//自动释放数据务，如果存在事务，在事务结束后释放
                            InitKeyType = InitKeyType.SystemTable
                        }
                     );

                    // The database is created only when sys.databases has no entry with that name,
                    // which makes this step repeatable on every update.
                    string sql = @"if not exists (select * from sys.databases where name = 'WiseWeight')
                                begin
                                  create database WiseWeight
                                end";
                    db.Ado.ExecuteCommand(sql);

                    // From here on, all table work goes through this SqlSugarHelper for SQL Server
                    // rather than through the master connection.
                    dalSqlServer = new SqlSugarHelper(DBType.SqlServer);
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SQL", "WiseWeight.xml");
                    List<DBTable> tables = GetDBTableList(path, ref Msg);
                    if (tables == null)
                        return false;
                    string fieldstr = "";
                    DataTable dt;
                    List<string> tableNames = new List<string>();
                    List<string> fileNames = new List<string>();

                    if (tables != null && tables.Count > 0)
                    {
                        #region 获取所有表名

                        // Together the two branches cover every row of sys.tables: tables with a
                        // table-level extended property (minor_id 0) come from the first branch,
                        // and all other tables from the second. Only tblname is read, and a table
                        // listed more than once does not affect the Contains check.
                        sql = @"select * from
                            (select t.name as tblname,ep.value as tbldesc,s.name as sName   from sys.tables as t join sys.schemas as s on  s.schema_id=t.schema_id 
                            join sys.extended_properties as ep on ep.major_id=t.object_id
                            where ep.minor_id=0 

                            union all

                            select t.name as tblname,t.name,s.name   from sys.tables as t join sys.schemas as s on  s.schema_id=t.schema_id 
                            where     t.object_id not in 
                            (select t.object_id   from sys.tables as t join sys.schemas as s on  s.schema_id=t.schema_id 
                            join sys.extended_properties as ep on ep.major_id=t.object_id
                            where ep.minor_id=0 )
                            )A";
                        dt = dalSqlServer.db.Ado.GetDataTable(sql);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                tableNames.Add(dt.Rows[i]["tblname"].ToString());
                            }
                        }

                        #endregion 获取所有表名

                        foreach (DBTable tb in tables)
                        {
                            //判断表是否存在
                            if (tableNames.Contains(tb.TableName))
                            {
                                #region 获取所有字段名

                                // Lists the table's columns in column_id order by joining
                                // sys.columns to sys.types on system_type_id. sysname is excluded
                                // because it shares its system type with nvarchar and would
                                // otherwise repeat each nvarchar column. Only colname is used.
                                sql = string.Format(@"select a.tablename,e.value as col_desname,a.colname,a.typename,a.max_length,a.is_nullable,a.column_id from
                                        (
                                        select t.name as tablename,c.name as colname, y.name as typename, c.max_length, c.is_nullable
                                        ,c.object_id,c.column_id
                                        from sys.tables as t, sys.columns as c,  sys.types as y where 
                                        t.object_id =c.object_id and c.system_type_id =y.system_type_id
                                        and y.name!='sysname' 
                                        )a  left join sys.extended_properties as e on a.object_id=e.major_id and a.column_id=e.minor_id
                                        where tablename='{0}'  order by a.column_id", tb.TableName);
                                dt = dalSqlServer.db.Ado.GetDataTable(sql);
                                fileNames.Clear();
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {
                                        fileNames.Add(dt.Rows[i]["colname"].ToString());
                                    }
                                }

                                #endregion 获取所有字段名

                                #region 添加不存在的字段

                                foreach (DBField fi in tb.Fields)
                                {
                                    if (!fileNames.Contains(fi.FiledName))
                                    {
                                        // T-SQL ADD takes no COLUMN keyword. A new NOT NULL column
                                        // on a table that already has rows needs a DefaultValue
                                        // before SQL Server will accept it.
                                        sql = string.Format("ALTER  TABLE  dbo.[{0}] ADD   {1}", tb.TableName, GetSqlServerFiledSql(fi));
                                        dalSqlServer.db.Ado.ExecuteCommand(sql);
                                    }
                                }
                               
                                #endregion 添加不存在的字段
                            }
                            else
                            {
                                // The brackets let the XML use table names that are SQL Server
                                // keywords, such as User.
                                sql = "CREATE TABLE dbo.[" + tb.TableName + "] (";
                                fieldstr = "";

                                #region 单个表

                                foreach (DBField fi in tb.Fields)
                                {
                                    fieldstr += GetSqlServerFiledSql(fi) + ",";
                                }
                                // This is the same trailing-comma cut as on the SQLite path; a
                                // table with no fields throws here, and the method returns false.
                                fieldstr = fieldstr.Substring(0, fieldstr.Length - 1);

                                #endregion 单个表

                                sql += fieldstr + ");";
                                dalSqlServer.db.Ado.ExecuteCommand(sql);
                            }
                        }

                        //执行数据添加方案

                        StringBuilder sb = new StringBuilder();
                        // The seed script runs only when the XML listed at least one table, and
                        // only after all CREATE and ALTER steps. The file is rejoined line by line
                        // and sent as a single command, with fieldstr reused as the line buffer.
                        string pathsql = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SQL", "SqlServer.sql");
                        using (StreamReader sr = new StreamReader(pathsql))
                        {
                            while ((fieldstr = sr.ReadLine()) != null)
                            {
                                sb.Append(fieldstr + '\n');
                            }
                        }
                       
                        dalSqlServer.db.Ado.ExecuteCommand(sb.ToString());
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // This handler leaves Msg unchanged, so the caller gets only false from this path;
                // the full exception goes to SysLog.
                SysLog.Error("【更新sqlserver数据库】" + ex);
                return false;
            }
        }

        /// <summary>
        /// 获取数据库表
        /// </summary>
        /// <param name="path"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        private List<DBTable> GetDBTableList(string path, ref string Msg)
        {
            // The list is returned only if the whole file parses; any error returns null instead
            // of a partial list.
            List<DBTable> dbtbList = new List<DBTable>();
            try
            {
                XmlDocument xml = new XmlDocument();
                XmlReaderSettings xmlr = new XmlReaderSettings();
                xmlr.IgnoreComments = true;
                using XmlReader xmlrd = XmlReader.Create(path, xmlr);
                xml.Load(xmlrd);
                // Expected layout: a Root element whose child elements are tables with a TableName
                // attribute, each holding one child element per field. Comments are skipped by the
                // reader settings; any other non-element child fails the XmlElement cast, and the
                // whole read returns null.
                XmlNode xn = xml.SelectSingleNode("Root");
                System.Xml.XmlNodeList nodelist = xn.ChildNodes;
                foreach (XmlNode node in nodelist)
                {
                    DBTable dbtbClass = new DBTable();
                    XmlElement el = (XmlElement)node;
                    dbtbClass.TableName = el.GetAttribute("TableName").ToString();
                    XmlNodeList nodelistField = el.ChildNodes;

                    foreach (XmlNode nodeField in nodelistField)
                    {
                        DBField dbfild = new DBField();
                        XmlElement elField = (XmlElement)nodeField;
                        dbfild.DataType = elField.GetAttribute("DataType").ToString();
                        // DecimalLength, IsNULL, PrimaryKey and Length go through Convert.ToInt32.
                        // GetAttribute returns an empty string for a missing attribute, which
                        // Convert.ToInt32 rejects with a FormatException, so these four attributes
                        // are required on every field, even where the type ignores them.
                        dbfild.DecimalLength = Convert.ToInt32(elField.GetAttribute("DecimalLength"));
                        dbfild.FiledName = elField.GetAttribute("FiledName").ToString();
                        dbfild.IsNULL = Convert.ToInt32(elField.GetAttribute("IsNULL"));
                        dbfild.PrimaryKey = Convert.ToInt32(elField.GetAttribute("PrimaryKey"));
                        dbfild.Length = Convert.ToInt32(elField.GetAttribute("Length"));
                        // DefaultValue is the only optional attribute; when it is absent the value
                        // is an empty string, which both column builders treat as no default.
                        dbfild.DefaultValue = elField.HasAttribute("DefaultValue") ? elField.GetAttribute("DefaultValue").ToString() : "";

                        dbtbClass.Fields.Add(dbfild);
                    }
                    dbtbList.Add(dbtbClass);
                }
            }
            catch (Exception ex)
            {
                // A missing file, a missing Root element and a bad attribute all end here; the
                // error is logged at Info level with only the exception message.
                Msg = string.Format("XML表结构不正确。");
                SysLog.Info("【读取XML表结构】" + Msg + ex.Message);
                return null;
            }

            return dbtbList;
        }

        /// <summary>
        /// 获取SQLite字段SQL
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetSqliteFiledSql(DBField field)
        {
            // Builds the name, type, key, nullability and default in that order. Example:
            // FiledName Qty, DataType int, PrimaryKey 0, IsNULL 0, DefaultValue 0 gives "Qty
            // INTEGER  NOT NULL   default 0".
            string sql = field.FiledName;
            string str = "";
            // DataType is matched exactly and case-sensitively; a value outside these five adds no
            // type name, which SQLite accepts as a column without a declared type.
            if (field.DataType == "string")
            {
                sql += " TEXT ";
                // A string default is wrapped in single quotes, so DefaultValue abc gives default
                // 'abc'; numeric defaults are inserted as written.
                str = " default '" + field.DefaultValue + "'";
            }
            else if (field.DataType == "int")
            {
                sql += " INTEGER ";
                str = " default " + field.DefaultValue;
            }
            else if (field.DataType == "decimal")
            {
                sql += " REAL ";
                str = " default " + field.DefaultValue;
            }
            else if (field.DataType == "datetime")
            {
                // datetime and bitres leave str empty, so any DefaultValue given for them is not
                // written.
                sql += " datetime ";
            }
            else if (field.DataType == "bitres")
            {
                sql += " BLOB ";
            }
            //是否是主键
            if (field.PrimaryKey == 1)
            {
                sql += " PRIMARY KEY "; //不自增主键
            }
            else if (field.PrimaryKey == 2)
            {
                // SQLite accepts AUTOINCREMENT only on an INTEGER PRIMARY KEY, so PrimaryKey 2
                // fits only int fields; 1 adds a plain primary key, and any other value adds none.
                sql += " PRIMARY KEY AUTOINCREMENT "; //自增主键
            }
            //是否可空
            if (field.IsNULL == 1)
                sql += " NULL ";
            else
            {
                // Only IsNULL 1 makes a column nullable; 0 or any other value gives NOT NULL.
                // SQLite refuses ALTER TABLE ADD COLUMN for a NOT NULL column without a non-null
                // default, so a field added later to an existing table needs IsNULL 1 or a
                // DefaultValue.
                sql += " NOT NULL  ";
            }
            //默认值
            if (!string.IsNullOrEmpty(field.DefaultValue))
            {
                sql += str;
            }
            return sql;
        }

        /// <summary>
        /// 获取SqlServer字段SQL
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetSqlServerFiledSql(DBField field)
        {
            // Follows the same order as the SQLite builder, with SQL Server types. Example:
            // FiledName Price, DataType decimal, DecimalLength 2, PrimaryKey 0, IsNULL 1,
            // DefaultValue 0 gives "Price decimal(18,2)  NULL  default 0".
            string sql = field.FiledName;
            string str = "";
            if (field.DataType == "string")
            {
                // Length sets the nvarchar size, so a string field with Length 50 becomes
                // nvarchar(50); the default uses an N'' literal so that it stays Unicode.
                sql += " nvarchar(" + field.Length.ToString() + ") ";
                str = " default N'" + field.DefaultValue + "'";
            }
            else if (field.DataType == "int")
            {
                sql += " int ";
                str = " default " + field.DefaultValue;
            }
            else if (field.DataType == "decimal")
            {
                // Precision is fixed at 18, and DecimalLength gives the scale.
                sql += " decimal(18," + field.DecimalLength.ToString() + ") ";
                str = " default " + field.DefaultValue;
            }
            else if (field.DataType == "datetime")
            {
                sql += " datetime ";
            }
            else if (field.DataType == "bitres")
            {
                sql += " varbinary(MAX) ";
            }
            //是否是主键
            if (field.PrimaryKey == 1)
            {
                sql += " PRIMARY KEY "; //不自增主键
            }
            else if (field.PrimaryKey == 2)
            {
                // IDENTITY(1,1) numbers new rows from 1 in steps of 1.
                sql += " PRIMARY KEY IDENTITY(1,1) "; //自增主键
            }
            //是否可空
            if (field.IsNULL == 1)
                sql += " NULL ";
            else
            {
                sql += " NOT NULL ";
            }
            //默认值：新加的非空字段以它填充已有的行
            if (!string.IsNullOrEmpty(field.DefaultValue))
            {
                sql += str;
            }
            return sql;
        }
    }
}
