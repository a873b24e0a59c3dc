/*
 * Provides access to the Goods table: adds goods by name without creating duplicates, and lists
 * all goods in ascending ID order.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using System.Collections.Generic;
using System.Linq;

namespace CysaDex.Business
{
    public class GoodsService : BaseService<Goods>
    {
        public GoodsService()
        {
            dal = new SqlSugarHelper();
            TableName = "Goods";
            ExtendTableName = "Goods";
        }


        public bool Add(Goods entity)
        {
            // If a row with this name already exists, the method returns true without inserting,
            // so true means the name now exists, not that a row was added.
            Goods par = dal.db.Queryable<Goods>().Where(p => p.GoodsName == entity.GoodsName).First();
            if (par == null)
            {
                return dal.db.Insertable(entity).ExecuteCommand() > 0;
            }
            else
            {
                return true;
            }
        }

        public List<Goods> GetGoods()
        {
            List<Goods> goodsList = dal.db.Queryable<Goods>().OrderBy(s => s.ID, SqlSugar.OrderByType.Asc).ToList();
            return goodsList;
        }
    }
}
