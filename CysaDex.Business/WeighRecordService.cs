/*
 * Keeps vehicle weighing records, called weighings here, in the WeighRecord table, where FlowState
 * 0 marks an open weighing and 1 a finished one. Save validates the form against WeighField rules.
 * It then inserts a first pass, numbered by GetWeighNO, or updates the plate's open record as a
 * second pass, and swaps tare and gross if tare came out larger. It sets IsPrint from config and
 * writes text values back to the vehicle, company, goods and field-history lists that
 * GetBaseDataWeight reads. The void, complete and delete methods match a record by number and log
 * under userNow. The two report methods group finished, undeleted records in a date range by one
 * column, one paged and one exported to Excel with a totals line.
 */
using CysaDex.Components;
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using CysaDex.EntityModel.Report;
using CysaDex.Utility;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;

namespace CysaDex.Business
{
    /// <summary>
    /// dal, TableName, ExtendTableName and InsertOLog are inherited from
    /// BaseService&lt;WeighRecord&gt;, because this class declares none of them.
    /// </summary>
    public class WeighRecordService : BaseService<WeighRecord>
    {
        WeighFieldService bizWeighFieldService = new WeighFieldService();
        /// <summary>
        /// Reads the EveTimesPrint and WeightFinPrint flags in Save and the report header in
        /// ExportForReport.
        /// </summary>
        SystemConfigService bizConfigService = new SystemConfigService();
        SystemConfigService bizSystemConfigService = new SystemConfigService();
        string WeightUnit = "";
        decimal WeightRatio = 0;
        /// <summary>
        /// Read once when the service is created. The operation logs of the methods that are given
        /// no user name use this name.
        /// </summary>
        string userNow = ConfigurationManager.AppSettings["LastUserName"];
        /// <summary>
        /// Each instance gets its own SqlSugarHelper. If GetEntityByKeyword returns null for
        /// WeightUnit, the .Value access throws and the service cannot be built.
        /// </summary>
        public WeighRecordService()
        {
            dal = new SqlSugarHelper();
            TableName = "WeighRecord";
            ExtendTableName = "WeighRecord";
            WeightUnit = bizSystemConfigService.GetEntityByKeyword("WeightUnit").Value;
        }

