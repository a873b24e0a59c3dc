/*
 * Wraps the Company table through the shared base service and adds an insert that skips any
 * company already stored with the same name and type.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;

namespace CysaDex.Business
{
    public class CompanyService : BaseService<Company>
    {
        public CompanyService()
        {
            dal = new SqlSugarHelper();
            TableName = "Company";
            ExtendTableName = "Company";
        }

        /// <summary>
        /// 根据单位名称和类型新增单位，没有才新增
        /// </summary>
        public bool Add(Company entity)
        {
            // A match needs both name and type, so the same name with another type is inserted; an
            // existing row is left unchanged and still counts as success.
            Company par = dal.db.Queryable<Company>().Where(p => p.CompanyName == entity.CompanyName && p.CompanyType == entity.CompanyType).First();
            if (par == null)
            {
                return dal.db.Insertable(entity).ExecuteCommand() > 0;
            }
            else
            {
                return true;
            }
        }
    }
}
