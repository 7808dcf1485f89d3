/*
 * Null-safe numeric conversions for values read from data rows. Null and DBNull map to a fixed
 * default, and anything else goes through Convert, which throws on text that is not a number or on
 * a value out of range.
 */
using System;

namespace Futil
{
    /// <summary>
    /// 类型转换，装箱的long、decimal等按值转换，不拆箱
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        /// 转为int，null或DBNull为0
        /// </summary>
        public static int ConvertToIntWithOutNull(object o)
        {
            if (o == null || o == DBNull.Value) return 0;
            return Convert.ToInt32(o);
        }

        /// <summary>
        /// 转为int，null或DBNull为int.MinValue
        /// </summary>
        public static int ConvertToIntWithMinValue(object o)
        {
            // int.MinValue lets callers tell a missing value apart from a real zero.
            if (o == null || o == DBNull.Value) return int.MinValue;
            return Convert.ToInt32(o);
        }

        /// <summary>
        /// 转为long，null或DBNull为0
        /// </summary>
        public static long ConvertToLongWithOutNull(object o)
        {
            if (o == null || o == DBNull.Value) return 0;
            return Convert.ToInt64(o);
        }

        /// <summary>
        /// 字符串转为int，不是整数时为0
        /// </summary>
        public static int stringToInt(string s)
        {
            int i;
            // Null, blank, decimal or out-of-range text all give 0.
            return int.TryParse(s, out i) ? i : 0;
        }
    }
}
