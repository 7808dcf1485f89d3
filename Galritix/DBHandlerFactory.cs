/*
 * Creates the database-specific DBHandler<T> for a DatabaseType, first resolving the given name
 * through the application configuration when such an entry exists. Both GetHandler overloads map
 * Mysql, SQLite, SqlServer and OLEDB to the matching Manager<T> class, the second one also passing
 * a transaction. ODBC and any unlisted type, such as Oracle, give null.
 */
using System;
using Galritix;
using System.Configuration;
using Galritix.Mysql;
using Galritix.SqlServer;
using Galritix.Access;
using System.Data.Common;

namespace Galritix
{
    /// <summary>
    /// 数据库工厂类
    /// </summary>
    public class DBHandlerFactory
    {
        /// <summary>
        /// 构造方法为用户隐藏，禁止
        /// </summary>
        private DBHandlerFactory()
        {
        }
        /// <summary>
        /// 获取数据库操作行为对象
        /// </summary>
        /// <typeparam name="T">继承与BaseModel的数据模型</typeparam>
        /// <param name="conection">Custom_Config.xml里的数据库节点，</param>
        /// <param name="databaseType">Custom_Config.xml里的数据库类型</param>
        /// <returns>具体的数据访问层对象</returns>
        public static DBHandler<T> GetHandler<T>(String conection, DatabaseType databaseType)
        {
            // The argument can be a configuration key or a ready connection string;
            // GetConnectionString decides which.
            string connectionStr = GetConnectionString(conection, databaseType);


            switch (databaseType)
            {
                case DatabaseType.Mysql:
                    return new Mysql.Manager<T>(connectionStr, databaseType);
                case DatabaseType.SQLite:
                    return new Sqlite.Manager<T>(connectionStr, databaseType);
                case DatabaseType.SqlServer:
                    return new SqlServer.Manager<T>(connectionStr, databaseType);
                case DatabaseType.ODBC:
                    // ODBC has no handler and returns null, as does any type not listed in the
                    // switch.
                    return null;
                case DatabaseType.OLEDB:
                    return new Access.Manager<T>(connectionStr, databaseType);
               
            }
            return null;
        }


        /// <summary>
        /// 获取协定数据库操作对象
        /// </summary>
        /// <typeparam name="T">继承与BaseModel的数据模型</typeparam>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="databaseType">数据库操作对象协定的sq</param>
        /// <returns>具体的数据访问层对象</returns>
        public static DBHandler<T> GetHandler<T>(String connectionString, DatabaseType databaseType, DbTransaction dbTransaction)
        {
            connectionString = GetConnectionString(connectionString, databaseType);

            switch (databaseType)
            {
                case DatabaseType.Mysql:
                    return new Mysql.Manager<T>(connectionString, databaseType, dbTransaction);
                case DatabaseType.SQLite:
                    return new Sqlite.Manager<T>(connectionString, databaseType, dbTransaction);
                case DatabaseType.SqlServer:
                    return new SqlServer.Manager<T>(connectionString, databaseType, dbTransaction);
                case DatabaseType.ODBC:
                    return null;
                case DatabaseType.OLEDB:
                    return new Access.Manager<T>(connectionString, databaseType, dbTransaction);
            }
            return null;
        }

        /// <summary>
        /// 按配置名取连接字符串，SqlServer取ConnectionStrings，其他取AppSettings；没有此配置时传入的就是连接字符串
        /// </summary>
        /// <param name="conection">配置名或连接字符串</param>
        /// <param name="databaseType">数据库类型</param>
        /// <returns>连接字符串</returns>
        private static string GetConnectionString(String conection, DatabaseType databaseType)
        {
            if (databaseType == DatabaseType.SqlServer)
            {
                // SqlServer names are looked up in the connectionStrings section, falling back to
                // the raw argument when no entry exists.
                ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[conection];
                return setting == null ? conection : setting.ConnectionString;
            }
            // Other types read appSettings under that key; a missing key returns the argument
            // unchanged, so a full connection string passes straight through. Example: "Main" with
            // an appSettings entry named Main returns that entry's value.
            return ConfigurationManager.AppSettings[conection] ?? conection;
        }
    }
}
