/*
 * Exposes every database operation through one generic front, and each method forwards to a
 * handler from DBHandlerFactory.GetHandler<T>. The handler is built from the ConnectionString and
 * DatabaseType properties as they stand at the time of the call, so both must be set before use,
 * and changing either affects every later call. The ...WithTrans methods pass a caller-supplied
 * DbTransaction to the factory as a third argument so that several calls can share one
 * transaction. Only the stored-procedure list and count helpers do work of their own: they
 * post-process a table or scalar returned by another method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Futil;
using System.Data;
using System.Data.Common;


namespace Galritix
{
    /// <summary>
    /// T is the entity type passed to GetHandler&lt;T&gt;; the object methods (Insert(T),
    /// Update(T), Fetch, FetchList, FetchPageList) take or return T, while the SQL-, table- and
    /// field-level methods pass it only to the factory.
    /// </summary>
    public class Logic<T>
    {
        //完整的连接字符串，支持不同数据库
        private string _ConnectionString = "完整的连接字符串，支持不同数据库";

        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        /// <summary>
        /// Selects which engine's handler the factory returns; besides the setter, the two
        /// ...ByConnString methods overwrite it, and the new value stays in force for every later
        /// call on this instance.
        /// </summary>
        private DatabaseType _DatabaseType;

        public DatabaseType DatabaseType
        {
            get { return _DatabaseType; }
            set { _DatabaseType = value; }
        }

        //数据库相关函数---------------------------

        //创建数据库
        public ExecuteResult CreateDB(string connectionString, string dbname)
        {
            // The handler is built from the ConnectionString property, while the connectionString
            // argument is handed on to the handler's CreateDB.
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).CreateDB(connectionString, dbname);
        }
        //获取库的所有表列表
        public List<TableClass> GetDbTableList(string dbname)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDbTableList(dbname);
        }
        //获取指定表结构的所有字段信息
        public List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetTblFieldList(dbname, tblname);
        }
        //根据数据库类型获取库的所有表列表
        public List<TableClass> GetDbTableListByConnString(string dbname, string dbtype)
        {
            // Writes the parsed type into the DatabaseType property rather than a local, so later
            // calls also use it; an unrecognised dbtype leaves it as None.
            DatabaseType = Get_DatabaseType(dbtype);
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDbTableList(dbname);
        }
        //根据数据库类型获取获取指定表结构的所有字段信息
        public List<FieldClass> GetTblFieldListByConnString(string dbname, string dbtype, string tblname)
        {
            DatabaseType = Get_DatabaseType(dbtype);
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetTblFieldList(dbname, tblname);
        }
        //根据数据库字符串获取数据库类型
        public DatabaseType Get_DatabaseType(string dbtype)
        {
            // The match is exact and case-sensitive: "mysql" gives Mysql, but "MySql" or " mysql"
            // fall to the default.
            switch (dbtype)
            {
                case "sqlserver":
                    return DatabaseType.SqlServer;
                case "oracle":
                    return DatabaseType.Oracle;
                case "odbc":
                    return DatabaseType.ODBC;
                case "access":
                case "oledb":
                    return DatabaseType.OLEDB;
                case "sqlite":
                    return DatabaseType.SQLite;
                case "mysql":
                    return DatabaseType.Mysql;
                // "0" and every unlisted string both map to None, so a caller cannot tell them
                // apart from the result.
                case "0":
                    return DatabaseType.None;
                default:
                    return DatabaseType.None;
            }
        }


        //表操作---------------------------

        //创建表
        public ExecuteResult CreateTable(string tableName)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).CreateTable(tableName);
        }
        //重命名表名
        public ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).ModifyTable(oldTableName, newTableName);
        }
        //字段操作-------------------------------
        //创建表字段
        public ExecuteResult CreateField(FieldClass field)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).CreateField(field);
        }
        //删除表字段
        public ExecuteResult DeleteField(FieldClass field)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).DeleteField(field);
        }
        //修改表字段属性
        public ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).ModifyField(oldField, newField);
        }
        //创建特定的系统表YFtblInfo等
        public ExecuteResult CreateTable()
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).CreateTable();
        }


        //创建视图
        public ExecuteResult CreateBizFlowView(string flowCode, string bizViewName, string primary, string datasouceSQL)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).CreateBizFlowView(flowCode, bizViewName, primary, datasouceSQL);
        }
        //测试数据库连接
        public ExecuteResult TestConnnection()
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).TestConnnection();
        }
        //ADO.NET 5种操作方式
        //ADO.NET方式1  执行语句返回一个DataTable
        public DataTable FetchDataTable(string sql)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDataTable(sql);
        }
        //ADO.NET方式1  执行语句返回一个DataTable
        public DataTable FetchDataTable(string sql, NHashtable ht)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDataTable(sql, ht);
        }

        //ADO.NET方式1  执行存储过程返回一个table
        public DataTable FetchDataTableWithStoreProc(string storeProcName)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDataTableWithStoreProc(storeProcName);
        }
        //ADO.NET方式1  执行存储过程返回一个table
        public DataTable FetchDataTableWithStoreProc(string storeProcName, NHashtable ht)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDataTableWithStoreProc(storeProcName, ht);
        }


        //ADO.NET方式2  执行语句 返回ExecuteResult
        public ExecuteResult ExecuteSQLWithResult(string sql)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).ExecuteSQLWithResult(sql);
        }
        // 执行 语句 返回ExecuteResult
        public ExecuteResult ExecuteSQLWithTrans(string sql, DbTransaction dbTransaction)
        {
            // The handler is created with the caller's transaction, so the statement runs inside
            // it rather than on its own.
            ExecuteResult er = DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType, dbTransaction).ExecuteSQLWithResult(sql, null);

            // Puts the same transaction back on the result so the caller can pass it straight to
            // the next ...WithTrans call.
            er.DbTransaction = dbTransaction;

            return er;
        }
        public ExecuteResult ExecuteSQLWithConn(string conn, string sql)
        {

            // The handler is built from the ConnectionString property, while conn is a separate
            // argument handed to the handler's ExecuteSQLWithConn.
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).ExecuteSQLWithConn(conn, sql);
        }

        //ADO.NET方式2  执行语句 返回ExecuteResult
        public ExecuteResult ExecuteSQLWithResult(string sql, NHashtable ht)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).ExecuteSQLWithResult(sql, ht);
        }
        public ExecuteResult ExcuteTransactionSQL(string sql, NHashtable ht)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).ExcuteTransactionSQL(sql, ht);
        }
        //ADO.NET方式3  返回单标量
        public object FetchDataObject(string sql)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDataObject(sql);
        }
        //ADO.NET方式3  返回单标量
        public object FetchDataObject(string sql, NHashtable ht)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDataObject(sql, ht);
        }
        public int FetchCount(string sql, NHashtable ht)
        {
            var o = DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDataObject(sql,ht);
            // Maps a null scalar, and one whose text is empty, to 0; DBNull.Value.ToString() is
            // "", so a NULL from SQL also counts as 0, while a scalar of 42 becomes 42 through
            // ToInt.
            if (o != null && !string.IsNullOrEmpty(o.ToString()))
            {
                return o.ToInt();
            }
            return 0;
        }
        //ADO.NET方式4 执行语句返回一个分页列表
        ////执行语句返回分页列表1
        public DataTable FetchDataTable(PagedQuery pagedQuery)
        {
            // Paired with FetchCount(PagedQuery) below: the same PagedQuery gives one page of rows
            // here and the total row count there.
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetDataTable(pagedQuery);
        }
        //同时可返回分页列表中记录总条数1//执行语句返回分页列表2
        public int FetchCount(PagedQuery pagedQuery)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).GetCount(pagedQuery);
        }

        //ADO.NET方式5  增删改操作对象操作

        //插入
        public ExecuteResult Insert(string tableName, NHashtable ht)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Insert(tableName, ht);
        }

        //插入
        public ExecuteResult Insert(T obj)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Insert(obj);
        }
        //开启事务
        public ExecuteResult BeginTransaction()
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).BeginTransaction();
        }
        //插入
        public ExecuteResult InsertWithTrans(T obj, DbTransaction dbTransaction)
        {
            // Like Insert(T), but the handler is created with the caller's transaction so the
            // insert takes part in it.
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType, dbTransaction).Insert(obj);
        }
        //更新
        public ExecuteResult Update(string tableName, NHashtable ht, string where)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Update(tableName, ht,where);
        }
        //更新
        public ExecuteResult Update(T obj)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Update(obj);
        }
        //更新
        public ExecuteResult UpdateWithTrans(T obj, DbTransaction dbTransaction)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType, dbTransaction).Update(obj);
        }
        //写入表中，如果主键不为空并且数据库存在该值则更新，如果不存在则插入
        public ExecuteResult WriteToDb(T obj)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).WriteToDb(obj);
        }

        //删除
        public ExecuteResult Delete(int id)
        {
            // The int widens to long, so the handler's long overload is used, the same key type
            // that Fetch(long) takes.
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Delete(id);
        }
        public ExecuteResult Delete(Guid guid)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Delete(guid);
        }

        //删除
        public ExecuteResult Delete(T t)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Delete(t);
        }
        //删除
        public ExecuteResult DeleteWithTrans(T obj, DbTransaction dbTransaction)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType, dbTransaction).Delete(obj);
        }

        //查询
        //根据泛型中的主键查询得到泛型对象方式1
        public T Fetch(long id)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Fetch(id);
        }
        //根据泛型中的主键查询得到泛型对象方式2，主键是guid
        public T Fetch(Guid guid)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Fetch(guid);
        }
        public T Fetch(string sql)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Fetch(sql);
        }
        public T Fetch(string sql, NHashtable nht)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Fetch(sql, nht);
        }

        public T Fetch(T t)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).Fetch(t);
        }


        //列出泛型表的数据返回一个泛型对象列表
        public List<T> FetchList()
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchList();
        }

        public List<T> FetchList(string sql)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchList(sql);

        }
        public List<T> FetchList(string sql, NHashtable ht)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchList(sql, ht);

        }
        //根据附加的条件来列出泛型表的数据返回一个泛型对象列表
        public List<T> FetchList(T t, string whereClause)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchList(t, whereClause);
        }
        //根据泛型对象不为空的属性来模糊查询数据返回一个泛型对象列表
        public List<T> FetchList(T t)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchList(t);
        }
        //返回一个列表
        public List<T> FetchList(DataRow[] drs)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchList(drs);
        }
        //存储过程得到一个列表
        public List<T> FetchListWithStoreProc(string storeProcName)
        {

            // Reuses FetchDataTableWithStoreProc and then turns the rows into objects with
            // FetchList(DataRow[]).
            DataTable dt = FetchDataTableWithStoreProc(storeProcName);
            // A null table yields a null list rather than an empty one, so callers must check for
            // null.
            if (dt == null)
            {
                return null;
            }
            // Select() with no filter returns all of the table's rows, so every row the procedure
            // returned becomes one T.
            return FetchList(dt.Select());
        }
        //存储过程得到一个列表
        public List<T> FetchListWithStoreProc(string storeProcName, NHashtable ht)
        {

            DataTable dt = FetchDataTableWithStoreProc(storeProcName, ht);
            if (dt == null)
            {
                return null;
            }
            return FetchList(dt.Select());
        }

        //列出泛型表的数据返回一个泛型对象列表分页
        public List<T> FetchPageList(T obj, PagedQuery pagedQuery)
        {

            // Paired with FetchCount(T, PagedQuery), which takes the same object and query and
            // gives the total used to work out the number of pages.
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchPageList(obj, pagedQuery);
        }
        //分页时可调用此函数返回列表的总记录条数
        public int FetchCount(T obj, PagedQuery pagedQuery)
        {
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchCount(obj, pagedQuery);

        }
        //列出泛型表的数据返回一个泛型对象总数
        public int FetchCount(T obj)
        {

            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).FetchCount(obj);
        }
        //调用存储过程 带输入输出参数
        public int RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            // The int result comes from the handler; output parameter values are expected back in
            // the parameters array.
            return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType).RunProcedure(storedProcName, parameters);
        }

    }

}
