namespace Futil
{
    /// <summary>
    /// 数据表字段信息
    /// </summary>
    public class FieldClass
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 字段说明
        /// </summary>
        public string FieldCNName { get; set; }

        /// <summary>
        /// 对应的C#类型名，如int?、DateTime?
        /// </summary>
        public string FieldTypeName { get; set; }

        /// <summary>
        /// 是否主键
        /// </summary>
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// 是否允许空
        /// </summary>
        public bool Nullable { get; set; }

        /// <summary>
        /// 所属表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 所属表说明
        /// </summary>
        public string TableCNName { get; set; }

        /// <summary>
        /// 数据库种类，如SqlServer、Access
        /// </summary>
        public string TableType { get; set; }

        /// <summary>
        /// 数据库的类型编号
        /// </summary>
        public int FieldType { get; set; }

        /// <summary>
        /// 字段长度
        /// </summary>
        public int FieldLength { get; set; }
    }
}
