/*
 * Extension wrappers for chained conversion calls. The object overloads hand off to ConvertHelper,
 * and the nullable-date overloads supply an empty string or DateTime.MinValue when there is no
 * value.
 */
using System;

namespace Futil
{
    /// <summary>
    /// 类型转换的扩展方法
    /// </summary>
    public static class ConvertExt
    {
        /// <summary>
        /// 转为int，null或DBNull为0
        /// </summary>
        public static int ToInt(this object o)
        {
            return ConvertHelper.ConvertToIntWithOutNull(o);
        }

        /// <summary>
        /// 转为long，null或DBNull为0
        /// </summary>
        public static long ToLong(this object o)
        {
            return ConvertHelper.ConvertToLongWithOutNull(o);
        }

        /// <summary>
        /// 按格式输出日期，null为空字符串
        /// </summary>
        public static string ToDateString(this DateTime? d, string format)
        {
            // The format is applied only when a date is present, so a bad format string goes
            // unnoticed for null dates.
            return d.HasValue ? d.Value.ToString(format) : string.Empty;
        }

        /// <summary>
        /// 可空日期转为日期，null为DateTime.MinValue
        /// </summary>
        public static DateTime ToDateTime(this DateTime? d)
        {
            return d ?? DateTime.MinValue;
        }
    }
}
