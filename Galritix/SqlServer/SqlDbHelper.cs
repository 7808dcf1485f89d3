/*
 * Runs SQL Server commands through ADO.NET. Queries either fill a DataSet or return one scalar,
 * and other statements return a row count. Every public method goes through PrepareCommand, which
 * opens the connection if needed, sets the command text, type and optional transaction, and adds
 * the parameters. Methods without a transaction open their own connection from ConnectionString
 * and close it through using blocks. Methods given a DbTransaction use that transaction's
 * connection and leave commit and rollback to the caller. Parameters are cleared from each command
 * after it runs, because an ADO.NET SqlParameter can belong to only one command's collection at a
 * time.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Galritix.SqlServer
{
    /// <summary>
    /// SqlServer数据库访问帮助类
    /// 除了传入事务的方法外，每次调用都新建并关闭一个连接
    /// </summary>
    public class SqlDbHelper
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        #region 查询

        /// <summary>
        /// 执行查询语句，结果填充到DataSet
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="ds">要填充的DataSet</param>
        public void ExecuteSQL(string sql, ref DataSet ds)
        {
            // Calls the parameter-array overload with null, so the statement runs without
            // parameters; if ds was null, the caller's variable receives the new DataSet.
            GetDataSet(sql, null, ref ds);
        }

        /// <summary>
        /// 执行带参数的查询语句，结果填充到DataSet
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <param name="ds">要填充的DataSet</param>
        public void GetDataSet(string sql, SqlParameter[] p, ref DataSet ds)
        {
            // Because ds is passed by ref, a null can be replaced with a new instance. A DataSet
            // that is not null is filled in place and keeps what it already holds.
            if (ds == null)
            {
                ds = new DataSet();
            }
            Fill(ds, CommandType.Text, sql, p);
        }

        /// <summary>
        /// 执行存储过程，返回DataSet
        /// </summary>
        /// <param name="procName">存储过程名</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>DataSet</returns>
        public DataSet RunProcedureGetDataSet(string procName, SqlParameter[] p)
        {
            DataSet ds = new DataSet();
            // With CommandType.StoredProcedure, procName is sent as the procedure name rather than
            // as SQL text.
            Fill(ds, CommandType.StoredProcedure, procName, p);
            return ds;
        }

        /// <summary>
        /// 执行查询，返回第一行第一列的值
        /// 结果为空(null或DBNull)时返回null
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>第一行第一列的值</returns>
        public object GetSingle(string sql, SqlParameter[] p)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    // PrepareCommand opens the connection. The outer using closes it even if
                    // ExecuteScalar throws.
                    PrepareCommand(cmd, connection, null, CommandType.Text, sql, p);
                    // ExecuteScalar returns null when the query yields no rows, and DBNull.Value
                    // when the first column holds SQL NULL; the check below turns both into null.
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
        /// 执行查询，返回第一行第一列的值；t不为null时在该事务中执行(使用事务所在的连接，不提交也不回滚)
        /// 结果为空(null或DBNull)时返回null
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <param name="t">已开启的SqlTransaction，可以为null</param>
        /// <returns>第一行第一列的值</returns>
        public object GetSingle(string sql, SqlParameter[] p, DbTransaction t)
        {
            if (t == null)
            {
                // A null transaction falls back to the overload that opens its own connection.
                return GetSingle(sql, p);
            }
            // The cast throws InvalidCastException if t is a DbTransaction of another provider.
            SqlTransaction trans = (SqlTransaction)t;
            using (SqlCommand cmd = new SqlCommand())
            {
                PrepareCommand(cmd, trans.Connection, trans, CommandType.Text, sql, p);
                object obj = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                // A null from ExecuteScalar passes through unchanged, so callers see the same
                // null-for-empty result as the other overload.
                return obj == DBNull.Value ? null : obj;
            }
        }

        #endregion

        #region 执行

        /// <summary>
        /// 执行SQL语句，返回受影响的行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteSQL(string sql)
        {
            // null binds to the SqlParameter[] overload, because the DataSet overload needs a ref
            // argument.
            return ExecuteSQL(sql, null);
        }

        /// <summary>
        /// 执行带参数的SQL语句，返回受影响的行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteSQL(string sql, SqlParameter[] p)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    PrepareCommand(cmd, connection, null, CommandType.Text, sql, p);
                    // ExecuteNonQuery gives the affected row count, or -1 for statements such as
                    // SELECT that do not report one.
                    int rows = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    return rows;
                }
            }
        }

        /// <summary>
        /// 在新事务中执行SQL
        /// 插入语句返回新记录的标识值(@@IDENTITY，表没有标识列时返回受影响的行数)，其他语句返回受影响的行数
        /// 出错时回滚并抛出异常
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>新记录ID或受影响的行数</returns>
        public long ExcuteTransactionSQL(string sql, SqlParameter[] p)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                // BeginTransaction needs an open connection, so the connection is opened here;
                // PrepareCommand then sees it is open and does not reopen it.
                connection.Open();
                using (SqlTransaction trans = connection.BeginTransaction())
                {
                    try
                    {
                        long val;
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            PrepareCommand(cmd, connection, trans, CommandType.Text, sql, p);
                            int rows = cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            val = rows;

                            // The identity lookup happens only for an insert that changed rows.
                            // For example, "  INSERT INTO T ..." affecting 1 row triggers SELECT
                            // @@IDENTITY. If the table has no identity column, the value is NULL
                            // and val stays 1.
                            if (rows > 0 && IsInsert(sql))
                            {
                                // 同一连接、同一事务中读取新记录的标识值
                                cmd.CommandText = "SELECT @@IDENTITY";
                                // This reuses the same command, so it runs on the same connection
                                // and transaction as the insert; the parameters were already
                                // cleared, and the SELECT needs none.
                                object id = cmd.ExecuteScalar();
                                if (id != null && id != DBNull.Value)
                                {
                                    val = Convert.ToInt64(id);
                                }
                            }
                        }
                        // Commit happens only after the statement and the identity read have both
                        // succeeded.
                        trans.Commit();
                        return val;
                    }
                    catch
                    {
                        // Any exception, including one from Commit, triggers a rollback. The bare
                        // throw rethrows the original exception with its stack trace.
                        trans.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 在已有事务中执行SQL(使用事务所在的连接，不提交也不回滚)，返回受影响的行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <param name="t">已开启的SqlTransaction</param>
        /// <returns>受影响的行数</returns>
        public int ExcuteTransactionSQL(string sql, SqlParameter[] p, DbTransaction t)
        {
            // t must be a SqlTransaction on an open connection; its Connection property supplies
            // the connection for the command.
            SqlTransaction trans = (SqlTransaction)t;
            using (SqlCommand cmd = new SqlCommand())
            {
                PrepareCommand(cmd, trans.Connection, trans, CommandType.Text, sql, p);
                int rows = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return rows;
            }
        }

        #endregion

        #region 参数

        /// <summary>
        /// 创建输入参数
        /// </summary>
        /// <param name="name">参数名，如 @ID</param>
        /// <param name="type">参数类型</param>
        /// <param name="size">参数长度，小于等于0时由值决定</param>
        /// <param name="value">参数值，null时使用DBNull.Value</param>
        /// <returns>SqlParameter</returns>
        public SqlParameter CreateInParam(string name, SqlDbType type, int size, object value)
        {
            // A size of 0 or less uses the constructor without a size, so the size comes from the
            // value; for example, size 50 fixes the length at 50.
            SqlParameter param = size > 0 ? new SqlParameter(name, type, size) : new SqlParameter(name, type);
            param.Direction = ParameterDirection.Input;
            // A null value becomes DBNull.Value, so the parameter is sent to the server as SQL
            // NULL.
            param.Value = value ?? DBNull.Value;
            return param;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 新建连接执行查询或存储过程，结果填充到DataSet
        /// </summary>
        private void Fill(DataSet ds, CommandType cmdType, string cmdText, SqlParameter[] p)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    PrepareCommand(cmd, connection, null, cmdType, cmdText, p);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // The connection is already open, so Fill leaves it open; the using around
                        // the connection closes it.
                        da.Fill(ds);
                    }
                    cmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// 准备执行一个命令：打开连接，设置命令文本、类型、事务和参数
        /// </summary>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] p)
        {
            // Transaction callers pass a connection that is already open, and ExcuteTransactionSQL
            // opens its connection before this call, so Open runs only when the connection is not
            // yet open.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = cmdType;
            // Without a transaction, the command's Transaction property is left at its default.
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            if (p != null)
            {
                foreach (SqlParameter parm in p)
                {
                    // Null entries are skipped, so an array with empty slots still works.
                    if (parm == null)
                    {
                        continue;
                    }
                    // Only Input and InputOutput parameters get DBNull. Output and ReturnValue
                    // parameters are left as they are, because the server fills them.
                    if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && parm.Value == null)
                    {
                        parm.Value = DBNull.Value;
                    }
                    // Adding a parameter that is still in another command's collection throws, so
                    // every caller clears Parameters after execution.
                    cmd.Parameters.Add(parm);
                }
            }
        }

        /// <summary>
        /// 判断SQL是否以insert开头
        /// </summary>
        private static bool IsInsert(string sql)
        {
            // This is a prefix check only. "  Insert into T" counts after trimming and ignoring
            // case. A statement that begins with a comment does not count.
            return !string.IsNullOrEmpty(sql) && sql.TrimStart().StartsWith("insert", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
