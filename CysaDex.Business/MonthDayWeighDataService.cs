/*
 * Builds weighing statistics from WeighRecord for one day, month or year, grouped by a chosen
 * column. It returns them either as a paged list or as an Excel file. Both entry points check the
 * caller's column names against WeighRecord properties, build a date filter in the dialect of the
 * configured database, and wrap the grouped totals in a derived table T. The export renames the
 * columns to Chinese headers that carry the weight unit. It scales the weights when the unit is
 * "t", sums the totals into a footer, and takes the title from system configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using CysaDex.Utility;
using System.Data;
using CysaDex.Components;
using SqlSugar;
using System.Data.SqlClient;
using System.Reflection;

namespace CysaDex.Business
{
    public class MonthDayWeighDataService : BaseService<WeighRecord>
    {
        /// <summary>
        /// Read only by the export, to fetch the WeightReportHeader report title.
        /// </summary>
        SystemConfigService bizConfigService;
        /// <summary>
        /// When this is "t", weights are multiplied by WeightRatio; the export also places this
        /// unit inside its column headers.
        /// </summary>
        string WeightUnit = "kg";
        decimal WeightRatio = 1;
        public MonthDayWeighDataService()
        {
            dal = new SqlSugarHelper();
            TableName = "WeighRecord";
            ExtendTableName = "WeighRecord";
            bizConfigService = new SystemConfigService();
        }

        /// <summary>
        /// 获取毛重月度/日度统计分页列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ResultEntity<List<WeightReport>> GetPageListForMonDayReport(DayMonthWeighRecordParam param)
        {
            List<object> pp = new List<object>();
            string orderByType = "";
            string TimeType = "";
            string whereType = "";
            // Both names are checked before being joined into the SQL, so only WeighRecord
            // property names get through; any other name throws ArgumentException.
            orderByType = CheckColumn(param.OrderByType);
            TimeType = CheckColumn(param.TimeType);
            // The SQL Server and SQLite branches compare the same date text: convert style 120
            // yields "yyyy-mm-dd hh:mi:ss", cut to the first 10, 7 or 4 characters, and strftime
            // produces the matching prefix.
            DBType dbType = SqlSugarHelper.DbType;

            // DayMonthMode "0" filters one day and "1" one month; any other value filters the
            // whole year of param.Time. param.Time must have a value, or Value throws.
            if (param.DayMonthMode == "0")
            {
                whereType = dbType == DBType.SqlServer ? "and convert(varchar(10), t1." + TimeType + ", 120)='" + param.Time.Value.ToString("yyyy-MM-dd") + "'" : "and strftime('%Y-%m-%d', t1." + TimeType + ")='" + param.Time.Value.ToString("yyyy-MM-dd") + "'";
            }
            else if (param.DayMonthMode == "1")
            {
                whereType = dbType == DBType.SqlServer ? "and convert(varchar(7), t1." + TimeType + ", 120)='" + param.Time.Value.ToString("yyyy-MM") + "'" : "and strftime('%Y-%m', t1." + TimeType + ")='" + param.Time.Value.ToString("yyyy-MM") + "'";
            }
            else
            {
                whereType = dbType == DBType.SqlServer ? "and convert(varchar(4), t1." + TimeType + ", 120)='" + param.Time.Value.ToString("yyyy") + "'" : "and strftime('%Y', t1." + TimeType + ")='" + param.Time.Value.ToString("yyyy") + "'";
            }
            // Sums net, tare and gross weight and counts weighings per value of the grouping
            // column, aliased CName. Only rows with FlowState 1 that are not deleted are counted.
            param.Table = @"(select sum(t1.NetWeight) as TotalNetWeight,
                                sum(t1.PWeigh) as TotalPWeigh,
                                sum(t1.MWeigh) as TotalMWeigh,
                                COUNT(t1.WeighNO) as TotalVehicle,
                                t1." + orderByType + " as CName from WeighRecord t1 where t1.FlowState=1 and t1.IsDelete=0 " + whereType + " group by t1." + orderByType + ")T";
            // The heaviest groups come first, regardless of any order the caller set.
            param.Orders = "TotalNetWeight desc";
            int allCount = 0;
            string table = param.Table;
            string whereStr = "";
            // All filtering already sits inside the derived table, so the outer where and its
            // argument list are empty.
            List<WeightReport> tList = dal.GetPageList<WeightReport>(table, param.ShowCols, param.Orders, param.PageSize, param.PageIndex, out allCount, whereStr, pp.ToArray());
            if (tList != null)
            {
                // Only the net total is scaled here; the export scales net, tare and gross.
                if (WeightUnit == "t")
                {
                    foreach (WeightReport wr in tList)
                    {
                        wr.TotalNetWeight = wr.TotalNetWeight * WeightRatio;
                    }
                }
            }
            return new ResultEntity<List<WeightReport>>()
            {
                Result = tList != null,
                AllCount = allCount,
                Data = tList,
                Msg = ""
            };
        }

        /// <summary>
        /// Writes the same grouped totals as GetPageList to an Excel file at path; Result is false
        /// with a message when no rows match.
        /// </summary>
        public ResultEntity<string> ExportForMonDayReport(DayMonthWeighRecordParam param, String path)
        {
            ResultEntity<string> re = new ResultEntity<string>();
            List<object> pp = new List<object>();
            string orderByType = "";
            string TimeType = "";
            string whereType = "";
            orderByType = CheckColumn(param.OrderByType);
            TimeType = CheckColumn(param.TimeType);
            DBType dbType = SqlSugarHelper.DbType;
            if (param.DayMonthMode == "0")
            {
                whereType = dbType == DBType.SqlServer ? "and convert(varchar(10), t1." + TimeType + ", 120)='" + param.Time.Value.ToString("yyyy-MM-dd") + "'" : "and strftime('%Y-%m-%d', t1." + TimeType + ")='" + param.Time.Value.ToString("yyyy-MM-dd") + "'";
            }
            else if (param.DayMonthMode == "1")
            {
                whereType = dbType == DBType.SqlServer ? "and convert(varchar(7), t1." + TimeType + ", 120)='" + param.Time.Value.ToString("yyyy-MM") + "'" : "and strftime('%Y-%m', t1." + TimeType + ")='" + param.Time.Value.ToString("yyyy-MM") + "'";
            }
            else
            {
                whereType = dbType == DBType.SqlServer ? "and convert(varchar(4), t1." + TimeType + ", 120)='" + param.Time.Value.ToString("yyyy") + "'" : "and strftime('%Y', t1." + TimeType + ")='" + param.Time.Value.ToString("yyyy") + "'";
            }
            param.Table = @"(select sum(t1.NetWeight) as TotalNetWeight,
                                sum(t1.PWeigh) as TotalPWeigh,
                                sum(t1.MWeigh) as TotalMWeigh,
                                COUNT(t1.WeighNO) as TotalVehicle,
                                t1." + orderByType + " as CName from WeighRecord t1 where t1.FlowState=1 and t1.IsDelete=0 " + whereType + " group by t1." + orderByType + ")T";
            param.Orders = "TotalNetWeight desc";
            // These aliases become the sheet headers, and the loops below find cells by the same
            // text, so both must use the same WeightUnit. For example, with "kg" the net column is
            // "总净重(kg)".
            param.ShowCols = $"CName as '客户名称', TotalNetWeight as '总净重({WeightUnit})',TotalPWeigh as '总皮重({WeightUnit})' ,TotalMWeigh as '总毛重({WeightUnit})', TotalVehicle as '总车次'";
            // Unpaged query, limited only by param.TopNum.
            DataTable dt = dal.GetDataTable(param.Table, param.ShowCols, param.Orders, param.TopNum, null, pp.ToArray());
            if (dt != null && dt.Rows.Count > 0)
            {
                // Rebuilds the "(unit)" suffix so that the lookups below match the header aliases.
                String tempstr = "("+ WeightUnit + ")";
                if (WeightUnit == "t")
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // An empty (NULL) sum is written back as 0; otherwise it is scaled, for
                        // example 2500 × WeightRatio.
                        dt.Rows[i]["总净重" + tempstr] = string.IsNullOrEmpty(dt.Rows[i]["总净重" + tempstr].ToString())?0: Convert.ToDouble(dt.Rows[i]["总净重" + tempstr]) * Convert.ToDouble(WeightRatio);
                        dt.Rows[i]["总皮重" + tempstr] = string.IsNullOrEmpty(dt.Rows[i]["总皮重" + tempstr].ToString()) ? 0 : Convert.ToDouble(dt.Rows[i]["总皮重" + tempstr]) * Convert.ToDouble(WeightRatio);
                        dt.Rows[i]["总毛重" + tempstr] = string.IsNullOrEmpty(dt.Rows[i]["总毛重" + tempstr].ToString()) ? 0 : Convert.ToDouble(dt.Rows[i]["总毛重" + tempstr]) * Convert.ToDouble(WeightRatio);
                    }
                }
                double dbz = 0;
                double dbp = 0;
                double dbm = 0;
                int iVehicle = 0;
                // The totals are summed after scaling, so the footer uses the same unit as the
                // rows; empty cells count as 0.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dbz += string.IsNullOrEmpty(dt.Rows[i]["总净重" + tempstr].ToString()) ? 0 : Convert.ToDouble(dt.Rows[i]["总净重" + tempstr]);
                    dbp += string.IsNullOrEmpty(dt.Rows[i]["总皮重" + tempstr].ToString()) ? 0 : Convert.ToDouble(dt.Rows[i]["总皮重" + tempstr]);
                    dbm += string.IsNullOrEmpty(dt.Rows[i]["总毛重" + tempstr].ToString()) ? 0 : Convert.ToDouble(dt.Rows[i]["总毛重" + tempstr]);
                    iVehicle += string.IsNullOrEmpty(dt.Rows[i]["总车次"].ToString()) ? 0 : Convert.ToInt32(dt.Rows[i]["总车次"]);
                }
                // If the configuration entry is missing, title is null.
                string title = bizConfigService.GetEntityByKeyword("WeightReportHeader")?.Value;
                String footer = "合计：  总净重：" + dbz.ToString() + "    总皮重：" + dbp.ToString() + "   总毛重：" + dbm.ToString() + "    总车次：" + iVehicle.ToString();
                ExcelHelper.TableToExcel(dt, path, title, null, false, footer, 40);
                re.Result = true;
            }
            else
            {
                // An empty result writes no file.
                re.Result = false;
                re.Msg = "没有数据";
            }
            return re;
        }

        /// <summary>
        /// The match ignores case. The name is returned as the caller wrote it, not in the
        /// property's own casing.
        /// </summary>
        private static string CheckColumn(string name)
        {
            if (string.IsNullOrEmpty(name) || typeof(WeighRecord).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null)
                throw new ArgumentException("无效的列名：" + name);
            return name;
        }
    }
}