        /// <summary>
        /// Stamps the local current time. It returns true when at least one row matched, and every
        /// row with that WeighNO is updated.
        /// </summary>
        public bool UpdatePrintTime(string WeighNO)
        {
            string strSql = "update WeighRecord set PrintTime=@PrintTime where WeighNO=@WeighNO";
            return dal.db.Ado.ExecuteCommand(strSql, new { WeighNO = WeighNO, PrintTime = DateTime.Now }) > 0;
        }
        /// <summary>
        /// 查询称重数据出车数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetTodayFinishedWeight()
        {
            // The window runs from today's midnight up to, but not including, tomorrow's. Run at
            // 15:00 on day 5, it covers all of day 5.
            string beginTime = DateTime.Now.ToString("yyyy-MM-dd");
            string endTime = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            // Keeps only finished (FlowState=1), undeleted rows whose DataSource is not 2.
            // GetAllUsedFieldSql supplies the column list. The dates are plain date strings, so
            // the bounds start at midnight.
            string sql = string.Format(@"select {0} from WeighRecord where DataSource<>2 and IsDelete=0 and FlowState=1 and OutTime>='{1}' and OutTime<'{2}'", bizWeighFieldService.GetAllUsedFieldSql("HH:mm:ss"), beginTime,endTime);
            DataTable dt = dal.db.Ado.GetDataTable(sql);
            if (null!=dt&&dt.Rows.Count > 0)
            {
                foreach (DataRow item in dt.Rows)
                {
                    // The check is the same for every row. When the column list includes
                    // CreateTime, each value is turned into a time-of-day string. A DBNull value
                    // would make Convert.ToDateTime throw.
                    if (dt.Columns.Contains("CreateTime"))
                    {
                        item["CreateTime"] = Convert.ToDateTime(item["CreateTime"]).ToString("HH:mm:ss");
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// 查询未完成的称重数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetUnFinishedWeight()
        {
            // Has no date limit, so every open, undeleted record outside DataSource 2 is returned,
            // however old.
            string sql = string.Format(@"select {0} from WeighRecord where DataSource<>2 and IsDelete=0 and FlowState=0", bizWeighFieldService.GetAllUsedFieldSql("HH:mm:ss"));
            DataTable dt = dal.db.Ado.GetDataTable(sql);
            return dt;
        }

        /// <summary>
        /// Uses the same plate-and-FlowState=0 condition as the open-record lookup in Save, with no
        /// IsDelete filter. It returns null when no open record exists. Otherwise it copies the
        /// first row's columns into a dictionary keyed by column name.
        /// </summary>
        public Dictionary<string,object> GetDoingWeightByPlateNumber(string PlateNumber)
        {
            Dictionary<string, object> dicWeighds = null;
            DataTable dt = dal.db.Ado.GetDataTable("select * from WeighRecord where  PlateNumber=@PlateNumber and FlowState=0", new { PlateNumber = PlateNumber });
            if (dt != null && dt.Rows.Count >0)
            {
                dicWeighds = new Dictionary<string, object>();
                string ColName = "";
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    ColName = dt.Columns[i].ColumnName;
                    dicWeighds[ColName] = dt.Rows[0][ColName];
                }
            }
            return dicWeighds;
        }

        /// <summary>
        /// 获取新增称重数据时，需要在界面上显示的最新的一些基础数据
        /// </summary>
        /// <returns></returns>
        public List<KeyValueData> GetBaseDataWeight(string FieldName,WeighFieldHisDataService bizWeighFieldHisDataService, GoodsService bizGoodsService, CompanyService bizCompanyService,VehicleService bizVehicleService)
        {
            List<KeyValueData> listKeyValueData = new List<KeyValueData>();
            // Five fixed field names read their own master list. Any other name reads the
            // WeighFieldHisData rows stored under that name. Key and Value are the same text in
            // every entry.
            if (FieldName == "PlateNumber")
            {
                QueryParam qp = new QueryParam() { Orders = "PlateNumber", TopNum = 0 };
                List<Vehicle> listVehicle = bizVehicleService.GetList(qp);
                foreach (var item in listVehicle)
                {
                    listKeyValueData.Add(new KeyValueData() { Key = item.PlateNumber, Value = item.PlateNumber });
                }
            }
            else if (FieldName == "TransCompany")
            {
                // The CompanyType literal separates the three company kinds. Save adds new
                // companies with the same three literals, so the two places must stay identical or
                // saved companies will not appear in these lists.
                QueryParam qp = new QueryParam() { Orders = "CompanyName", QueryCols = new string[] { "CompanyType" }, QueryOperate = new string[] { "=" }, QueryColsValue = new object[] { "运输单位" }, TopNum = 0 };
                List<Company> listGoods = bizCompanyService.GetList(qp);
                foreach (var item in listGoods)
                {
                    listKeyValueData.Add(new KeyValueData() { Key = item.CompanyName, Value = item.CompanyName });
                }
            }
            else if (FieldName == "InCompany")
            {
                QueryParam qp = new QueryParam() { Orders = "CompanyName", QueryCols = new string[] { "CompanyType" }, QueryOperate = new string[] { "=" }, QueryColsValue = new object[] { "收货单位" }, TopNum = 0 };
                List<Company> listGoods = bizCompanyService.GetList(qp);
                foreach (var item in listGoods)
                {
                    listKeyValueData.Add(new KeyValueData() { Key = item.CompanyName, Value = item.CompanyName });
                }
            }
            else if (FieldName == "OutCompany")
            {
                QueryParam qp = new QueryParam() { Orders = "CompanyName", QueryCols = new string[] { "CompanyType" }, QueryOperate = new string[] { "=" }, QueryColsValue = new object[] { "发货单位" }, TopNum = 0 };
                List<Company> listGoods = bizCompanyService.GetList(qp);
                foreach (var item in listGoods)
                {
                    listKeyValueData.Add(new KeyValueData() { Key = item.CompanyName, Value = item.CompanyName });
                }
            }
            else if (FieldName == "GoodsName")
            {
                QueryParam qp = new QueryParam() { Orders = "GoodsName", TopNum = 0 };
                List<Goods> listGoods = bizGoodsService.GetList(qp);
                foreach (var item in listGoods)
                {
                    listKeyValueData.Add(new KeyValueData() { Key = item.GoodsName, Value = item.GoodsName });
                }
            }
            else
            {
                // This is the fallback for every other field. Save writes these history rows with
                // FieldName set to the form key.
                QueryParam qp = new QueryParam() { Orders = "FieldValue", QueryCols = new string[] { "FieldName" }, QueryOperate = new string[] { "=" }, QueryColsValue = new object[] { FieldName }, TopNum = 0 };
                List<WeighFieldHisData> listWeighFieldHisData = bizWeighFieldHisDataService.GetList(qp);
                foreach (var item in listWeighFieldHisData)
                {
                    listKeyValueData.Add(new KeyValueData() { Key = item.FieldValue, Value = item.FieldValue });
                }
            }
            return listKeyValueData;
        }

        /// <summary>
        /// Returns true only when the main insert or update changed a row. msg is set only when
        /// validation or numbering fails. IsPrint is set on every path that gets past those two
        /// checks.
        /// </summary>
        public bool Save(bool ComEnable,int WeighMode,int CPZMZMode,string UserName,Dictionary<string, string> dictWeighFormData, List<WeighField> listWeighFieldForForm, WeighFieldHisDataService bizWeighFieldHisDataService, GoodsService bizGoodsService, CompanyService bizCompanyService, VehicleService bizVehicleService,ref string msg,ref string WeighNO,ref bool IsPrint)
        {
            bool result = false;
            // Only FieldType 1 fields present in the form are checked. For each field the order is
            // required, then length, then type, and the first failure ends the save before
            // anything is written.
            foreach (var item in listWeighFieldForForm)
            {
                if (item.FieldType == 1 && dictWeighFormData.Keys.Contains(item.FieldName))
                {
                    if (item.Must == "是" && ValidateData.IsNULL(dictWeighFormData[item.FieldName]))
                    {
                        msg = item.ShowName + "不能为空";
                        return false;
                    }
                    if (!string.IsNullOrEmpty(dictWeighFormData[item.FieldName]))
                    {
                        // Length counts characters. With MaxLength 10, an 11-character value is
                        // rejected.
                        if (dictWeighFormData[item.FieldName].Length > item.MaxLength) 
                        {
                            msg = item.ShowName + "超过最大长度" + item.MaxLength.ToString();
                            return false;
                        }
                        // The DataType literals select the "int" or "real" pattern in
                        // ValidateData.ValRex. Other data types get no format check.
                        if (item.DataType == "整数")
                        {
                            if (!ValidateData.ValRex(dictWeighFormData[item.FieldName], "int"))
                            {
                                msg = item.ShowName + "只能输入整数";
                                return false;
                            }
                        }
                        if (item.DataType == "小数")
                        {
                            if (!ValidateData.ValRex(dictWeighFormData[item.FieldName], "real"))
                            {
                                msg = item.ShowName + "只能输入实数";
                                return false;
                            }
                        }
                    }

                }

            }
            // These four keys must be in the form, or the indexer throws KeyNotFoundException.
            string PlateNumber = dictWeighFormData["PlateNumber"];           
            string PWeigh = dictWeighFormData["PWeigh"];
            string MWeigh = dictWeighFormData["MWeigh"];
            string NetWeight = dictWeighFormData["NetWeight"];
            string logMsg = "";
            logMsg += "  皮重：" + PWeigh;
            logMsg += "  毛重：" + MWeigh;
            logMsg += "  净重：" + NetWeight;

            // One timestamp string serves every time column of this save, so on a first pass
            // PZTime, MZTime, OutTime and CreateTime are equal.
            string nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            StringBuilder strSql = new StringBuilder();
            bool IsComplete = false;
            // The same condition as GetDoingWeightByPlateNumber. No open record means a first pass
            // and one means a second. If a plate has several open rows, First picks one of them.
            WeighRecord entityWR = dal.db.Queryable<WeighRecord>().Where(p => p.PlateNumber == PlateNumber && p.FlowState==0).First();
            if (entityWR == null)
            {
                //第一次称重
                #region 
                WeighNO = GetWeighNO();
                if (string.IsNullOrEmpty(WeighNO))
                {
                    msg = "生成称重单号失败";
                    return false;
                }
                Dictionary<string, object> dicAdd = new Dictionary<string, object>();
                // In WeighMode 1 a single weighing finishes the record (FlowState 1), so no second
                // pass follows. Any other mode leaves it open at FlowState 0 for the next save of
                // the same plate.
                IsComplete = WeighMode==1;

                dicAdd.Add("WeighNO", WeighNO);
                dicAdd.Add("WeighMode", WeighMode);
                dicAdd.Add("CreateTime", nowTime);
                dicAdd.Add("FlowState", IsComplete?1:0);
                dicAdd.Add("WeighTimes", 1);
                dicAdd.Add("IsDelete", 0);
                // DataSource is 0 when ComEnable is true and 1 when it is false.
                dicAdd.Add("DataSource", ComEnable ? 0 : 1);
                // Both the tare and gross time and operator are filled on the first pass. The
                // second pass refreshes only one pair, chosen by CPZMZMode.
                dicAdd.Add("PZTime", nowTime);
                dicAdd.Add("PZOperator", UserName);
                dicAdd.Add("MZTime", nowTime);
                dicAdd.Add("MZOperator", UserName);
                dicAdd.Add("OutTime", nowTime);
                // Uses Add, so a form key that repeats a fixed key above, such as FlowState or
                // CreateTime, throws ArgumentException. Form keys become column names, so each
                // must be a WeighRecord column.
                foreach (var item in dictWeighFormData)
                {
                    dicAdd.Add(item.Key, item.Value);
                }
                // The column list and the placeholder list enumerate the same unchanged
                // dictionary, so column i pairs with @column i. The counter j drops the comma
                // after the last item, so keys A, B, C give "A,B,C".
                strSql.Append("insert into WeighRecord(");
                int j = 0;
                foreach (KeyValuePair<string, object> vv in dicAdd)
                {
                    j++;
                    if (j == dicAdd.Count)
                    {
                        strSql.Append(vv.Key);
                    }
                    else
                    {
                        strSql.Append(vv.Key + ",");
                    }
                }

                strSql.Append(") values(");
                j = 0;
                foreach (KeyValuePair<string, object> vv in dicAdd)
                {
                    j++;
                    if (j == dicAdd.Count)
                    {
                        strSql.Append("@" + vv.Key);
                    }
                    else
                    {
                        strSql.Append("@" + vv.Key + ",");
                    }
                }
                strSql.Append(")");

                List<SqlSugar.SugarParameter> listParam = new List<SqlSugar.SugarParameter>();
                foreach (var item in dicAdd)
                {
                    listParam.Add(new SqlSugar.SugarParameter(item.Key, item.Value));
                }
                // result is true when the row was inserted. The log entry is written either way.
                result = dal.db.Ado.ExecuteCommand(strSql.ToString(), listParam.ToArray()) > 0;
                var resMsg = result?"第一次称重成功":"第一次称重失败";
                // Logged under the UserName passed in, whether the insert succeeded or not.
                InsertOLog(UserName, resMsg, "单号："+WeighNO+logMsg);
                #endregion
            }
            else
            {
                //第二次称重
                #region 
                WeighNO = entityWR.WeighNO;

                // A second pass always finishes the record.
                IsComplete = true;
                Dictionary<string, object> dicEdit = new Dictionary<string, object>();
                dicEdit.Add("FlowState", 1);
                dicEdit.Add("WeighTimes", 2);
                if (CPZMZMode == 0)
                {
                    dicEdit.Add("PWeigh", dictWeighFormData["PWeigh"]);
                    dicEdit.Add("PZTime", nowTime);
                    dicEdit.Add("PZOperator", UserName);
                }
                else
                {
                    dicEdit.Add("MWeigh", dictWeighFormData["MWeigh"]);
                    dicEdit.Add("MZTime", nowTime);
                    dicEdit.Add("MZOperator", UserName);
                }

                // NetWeight is taken from the form as given. It is not recomputed from the two
                // weights here.
                dicEdit.Add("NetWeight", dictWeighFormData["NetWeight"]); 
                dicEdit.Add("OutTime", nowTime);

                // The indexer, not Add, is used here, so a form key overrides a value set above,
                // including FlowState or WeighTimes.
                foreach (var item in dictWeighFormData)
                {

                    dicEdit[item.Key] = item.Value;
                }
                strSql.Append("update WeighRecord set ");
                int j = 0;
                foreach (var item in dicEdit)
                {
                    j++;
                    if (j == dicEdit.Count)
                    {
                        strSql.Append(item.Key + "=@" + item.Key + " ");
                    }
                    else
                    {
                        strSql.Append(item.Key + "=@" + item.Key + ", ");
                    }
                }
                strSql.Append(" where WeighNO=@WeighNO");
                List<SqlSugar.SugarParameter> listParam = new List<SqlSugar.SugarParameter>();

                foreach (var item in dicEdit)
                {

                    listParam.Add(new SqlSugar.SugarParameter(item.Key, item.Value));

                }

                //where条件值
                listParam.Add(new SqlSugar.SugarParameter("WeighNO", entityWR.WeighNO));

                result = dal.db.Ado.ExecuteCommand(strSql.ToString(), listParam.ToArray()) > 0;
                var resMsg = result ? "第二次称重成功" : "第二次称重失败";
                InsertOLog(UserName, resMsg, "单号：" + WeighNO + logMsg);
                //如果第二次称重时，如果PWeigh比MWeigh大，则交换两次称重数据,同时将皮重时间和皮重操作员也对应替换
                WeighRecord entityWR2 = dal.db.Queryable<WeighRecord>().Where(p => p.WeighNO == entityWR.WeighNO && p.PWeigh > p.MWeigh).First();
                if (entityWR2 != null)
                {
                    var tmpPWeigh = entityWR2.PWeigh;
                    var tmpPZOperator = entityWR2.PZOperator;
                    var tmpPZTime = entityWR2.PZTime;
                    entityWR2.PWeigh = entityWR2.MWeigh;
                    entityWR2.PZOperator = entityWR2.MZOperator;
                    entityWR2.PZTime = entityWR2.MZTime;
                    entityWR2.MWeigh = tmpPWeigh;
                    entityWR2.MZOperator = tmpPZOperator;
                    entityWR2.MZTime = tmpPZTime;
                    // Matches on WeighNO and writes only the six swapped columns, so the rest of
                    // the row is untouched.
                    dal.db.Updateable(entityWR2).WhereColumns(it => new { WeighNO = it.WeighNO }).UpdateColumns(it => new { PWeigh = it.PWeigh, PZOperator = it.PZOperator, PZTime = it.PZTime, MWeigh = it.MWeigh, MZOperator = it.MZOperator, MZTime = it.MZTime }).ExecuteCommand();
                }
                #endregion
            }

            // EveTimesPrint "1" prints after every pass. Otherwise WeightFinPrint "1" prints only
            // when IsComplete is true, that is, a first pass in WeighMode 1 or any second pass. A
            // missing config row counts as off.
            var EveTimesPrint = bizConfigService.GetEntityByKeyword("EveTimesPrint");
            if (EveTimesPrint != null && EveTimesPrint.Value == "1")
            {
                //每次称重都自动打印磅单
                IsPrint = true;
            }
            else
            {
                //对已完成称重的重量自动打印磅单
                var WeightFinPrint = bizConfigService.GetEntityByKeyword("WeightFinPrint");
                if (WeightFinPrint != null && WeightFinPrint.Value == "1" && IsComplete)
                {
                    IsPrint = true;
                }
                else
                {
                    IsPrint = false;
                }
            }
            // Only used text fields with FieldType above 0 are written back. The dictionary merges
            // duplicate FieldNames, and only its keys are read below.
            List<WeighField> listWeighField = dal.db.Queryable<WeighField>().Where(p => p.IsUsed == 1 && p.DataType == "文本" && p.FieldType > 0).ToList();
            Dictionary<string, string> dictWeighField = new Dictionary<string, string>();
            foreach (var item in listWeighField)
            {
                dictWeighField[item.FieldName] = item.ShowName;
            }
            foreach (var item in dictWeighField)
            {
                if (dictWeighFormData.ContainsKey(item.Key))
                {
                    if (!string.IsNullOrEmpty(dictWeighFormData[item.Key]))
                    {
                        if (item.Key == "PlateNumber")
                        {
                            Vehicle entity = new Vehicle();
                            entity.PlateNumber = dictWeighFormData[item.Key].ToString();
                            // Only in single-weighing mode is the form's PWeigh stored as the
                            // vehicle's CarWeigh. In other modes CarWeigh stays unset on the
                            // entity passed to Update.
                            if (WeighMode == 1)
                            {
                                entity.CarWeigh = Convert.ToDouble(dictWeighFormData["PWeigh"].ToString());
                            }
                            bizVehicleService.Update(entity);
                        }
                        else if (item.Key == "TransCompany")
                        {
                            Company entity = new Company();
                            entity.CompanyName = dictWeighFormData[item.Key].ToString();
                            entity.CompanyType = "运输单位";
                            // These writes feed the lists built by GetBaseDataWeight. The
                            // service's Add decides whether a name already on file becomes a
                            // duplicate.
                            bizCompanyService.Add(entity);
                        }
                        else if (item.Key == "InCompany")
                        {
                            Company entity = new Company();
                            entity.CompanyName = dictWeighFormData[item.Key].ToString();
                            entity.CompanyType = "收货单位";
                            bizCompanyService.Add(entity);
                        }
                        else if (item.Key == "OutCompany")
                        {
                            Company entity = new Company();
                            entity.CompanyName = dictWeighFormData[item.Key].ToString();
                            entity.CompanyType = "发货单位";
                            bizCompanyService.Add(entity);
                        }
                        else if (item.Key == "GoodsName")
                        {
                            Goods entity = new Goods();
                            entity.GoodsName = dictWeighFormData[item.Key].ToString();
                            entity.GoodsSource = "收货";
                            bizGoodsService.Add(entity);
                        }
                        else
                        {
                            // Every other text field becomes a history row under its form key.
                            // GetBaseDataWeight reads these in its fallback branch.
                            WeighFieldHisData entity = new WeighFieldHisData();
                            entity.FieldName = item.Key;
                            entity.CreateTime = DateTime.Now;
                            entity.FieldValue = dictWeighFormData[item.Key].ToString();
                            bizWeighFieldHisDataService.Add(entity);
                        }

                    }

                }
            }
            // Reflects only the main insert or update. The swap and the master-data writes do not
            // change it.
            return result;
        }
        /// <summary>
        /// 获取并更新称重单号
        /// </summary>
        /// <returns></returns>
        public string GetWeighNO()
        {
            // Returns an empty string when anything throws. The transaction is then rolled back,
            // so the counter is not advanced.
            string WeighNO = "";
            try
            {
                dal.db.Ado.BeginTran();
                // All three keywords must exist. A missing one makes the indexers below throw, and
                // a keyword found twice makes Add throw. Both cases end in the catch.
                List<SystemConfig> listConfig = dal.db.Queryable<SystemConfig>().Where(p => p.Keyword == "WeighNOCode" || p.Keyword == "WeighNOLength" || p.Keyword == "WeighNOMode").ToList();
                Dictionary<string, string> dictConfig = new Dictionary<string, string>();
                foreach (var item in listConfig)
                {
                    dictConfig.Add(item.Keyword, item.Value);
                }
                var WeighNOCode = dictConfig["WeighNOCode"];
                string DateSign = "";
                // WeighNOMode "year" gives yyyy, "month" gives yyyyMM, and any other value gives
                // yyyyMMdd. The counter row is keyed by DateSign, so numbering starts again at 1 in
                // each new period. WeighNOCode is the number's prefix below.
                if (dictConfig["WeighNOMode"] == "year")
                {
                    DateSign = DateTime.Now.ToString("yyyy");
                }
                else if (dictConfig["WeighNOMode"] == "month")
                {
                    DateSign = DateTime.Now.ToString("yyyyMM");
                }
                else
                {
                    DateSign = DateTime.Now.ToString("yyyyMMdd");
                }
                // WeighNOLength must parse as an integer, or Convert.ToInt32 throws and the catch
                // returns an empty number.
                int Length = Convert.ToInt32(dictConfig["WeighNOLength"]);//序号长度
                int MaxValue = 0;
                // There is one counter row per NOType and DateSign. An existing row is
                // incremented, and a new period starts at 1.
                var result = dal.db.Queryable<SystemNO>().Where(p => p.DateSign == DateSign && p.NOType == "WeighNO").First();
                if (result != null)
                {
                    result.MaxValue = result.MaxValue + 1;
                    MaxValue = result.MaxValue;
                    dal.db.Updateable<SystemNO>(result).ExecuteCommand();
                }
                else
                {

                    result = new SystemNO();
                    result.MaxValue = 1;
                    MaxValue = result.MaxValue;
                    result.NOType = "WeighNO";
                    result.DateSign = DateSign;

                    dal.db.Insertable<SystemNO>(result).ExecuteCommand();
                }

                // Suppose WeighNOCode is "CZ", WeighNOMode is "month" and WeighNOLength is 4. The
                // seventh number in a month is then "CZ" + yyyyMM + "0007". PadLeft never shortens,
                // so a counter of 12345 still gives five digits.
                WeighNO = WeighNOCode + DateSign + MaxValue.ToString().PadLeft(Length, '0');
                // Committing here keeps the counter change and the returned number together. A
                // failure before this point rolls the increment back.
                dal.db.Ado.CommitTran();
            }
            catch (Exception ex)
            {
                dal.db.Ado.RollbackTran();
                SysLog.Error("【GetWeighNO】" + ex);
            }

            return WeighNO;//称重单号
        }
        

        /// <summary>
        /// 作废称重数据
        /// </summary>
        /// <param name="weighNO"></param>
        /// <returns></returns>
        public bool InvalidWeighRecord(string weighNO)
        {
            // Only WeighNO is set, and Updateable matches the row by the entity's mapped key.
            // FlowState is set to 1 as well, so the voided record no longer counts as open in
            // Save's lookup, which does not check IsDelete.
            WeighRecord entity = new WeighRecord();
            entity.WeighNO = weighNO;
            entity.IsDelete = 1;
            entity.FlowState = 1;
            bool IsSucceed = dal.db.Updateable(entity).UpdateColumns(s => new { s.IsDelete, s.FlowState }).ExecuteCommand() > 0;
            // The log is written under userNow whether or not any row changed.
            InsertOLog(userNow, "作废称重数据", "单号："+weighNO);
            return IsSucceed;
        }
        
        /// <summary>
        /// 手动完成称重
        /// </summary>
        /// <param name="weighNO"></param>
        /// <returns></returns>
        public bool CompletedWeighRecord(string weighNO)
        {
            // Only FlowState changes. After this, the next Save for the same plate starts a new
            // first pass.
            WeighRecord entity = new WeighRecord();
            entity.WeighNO = weighNO;
            entity.FlowState = 1;
            bool IsSucceed = dal.db.Updateable(entity).UpdateColumns(s => new { s.FlowState }).ExecuteCommand() > 0;
            InsertOLog(userNow, "手动完成称重数据", "单号：" + weighNO);
            return IsSucceed;
        }
        
        /// <summary>
        /// 物理删除称重数据
        /// </summary>
        /// <param name="weighNO"></param>
        /// <returns></returns>
        public bool DeleteWeighRecord(string weighNO)
        {
            WeighRecord entity = new WeighRecord();
            entity.WeighNO = weighNO;
            // Removes the row outright, and the log is written even when nothing matched.
            bool IsSucceed = dal.db.Deleteable(entity).ExecuteCommand() > 0;
            InsertOLog(userNow, "删除称重数据", "单号：" + weighNO);
            return IsSucceed;
             
        }


        public ResultEntity<DataTable> GetPageListForReport(ReportParam param, List<WeighField> weighFields)
        {
            List<object> args = new List<object>();
            string SumWeightCols = "";
            // StartTime and EndTime must both have values. The range runs from StartTime's
            // midnight up to, but not including, the midnight after EndTime, so a query ending on
            // day 5 covers all of day 5.
            args.Add(param.StartTime.Value.Date);
            args.Add(param.EndTime.Value.AddDays(1).Date);
            string GroupByCol = "";
            // CountType 1 to 5 selects the grouping column. Any other value leaves GroupByCol
            // empty in the SQL below.
            switch (param.CountType)
            {
                case 1:
                    GroupByCol = "GoodsName";
                    break;
                case 2:
                    GroupByCol = "PlateNumber";
                    break;
                case 3:
                    GroupByCol = "OutCompany";
                    break;
                case 4:
                    GroupByCol = "InCompany";
                    break;
                case 5:
                    GroupByCol = "TransCompany";
                    break;
                default:
                    break;
            }
            foreach (var item in weighFields)
            {
                // Adds one SUM per weight field. A field named NetWeight gives " sum(t1.NetWeight)
                // as TotalNetWeight,", and the trailing comma is closed by the COUNT that follows.
                SumWeightCols += " sum(t1." + item.FieldName + ") as Total" + item.FieldName + ",";
            }
            // {0} and {1} are the two date bounds, in the order they were added to args. Only
            // finished, undeleted records are counted.
            param.Table = "(select " + SumWeightCols + "COUNT(t1.WeighNO) as TotalVehicle,t1." + GroupByCol + " as CName from WeighRecord t1 where t1.FlowState=1 and t1.IsDelete=0 and t1.OutTime>={0} and t1.OutTime <{1}  group by t1." + GroupByCol + ")T";
            param.Orders = "TotalVehicle desc";
            int totalCount = 0;
            string ExceptCol = "";
            DataTable dtGet = dal.GetDataTablePageList(param.Table, "*", param.Orders, param.PageSize, param.PageIndex, out totalCount, ExceptCol, args.ToArray());
            // Result is true whenever a table came back, even an empty one. AllCount is the total
            // row count that the paging call returns.
            return new ResultEntity<DataTable>() { Result = dtGet != null, AllCount = totalCount, Data = dtGet, Msg = "" };
        }

        /// <summary>
        /// Holds one running total per weight field while the export builds its totals line.
        /// </summary>
        public class ExportForReportEntity
        {
            public string ShowName { get; set; }
            public double Total { get; set; }
        }

        /// <summary>
        /// Uses the same grouping as GetPageListForReport. Here the columns get display aliases,
        /// and TopNum limits the rows instead of paging.
        /// </summary>
        public ResultEntity<string> ExportForReport(ReportParam param,string path, List<WeighField> weighFields)
        {
            ResultEntity<string> result = new ResultEntity<string>();
            List<object> args = new List<object>();
            string GroupByCol = "";
            args.Add(param.StartTime.Value.Date);
            args.Add(param.EndTime.Value.AddDays(1).Date);
            string SumWeightCols = "";
            string SelectShowCols = "";
            switch (param.CountType)
            {
                case 1:
                    GroupByCol = "GoodsName";
                    break;
                case 2:
                    GroupByCol = "PlateNumber";
                    break;
                case 3:
                    GroupByCol = "OutCompany";
                    break;
                case 4:
                    GroupByCol = "InCompany";
                    break;
                case 5:
                    GroupByCol = "TransCompany";
                    break;
                default:
                    break;
            }
            foreach (var item in weighFields)
            {
                SumWeightCols += " sum(t1." + item.FieldName + ") as Total" + item.FieldName + ",";
                // The alias is the prefix "总" plus ShowName. The totals loop below reads the
                // columns by that exact name, so the two must match.
                SelectShowCols += " Total" + item.FieldName + " as '总" + item.ShowName + "',";
            }
            param.Table = "(select  " + SumWeightCols + "COUNT(t1.WeighNO) as TotalVehicle,t1." + GroupByCol + " as CName from WeighRecord t1 where t1.FlowState=1 and t1.IsDelete=0 and t1.OutTime>={0} and t1.OutTime <{1}  group by t1." + GroupByCol + ")T";
            param.Orders = "TotalVehicle desc";
            param.ShowCols = "CName as '名称'," + SelectShowCols + " TotalVehicle as '总车次'";
            DataTable dtGet = dal.GetDataTable(param.Table, param.ShowCols, param.Orders, param.TopNum, null, args.ToArray());
            if (dtGet != null && dtGet.Rows.Count > 0)
            {
                
                string strReport = Lang.LangText("合计") + ":  ";
                int SumVehicle = 0;
                List<ExportForReportEntity> listSumWeight = new List<ExportForReportEntity>();
                foreach (var item in weighFields)
                {
                    listSumWeight.Add(new ExportForReportEntity() { ShowName = item.ShowName,Total=0 });
                }
                // Empty cells add 0. Two groups with 10.5 and 4 in a weight column give a total of
                // 14.5.
                for (int i = 0;i< dtGet.Rows.Count; i++)
                {
                    foreach (var item in listSumWeight)
                    {
                        item.Total += !string.IsNullOrEmpty(dtGet.Rows[i]["总"+item.ShowName].ToString())? Convert.ToDouble(dtGet.Rows[i]["总"+item.ShowName]):0;
                    }
                    SumVehicle += !string.IsNullOrEmpty(dtGet.Rows[i]["总车次"].ToString())?Convert.ToInt32(dtGet.Rows[i]["总车次"]):0;
                }
                foreach (var item in listSumWeight)
                {
                    strReport = strReport + " " + Lang.LangText("总") + " " + Lang.LangText( item.ShowName) + " : " + item.Total.ToString()+"   ";
                }
                // The null-conditional access gives a null header when the keyword row is missing.
                var WeightReportHeader = bizConfigService.GetEntityByKeyword("WeightReportHeader")?.Value;
                strReport += " " + Lang.LangText("总车次") + " : " + SumVehicle.ToString() + "   ";
                // Columns are renamed only after the totals are summed, because the lookups above
                // use the untranslated names.
                for (int i = 0; i < dtGet.Columns.Count; i++)
                {
                    dtGet.Columns[i].ColumnName = Lang.LangText(dtGet.Columns[i].ColumnName);
                }
                Components.ExcelHelper.TableToExcel(dtGet, path, Lang.LangText(WeightReportHeader), null, false, strReport,40);
                result.Result = true;
            }
            else
            {
                // No file is written when the query returns null or no rows.
                result.Result = false;
                result.Msg = Lang.LangText("没有数据");
            }

            return result;
        }
    }
}
