/*
 * Wraps System.Data.SQLite for the rest of the program. Each public call opens its own connection
 * from ConnectionString, which the constructor reads from AppSettings and callers may replace. It
 * then runs one command and disposes the connection before returning. Every path goes through
 * PrepareCommand, which opens the connection through Open and attaches the text, an optional
 * transaction and the parameters. Open registers the assembly's custom SQL functions once per
 * process, under a lock, before the first connection opens. ExecuteSqlForScalar can also join a
 * caller's transaction, and ExcuteTransactionSQL wraps one statement in its own transaction and
 * returns either the new row id or the affected-row count.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.Globalization;

namespace Galritix.Sqlite
{
    /// <summary>
    /// SQLite数据库访问帮助类
    /// 每次调用都新建并关闭一个连接
    /// </summary>
    public class SqliteHelper
    {
        /// <summary>
        /// 应用程序配置中数据库连接字符串的键名
        /// </summary>
        private const string ConnectionKey = "fyydbconn";

        /// <summary>
        /// Guards the one-time registration, so two threads opening their first connections
        /// together do not both scan the assembly.
        /// </summary>
        private static readonly object _RegisterLock = new object();
        /// <summary>
        /// Set only after the loop finishes. If GetTypes or RegisterFunction throws, it stays
        /// false, the lock is released, and the next Open repeats the scan.
        /// </summary>
        private static bool _FunctionsRegistered;

        /// <summary>
        /// 打开连接。第一次打开前注册本程序集中所有带[SQLiteFunction]特性的自定义函数(year、month、fetchdic等)，
        /// 之后打开的每个连接都可以使用这些函数。
        /// System.Data.SQLite只在第一次使用时扫描一次已加载的程序集，
        /// 如果那时本程序集还没有加载，这些函数就不会被注册，所以这里显式注册一次。
        /// 不放在静态构造方法里：System.Data.SQLite绑定函数时会实例化fetchdic，进而构造本类。
        /// </summary>
        private static void Open(SQLiteConnection conn)
        {
            lock (_RegisterLock)
            {
                if (!_FunctionsRegistered)
                {
                    // Scans every type in this assembly. A type qualifies only if it derives from
                    // SQLiteFunction, is concrete, and declares the attribute itself (inherit is
                    // false), so a subclass of an attributed function is skipped unless it carries
                    // its own attribute.
                    foreach (Type type in typeof(SqliteHelper).Assembly.GetTypes())
                    {
                        if (typeof(SQLiteFunction).IsAssignableFrom(type)
                            && !type.IsAbstract
                            && type.IsDefined(typeof(SQLiteFunctionAttribute), false))
                        {
                            SQLiteFunction.RegisterFunction(type);
                        }
                    }
                    _FunctionsRegistered = true;
                }
            }
            // The connection is opened outside the lock, so only the registration is serialized
            // and later connections open concurrently.
            conn.Open();
        }

        /// <summary>
        /// 默认使用应用程序配置 AppSettings["fyydbconn"] 中的连接字符串
        /// </summary>
        public SqliteHelper()
        {
            // When the key is absent, AppSettings yields null and ConnectionString stays null
            // until a caller assigns it.
            ConnectionString = ConfigurationManager.AppSettings[ConnectionKey];
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        #region 查询

        /// <summary>
        /// 执行查询语句，返回DataSet
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>DataSet</returns>
        public DataSet Query(string sql)
        {
            // A null parameter array is accepted all the way down; PrepareCommand then adds no
            // parameters.
            return Query(sql, null);
        }

        /// <summary>
        /// 执行带参数的查询语句，返回DataSet
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>DataSet</returns>
        public DataSet Query(string sql, SQLiteParameter[] p)
        {
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    // PrepareCommand has already opened the connection. The adapter leaves an open
                    // connection open during Fill, and the enclosing using closes it.
                    PrepareCommand(cmd, connection, null, sql, p);
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        // Every result set of the SQL is loaded. The first table is named ds, and
                        // any further tables get the adapter's numbered variants of that name.
                        da.Fill(ds, "ds");
                        // Detaches the caller's parameter objects from this command before it is
                        // disposed, so the same array can be passed to a later call.
                        cmd.Parameters.Clear();
                        return ds;
                    }
                }
            }
        }

        /// <summary>
        /// 执行查询，返回第一行第一列的值
        /// 结果为空(null或DBNull)时返回null
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>第一行第一列的值</returns>
        public object GetSingle(string sql, SQLiteParameter[] p)
        {
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, connection, null, sql, p);
                    // ExecuteScalar gives the first column of the first row, or null when no row
                    // comes back. A SQL NULL value arrives as DBNull, and both cases are returned
                    // as null below.
                    object obj = cmd.ExecuteScalar();
                    cmd.Parameters.Clear();
                    if (obj == null || obj == DBNull.Value)
                    {
                        return null;
                    }
                    return obj;
                }
            }
        }

        /// <summary>
        /// 获取表的结构信息(读取器的架构表)
        /// 包含ColumnName、AllowDBNull、DataTypeName、IsKey等列
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>架构表</returns>
        public DataTable GetReaderSchema(string tableName)
        {
            // 表名不能作为参数传递，这里按标识符加引号转义
            string sql = "select * from \"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";

            // Example of the quoting above: a table name a"b becomes select * from "a""b", so the
            // doubled quote keeps it one identifier.
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, connection, null, sql, null);
                    // SchemaOnly returns column metadata without stepping rows, and KeyInfo adds
                    // key details such as IsKey. The schema table is read before the reader and
                    // connection are disposed.
                    using (SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly))
                    {
                        return reader.GetSchemaTable();
                    }
                }
            }
        }

        #endregion

        #region 执行

        /// <summary>
        /// 执行SQL(可以是以分号分隔的多条语句)，返回第一个结果集第一行第一列的值转换成的整数
        /// 如 insert ...;select last_insert_rowid(); 返回新记录的ID
        /// 没有结果或结果不是整数时返回0
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>整数结果</returns>
        public int ExecuteSqlForScalar(string sql, SQLiteParameter[] p)
        {
            // A null transaction makes the other overload create, open and dispose its own
            // connection.
            return ExecuteSqlForScalar(sql, p, null);
        }

        /// <summary>
        /// 同上；t不为null时在调用者的事务(及其连接)中执行，不提交也不回滚
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <param name="t">调用者开启的SQLiteTransaction，可以为null</param>
        /// <returns>整数结果</returns>
        public int ExecuteSqlForScalar(string sql, SQLiteParameter[] p, System.Data.Common.DbTransaction t)
        {
            object result = null;
            // A transaction of another provider type makes this cast throw InvalidCastException
            // before anything runs; null passes through as null.
            SQLiteTransaction trans = (SQLiteTransaction)t;

            // With a caller's transaction no connection is created, so the using holds null,
            // disposes nothing, and leaves the caller's connection open.
            using (SQLiteConnection connection = trans == null ? new SQLiteConnection(ConnectionString) : null)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    // The command uses the transaction's own connection so it runs inside that
                    // transaction. If that connection is already open, PrepareCommand does not
                    // call Open.
                    PrepareCommand(cmd, trans == null ? connection : trans.Connection, trans, sql, p);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // 读完所有结果集，保证每一条语句都被执行
                        do
                        {
                            // Keeps the first row of the first result set that has columns and at
                            // least one row. For insert ...; select last_insert_rowid(); the
                            // insert yields no columns, so result comes from the select. Later
                            // sets are still advanced so every statement runs.
                            if (result == null && reader.FieldCount > 0 && reader.Read())
                            {
                                result = reader.GetValue(0);
                            }
                        }
                        while (reader.NextResult());
                    }
                    cmd.Parameters.Clear();
                }
            }

            // Example: a row id 42 returns 42, while 3000000000 is above int.MaxValue and returns
            // 0.
            return ToInt(result);
        }

        /// <summary>
        /// 在事务中执行SQL
        /// 插入语句返回新记录的ID(last_insert_rowid)，其他语句返回受影响的行数
        /// 出错时回滚并抛出异常
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>新记录ID或受影响的行数</returns>
        public long ExcuteTransactionSQL(string sql, SQLiteParameter[] p)
        {
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                // The connection is opened here rather than in PrepareCommand because the
                // transaction must begin before the command is prepared.
                Open(connection);
                using (SQLiteTransaction trans = connection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        long val;
                        try
                        {
                            PrepareCommand(cmd, connection, trans, sql, p);
                            // ExecuteNonQuery returns the number of rows changed by insert, update
                            // or delete statements.
                            int rows = cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            // The row id is used only when rows changed and the text begins with
                            // insert or replace. An insert that changes nothing therefore returns
                            // 0 rather than an id left over from an earlier statement.
                            if (rows > 0 && IsInsert(sql))
                            {
                                // Read from the same private connection that ran the statement,
                                // before the transaction ends.
                                val = connection.LastInsertRowId;
                            }
                            else
                            {
                                val = rows;
                            }

                            // Commit runs only after val is computed. An exception from any step
                            // above, Commit included, reaches the catch.
                            trans.Commit();
                        }
                        catch
                        {
                            trans.Rollback();
                            // throw; rethrows the original exception with its stack trace once the
                            // rollback has run.
                            throw;
                        }
                        return val;
                    }
                }
            }
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 准备执行一个命令：打开连接，设置命令文本、事务和参数
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <param name="conn">连接</param>
        /// <param name="trans">事务，可以为null</param>
        /// <param name="cmdText">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, SQLiteTransaction trans, string cmdText, SQLiteParameter[] p)
        {
            // Only a closed connection is opened, so an already open transaction connection is
            // reused as it is. Every first open goes through Open, so the custom functions are
            // registered beforehand.
            if (conn.State != ConnectionState.Open)
            {
                Open(conn);
            }
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            if (p != null)
            {
                foreach (SQLiteParameter parm in p)
                {
                    if (parm == null)
                    {
                        continue;
                    }
                    // A null Value on an input or input-output parameter becomes DBNull so the
                    // statement binds SQL NULL. Output and return-value parameters are left
                    // untouched, and null entries in the array are skipped.
                    if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && parm.Value == null)
                    {
                        // This writes to the caller's own parameter object, so its Value is still
                        // DBNull after the call.
                        parm.Value = DBNull.Value;
                    }
                    cmd.Parameters.Add(parm);
                }
            }
        }

        /// <summary>
        /// 判断SQL是否以insert或replace开头
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        private static bool IsInsert(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return false;
            }
            // Leading whitespace is ignored and case does not matter. Example: "  INSERT into t"
            // and "replace into t" are true, while "update t" is false.
            string s = sql.TrimStart();
            return s.StartsWith("insert", StringComparison.OrdinalIgnoreCase)
                || s.StartsWith("replace", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 把标量结果转换成整数，null、DBNull、非整数或超出范围时返回0
        /// </summary>
        /// <param name="value">标量结果</param>
        /// <returns></returns>
        private static int ToInt(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return 0;
            }
            long l;
            // Converts through invariant text so that int, long and numeric strings all parse.
            // Example: 7L gives "7" and returns 7; 2.5 gives "2.5", which fails integer parsing
            // and returns 0; true gives "True", which also returns 0.
            if (long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out l)
                && l >= int.MinValue && l <= int.MaxValue)
            {
                return (int)l;
            }
            return 0;
        }

        #endregion
    }
}
