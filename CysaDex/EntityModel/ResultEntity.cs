namespace CysaDex.EntityModel
{
    /// <summary>
    /// 查询或操作的结果
    /// </summary>
    public class ResultEntity<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 总行数（分页时）
        /// </summary>
        public int AllCount { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Msg { get; set; }
    }
}
