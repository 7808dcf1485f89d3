/*
 * Upper-cases the first character with the current culture and keeps the rest. Null or empty input
 * is returned unchanged.
 */
namespace Futil
{
    /// <summary>
    /// 字符串处理
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 首字母大写
        /// </summary>
        public static string FirstLetterUpper(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Substring(0, 1).ToUpper() + s.Substring(1);
        }
    }
}
