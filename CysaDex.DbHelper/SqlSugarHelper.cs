/*
 * Builds a SqlSugar client for either a local SQLite file or a SQL Server described in app
 * settings, then runs hand-assembled select statements through it for plain lists, DataTables and
 * paged results. The VersionType setting, read by Edition, decides which database is used unless a
 * caller passes a DBType explicitly. Every query method first rewrites {n} placeholders in the
 * table name and where clause into @Pn names via SqlStatementParametered. It then builds matching
 * @P0, @P1... parameters from the values array via ChangeSugarParameter, so placeholder numbers
 * must follow the order of the values. All query methods log failures and return null rather than
 * throwing.
 */
using CysaDex.Utility;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;

namespace CysaDex.DbHelper
{
    /// <summary>
    /// 数据源
    /// </summary>
    public enum DBType
    {
        /// <summary>
        /// Sqlite 数据库
        /// </summary>
        Sqlite = 0,
        /// <summary>
        /// SqlServer数据库
        /// </summary>
        SqlServer = 1,
    }

    /// <summary>
    /// Each instance owns one client in db, built once in the constructor; dbType picks both the
    /// connection and the SQL dialect for every query method, so a helper never switches database
    /// after construction.
    /// </summary>
    public class SqlSugarHelper
    {
        /// <summary>
        /// 数据库实例
        /// </summary>
        public SqlSugarClient db;


        /// <summary>
        /// 数据库类型：按VersionType的版本（主数据库）
        /// </summary>
        public static DBType DbType = Edition();

        /// <summary>
        /// 本实例的数据库类型
        /// </summary>
        private DBType dbType;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SqlSugarHelper()
        {
            // Also refreshes the shared static DbType, so constructing with no argument re-reads
            // VersionType; the DBType overload below leaves the static value untouched.
            DbType = dbType = Edition();
            InsSqlSugarHelper();
        }

