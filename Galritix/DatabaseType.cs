using System.Security.Cryptography;
using Futil;

namespace Galritix
{
    public enum DatabaseType
    {
        /// <summary>
        /// 非数据库DB管理类
        /// </summary>
        None = 0,
        /// <summary>
        /// 对应SqlServer数据库
        /// </summary>
        SqlServer = 1,
        /// <summary>
        /// 对应Oracle数据库
        /// </summary>
        Oracle = 2,
        /// <summary>
        /// 对应ODBC数据库
        /// </summary>
        ODBC = 3,
        /// <summary>
        /// 对应OLEDB数据库
        /// </summary>
        OLEDB = 4,
        /// <summary>
        /// 对应SQLite数据库
        /// </summary>
        SQLite = 5,
        /// <summary>
        /// 对应Mysql数据库(5.0以上)
        /// </summary>
        Mysql = 6

    }

}    
