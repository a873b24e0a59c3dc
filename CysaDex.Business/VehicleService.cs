/*
 * Stores vehicles keyed by plate number. Add inserts only unknown plates, and Update also inserts
 * unknown plates but otherwise only refreshes the stored tare weight.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;

namespace CysaDex.Business
{
    public class VehicleService : BaseService<Vehicle>
    {
        public VehicleService()
        {
            dal = new SqlSugarHelper();
            TableName = "Vehicle";
            ExtendTableName = "Vehicle";
        }

        /// <summary>
        /// 根据车牌号新增车辆，没有才新增
        /// </summary>
        public bool Add(Vehicle entity)
        {
            // An existing plate counts as success and the stored row is not changed.
            Vehicle par = dal.db.Queryable<Vehicle>().Where(p => p.PlateNumber == entity.PlateNumber).First();
            if (par == null)
            {
                return dal.db.Insertable(entity).ExecuteCommand() > 0;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 根据车牌号新增车辆，已有且给了皮重则修改其皮重
        /// </summary>
        public bool Update(Vehicle entity)
        {
            Vehicle par = dal.db.Queryable<Vehicle>().Where(p => p.PlateNumber == entity.PlateNumber).First();
            if (par == null)
            {
                return dal.db.Insertable(entity).ExecuteCommand() > 0;
            }
            else if (entity.CarWeigh == null)
            {
                // A known plate with no tare weight given is left as it is and reported as
                // success.
                return true;
            }
            else
            {
                par.CarWeigh = entity.CarWeigh;
                // Only the CarWeigh column is written, so the other fields of the stored vehicle
                // keep their values even if the caller's entity differs.
                return dal.db.Updateable(par).UpdateColumns(it => new { it.CarWeigh }).ExecuteCommand() > 0;
            }
        }
    }
}
