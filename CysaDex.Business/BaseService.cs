/*
 * Generic data access that the business services share: each subclass constructor sets dal and the
 * table names, and every method here reads or writes rows of T through dal. GetList and
 * GetPageList turn a QueryParam's column, operator and value arrays into a where string with
 * numbered placeholders. They pass that string, the values, the column list, the order and the
 * paging to dal. The Extend variants first point the query at ExtendTableName. Single-row add,
 * edit and delete use SqlSugar's Insertable, Updateable and Deleteable, and InsertOLog writes one
 * OperationLog row.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using CysaDex.Utility;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CysaDex.Business
{
    public class BaseService<T> where T : class, new()
    {
        /// <summary>
        /// Set by each subclass constructor; every method dereferences it, so a subclass that
        /// leaves it null fails on first use.
        /// </summary>
        public SqlSugarHelper dal;
        /// <summary>
        /// Table used by GetEntity, and used by GetList and GetPageList when param.Table is empty.
        /// </summary>
        public string TableName = "";
        /// <summary>
        /// GetExtendList and GetExtendPageList copy this into param.Table, so the caller's param
        /// keeps pointing at it afterwards.
        /// </summary>
        public string ExtendTableName = "";
        public string WeighUnit = "kg";

        //获取实体
        public T GetEntity(int ID)
        {
            // ID goes in as a bound parameter. The first matching row is returned, and null when
            // nothing matches.
            List<T> tList = dal.db.Ado.SqlQuery<T>("select * from " + TableName + " where ID=@ID ", new
            {
                ID = ID,
            });
            if (tList != null && tList.Count > 0)
                return tList[0];
            else
                return null;
        }
        //获取扩展列表
        public List<T> GetExtendList(QueryParam param)
        {
            // Overwrites any Table the caller set on param.
            param.Table = this.ExtendTableName;
            return this.GetList(param);
        }
        //获取列表
        public List<T> GetList(QueryParam param)
        {
            // A null param becomes an empty query: all columns, no filter, from TableName.
            if (param == null)
                param = new QueryParam();
            if (String.IsNullOrEmpty(param.ShowCols))
                param.ShowCols = "*";
            String whereStr = "";
            if (param != null && param.QueryCols != null && param.QueryCols.Length > 0)
            {
                // With no operators given, every column defaults to "%", a LIKE match.
                if (param.QueryOperate == null)
                {
                    param.QueryOperate = new String[param.QueryCols.Length];
                    for (int i = 0; i < param.QueryCols.Length; i++)
                    {
                        param.QueryOperate[i] = "%";
                    }
                }
                for (int i = 0; i < param.QueryCols.Length; i++)
                {
                    // Each column gets a clause with a numbered placeholder that lines up with the
                    // same index in QueryColsValue. For example, cols CarNo and State with
                    // operators "%" and "=" build "CarNo like {0} and State = {1} and ".
                    // QueryOperate and QueryColsValue must be at least as long as QueryCols.
                    whereStr += param.QueryCols[i] + " " + GetOperate(param.QueryOperate[i]) + " {" + i + "} and ";
                    if (param.QueryOperate[i] == "%")
                    {
                        // The value is rewritten in the caller's array, so "A1" becomes "%A1%" for
                        // a contains-style LIKE.
                        param.QueryColsValue[i] = "%" + param.QueryColsValue[i].ToString() + "%";
                    }
                }
                // Drops the last "and " (4 characters) and leaves the trailing space, for example
                // "CarNo like {0} and State = {1} ".
                whereStr = whereStr.Substring(0, whereStr.Length - 4);
            }
            // An explicit param.Table, including one set by the Extend variants, takes priority
            // over TableName.
            string table = String.IsNullOrEmpty(param.Table) ? this.TableName : param.Table;
            List<T> tList = dal.GetList<T>(table, param.ShowCols, param.Orders, param.TopNum, whereStr, param.QueryColsValue);
            return tList;
        }
        /// <summary>
        /// Maps the operator codes used in QueryOperate to SQL; "!=" becomes "&lt;&gt;". Any other
        /// code, including null, gives an empty string, so the clause ends up without an operator.
        /// </summary>
        protected string GetOperate(string Operate)
        {
            String whereStr = "";
            switch (Operate)
            {
                case "%":
                    whereStr = "like";
                    break;
                case "=":
                    whereStr = "=";
                    break;
                case "!=":
                    whereStr = "<>";
                    break;
                case ">":
                    whereStr = ">";
                    break;
                case ">=":
                    whereStr = ">=";
                    break;
                case "<":
                    whereStr = "<";
                    break;
                case "<=":
                    whereStr = "<=";
                    break;
            }
            return whereStr;
        }
        //获取扩展分页列表
        public ResultEntity<List<T>> GetExtendPageList(QueryParam param)
        {
            param.Table = this.ExtendTableName;
            return this.GetPageList(param);
        }
        //获取分页列表
        public ResultEntity<List<T>> GetPageList(QueryParam param)
        {
            // param must not be null here, because its members are read before any check.
            if (String.IsNullOrEmpty(param.ShowCols))
                param.ShowCols = "*";
            // A zero PageSize or PageIndex falls back to 10 rows and page 1, so pages are 1-based.
            if (param.PageSize == 0)
                param.PageSize = 10;
            if (param.PageIndex == 0)
                param.PageIndex = 1;
            String whereStr = "";
            if (param != null && param.QueryCols != null && param.QueryCols.Length > 0)
            {
                if (param.QueryOperate == null)
                {
                    param.QueryOperate = new String[param.QueryCols.Length];
                    for (int i = 0; i < param.QueryCols.Length; i++)
                    {
                        param.QueryOperate[i] = "%";
                    }
                }
                for (int i = 0; i < param.QueryCols.Length; i++)
                {
                    whereStr += param.QueryCols[i] + " " + GetOperate(param.QueryOperate[i]) + " {" + i + "} and ";
                    if (param.QueryOperate[i] == "%")
                    {
                        param.QueryColsValue[i] = "%" + param.QueryColsValue[i].ToString() + "%";
                    }
                }
                whereStr = whereStr.Substring(0, whereStr.Length - 4);
            }
            int allCount = 0;
            string table = String.IsNullOrEmpty(param.Table) ? this.TableName : param.Table;
            // dal runs the paged query and reports the total unpaged row count through allCount.
            List<T> tList = dal.GetPageList<T>(table, param.ShowCols, param.Orders, param.PageSize, param.PageIndex, out allCount, whereStr, param.QueryColsValue);
            // Result is true whenever dal returned a list, including an empty one.
            return new ResultEntity<List<T>>()
            {
                Result = tList != null,
                AllCount = allCount,
                Data = tList,
                Msg = ""
            };
        }
        //新增
        public int AddEntity(T entity)
        {
            // Returns the identity value the database generated for the new row.
            return dal.db.Insertable<T>(entity).ExecuteReturnIdentity();
        }
        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public int AddEntity2(T entity)
        {
            // Returns the number of affected rows rather than a generated key.
            return dal.db.Insertable<T>(entity).ExecuteCommand();
        }
        //修改
        public bool EditEntity(T entity)
        {
            // True only if at least one row was updated; SqlSugar matches the row by the entity's
            // primary key.
            return dal.db.Updateable<T>(entity).ExecuteCommand() > 0;
        }
        //删除
        public bool DeleteEntity(params int[] ids)
        {
            // Deletes by primary key values; the result is true if at least one row went.
            return dal.db.Deleteable<T>().In(ids).ExecuteCommand() > 0;
        }

        #region 业务方法-共同

        /// <summary>
        /// 记录操作日志
        /// </summary>
        public void InsertOLog(string UserName, string EventName, string DoWhat)
        {
            try
            {
                // The logged address is the first entry of the host's address list.
                string hostName = Dns.GetHostName();                   //获取本机名
                IPHostEntry localhost = Dns.GetHostByName(hostName);    //方法已过期，可以获取IPv4的地址

                //获取本机IP地址
                IPAddress localaddr = localhost.AddressList[0];

                String insertSql = @"insert into OperationLog(CreateTime,UserName,EventName,DoWhat,IpAdr)
                    values(@now,@UserName,@EventName,@DoWhat,@IpAdr)";

                // CreateTime is the local clock of this machine, not the database's clock.
                dal.db.Ado.ExecuteCommand(insertSql, new
                {
                    now = DateTime.Now,
                    UserName = UserName,
                    EventName = EventName,
                    DoWhat = DoWhat,
                    IpAdr = localaddr.ToString()
                });
            }
            catch (Exception ex)
            {
                // Any failure, whether in the name lookup or the insert, is written to SysLog and
                // swallowed, so a failed log write never interrupts the caller.
                SysLog.Error("【操作日志】" + ex.Message);
            }
        }

        #endregion
    }
}
