/*
 * Manages the WeighField rows that define the weighing fields, and keeps the WeighRecord table's
 * columns in step with them. AddEntity adds a column to WeighRecord and inserts its definition in
 * one transaction. StopUsed and Used switch the IsUsed flag. The query methods return used fields
 * in two independent orders: OrderIndex for the weighing form and ListSort for the history list.
 * EditEntitys writes either order. The SQL-building methods turn the used fields into SELECT
 * column lists, with syntax chosen by SqlSugarHelper.DbType (Sqlite or SQL Server).
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using CysaDex.ReportDesigner;
using CysaDex.Utility;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CysaDex.Business
{
    public class WeighFieldService : BaseService<WeighField>
    {
        public WeighFieldService()
        {
            dal = new SqlSugarHelper();
            TableName = "WeighField";
            ExtendTableName = "WeighField";
        }

        public WeighField GetEntityByFieldName(string FieldName)
        {
            // Returns the first definition whose FieldName matches exactly.
            return dal.db.Queryable<WeighField>().Where(p => p.FieldName == FieldName).First();
        }

        /// <summary>
        /// 获取称重表单字段列表 有效 不是固定失效
        /// </summary>
        /// <returns></returns>
        public List<WeighField> GetWeightFormFieldList()
        {
            // Fields with FieldType 0 are left out, so only used, non-fixed fields reach the form,
            // in OrderIndex order.
            return dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1 && p.FieldType != 0).OrderBy(p => p.OrderIndex, OrderByType.Asc).ToList();
        }

        /// <summary>
        /// 获取称重表单字段列表 有效
        /// </summary>
        /// <returns></returns>
        public List<WeighField> GetAllUsedFieldListForForm()
        {
            return dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1).OrderBy(p => p.OrderIndex, OrderByType.Asc).ToList();
        }

        /// <summary>
        /// 获取称重列表使用字段列表
        /// </summary>
        /// <returns></returns>
        public List<WeighField> GetAllUsedFieldListForList()
        {
            // Sorts by ListSort instead of OrderIndex, so the history list's column order is kept
            // apart from the form order.
            return dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1).OrderBy(p => p.ListSort, OrderByType.Asc).ToList();
        }
                
        public List<ReportParameter> GetAllPoundReportFileds()
        {
            List<ReportParameter> list = new List<ReportParameter>();
            List<WeighField> lstType = GetAllUsedFieldListForList();
            foreach (var item in lstType)
            {
                // DataSource is never offered as a report parameter. Every other used field is
                // added in ListSort order and typed as string, whatever its DataType.
                if (item.FieldName == "DataSource")
                {
                    //需要跳过此字段
                    continue;
                }
                list.Add(new ReportParameter(item.FieldName, item.ShowName, typeof(string)));
            }
            return list;
        }

        public string GetAllUsedFieldSql()
        {
            // A null dateformat makes time fields return the full date and time.
            return GetAllUsedFieldSql(null);
        }

        /// <summary>
        /// 获取使用字段（列表查询使用）
        /// </summary>
        /// <returns></returns>
        public string GetAllUsedFieldSql(string dateformat)
        {
            StringBuilder stb = new StringBuilder();
            List<WeighField> lstType = dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1).OrderBy(p => p.OrderIndex, SqlSugar.OrderByType.Asc).ToList();
            if (SqlSugarHelper.DbType == DBType.Sqlite)//Sqlite
            {
                foreach (var item in lstType)
                {
                    // Only "时间" (time) fields are converted. Only the exact format "HH:mm:ss"
                    // gives time-only text, and any other value, including null, gives date and
                    // time.
                    if (item.DataType == "时间")
                    {
                        if (dateformat == "HH:mm:ss")
                        {
                            // In SQLite, time() yields HH:MM:SS and datetime() yields YYYY-MM-DD
                            // HH:MM:SS. The result is aliased back to the field name, so callers
                            // see the same column name.
                            stb.AppendFormat("cast(time({0})  as varchar(20)) as {0},", item.FieldName);
                        }
                        else
                        {
                            stb.AppendFormat("cast(datetime({0})  as varchar(20)) as {0},", item.FieldName);
                        }
                    }
                    else
                    {
                        stb.AppendFormat("{0},", item.FieldName);
                    }
                }
            }
            else //sqlserver
            {
                foreach (var item in lstType)
                {
                    if (item.DataType == "时间")
                    {
                        if (dateformat == "HH:mm:ss")
                        {
                            // In SQL Server, CONVERT style 8 gives hh:mi:ss and style 120 gives
                            // yyyy-mm-dd hh:mi:ss.
                            stb.AppendFormat("CONVERT(nvarchar(20),{0},8) as {0},", item.FieldName);
                        }
                        else
                        {
                            stb.AppendFormat("CONVERT(nvarchar(20),{0},120) as {0},", item.FieldName);
                        }
                    }
                    else
                    {
                        stb.AppendFormat("{0},", item.FieldName);
                    }
                }
            }

            // Drops the trailing comma. With no used fields the builder is empty, and Remove(-1,
            // 1) throws ArgumentOutOfRangeException.
            string str = stb.Remove(stb.Length - 1, 1).ToString();
            return str;
        }

        /// <summary>
        /// 获取使用字段（打印时使用）---防止报表打印字段影响查看
        /// </summary>
        /// <returns></returns>
        public string GetAllUsedFieldSqlForPrint()
        {
            StringBuilder stb = new StringBuilder();
            List<WeighField> lstType = dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1).OrderBy(p => p.OrderIndex, SqlSugar.OrderByType.Asc).ToList();
            if (SqlSugarHelper.DbType == DBType.Sqlite)//Sqlite
            {
                foreach (var item in lstType)
                {
                    if (item.DataType == "时间")
                    {
                        // Each column is aliased as the lowercased name between dollar signs, so
                        // report templates can match it. For example, GrossWeight becomes
                        // GrossWeight as '$grossweight$'. Time fields here always use the full
                        // date and time.
                        stb.AppendFormat("cast(datetime({0})  as varchar(20)) as '{1}' ,", item.FieldName, "$" + item.FieldName.ToLower() + "$");
                    }
                    else
                    {
                        stb.AppendFormat("{0}  as '{1}',", item.FieldName, "$" + item.FieldName.ToLower() + "$");
                    }
                }
            }
            else//sqlserver
            {
                foreach (var item in lstType)
                {
                    // This lowercases the FieldName of the queried object itself. The alias is
                    // lowercase in both branches, so only the case of the column reference
                    // differs.
                    item.FieldName = item.FieldName.ToLower();
                    if (item.DataType == "时间")
                    {
                        stb.AppendFormat("CONVERT(nvarchar(20),{0},120) as '{1}',", item.FieldName, "$" + item.FieldName.ToLower() + "$");
                    }
                    else
                    {
                        stb.AppendFormat("{0} as '{1}',", item.FieldName, "$" + item.FieldName.ToLower() + "$");
                    }
                }
            }

            // As in GetAllUsedFieldSql, an empty field list makes this Remove throw.
            string str = stb.Remove(stb.Length - 1, 1).ToString();
            return str;
        }

        public List<WeighField> GetFormulaFieldList()
        {
            // Lists used integer ("整数") and decimal ("小数") fields, with no ordering.
            return dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1 && (p.DataType == "整数" || p.DataType == "小数")).ToList();
        }

        /// <summary>
        /// 禁用字段
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool StopUsed(params WeighField[] entity)
        {
            try
            {
                // All updates share one transaction, and only the IsUsed column is written. On any
                // exception the whole batch is rolled back and false is returned, but the passed
                // objects keep IsUsed = 0 in memory.
                dal.db.Ado.BeginTran();
                foreach (var item in entity)
                {
                    item.IsUsed = 0;
                    dal.db.Updateable<WeighField>(item).UpdateColumns(it => new { it.IsUsed }).ExecuteCommand();
                }
                dal.db.Ado.CommitTran();
                return true;
            }
            catch (Exception ex)
            {
                dal.db.Ado.RollbackTran();
                SysLog.Error("【禁用字段】" + ex);
                return false;
            }
        }

        /// <summary>
        /// 启用字段
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Used(params WeighField[] entity)
        {
            try
            {
                // Mirrors StopUsed with IsUsed = 1, using the same transaction and rollback
                // behaviour.
                dal.db.Ado.BeginTran();
                foreach (var item in entity)
                {
                    item.IsUsed = 1;
                    dal.db.Updateable<WeighField>(item).UpdateColumns(it => new { it.IsUsed }).ExecuteCommand();
                }
                dal.db.Ado.CommitTran();
                return true;
            }
            catch (Exception ex)
            {
                dal.db.Ado.RollbackTran();
                SysLog.Error("【启用字段】" + ex);
                return false;
            }
        }

        /// <summary>
        /// 获取不使用字段列表
        /// </summary>
        /// <returns></returns>
        public List<WeighField> GetAddFieldList()
        {
            // Lists the definitions that are not in use. These are the candidates that Used can
            // switch back on.
            return dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 0).ToList();
        }

        public int AddEntity(WeighField entity)
        {
            // The name must start with a letter or underscore, followed only by word characters.
            // For example, "Net_Wt2" passes, while "2Wt" or "a b" log an error and return 0 before
            // any change. A null entity skips this check.
            if (entity != null && !Regex.IsMatch(entity.FieldName ?? "", @"^[\p{L}_]\w*$"))
            {
                SysLog.Error("【添加称重字段】字段名无效：" + entity.FieldName);
                return 0;
            }
            try
            {
                dal.db.Ado.BeginTran();
                // A DataType outside the four handled values leaves this empty, so the generated
                // column has no type.
                string DataType = "";
                string sql = "";
                if (SqlSugarHelper.DbType == DBType.Sqlite)//Sqlite
                {
                    if (entity.DataType == "文本")
                    {
                        DataType = "text";
                    }
                    else if (entity.DataType == "整数")
                    {
                        DataType = "INTEGER";
                    }
                    else if (entity.DataType == "小数")
                    {
                        DataType = "REAL";
                    }
                    else if (entity.DataType == "时间")
                    {
                        DataType = "datetime";
                    }
                    // SQLite needs "add column", while the SQL Server branch uses plain "add".
                    sql = " alter table WeighRecord add column " + entity.FieldName + "  " + DataType + " null ;";
                }
                else
                {
                    if (entity.DataType == "文本")
                    {
                        // Only text fields use MaxLength. For example, a MaxLength of 50 gives
                        // nvarchar(50).
                        DataType = "nvarchar(" + entity.MaxLength + ")";
                    }
                    else if (entity.DataType == "整数")
                    {
                        DataType = "int";
                    }
                    else if (entity.DataType == "小数")
                    {
                        DataType = "float";
                    }
                    else if (entity.DataType == "时间")
                    {
                        DataType = "datetime";
                    }
                    sql = " alter table WeighRecord add  " + entity.FieldName + "  " + DataType + " null ;";
                }
                // The column is added before the definition row is inserted, and both run in the
                // same transaction. If either step throws, RollbackTran is issued and 0 is
                // returned.
                dal.db.Ado.ExecuteCommand(sql);

                int result = dal.db.Insertable(entity).ExecuteCommand();
                dal.db.Ado.CommitTran();
                // The result is the insert's affected-row count, not the ALTER's.
                return result;
            }
            catch (Exception ex)
            {
                dal.db.Ado.RollbackTran();
                SysLog.Error("【添加称重字段】" + ex);
                return 0;
            }
        }

        public bool EditEntity(WeighField entity)
        {
            // Fields with FieldType 1, and PlateNumber, have only OrderIndex, Formula and IsUsed
            // written, with IsUsed forced to 1. As a result, editing can never disable them.
            if (entity.FieldType == 1 || entity.FieldName == "PlateNumber")
            {
                entity.IsUsed = 1;
                return dal.db.Updateable(entity).UpdateColumns(it => new { it.OrderIndex, it.Formula, it.IsUsed }).ExecuteCommand() > 0;
            }
            else
            {
                // Other fields have every column written except IsAutoField.
                return dal.db.Updateable(entity).IgnoreColumns(it => it == "IsAutoField").ExecuteCommand() > 0;
            }
        }

        public bool EditEntitys(List<WeighField> weighFields, bool sortStyleType)
        {
            // true writes only OrderIndex (the weighing screen order), and false writes only
            // ListSort (the history list order). Both return true when at least one row changed.
            if (sortStyleType == true)//true为称重界面列表的字段设置
            {
                return dal.db.Updateable(weighFields).UpdateColumns(it => new { it.OrderIndex }).ExecuteCommand() > 0;
            }
            else//false为历史记录界面列表的字段设置
            {
                return dal.db.Updateable(weighFields).UpdateColumns(it => new { it.ListSort }).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// 获取指定数据类型的称重表单字段列表 有效
        /// </summary>
        /// <returns></returns>
        public List<WeighField> GetAllWeightFormFieldList(string dataType)
        {
            // The type must match exactly, for example "时间" for time fields.
            return dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1 && p.DataType.Equals(dataType)).OrderBy(p => p.OrderIndex, OrderByType.Asc).ToList();
        }

        /// <summary>
        /// 添加称重记录时，获得称重字段
        /// </summary>
        /// <returns></returns>
        public List<WeighField> GetWeighFields()
        {
            // This uses the same filter and order as GetAllUsedFieldListForForm and
            // GetAllUsedFieldSql, so record columns line up with the form.
            return dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1).OrderBy(p => p.OrderIndex, SqlSugar.OrderByType.Asc).ToList();
        }


    }

}
