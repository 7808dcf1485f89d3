namespace Futil
{
    /// <summary>
    /// 分页查询对象，PageIndex从1开始
    /// </summary>
    public class PagedQuery
    {
        public PagedQuery()
        {
            PageIndex = 1;
            PageSize = 10;
            TMPParamList = new NHashtable();
        }

        /// <summary>
        /// 当前页，从1开始
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 每页记录数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 默认排序的主键字段
        /// </summary>
        public string IdField { get; set; }

        /// <summary>
        /// 排序语句，不含order by
        /// </summary>
        public string SortClause { get; set; }

        /// <summary>
        /// 用户自定义的查询条件，不含where
        /// </summary>
        public string WhereClause { get; set; }

        /// <summary>
        /// 合并实体条件后的查询条件
        /// </summary>
        public string TMPWhereClause { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 用户自定义条件的参数
        /// </summary>
        public NHashtable ParamList { get; set; }

        /// <summary>
        /// 合并实体参数后的参数
        /// </summary>
        public NHashtable TMPParamList { get; private set; }

        /// <summary>
        /// 当前页的记录数
        /// </summary>
        public int PageRecordCount { get; set; }
    }
}
