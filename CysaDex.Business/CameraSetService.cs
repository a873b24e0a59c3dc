/*
 * Camera settings kept in the local SQLite database, with queries limited to cameras whose IsUsed
 * equals 1, either in total or for one weighbridge.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using CysaDex.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CysaDex.Business
{
    public class CameraSetService : BaseService<CameraSet>
    {
        public CameraSetService()
        {
            dal = new SqlSugarHelper(DBType.Sqlite);
            TableName = "CameraSet";
            ExtendTableName = "CameraSet";
        }

        /// <summary>
        /// 获取可用摄像头个数
        /// </summary>
        /// <returns></returns>
        public int GetCameraCount()
        {
            // Loads all matching rows into memory and counts them there.
            return dal.db.Queryable<CameraSet>().Where(s => s.IsUsed.Equals(1)).ToList().Count();
        }
        /// <summary>
        /// 根据数据字典中WEIGHBRIDGE列表来绑定列
        /// </summary>
        /// <param name="WeighBidge"></param>
        /// <returns></returns>
        public List<CameraSet> GetUsedCameraList(String WeighBidge)
        {
            // Ordered by SortNo ascending; when no camera matches, the result is an empty list.
            return dal.db.Queryable<CameraSet>().Where(s => s.IsUsed==1 && s.WeighBidge == WeighBidge).OrderBy(p=>p.SortNo).ToList();
        }
    }
}
