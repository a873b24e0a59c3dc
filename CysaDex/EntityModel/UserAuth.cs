namespace CysaDex.EntityModel
{
    /// <summary>
    /// 用户权限（表UserAuth），一行一个菜单
    /// </summary>
    public class UserAuth : BaseEntity
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        public string MenuName { get; set; }
    }
}
