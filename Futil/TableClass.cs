namespace Futil
{
    /// <summary>
    /// 数据表信息
    /// </summary>
    public class TableClass
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 表说明
        /// </summary>
        public string TableCNName { get; set; }
    }
}
