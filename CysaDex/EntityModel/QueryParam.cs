namespace CysaDex.EntityModel
{
    /// <summary>
    /// 列表和分页查询的参数
    /// </summary>
    public class QueryParam
    {
        /// <summary>
        /// 查询的表（为空时用服务的表）
        /// </summary>
        public string Table { get; set; }

        /// <summary>
        /// 显示的列（为空时为*）
        /// </summary>
        public string ShowCols { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public string Orders { get; set; }

        /// <summary>
        /// 取前几行（0为全部）
        /// </summary>
        public int TopNum { get; set; }

        /// <summary>
        /// 每页行数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 页码，从1开始
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 查询列
        /// </summary>
        public string[] QueryCols { get; set; }

        /// <summary>
        /// 查询运算符：%、=、!=、>、>=、<、<=
        /// </summary>
        public string[] QueryOperate { get; set; }

        /// <summary>
        /// 查询值
        /// </summary>
        public object[] QueryColsValue { get; set; }
    }
}