        /// <summary>
        /// VersionType给出的版本：单机版为Sqlite，其余为SqlServer
        /// </summary>
        private static DBType Edition()
        {
            // A missing VersionType key yields null, which fails the comparison and selects SQL
            // Server; only the exact standalone-edition value selects Sqlite.
            var verType = System.Configuration.ConfigurationManager.AppSettings["VersionType"];
            return verType == "单机版" ? DBType.Sqlite : DBType.SqlServer;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_dbType">数据库类型</param>
        public SqlSugarHelper(DBType _dbType)
        {
            // Lets a caller choose the database regardless of VersionType, while the static DbType
            // keeps reflecting the configured edition.
            dbType = _dbType;
            InsSqlSugarHelper();
        }


        /// <summary>
        /// 实例化SqlSugar
        /// </summary>
        private void InsSqlSugarHelper()
        {
            // A failure here is only logged and leaves db null; each later query then fails inside
            // its own try block and returns null.
            try
            {
                if (dbType == DBType.Sqlite)            //Sqlite数据库
                {
                    string dbName = "WiseWeight.db";
                    // The trailing separator is needed because the file name is appended by plain
                    // string concatenation below, giving BaseDirectory, Data, DB and then the file
                    // name.
                    var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "DB") + Path.DirectorySeparatorChar;
                    // The folder must exist before SQLite can create the database file on first
                    // use.
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    var connectionString = string.Format("DataSource={0}; Version=3;", path + dbName);

                    // IsAutoCloseConnection makes SqlSugar open and close the connection per
                    // operation, so the shared client holds no open connection between calls.
                    db = new SqlSugarClient(new ConnectionConfig()
                    {
                        ConnectionString = connectionString,
                        DbType = SqlSugar.DbType.Sqlite,
                        IsAutoCloseConnection = true,
                        InitKeyType = InitKeyType.SystemTable
                    });
                }
                else                                        //SqlServer数据库
                {
                    // DBIP supplies only the Data Source value of the connection string built
                    // below.
                    var connectionString = ConfigurationManager.AppSettings["DBIP"];
                    var DBName = ConfigurationManager.AppSettings["DBName"];
                    var DBUser = ConfigurationManager.AppSettings["DBUser"];
                    var DBPassword = ConfigurationManager.AppSettings["DBPassword"];
                    // The password is stored encrypted in configuration and must be decrypted
                    // before it goes into the connection string.
                    DBPassword = Secret.DESDecrypt(DBPassword);
                    // Pooling keeps between 5 and 200 connections for this connection string.
                    var connectionString1 = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Pooling=true;Max Pool Size=200;Min Pool Size=5;", connectionString, DBName, DBUser, DBPassword);
                    db = new SqlSugarClient(new ConnectionConfig()
                    {
                        ConnectionString = connectionString1,
                        DbType = SqlSugar.DbType.SqlServer,
                        IsAutoCloseConnection = true,
                        InitKeyType = InitKeyType.SystemTable
                    });
                }

            }
            catch (Exception ex)
            {
                // Only the message is logged here, whereas the query methods log the full
                // exception text.
                SysLog.Error("【实例化SqlSugarHelper】" + ex.Message);
            }
        }
        /// <summary>
        /// 获取查询结果
        /// </summary>
        public List<T> GetList<T>(string tblName, string getFileds, string orders, int topNum, string strWhere, params object[] parameterValue) where T : new()
        {
            try
            {
                // The table name and where clause may carry {n} placeholders; getFileds and orders
                // are not rewritten, so braces there stay literal. For example, "Id={0} and
                // Name={1}" with values 5 and "a" becomes "Id=@P0 and Name=@P1", bound to @P0=5
                // and @P1="a".
                tblName = SqlStatementParametered(tblName);
                strWhere = SqlStatementParametered(strWhere);
                List<SugarParameter> sugarParameter = ChangeSugarParameter(parameterValue);
                StringBuilder sb = new StringBuilder();
                // A topNum of 0 means no row limit; with topNum 10 the Sqlite statement ends in
                // limit 10 offset 0, while SQL Server puts top 10 right after select.
                if (dbType == DBType.Sqlite)            //Sqlite数据库
                {
                    if (!string.IsNullOrEmpty(orders))
                        orders = " order by " + orders + " ";
                    if (!string.IsNullOrEmpty(strWhere))
                        strWhere = " where " + strWhere + " ";
                    string top = "";
                    if (topNum != 0)
                        top = " limit " + topNum.ToString() + " offset 0 ";
                    // A null or empty where clause or order formats as nothing, leaving only extra
                    // spaces in the statement.
                    sb.AppendFormat("select {0} from {1} {2} {3} {4}", getFileds, tblName, strWhere, orders, top);
                }
                else                                    //SqlServer数据库
                {
                    if (!string.IsNullOrEmpty(orders))
                        orders = " order by " + orders + " ";
                    string top = "";
                    if (topNum != 0)
                        top = " top " + topNum.ToString() + " ";
                    if (!string.IsNullOrEmpty(strWhere))
                        strWhere = " where " + strWhere + " ";
                    sb.Append(" select " + top);
                    sb.Append(getFileds);

                    sb.Append(" from " + tblName);
                    sb.Append(strWhere);
                    sb.Append(orders);
                }
                var list = db.Ado.SqlQuery<T>(sb.ToString(), sugarParameter);
                return list;
            }
            catch (Exception ex)
            {
                SysLog.Error("【GetList<T>】" + ex.ToString());
                // Failure returns null rather than an empty list, so callers must check for null.
                return null;
            }
        }


        /// <summary>
        /// 获取DataTable
        /// </summary>
        public DataTable GetDataTable(string tblName, string getFileds, string orders, int topNum, string strWhere, params object[] parameterValue)
        {
            try
            {
                // Builds the statement exactly as GetList does and differs only in the executor,
                // so any change to the SQL layout must be made in both methods.
                tblName = SqlStatementParametered(tblName);
                strWhere = SqlStatementParametered(strWhere);
                List<SugarParameter> sugarParameter = ChangeSugarParameter(parameterValue);
                StringBuilder sb = new StringBuilder();

                if (dbType == DBType.Sqlite)            //Sqlite数据库
                {
                    if (!string.IsNullOrEmpty(orders))
                        orders = " order by " + orders + " ";
                    if (!string.IsNullOrEmpty(strWhere))
                        strWhere = " where " + strWhere + " ";
                    string top = "";
                    if (topNum != 0)
                        top = " limit " + topNum.ToString() + " offset 0 ";
                    sb.AppendFormat("select {0} from {1} {2} {3} {4}", getFileds, tblName, strWhere, orders, top);
                }
                else                                    //SqlServer数据库
                {
                    if (!string.IsNullOrEmpty(orders))
                        orders = " order by " + orders + " ";
                    string top = "";
                    if (topNum != 0)
                        top = " top " + topNum.ToString() + " ";
                    if (!string.IsNullOrEmpty(strWhere))
                        strWhere = " where " + strWhere + " ";
                    sb.Append(" select " + top);
                    sb.Append(getFileds);
                    sb.Append(" from " + tblName);
                    sb.Append(strWhere);
                    sb.Append(orders);
                }

                var list = db.Ado.GetDataTable(sb.ToString(), sugarParameter);
                return list;
            }
            catch (Exception ex)
            {
                SysLog.Error("【GetDataTable】" + ex.ToString());
                return null;
            }
        }


