/*
 * Runs SQL text or stored procedures against MySQL and returns affected-row counts, inserted IDs,
 * readers, DataSets or single values. Every public method builds a fresh MySqlCommand and hands it
 * to PrepareCommand, which opens the connection when needed, binds the optional transaction and
 * copies in the caller's parameters. Overloads without a connection argument open their own from
 * the shared ConnectionString field; overloads taking a connection or transaction use the caller's
 * and leave it open. After execution each method clears the command's parameter list before
 * returning.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace Galritix.Mysql
{
    public class MysqlHelper
    {
        /// <summary>
        /// Reports whether a connection can be opened with ConnectionString: any exception from
        /// Open yields false, and a successful open is closed again before returning true.
        /// </summary>
        public bool ConnectionTest()
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                try
                {
                    conn.Open();
                }
                catch(Exception)
                {
                    return false;
                }
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    return true;
                }
                else
                {
                   return false;
                }
            }
        }
        /// <summary>
        /// Public and writable, so callers can point every self-connecting method at another
        /// server; pooling is enabled, so the Close and Dispose calls below return connections to
        /// the pool.
        /// </summary>
        public string ConnectionString = "Database='device_manage';Data Source='localhost';User Id='root';Password='<password>';charset='utf8';pooling=true;Allow Zero Datetime=True";


        /// <summary>
        /// Returns the auto-increment ID when the statement produced one, otherwise the
        /// affected-row count. For example, an INSERT that creates row 57 returns 57, while an
        /// UPDATE touching 3 rows returns 3 when LastInsertedId is not above zero.
        /// </summary>
        public long ExecuteNonQuery(CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();

            // The using block closes the connection that PrepareCommand opened, once the value has
            // been read.
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                // Read before the connection is disposed, right after the statement runs.
                long id = cmd.LastInsertedId;
                // Releases the caller's parameter objects from this command after it has run, so
                // the same array can be reused for another call.
                cmd.Parameters.Clear();
                //使用上面的语句将会获得添加时用到的ID，从而可以获取插入语句对应的第一个值
                if (id > 0)
                {
                    return id;
                }
                return val;
            }
        }

        /// <summary>
        /// 执行指定数据库连接对象的命令
        /// </summary>
        /// <param name="connection">一个存在的数据库连接</param>
        /// <param name="commandType">命令类型(存储过程, 命令文本, 其它.)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        public int ExecuteNonQuery(MySqlConnection connection, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// The transaction's connection must still be attached; commit or rollback stays with the
        /// caller, so several calls can share one transaction.
        /// </summary>
        public long ExecuteNonQuery(MySqlTransaction trans, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            //与不带事务的方法一样，插入语句返回新增的ID
            return cmd.LastInsertedId > 0 ? cmd.LastInsertedId : val;
        }
        #region ExecuteReader一般情况下返回只读只进的IDataReader集合,但是默认的SqlDataReader不允许传递进行作为函数的返回值，转而采用SqlDataAdapter
        /// <summary>
        /// The returned reader keeps the connection open; CloseConnection makes closing the reader
        /// also close that connection, so the caller must close or dispose it.
        /// </summary>
        public MySqlDataReader ExecuteReader(CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            MySqlConnection conn = new MySqlConnection(ConnectionString);
            //没有使用using块，由调用者最后手动进行关闭
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                MySqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;
            }
            catch
            {
                conn.Close();
                throw;
            }
        }
        #endregion

        #region ExecuteDataSet返回数据结果集
        /// <summary>
        /// The adapter fills the DataSet with all result sets before returning, so the connection
        /// is closed here and the result stays usable afterwards.
        /// </summary>
        public DataSet GetDataSet(CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            MySqlConnection conn = new MySqlConnection(ConnectionString);
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                var da = new MySqlDataAdapter();//使用DataSet类型直接获取返回结果集，结果集类型DataSet,而不是SqlDataReader，注意2种异常的捕获方式有区别
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                try
                {
                    da.Fill(ds);
                }
                catch (Exception ex)
                {
                    // Wraps the provider exception text in a plain Exception with an "adapter.Fill
                    // error:" prefix; the outer catch then closes the connection and rethrows it.
                    throw new Exception("adapter.Fill error:" + ex.ToString());
                }
                cmd.Parameters.Clear();
                conn.Close();
                return ds;
            }
            catch(Exception ex)
            {
                conn.Close();
                throw ex;
            }
        }
        #endregion ExecuteDataSet返回数据结果集

        #region ExecuteScalar返回首行首列数据
        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows; the
        /// using block closes the self-opened connection.
        /// </summary>
        public object ExecuteScalar(CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// Like the overload above, but runs on the caller's connection and leaves it open.
        /// </summary>
        public object ExecuteScalar(MySqlConnection connection, CommandType cmdType, string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }
        #endregion ExecuteScalar返回首列数据

        /// <summary>
        /// 带事务的SQL语句，返回执行的记录数量
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public int ExcuteTransactionSQL(string cmdText, params MySqlParameter[] commandParameters)
        {
            MySqlCommand cmd = new MySqlCommand();
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                // Opened explicitly first because BeginTransaction needs an open connection;
                // PrepareCommand then finds it open and skips its own Open.
                MySqlTransaction trans = conn.BeginTransaction();//使用事务则是必要的操作
                PrepareCommand(cmd, conn, trans, CommandType.Text, cmdText, commandParameters);
                int val = -1;
                try
                {
                     val = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                     trans.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes any partial changes before the exception propagates to the caller.
                    trans.Rollback();
                    conn.Close();
                    throw ex;
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
                return val;
            }
        }

        /// <summary>
        /// 准备执行一个命令
        ///设置并打开连接，应用此连接执行sql，映射参数为MySqlParameter
        /// </summary>
        /// <param name="cmd">sql命令</param>
        /// <param name="conn">MySql连接</param>
        /// <param name="trans">MySql事务</param>
        /// <param name="cmdType">SQL命令类型(存储过程， SQL语句， etc.) </param>
        /// <param name="cmdText">存储过程名称或者SQL命令行, e.g. Select * from Products</param>
        /// <param name="cmdParms">执行命令的参数</param>
        private void PrepareCommand(MySqlCommand cmd, MySqlConnection conn, MySqlTransaction trans, CommandType cmdType, string cmdText, MySqlParameter[] cmdParms)
        {
            //首先确认连接没有关闭，如果已经关闭了，则打开
            if (conn.State != ConnectionState.Open)
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    throw new Exception("conn.Open error:" + ex.ToString());
                }
            }
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            // A null transaction leaves the command's Transaction unset, which is how the
            // non-transactional overloads call this.
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.CommandType = cmdType;
            //使用已经定义好的参数队列cmd.Parameters来绑定。
            if (cmdParms != null)
            {
                foreach (MySqlParameter parameter in cmdParms)
                {
                    cmd.Parameters.Add(parameter);
                }
            }
        }
    }
}
