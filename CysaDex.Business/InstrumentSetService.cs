/*
 * Instrument settings stored in SQLite, looked up by instrument number, with an add-or-update
 * keyed on that number.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using System;
using System.Linq;

namespace CysaDex.Business
{
    public class InstrumentSetService : BaseService<InstrumentSet>
    {
        public InstrumentSetService()
        {
            dal = new SqlSugarHelper(DBType.Sqlite);
            TableName = "InstrumentSet";
            ExtendTableName = "InstrumentSet";
        }
        /// <summary>
        /// 根据仪表编号得到实体
        /// </summary>
        /// <param name="InstrumentNo"></param>
        /// <returns></returns>
        public InstrumentSet GetEntityByInstrumentNo(String InstrumentNo)
        {
            // The null check in Update treats the no-match case of First as the signal to add.
            return dal.db.Queryable<InstrumentSet>().Where(p => p.InstrumentNo == InstrumentNo).First();
        }

        /// <summary>
        /// 根据仪表编号得到实体，有则修改，没有则新增
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(InstrumentSet entity)
        {
            // The existing row is fetched only to choose between insert and update.
            InstrumentSet ps = GetEntityByInstrumentNo(entity.InstrumentNo);
            //如果为空，进行新增
            if (ps == null)
            {
                return this.AddEntity(entity) > 0;
            }
            else
            {
                // Updates from the passed entity, not from ps. The entity must therefore carry the
                // stored row's primary key for the update to match, and the result is true only if
                // a row changed.
                return this.EditEntity(entity);
            }
        }
    }
}
