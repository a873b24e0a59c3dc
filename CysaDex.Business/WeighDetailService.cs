/*
 * Queries, saves and exports weigh records held in the WeighRecord table. The paged query and the
 * report export build the same filtered select, wrap it as derived table T and pass positional
 * parameter values; the paged query then labels each row's DataSource code. Save checks form
 * values against field definitions, then inserts a new record with a generated number or updates
 * an existing one, and logs the old and new weights. It then stores the submitted text values as
 * suggestions for later entry. The export totals the weights and writes the rows to an Excel file.
 */
using CysaDex.Components;
using CysaDex.EntityModel;
using CysaDex.EntityModel.Record;
using CysaDex.Utility;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Configuration;

namespace CysaDex.Business
{
    /// <summary>
    /// dal, TableName, ExtendTableName and InsertOLog come from BaseService; the constructor points
    /// all of them at WeighRecord.
    /// </summary>
    public class WeighDetailService : BaseService<WeighRecord>
    {
        /// <summary>
        /// Supplies the select column list for both queries and the field definitions used for the
        /// export headers.
        /// </summary>
        WeighFieldService bizWeighFieldService = new WeighFieldService();

        /// <summary>
        /// Used only by Save, to generate the number of a new record.
        /// </summary>
        WeighRecordService bizWeighRecordService = new WeighRecordService();
        /// <summary>
        /// Read only by the export, to fetch the report title from the WeightDataHeader entry.
        /// </summary>
        SystemConfigService bizConfigService = new SystemConfigService();
        /// <summary>
        /// Appears in the export totals line; weights are multiplied by WeightRatio only when the
        /// unit is "t".
        /// </summary>
        private string WeightUnit = "kg";
        private decimal WeightRatio = 1000;

        /// <summary>
        /// Read once, when the service is created, from the LastUserName app setting; the export
        /// logs under this name instead of a caller-supplied user.
        /// </summary>
        string userNow = System.Configuration.ConfigurationManager.AppSettings["LastUserName"];

        public WeighDetailService()
        {
            dal = new CysaDex.DbHelper.SqlSugarHelper();
            TableName = "WeighRecord";
            ExtendTableName = "WeighRecord";
        }

