/*
 * Wraps OleDb access to the database named by a connection string. Queries either fill a DataSet
 * or return an open reader. Non-queries return the affected-row count, or for an INSERT the
 * identity read back with SELECT @@IDENTITY. Each query and execute call opens its own connection,
 * or uses the caller's transaction connection, and binds parameters through PrepareCommand. Only
 * MyConnection keeps a shared, lazily opened connection, and assigning a different
 * ConnectionString disposes it so the next access rebuilds it.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace Galritix.Access
{
    /// <summary>
    /// Access(OleDb)数据库访问帮助类
    /// OleDb按位置绑定参数，参数数组的顺序必须与SQL中占位符的顺序一致
    /// </summary>
    public class OleDbHelper
    {
        private string _connectionString;

        /// <summary>
        /// Owned by this instance. It is null until MyConnection first runs and again after
        /// CloseMyConnection.
        /// </summary>
        private OleDbConnection _connection;

        /// <summary>
        /// 数据库连接字符串
        /// 修改后，MyConnection下次访问时按新的连接字符串重新建立连接
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                // Assigning the same string again keeps the current shared connection. A different
                // string disposes it before the new value is stored.
                if (_connectionString != value)
                {
                    CloseMyConnection();
                }
                _connectionString = value;
            }
        }

        /// <summary>
        /// 按ConnectionString建立的已打开的连接(本实例共用一个，用于读取数据库结构等)
        /// </summary>
        public OleDbConnection MyConnection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new OleDbConnection(ConnectionString);
                }
                // A broken connection is closed first so the Closed check below reopens it. After
                // these steps the returned connection is open unless Open throws.
                if (_connection.State == ConnectionState.Broken)
                {
                    _connection.Close();
                }
                if (_connection.State == ConnectionState.Closed)
                {
                    _connection.Open();
                }
                return _connection;
            }
        }

        #region 查询

        /// <summary>
        /// 执行查询语句，结果填充到DataSet
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="ds">要填充的DataSet</param>
        public void ExecuteSQL(string sql, ref DataSet ds)
        {
            ExecuteSQL(sql, null, ref ds);
        }

        /// <summary>
        /// 执行带参数的查询语句，结果填充到DataSet
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <param name="ds">要填充的DataSet</param>
        public void ExecuteSQL(string sql, OleDbParameter[] p, ref DataSet ds)
        {
            // Because ds is passed by ref, a null argument is replaced and the caller receives the
            // new DataSet. An existing DataSet is filled in place.
            if (ds == null)
            {
                ds = new DataSet();
            }
            using (OleDbConnection connection = new OleDbConnection(ConnectionString))
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    PrepareCommand(cmd, connection, sql, p);
                    using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                    {
                        da.Fill(ds);
                    }
                    // Clearing detaches the caller's OleDbParameter objects. A parameter can sit
                    // in only one collection at a time, so this lets the caller reuse them on
                    // another command.
                    cmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// 执行带参数的查询语句，返回已打开的DataReader
        /// 关闭DataReader时同时关闭其连接
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <param name="dr">返回的DataReader</param>
        public void ExecuteSQL(string sql, OleDbParameter[] p, out OleDbDataReader dr)
        {
            // The connection is not in a using block. On success, CommandBehavior.CloseConnection
            // ties its lifetime to the reader, so the caller must close or dispose dr. On failure
            // it is closed here and the exception is rethrown.
            OleDbConnection connection = new OleDbConnection(ConnectionString);
            try
            {
                OleDbCommand cmd = new OleDbCommand();
                PrepareCommand(cmd, connection, sql, p);
                dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        #endregion

        #region 执行

        /// <summary>
        /// 执行SQL语句
        /// 插入语句返回新记录的ID(SELECT @@IDENTITY)，其他语句返回受影响的行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>新记录ID或受影响的行数</returns>
        public int ExecuteSQL(string sql)
        {
            return ExecuteSQL(sql, null);
        }

        /// <summary>
        /// 执行带参数的SQL语句
        /// 插入语句返回新记录的ID(同一连接上执行SELECT @@IDENTITY)，其他语句返回受影响的行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <returns>新记录ID或受影响的行数</returns>
        public int ExecuteSQL(string sql, OleDbParameter[] p)
        {
            return ExecuteSQL(sql, p, null);
        }

        /// <summary>
        /// 同上；t不为null时在调用者的事务(及其连接)中执行，不提交也不回滚
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="p">参数数组，可以为null</param>
        /// <param name="t">调用者开启的OleDbTransaction，可以为null</param>
        /// <returns>新记录ID或受影响的行数</returns>
        public int ExecuteSQL(string sql, OleDbParameter[] p, System.Data.Common.DbTransaction t)
        {
            // With no transaction, a private connection is created and disposed by the using. With
            // a transaction the variable is null, so using disposes nothing, and the command runs
            // on t.Connection, which stays open for the caller. t must be an OleDbTransaction or
            // the casts below throw.
            using (OleDbConnection connection = t == null ? new OleDbConnection(ConnectionString) : null)
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    PrepareCommand(cmd, t == null ? connection : (OleDbConnection)t.Connection, sql, p);
                    cmd.Transaction = (OleDbTransaction)t;
                    int rows = cmd.ExecuteNonQuery();
                    // Clearing before the identity query sends SELECT @@IDENTITY without the
                    // INSERT's parameters and releases them for reuse.
                    cmd.Parameters.Clear();

                    // @@IDENTITY is read on the same command, connection and transaction as the
                    // INSERT. For example, an INSERT of 1 row whose new key is 57 returns 57,
                    // while an UPDATE of 3 rows returns 3.
                    if (rows > 0 && IsInsert(sql))
                    {
                        cmd.CommandText = "SELECT @@IDENTITY";
                        object id = cmd.ExecuteScalar();
                        if (id != null && id != DBNull.Value)
                        {
                            int newId = Convert.ToInt32(id);
                            // A null, DBNull, zero or negative identity falls through to return
                            // the row count instead.
                            if (newId > 0)
                            {
                                return newId;
                            }
                        }
                    }
                    return rows;
                }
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
        /// <returns>OleDbParameter</returns>
        public OleDbParameter CreateInParam(string name, OleDbType type, int size, object value)
        {
            // With size 0 or below, the constructor without a size is used and the length is left
            // unset.
            OleDbParameter param = size > 0 ? new OleDbParameter(name, type, size) : new OleDbParameter(name, type);
            param.Direction = ParameterDirection.Input;
            param.Value = value ?? DBNull.Value;
            return param;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 准备执行一个命令：打开连接，设置命令文本和参数
        /// </summary>
        private static void PrepareCommand(OleDbCommand cmd, OleDbConnection conn, string cmdText, OleDbParameter[] p)
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;
            if (p != null)
            {
                foreach (OleDbParameter parm in p)
                {
                    // Null entries are skipped. Because OleDb binds by position, every later
                    // parameter moves up one placeholder.
                    if (parm == null)
                    {
                        continue;
                    }
                    // Only Input and InputOutput parameters have a null Value replaced with
                    // DBNull.Value, so the provider sends SQL NULL.
                    if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && parm.Value == null)
                    {
                        parm.Value = DBNull.Value;
                    }
                    cmd.Parameters.Add(parm);
                }
            }
        }

        /// <summary>
        /// 判断SQL是否以insert开头
        /// </summary>
        private static bool IsInsert(string sql)
        {
            // Leading whitespace is ignored and case does not matter. "  INSERT INTO a ..." gives
            // true, "select ..." gives false, and null or empty gives false.
            return !string.IsNullOrEmpty(sql) && sql.TrimStart().StartsWith("insert", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 关闭并释放共用的连接
        /// </summary>
        private void CloseMyConnection()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                // Resetting to null makes the next MyConnection access build a connection from the
                // current ConnectionString.
                _connection = null;
            }
        }

        #endregion
    }
}
