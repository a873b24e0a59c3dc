/*
 * Stores and reads weighing photos, each tied to a weigh number and the camera that took it. It
 * also offers an add-if-missing for Goods keyed on the goods name.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CysaDex.Business
{
    public class WeighPhotosService : BaseService<WeighPhotos>
    {
        public WeighPhotosService()
        {
            dal = new SqlSugarHelper();
            TableName = "WeighPhotos";
            ExtendTableName = "WeighPhotos";
        }

        /// <summary>
        /// 根据物料名称新增物料，没有才新增
        /// </summary>
        public bool Add(Goods entity)
        {
            // Inserts only when no Goods row has the same name; for an existing name it returns
            // true and changes nothing.
            Goods ps = dal.db.Queryable<Goods>().Where(p => p.GoodsName == entity.GoodsName).First();
            if (ps == null)
            {
                return dal.db.Insertable<Goods>(entity).ExecuteCommand() > 0;
            }
            else
            {
                return true;
            }
        }


        public List<WeighPhotos> GetWeighPhotosByWeighNO(string WeighNO)
        {
            // Photos come back oldest first; an unknown number gives an empty list.
            List<WeighPhotos> wps = dal.db.Queryable<WeighPhotos>().Where(p => p.WeighNO == WeighNO).OrderBy(s => s.CreateTime).ToList();
            return wps;
        }
        /// <summary>
        /// Stamps the photo with the local time and the camera name as PointName before inserting
        /// it.
        /// </summary>
        public bool SaveWeighPhotos(String WeighNO, string CameraName, byte[] ResData)
        {
            WeighPhotos wp = new WeighPhotos();
            wp.CreateTime = DateTime.Now;
            wp.PointName = CameraName;
            wp.ResData = ResData;
            wp.WeighNO = WeighNO;
            // Success means the insert returned a positive identity.
            return this.AddEntity(wp) > 0;
        }
    }
}
