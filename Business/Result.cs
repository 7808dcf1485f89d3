/*
 * Carry an operation's outcome back to callers as JSON: Success and ErrorString in both, plus
 * either one untyped OBJ2 value or a typed Data list with paging figures.
 */
using System.Collections.Generic;

namespace Business
{
    /// <summary>
    /// 处理结果
    /// </summary>
    public class Result
    {
        public bool Success { get; set; }
        public string ErrorString { get; set; }
        public object OBJ2 { get; set; }
    }

    /// <summary>
    /// 带数据列表的处理结果，分页时带总数及每页记录数
    /// </summary>
    public class Result<T>
    {
        public bool Success { get; set; }
        public string ErrorString { get; set; }
        public List<T> Data { get; set; }
        public int Total { get; set; }
        public int PageSize { get; set; }
    }
}
