/*
 * Stores field-value history rows in WeighFieldHisData, adding a row only when that FieldName and
 * FieldValue pair is not already present.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using System.Linq;

namespace CysaDex.Business
{
    public class WeighFieldHisDataService : BaseService<WeighFieldHisData>
    {
        public WeighFieldHisDataService()
        {
            dal = new SqlSugarHelper();
            TableName = "WeighFieldHisData";
            ExtendTableName = "WeighFieldHisData";
        }

        public bool Add(WeighFieldHisData entity)
        {
            // An existing pair counts as success, so callers get true whether or not a row was
            // inserted.
            WeighFieldHisData par = dal.db.Queryable<WeighFieldHisData>().Where(p=>p.FieldName==entity.FieldName&&p.FieldValue==entity.FieldValue).First();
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
