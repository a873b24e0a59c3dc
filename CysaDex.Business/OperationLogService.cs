/*
 * Pages through operation log entries between two dates, with an optional column filter that is
 * dropped when its first value is empty.
 */
using System.Collections.Generic;
using System.Linq;
using CysaDex.EntityModel;
using CysaDex.DbHelper;
using CysaDex.Utility;
using CysaDex.EntityModel.OperationLogParam;

namespace CysaDex.Business
{
    public class OperationLogService : BaseService<OperationLog>
    {
        public OperationLogService()
        {
            dal = new SqlSugarHelper();
            TableName = "OperationLog";
            ExtendTableName = "OperationLog";
        }

        public ResultEntity<List<OperationLog>> GetOperationLogExtendPageList(OperationLogParam param)
        {
            // QueryColsValue must have at least one element. When its first value is empty, all
            // filters are cleared, so only the date range applies.
            if (string.IsNullOrEmpty(param.QueryColsValue[0].ToString()))
            {
                param.QueryCols = null;
                param.QueryColsValue = null;
                param.QueryOperate = null;
            }
            // The range includes the whole end day: StartTime's date is the lower bound and the
            // day after EndTime is an exclusive upper bound, so an EndTime of day D keeps rows
            // before midnight at the end of D. Both times must have values.
            param.Table = "(select *from OperationLog where OperationLog.CreateTime>='" + param.StartTime.Value.Date.ToString("yyyy-MM-dd") + "'   and OperationLog.CreateTime<'" + param.EndTime.Value.AddDays(1).Date.ToString("yyyy-MM-dd") + "')T";
            // GetPageList applies any remaining column filters to the derived table T.
            return this.GetPageList(param);
        }
    }
}
