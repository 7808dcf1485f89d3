/*
 * Checks e-mail shape with a regular expression: word characters, dots, plus signs or hyphens,
 * then an @, then a domain with at least one dot.
 */
using System.Text.RegularExpressions;

namespace Futil
{
    /// <summary>
    /// 数据格式校验
    /// </summary>
    public static class ValidateHelper
    {
        /// <summary>
        /// 是否为有效的电子邮件地址
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) return false;
            return Regex.IsMatch(email, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }
    }
}
