namespace CysaDex.EntityModel
{
    /// <summary>
    /// 菜单（表Menu）
    /// </summary>
    public class Menu : BaseEntity
    {
    }
}
