/*
 * Gives a service bound to the WeighRecord table through its base class, with no members of its
 * own.
 */
using CysaDex.EntityModel;
using CysaDex.Utility;
using CysaDex.DbHelper;
using CysaDex.EntityModel.Record;

namespace CysaDex.Business
{
    public class WeighReportService : BaseService<WeighRecord>
    {
        public WeighReportService()
        {
            dal = new CysaDex.DbHelper.SqlSugarHelper();
            TableName = "WeighRecord";
            ExtendTableName = "WeighRecord";
        }
    }
}