        /// <summary>
        /// Copies the first matching row into a column-name to value map, leaving out DataSource.
        /// It returns null rather than an empty map when no row matches, so callers must check for
        /// null. Database nulls stay as DBNull values.
        /// </summary>
        public Dictionary<string, object> GetWeightByWeighNO(string WeighNO)
        {
            Dictionary<string, object> dict = null;
            DataTable dt = dal.db.Ado.GetDataTable("select * from WeighRecord where  WeighNO=@WeighNO ", new { WeighNO = WeighNO });
            if (dt != null && dt.Rows.Count > 0)
            {
                dict = new Dictionary<string, object>();
                string colName = "";
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    colName = dt.Columns[i].ColumnName;
                    // DataSource is skipped, so the returned map never contains that key.
                    if (colName == "DataSource")
                    {
                    }
                    else
                    {

                        dict[colName] = dt.Rows[0][colName];
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// 获取分页称重数据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ResultEntity<DataTable> GetWeighDetailPageList(RecordParam param)
        {
            // Placeholders are positional. {0} and {1} are the date bounds, and each later filter
            // adds its value and then uses Count - 1 as its index, so Add calls and placeholders
            // must stay in step. Example: with DataSource "2" and FlowState "1", DataSource
            // becomes {2} and FlowState becomes {3}.
            List<object> listParamValues = new List<object>();
            // The range runs from the start of StartTime's day, inclusive, to the start of the day
            // after EndTime, exclusive. For example, EndTime on 5 March covers all of 5 March
            // whatever its time of day. Both times must have values or .Value throws.
            listParamValues.Add(param.StartTime.Value.Date);
            listParamValues.Add(param.EndTime.Value.AddDays(1).Date);
            // 公共属性查询
            var sql = @"select " + bizWeighFieldService.GetAllUsedFieldSql() +
                @" from WeighRecord where " + param.TimeStr + ">={0} and " + param.TimeStr + "<{1}";

            if (!string.IsNullOrEmpty(param.DataSource))
            {
                //添加过磅数据和修正数据
                if (param.DataSource == "0")
                {
                    // The value "0" is written into the SQL text and no parameter is added for it.
                    // With "0" selected, a FlowState filter therefore takes index {2}.
                    sql += " and (WeighRecord.DataSource=" + param.DataSource + " or WeighRecord.DataSource=3)";
                }
                else
                {
                    listParamValues.Add(param.DataSource);
                    sql += " and WeighRecord.DataSource={" + (listParamValues.Count - 1) + "}";
                }
                
            }
            if (!string.IsNullOrEmpty(param.FlowState))
            {
                listParamValues.Add(param.FlowState);
                sql += " and WeighRecord.FlowState={" + (listParamValues.Count - 1) + "}";
            }
            if (!string.IsNullOrEmpty(param.IsDelete))
            {
                listParamValues.Add(param.IsDelete);
                sql += " and WeighRecord.IsDelete={" + (listParamValues.Count - 1) + "}";
            }
            if (!string.IsNullOrEmpty(param.WeighMode))
            {
                listParamValues.Add(param.WeighMode);
                sql += " and WeighRecord.WeighMode={" + (listParamValues.Count - 1) + "}";
            }
            // Only the first query column and value are used, and the value is wrapped in % for a
            // contains match. QueryColsValue needs at least one element; a null element is skipped
            // by the ?. check.
            if (!string.IsNullOrEmpty(param.QueryColsValue[0]?.ToString()))
            {
                listParamValues.Add("%" + param.QueryColsValue[0]?.ToString() + "%");
                var inWhereSql = "{" + (listParamValues.Count - 1) + "}";
                sql = sql + " and " + param.QueryCols[0] + " like " + inWhereSql;
            }

            // The filtered select becomes derived table T, so paging can select * from it and
            // order it by param.Orders.
            param.Table = "(" + sql + ")T";



            #region 分页数据
            int recordCount = 0;
            // recordCount receives the total number of matching rows across all pages and becomes
            // AllCount.
            DataTable data = dal.GetDataTablePageList(param.Table, "*", param.Orders, param.PageSize, param.PageIndex, out recordCount, "", listParamValues.ToArray());
            if (data != null)
            {
                //添加称重模式列
                data.Columns.Add("DataSourceText");
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    // Maps the stored code to a label: 0 scale weighing, 1 manual weighing, 2
                    // supplementary entry, 3 corrected weighing. Any other code leaves the label
                    // empty. The selected columns must include DataSource or this lookup throws.
                    switch (data.Rows[i]["DataSource"].ToString())
                    {
                        case "0":
                            data.Rows[i]["DataSourceText"] = "过磅称重";
                            break;
                        case "1":
                            data.Rows[i]["DataSourceText"] = "手动称重";
                            break;
                        case "2":
                            data.Rows[i]["DataSourceText"] = "补录称重";
                            break;
                        case "3":
                            data.Rows[i]["DataSourceText"] = "修正称重";
                            break;
                    }

                }
            }
            #endregion

            // Result is true whenever a table came back, even one with zero rows.
            ResultEntity<DataTable> recordResult = new ResultEntity<DataTable>() { Result = (data != null), AllCount = recordCount, Data = data, Msg = "" };
            return recordResult;
        }

        /// <summary>
        /// Returns false with msg set on the first failed field check, or when no weigh number can
        /// be generated. Otherwise it returns whether the insert or update affected a row. The
        /// suggestion data at the end is written even when that save failed.
        /// </summary>
        public bool Save(string WeighNO, string UserName, Dictionary<string, string> dictWeighFormData,
            List<WeighField> listWeighFieldForForm, WeighFieldHisDataService bizWeighFieldHisDataService,
            GoodsService bizGoodsService, CompanyService bizCompanyService, VehicleService bizVehicleService, ref string msg)
        {
            var result = false;
            // Only fields present in the form are checked. A required field (Must "是") fails when
            // empty. A non-empty value is checked against MaxLength, then against its type: 整数
            // integer, 小数 real, 时间 datetime. Example: with MaxLength 10, an 11-character value
            // fails with the length message.
            foreach (var item in listWeighFieldForForm)
            {
                if (dictWeighFormData.Keys.Contains(item.FieldName))
                {
                    if (item.Must == "是" && ValidateData.IsNULL(dictWeighFormData[item.FieldName]))
                    {
                        msg = item.ShowName + "不能为空";

                        return false;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(dictWeighFormData[item.FieldName]))
                        {
                            if (dictWeighFormData[item.FieldName].Length > item.MaxLength)
                            {
                                msg = item.ShowName + "超过最大长度" + item.MaxLength;

                                return false;
                            }

                            if (item.DataType == "整数" && !ValidateData.ValRex(dictWeighFormData[item.FieldName], "int"))
                            {
                                msg = item.ShowName + "只能输入整数";

                                return false;
                            }

                            if (item.DataType == "小数" && !ValidateData.ValRex(dictWeighFormData[item.FieldName], "real"))
                            {
                                msg = item.ShowName + "只能输入实数";

                                return false;
                            }

                            if (item.DataType == "时间" )
                            {
                                if (!ValidateData.ValRex(dictWeighFormData[item.FieldName], "datetime"))
                                {
                                    msg = item.ShowName + "只能输入正确时间";

                                    return false;
                                }
                                    
                            }
                        }
                    }
                }

            }

           

            // These four keys must exist in the form data, or the indexer throws
            // KeyNotFoundException before anything is written.
            string PlateNumber = dictWeighFormData["PlateNumber"];
            string pWeigh = dictWeighFormData["PWeigh"];
            string MWeigh = dictWeighFormData["MWeigh"];
            string netWeight = dictWeighFormData["NetWeight"];
            // Tare, gross and net text that is appended to the operation log.
            string weight = "";
            weight += "  皮重：" + pWeigh;
            weight += "  毛重：" + MWeigh;
            weight += "  净重：" + netWeight;

            StringBuilder sqlsb = new StringBuilder();

             // Looked up before the branch, but read only in the update path, to choose DataSource
             // and to log the original weights.
             var weighRecord = dal.db.Queryable<WeighRecord>().Where(p => p.WeighNO == WeighNO).First();
            // An empty number means a new record is inserted.
            if (string.IsNullOrEmpty(WeighNO))
            {
                // Defaults are added first and form values are copied over them, so a form key
                // with the same name, such as WeighMode, replaces the default. Otherwise a new
                // record gets WeighMode 1, FlowState 1, WeighTimes 0, IsDelete 0 and DataSource 2
                // (supplementary entry).
                Dictionary<string, object> recordDict = new Dictionary<string, object>();
                recordDict.Add("WeighNO", bizWeighRecordService.GetWeighNO());
                if (string.IsNullOrEmpty((string)recordDict["WeighNO"]))
                {
                    msg = "生成称重单号失败";
                    return false;
                }
                recordDict.Add("WeighMode", 1);
                recordDict.Add("CreateTime", DateTime.Now);
                recordDict.Add("FlowState", 1);
                recordDict.Add("WeighTimes", 0);
                recordDict.Add("IsDelete", 0);
                recordDict.Add("DataSource", 2);

                foreach (var item in dictWeighFormData)
                {
                    recordDict[item.Key] = item.Value;
                }
                // The column list and the @name list both come from enumerating the same
                // dictionary, so each column lines up with its @key. Only the last item is written
                // without a trailing comma.
                sqlsb.Append("insert into WeighRecord(");
                int l = 0;
                foreach (var item in recordDict)
                {
                    l++;
                    if (l == recordDict.Count)
                    {
                        sqlsb.Append(item.Key);
                    }
                    else {
                        sqlsb.Append(item.Key + ",");
                    }
                   
                }
                sqlsb.Append(") values(");

                l = 0;
                foreach (var item in recordDict)
                {
                    l++;
                    if (l == recordDict.Count)
                    {
                        sqlsb.Append("@" + item.Key);
                    }
                    else {
                        sqlsb.Append("@" + item.Key + ",");
                    }
                    
                }
                sqlsb.Append(")");

                // One parameter per key, named as in the placeholders.
                List<SugarParameter> listParam = new List<SugarParameter>();
                foreach (var item in recordDict)
                {
                    listParam.Add(new SugarParameter(item.Key, item.Value));
                }
                // Success means at least one row was affected.
                result = dal.db.Ado.ExecuteCommand(sqlsb.ToString(), listParam.ToArray()) > 0;
                var info = result ? "保存重量成功" : "保存重量失败";
                InsertOLog(UserName, info, "单号：" + recordDict["WeighNO"] + weight);
            }
            else
            {
                Dictionary<string, object> recordDict = new Dictionary<string, object>();
                // A record that came from the scale (DataSource 0) is marked 3 (corrected) when it
                // is edited. Records from other sources keep their code unless the form itself
                // sends DataSource.
                if (weighRecord.DataSource == 0)
                {
                    recordDict.Add("DataSource", 3);
                } 
                
                foreach (var item in dictWeighFormData)
                {
                    recordDict[item.Key] = item.Value;
                }
                // Every form key becomes a SET column; only the last one is written without a
                // trailing comma.
                sqlsb.Append("update WeighRecord set ");

                int i = 0;
                foreach (var item in recordDict)
                {
                    i++;
                    if (i == recordDict.Count)
                    {
                        sqlsb.Append(item.Key + "=@" + item.Key + " ");

                    }
                    else
                    {
                        sqlsb.Append(item.Key + "=@" + item.Key + ", ");
                    }

                }
                // The row is matched on the stored record's number, which is added as a separate
                // parameter after the form values.
                sqlsb.Append(" where WeighNO=@WeighNO");

                List<SugarParameter> listParam = new List<SugarParameter>();
                foreach (var item in recordDict)
                {
                    listParam.Add(new SugarParameter(item.Key, item.Value));
                }

                listParam.Add(new SugarParameter("WeighNO", weighRecord.WeighNO));

                // The old weights come from the record loaded before the update runs, so the log
                // shows both the new and the original values.
                string pWeigh1 = weighRecord.PWeigh.ToString();
                string MWeigh1 = weighRecord.MWeigh.ToString();
                string netWeight1 = weighRecord.NetWeight.ToString();
                string weight1 = "";
                weight1 += "    原始数据：";
                weight1 += "  皮重：" + pWeigh1;
                weight1 += "  毛重：" + MWeigh1;
                weight1 += "  净重：" + netWeight1;

                result = dal.db.Ado.ExecuteCommand(sqlsb.ToString(), listParam.ToArray()) > 0;

                var info = result ? "修改重量成功" : "修改重量失败";
                InsertOLog(UserName, info, "单号：" + WeighNO + weight + weight1);
            }

            //联想数据处理
            var listWeighPropUsed = dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1 && p.DataType == "文本" && p.FieldType > 0).ToList();
            // Keyed by field name, so duplicate definitions collapse into one entry.
            Dictionary<string, string> dictWeighProp = new Dictionary<string, string>();
            foreach (var item in listWeighPropUsed)
            {

                dictWeighProp[item.FieldName] = item.ShowName;
            }
            foreach (var item in dictWeighProp)
            {
                // Only non-empty submitted values are stored, each going to one of these places:
                // plate numbers to vehicles; the transport, receiving and shipping company fields
                // to companies typed 运输单位, 收货单位 or 发货单位; goods names to goods with source 收货; any
                // other field to the field history with the current time.
                if (dictWeighFormData.ContainsKey(item.Key) && !string.IsNullOrEmpty(dictWeighFormData[item.Key]))
                {
                    if (item.Key == "PlateNumber")
                    {
                        Vehicle vehicle = new Vehicle();
                        vehicle.PlateNumber = dictWeighFormData[item.Key].ToString();
                        bizVehicleService.Add(vehicle);
                    }
                    else if (item.Key == "TransCompany")
                    {
                        Company company = new Company();
                        company.CompanyName = dictWeighFormData[item.Key].ToString();
                        company.CompanyType = "运输单位";
                        bizCompanyService.Add(company);
                    }
                    else if (item.Key == "InCompany")
                    {
                        Company company = new Company();
                        company.CompanyName = dictWeighFormData[item.Key].ToString();
                        company.CompanyType = "收货单位";
                        bizCompanyService.Add(company);
                    }
                    else if (item.Key == "OutCompany")
                    {
                        Company company = new Company();
                        company.CompanyName = dictWeighFormData[item.Key].ToString();
                        company.CompanyType = "发货单位";
                        bizCompanyService.Add(company);
                    }
                    else if (item.Key == "GoodsName")
                    {
                        Goods goods = new Goods();
                        goods.GoodsName = dictWeighFormData[item.Key].ToString();
                        goods.GoodsSource = "收货";
                        bizGoodsService.Add(goods);
                    }
                    else
                    {
                        WeighFieldHisData weighFieldHisData = new WeighFieldHisData();
                        weighFieldHisData.FieldName = item.Key;
                        weighFieldHisData.CreateTime = DateTime.Now;
                        weighFieldHisData.FieldValue = dictWeighFormData[item.Key].ToString();
                        bizWeighFieldHisDataService.Add(weighFieldHisData);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 导出为报表
        /// </summary>
        /// <param name="param"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public ResultEntity<String> ExportForRecordReport(RecordParam param, String path)
        {
            // Builds the same filter as the paged query, except that DataSource is always passed
            // as a parameter.
            List<object> listParamValues = new List<object>();
            ResultEntity<String> result = new ResultEntity<string>();
            listParamValues.Add(param.StartTime.Value.Date);
            listParamValues.Add(param.EndTime.Value.AddDays(1).Date);
            // 公共属性查询
            var sql = @"select " + bizWeighFieldService.GetAllUsedFieldSql() +
                @" from WeighRecord where " + param.TimeStr + ">={0} and " + param.TimeStr + "<{1}";

            if (!string.IsNullOrEmpty(param.DataSource))
            {
                //过磅数据含修正数据，与分页查询相同
                listParamValues.Add(param.DataSource);
                // With DataSource "0" at index 2 the clause reads (WeighRecord.DataSource={2} or
                // WeighRecord.DataSource=3); any other value gives (WeighRecord.DataSource={2}).
                sql += " and (WeighRecord.DataSource={" + (listParamValues.Count - 1) + "}" + (param.DataSource == "0" ? " or WeighRecord.DataSource=3)" : ")");
            }
            if (!string.IsNullOrEmpty(param.FlowState))
            {
                listParamValues.Add(param.FlowState);
                sql += " and WeighRecord.FlowState={" + (listParamValues.Count - 1) + "}";
            }
            if (!string.IsNullOrEmpty(param.IsDelete))
            {
                listParamValues.Add(param.IsDelete);
                sql += " and WeighRecord.IsDelete={" + (listParamValues.Count - 1) + "}";
            }
            if (!string.IsNullOrEmpty(param.WeighMode))
            {
                listParamValues.Add(param.WeighMode);
                sql += " and WeighRecord.WeighMode={" + (listParamValues.Count - 1) + "}";
            }
            if (!string.IsNullOrEmpty(param.QueryColsValue[0]?.ToString()))
            {
                listParamValues.Add("%" + param.QueryColsValue[0]?.ToString() + "%");
                var inWhereSql = "{" + (listParamValues.Count - 1) + "}";
                sql = sql + " and " + param.QueryCols[0] + " like " + inWhereSql;
            }

            param.Table = "(" + sql + ")T";

            var tableName = param.Table;

            param.TopNum = 0;
            // Each field is selected under its display name, for example FieldName as 'ShowName'.
            // The last two characters, the trailing comma and space, are then cut off. The totals
            // below look up the columns 净重, 皮重 and 毛重, so the field definitions must carry those
            // display names.
            var listWeighField = bizWeighFieldService.GetWeighFields();

            string strHeader = "";
            foreach (WeighField weighField in listWeighField)
            {
                strHeader += weighField.FieldName + " as '" + weighField.ShowName + "', ";

            }

            strHeader = strHeader.Substring(0, strHeader.Count() - 2);
            param.ShowCols = strHeader;

            DataTable data = dal.GetDataTable(param.Table, param.ShowCols, param.Orders, param.TopNum, null, listParamValues.ToArray());
            if (data != null && data.Rows.Count > 0)
            {
                
                // Weights are scaled by WeightRatio only when the unit is "t".
                if (WeightUnit == "t")
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        data.Rows[i]["NetWeight"] = Convert.ToDouble(data.Rows[i]["NetWeight"]) * Convert.ToDouble(WeightRatio);
                        data.Rows[i]["PWeigh"] = Convert.ToDouble(data.Rows[i]["PWeigh"]) * Convert.ToDouble(WeightRatio);
                        data.Rows[i]["MWeigh"] = Convert.ToDouble(data.Rows[i]["MWeigh"]) * Convert.ToDouble(WeightRatio);
                    }
                }

                // Blank or null weight cells count as 0, and count is the number of rows, shown as
                // the total number of trips. Example: net weights 1200, blank and 800 give a total
                // of 2000 with count 3.
                double pWeigh = 0, mWeigh = 0, netWeight = 0;
                int count = 0;

                for (int i = 0; i < data.Rows.Count; i++)
                {
                    netWeight += string.IsNullOrEmpty(data.Rows[i]["净重"].ToString()) ? 0 : Convert.ToDouble(data.Rows[i]["净重"]);

                    pWeigh += string.IsNullOrEmpty(data.Rows[i]["皮重"].ToString()) ? 0 : Convert.ToDouble(data.Rows[i]["皮重"]);

                    mWeigh += string.IsNullOrEmpty(data.Rows[i]["毛重"].ToString()) ? 0 : Convert.ToDouble(data.Rows[i]["毛重"]);
                    count++;
                }

                // Every label passes through Lang.LangText, and the finished line is handed to the
                // Excel writer as the totals tip.
                string tip = Lang.LangText("合计") + ":  " + Lang.LangText("总车次") + " : " + count.ToString() + "    " + Lang.LangText("总净重") + " : " + netWeight.ToString() + "    " + Lang.LangText("总毛重") + " : " + mWeigh.ToString() + "    " + Lang.LangText("总皮重") + " : " + pWeigh.ToString() + "    " + Lang.LangText("单位") + " : " + WeightUnit;

                // The sheet title comes from the WeightDataHeader configuration value and is
                // translated before writing.
                string WeightDataHeader = bizConfigService.GetEntityByKeyword("WeightDataHeader").Value;

                // Columns are renamed only after the totals are read, because the totals look the
                // columns up by their untranslated display names.
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    data.Columns[i].ColumnName = Lang.LangText(data.Columns[i].ColumnName);
                }
                ExcelHelper.TableToExcel(data, path, Lang.LangText(WeightDataHeader), null, false, tip, 0);
                result.Result = true;
               // Logged under the user name read from configuration, not one passed in.
               InsertOLog(userNow, "导出报表", "WeightDetailService-ExportForRecordReport");
            }
            else
            {
                // When no table or no rows come back, Result is false with Msg 没有数据 (no data), and
                // TableToExcel is never called.
                result.Result = false;
                result.Msg = "没有数据";
                InsertOLog(userNow, "导出报表-没有数据", "WeightDetailService-ExportForRecordReport");
            }
            return result;
        }
    }
}