        /// <summary>
        /// 获取分页结果
        /// </summary>
        /// <param name="tblName">表名称</param>
        /// <param name="getFileds">获取的字段</param>
        /// <param name="orders">排序字段</param>
        /// <param name="pageSize">每页数目</param>
        /// <param name="currentPageIndex">当前页码</param>
        /// <param name="allcount">返回总数目</param>
        /// <param name="strWhere">查询条件</param>
        /// <param name="parameterValue">参数值 (参数值之间只能包含整数、字符串、日期类型的参数，严禁其他变相的条件注入。多个参数分别用@P0、@P1、@P2...代替)</param>
        public List<T> GetPageList<T>(string tblName, string getFileds, string orders, int pageSize, int currentPageIndex, out int allcount, string strWhere, params object[] parameterValue) where T : new()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // currentPageIndex is 1-based, and orders must be non-empty: both dialects emit
                // order by unconditionally, and an empty value produces invalid SQL that ends in
                // the catch.
                tblName = SqlStatementParametered(tblName);
                strWhere = SqlStatementParametered(strWhere);
                List<SugarParameter> sugarParameter = ChangeSugarParameter(parameterValue);
                if (dbType == DBType.Sqlite)            //Sqlite数据库
                {
                    string strWhereDe = "";
                    if (!string.IsNullOrEmpty(strWhere))
                        strWhereDe = " where " + strWhere;
                    // The offset skips earlier pages: pageSize 20 and page 3 give limit 20 offset
                    // 40, which returns rows 41 to 60.
                    sb.Append("select " + getFileds + " from " + tblName + " " + strWhereDe + " order by " + orders + " limit " + pageSize.ToString() + " offset " + (pageSize * (currentPageIndex - 1)).ToString());
                }
                else                                    //SqlServer数据库
                {
                    // SQL Server numbers the filtered rows with ROW_NUMBER in the requested order
                    // and keeps those above pageSize*(page-1) and up to pageSize*page. The outer
                    // select * also returns the RowNumber column.
                    sb.Append(" SELECT  * FROM (");
                    sb.Append(" SELECT " + getFileds + ",ROW_NUMBER() OVER (ORDER BY " + orders + ") AS RowNumber FROM " + tblName);
                    if (!string.IsNullOrEmpty(strWhere))
                        sb.Append(" where " + strWhere);
                    sb.Append(" ) A");
                    // The products are written into the SQL as text and evaluated by the server;
                    // pageSize 20 and page 3 produce RowNumber>20*2 and RowNumber <= 20*3, keeping
                    // rows 41 through 60.
                    sb.Append(" WHERE (RowNumber>" + pageSize + "*" + (currentPageIndex - 1) + " and RowNumber <= " + pageSize + "*" + currentPageIndex + ")");
                }

                var list = db.Ado.SqlQuery<T>(sb.ToString(), sugarParameter);

                sb.Clear();
                // The total ignores paging and reuses the same where clause and parameter list, so
                // allcount counts all matching rows; for example, 95 rows with pageSize 20 means
                // five pages.
                sb.Append(" select count(0) from " + tblName);
                if (!string.IsNullOrEmpty(strWhere))
                    sb.Append(" where " + strWhere);
                var scalar = db.Ado.GetScalar(sb.ToString(), sugarParameter);
                // If the scalar text does not parse as an integer, allcount is left at 0.
                int.TryParse(scalar.ToString(), out allcount);

