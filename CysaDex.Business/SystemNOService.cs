/*
 * Binds the SystemNO entity to its table through a new SqlSugarHelper and adds nothing beyond the
 * inherited BaseService members.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;

namespace CysaDex.Business
{
    public class SystemNOService : BaseService<SystemNO>
    {
        public SystemNOService()
        {
            dal = new SqlSugarHelper();
            TableName = "SystemNO";
            ExtendTableName = "SystemNO";
        }
    }
}
