/*
 * Registers MySQL-named scalar functions with SQLite so that shared SQL text also runs against the
 * embedded database. Each class is one function: the attribute's Name and Arguments fix the SQL
 * name and arity, and Invoke receives the SQL arguments in order and returns the value. Most
 * functions treat null or empty input as a neutral result instead of throwing. fetchdic is the
 * only one with state: it keeps static copies of the dictionary tables that every call shares
 * until _IsLoad is set back to true.
 */
using System;
using System.Data.SQLite;
using System.Data;

namespace Galritix.Sqlite
{
    /// <summary>
    /// 兼容mysql的DATE_FORMAT函数
    /// </summary>
    [SQLiteFunction(Name = "DATE_FORMAT", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class DATE_FORMAT : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || string.IsNullOrEmpty(args[0].ToString()))
            {
                return string.Empty;
            }
            // MySQL tokens are rewritten one by one into .NET custom format specifiers, so
            // "%Y-%m-%d %H:%i" becomes "yyyy-MM-dd HH:mm"; any other character is passed through
            // to DateTime.ToString unchanged.
            string _formatString = args[1].ToString().Replace("%Y", "yyyy").Replace("%m", "MM").Replace("%d", "dd").Replace("%H", "HH").Replace("%i", "mm").Replace("%s", "ss");
            // A value that Convert.ToDateTime cannot parse throws here, because this function has
            // no catch.
            return Convert.ToDateTime(args[0]).ToString(_formatString);
        }
    }
    /// <summary>
    /// 兼容mysql的STR_TO_DATE函数
    /// </summary>
    [SQLiteFunction(Name = "STR_TO_DATE", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class STR_TO_DATE : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || string.IsNullOrEmpty(args[0].ToString()))
            {
                return string.Empty;
            }
            // Uses the same token rewrite as DATE_FORMAT, and the result is the first argument
            // re-formatted as a string.
            string _formatString = args[1].ToString().Replace("%Y", "yyyy").Replace("%m", "MM").Replace("%d", "dd").Replace("%H", "HH").Replace("%i", "mm").Replace("%s", "ss");
            return Convert.ToDateTime(args[0]).ToString(_formatString);
        }
    }
    /// <summary>
    /// 取年份
    /// </summary>
    [SQLiteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class year : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || string.IsNullOrEmpty(args[0].ToString()))
            {
                // Empty input gives 0, while a value that fails to parse gives -1, so callers can
                // tell a missing date from a malformed one.
                return 0;
            }
            try
            {
                DateTime date = Convert.ToDateTime(args[0]);
                return date.Year;
            }
            catch
            {
                return -1;
            }
        }
    }
    /// <summary>
    /// 取月份
    /// </summary>
    [SQLiteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class month : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || string.IsNullOrEmpty(args[0].ToString()))
            {
                return 0;
            }
            try
            {
                DateTime date = Convert.ToDateTime(args[0]);
                return date.Month;
            }
            catch
            {
                // Same convention as year: 0 for empty input and -1 when Convert.ToDateTime
                // throws.
                return -1;
            }
        }
    }
    /// <summary>
    /// 取日期
    /// </summary>
    [SQLiteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class day : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || string.IsNullOrEmpty(args[0].ToString()))
            {
                return 0;
            }
            try
            {
                DateTime date = Convert.ToDateTime(args[0]);
                return date.Day;
            }
            catch
            {
                // Same convention as year: 0 for empty input and -1 when Convert.ToDateTime
                // throws.
                return -1;
            }
        }
    }
    /// <summary>
    /// 取长度函数
    /// </summary>
    [SQLiteFunction(Name = "char_length", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class char_length : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || string.IsNullOrEmpty(args[0].ToString()))
            {
                return 0;
            }
            else
            {
                // Counts UTF-16 characters of the text form, so the numeric value 12.5 yields 4.
                return args[0].ToString().Length;
            }
        }
    }
    /// <summary>
    /// 取字典函数
    /// </summary>
    [SQLiteFunction(Name = "fetchdic", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class fetchdic : SQLiteFunction
    {
        /// <summary>
        /// 是否此次查询需要Load基表
        /// </summary>
        public static bool _IsLoad = true;
        /// <summary>
        /// The helper and both tables are static, so every fetchdic call in the process shares
        /// them.
        /// </summary>
        private static SqliteHelper _sqliteHelper = new SqliteHelper();
        private static DataTable _dicTypeDT = new DataTable();
        private static DataTable _dicDT = new DataTable();

        public override object Invoke(object[] args)
        {
            // A missing code (the second argument) short-circuits before any table load.
            if (args[1] == null || string.IsNullOrEmpty(args[1].ToString()))
            {
                return string.Empty;
            }
            try
            {
                ///load 数据库
                if (_IsLoad)
                {
                    // Both tables are loaded only while _IsLoad is true and are then reused for
                    // every later call, so changes to dictype or dic are not seen until _IsLoad is
                    // set to true again.
                    _dicTypeDT = _sqliteHelper.Query("select * from dictype").Tables[0];
                    _dicDT = _sqliteHelper.Query("select * from dic").Tables[0];
                    _IsLoad = false;
                }
                string _returnValue = string.Empty;
                // The type code is the third argument, and single quotes are doubled so the value
                // stays one string literal inside the DataTable.Select filter.
                DataRow[] _dicTypeDR = _dicTypeDT.Select("dictype_code='" + Convert.ToString(args[2]).Replace("'", "''") + "'");
                if (_dicTypeDR != null && _dicTypeDR.Length > 0)
                {
                    // Only the first matching type row is used, so a duplicate dictype_code
                    // resolves to whichever row the table returns first.
                    string _dictypeid = _dicTypeDR[0]["ID"].ToString();
                    // The first argument is placed into the filter unquoted, so it must be
                    // numeric. A row matches when it belongs to that user or has issys = 1.
                    _dicTypeDR = _dicDT.Select("DICTYPEID = " + _dictypeid + " and (userid = " + args[0] + " or issys = 1) and diccode = '" + Convert.ToString(args[1]).Replace("'", "''") + "'");
                    if (_dicTypeDR != null && _dicTypeDR.Length > 0)
                    {
                        _returnValue = _dicTypeDR[0]["DICNAME"].ToString();
                    }
                }
                // Returns an empty string when either the type or the code has no match.
                return _returnValue;
            }
            catch(Exception)
            {
                // Any failure, including a malformed filter or a failed load, returns "-1" instead
                // of raising an error.
                return "-1";
            }
        }
    }
    /// <summary>
    /// 关注人日期函数
    /// </summary>
    [SQLiteFunction(Name = "istxwithday", Arguments = 9, FuncType = FunctionType.Scalar)]
    public class istxwithday : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            try
            {
                object txsj = args[0];
                object txtjid = args[1];
                object sysyhid = args[2];
                object startdate = args[3];
                object enddate = args[4];
                object txday = args[5];
                object currentdate = args[6];
                object jcyhid = args[7];
                object zrryid = args[8];
                // A null txsj or a txsj of "0" means no reminder, and a start date is required in
                // every case.
                if (txsj == null || txsj.ToString().Equals("0") || startdate == null || string.IsNullOrEmpty(startdate.ToString()))
                {
                    return false;
                }
                else
                {
                    // Type "1" is a single-day reminder: only the calendar date of txday is
                    // compared with currentdate, and the start and end range below is never
                    // checked.
                    if (txtjid.ToString().Equals("1"))
                    {
                        string _currentday = Convert.ToDateTime(txday).ToString("yyyy-MM-dd");
                        string _currentsystemday = Convert.ToDateTime(currentdate).ToString("yyyy-MM-dd");
                        if (_currentday.Equals(_currentsystemday))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    //时间范围内
                    if (Convert.ToDateTime(currentdate) < Convert.ToDateTime(startdate))
                    {
                        return false;
                    }
                    // A null or empty end date leaves the range open-ended.
                    if (enddate != null && !string.IsNullOrEmpty(enddate.ToString()) && Convert.ToDateTime(currentdate) > Convert.ToDateTime(enddate))
                    {
                        return false;
                    }
                    if (txtjid.ToString().Equals("3"))
                    {
                        // Both sides are wrapped in commas so only whole ids match: with sysyhid
                        // "1" and zrryid "12,21", ",12,21," does not contain ",1,".
                        if (!("," + zrryid + ",").Contains("," + sysyhid + ","))
                        {
                            return false;
                        }
                    }
                    if (txtjid.ToString().Equals("4"))
                    {
                        // Same whole-id membership test as type "3", but against the jcyhid list.
                        if (!("," + jcyhid + ",").Contains("," + sysyhid + ","))
                        {
                            return false;
                        }
                    }
                    if (txtjid.ToString().Equals("5"))
                    {//每年循环
                        // Comparing only "MM-dd" makes the reminder fire on the same month and day
                        // every year, but only inside the start and end range checked above.
                        string _currentday = Convert.ToDateTime(txday).ToString("MM-dd");
                        string _currentsystemday = Convert.ToDateTime(currentdate).ToString("MM-dd");
                        if (_currentday.Equals(_currentsystemday))//每年循环处理
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // Any other type that passes the range check is due on every day of the range.
                    return true;
                }
            }
            catch (Exception)
            {
                // Parse failures or a null txtjid (its ToString throws) both end here and are
                // reported as not due.
                return false;
            }
        }
    }
    /// <summary>
    /// 判断某个数字是否存在某个以逗号分隔的字符串中
    /// </summary>
    [SQLiteFunction(Name = "find_in_set", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class find_in_set : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || string.IsNullOrEmpty(args[0].ToString()) || args[1]==null || string.IsNullOrEmpty(args[1].ToString()))
            {
                return false;
            }
            // Pieces are not trimmed, so "1, 2" yields " 2", which does not equal "2".
            foreach (string s in args[1].ToString().Split(','))
            {
                if (args[0].ToString().Equals(s))
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// 转换成两位小数
    /// </summary>
    [SQLiteFunction(Name = "convert", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class convert : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // The second argument is ignored. The result is a string rounded to two decimals, so
            // 3.456 becomes "3.46".
            return Convert.ToDecimal(args[0]).ToString("F2");
        }
    }
    /// <summary>
    /// decimal函数[重新命名]，直接返回第二个参数
    /// </summary>
    [SQLiteFunction(Name = "decimal", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class convertdecimal : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // The first argument is ignored, and the second is returned unchanged.
            return args[1];
        }
    }
}
