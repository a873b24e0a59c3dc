/*
 * Gives the base service access to the SystemConfig table and looks up a single setting by its
 * keyword.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;

namespace CysaDex.Business
{
    public class SystemConfigService : BaseService<SystemConfig>
    {
        public SystemConfigService()
        {
            dal = new SqlSugarHelper();
            TableName = "SystemConfig";
            ExtendTableName = "SystemConfig";
        }

        /// <summary>
        /// 根据关键字得到设置，没有则为null
        /// </summary>
        public SystemConfig GetEntityByKeyword(string Keyword)
        {
            // First returns null when no row has this keyword.
            return dal.db.Queryable<SystemConfig>().Where(p => p.Keyword == Keyword).First();
        }
    }
}
