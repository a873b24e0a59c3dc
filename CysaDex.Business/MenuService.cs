/*
 * Base table access for Menu rows through a SqlSugarHelper built without a database type argument.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;

namespace CysaDex.Business
{
    public class MenuService : BaseService<Menu>
    {
        public MenuService()
        {
            dal = new SqlSugarHelper();
            TableName = "Menu";
            ExtendTableName = "Menu";
        }
    }
}
