namespace CysaDex.Utility
{
    /// <summary>
    /// 选择列表的一项
    /// </summary>
    public class KeyValueData
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
