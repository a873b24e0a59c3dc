using System;

namespace CysaDex.EntityModel
{
    /// <summary>
    /// 用户（表User，主键UserName）
    /// </summary>
    public class User : BaseEntity
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码（Secret加密）
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// 是否删除："0" 否，"1" 是
        /// </summary>
        public string IsDelete { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }
    }
}