                return list;
            }
            catch (Exception ex)
            {
                SysLog.Error("【GetPageList<T>】" + ex.ToString());
                // The out parameter must be assigned on every path, so the failure path sets it to
                // 0 while returning null.
                allcount = 0;
                return null;
            }
        }


        /// <summary>
        /// 获取DataTable分页结果
        /// </summary>
        /// <param name="tblName">表名称</param>
        /// <param name="getFileds">获取的字段</param>
        /// <param name="orders">排序字段</param>
        /// <param name="pageSize">每页数目</param>
        /// <param name="currentPageIndex">当前页码</param>
        /// <param name="allcount">返回总数目</param>
        /// <param name="strWhere">查询条件</param>
        /// <param name="parameterValue">参数值 (参数值之间只能包含整数、字符串、日期类型的参数，严禁其他变相的条件注入。多个参数分别用@P0、@P1、@P2...代替)</param>
        public DataTable GetDataTablePageList(string tblName, string getFileds, string orders, int pageSize, int currentPageIndex, out int allcount, string strWhere, params object[] parameterValue)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // Mirrors GetPageList but returns a DataTable; on SQL Server the table carries the
                // extra RowNumber column, which the Sqlite branch does not produce.
                tblName = SqlStatementParametered(tblName);
                strWhere = SqlStatementParametered(strWhere);
                List<SugarParameter> sugarParameter = ChangeSugarParameter(parameterValue);
                if (dbType == DBType.Sqlite)            //Sqlite数据库
                {
                    string strWhereDe = "";
                    if (!string.IsNullOrEmpty(strWhere))
                        strWhereDe = " where " + strWhere;
                    sb.Append("select " + getFileds + " from " + tblName + " " + strWhereDe + " order by " + orders + " limit " + pageSize.ToString() + " offset " + (pageSize * (currentPageIndex - 1)).ToString());
                }
                else                                    //SqlServer数据库
                {
                    sb.Append(" SELECT  * FROM (");
                    sb.Append(" SELECT " + getFileds + ",ROW_NUMBER() OVER (ORDER BY " + orders + ") AS RowNumber FROM " + tblName);
                    if (!string.IsNullOrEmpty(strWhere))
                        sb.Append(" where " + strWhere);
                    sb.Append(" ) A");
                    sb.Append(" WHERE (RowNumber>" + pageSize + "*" + (currentPageIndex - 1) + " and RowNumber <= " + pageSize + "*" + currentPageIndex + ")");

                }

                var list = db.Ado.GetDataTable(sb.ToString(), sugarParameter);
                sb.Clear();
                sb.Append(" select count(0) from " + tblName);
                if (!string.IsNullOrEmpty(strWhere))
                    sb.Append(" where " + strWhere);
                var scalar = db.Ado.GetScalar(sb.ToString(), sugarParameter);
                int.TryParse(scalar.ToString(), out allcount);

                return list;
            }
            catch (Exception ex)
            {
                SysLog.Error("【GetDataTablePageList】" + ex.ToString());
                allcount = 0;
                return null;
            }
        }


        /// <summary>
        /// 将参数转化为数据库参数
        /// </summary>
        public List<SugarParameter> ChangeSugarParameter(object[] parameterValue)
        {
            // Parameters are named by position: the value at index i becomes @Pi, matching the {i}
            // placeholders rewritten by SqlStatementParametered, so values 5 and "a" give @P0=5
            // and @P1="a". A null array yields an empty list.
            List<SugarParameter> parameter = new List<SugarParameter>();
            if (parameterValue != null)
            {
                for (int i = 0; i < parameterValue.Length; i++)
                {
                    parameter.Add(new SugarParameter("@P" + i.ToString(), parameterValue[i]));
                }
            }
            return parameter;
        }

        /// <summary>
        /// 验证语句参数
        /// </summary>
        public string SqlStatementParametered(string sqlStatement)
        {
            // Every opening brace becomes @P and every closing brace is dropped, so {2} turns into
            // @P2; braces anywhere in the text are rewritten, including inside quoted literals.
            // Empty input returns null, which the callers treat the same as an empty string.
            if (!string.IsNullOrEmpty(sqlStatement))
            {
                return sqlStatement.Replace("{", "@P").Replace("}", "");
            }
            else
            {
                return null;
            }
        }
    }
}
