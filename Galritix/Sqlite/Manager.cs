/*
 * Maps entity objects of type T onto a SQLite database and runs the schema and query statements
 * behind them. Schema members read sqlite_master and column schemas, and emit CREATE, ALTER and
 * VIEW statements. CRUD members turn an entity into an NHashtable of column values, build
 * bracketed, parameterised SQL from it, and convert the hashtable into SQLiteParameter objects
 * just before execution. Every query and command goes through the single SqliteHelper created for
 * each manager. Write methods return an ExecuteResult that carries success, the error text, a
 * readable copy of the SQL with literal values, and the scalar returned by execution as an ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Reflection;
using Futil;

namespace Galritix.Sqlite
{
    /// <summary>
    /// SQLite数据库管理类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class Manager<T> : DBHandler<T>
    {
        /// <summary>
        /// One helper per manager instance; both constructors set its connection string before any
        /// query or command runs.
        /// </summary>
        private SqliteHelper _SqliteHelper = new SqliteHelper();

        /// <summary>
        /// Builds a manager that executes every command on plain connections; the base class
        /// receives only the database type.
        /// </summary>
        public Manager(String connectionString, DatabaseType databaseType)
            : base(databaseType)
        {
            _SqliteHelper.ConnectionString = connectionString;
        }

        /// <summary>
        /// Also hands the transaction to the base class; the parameterised ExecuteSQLWithResult
        /// later passes _DbTransaction to the helper.
        /// </summary>
        public Manager(String connectionString, DatabaseType databaseType, System.Data.Common.DbTransaction dbTransaction)
            : base(databaseType, dbTransaction)
        {
            _SqliteHelper.ConnectionString = connectionString;
        }

        #region 类实现了DBHandler的抽象方法


        #region 数据库结构方法
        /// <summary>
        /// 创建数据库
        /// 必须重写
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbname"></param>
        /// <returns></returns>
        public override ExecuteResult CreateDB(String connectionString, String dbname)
        {
            return new ExecuteResult();
        }

        /// <summary>
        /// 获取所有的表
        /// </summary>
        /// <param name="dbname"></param>
        /// <returns></returns>
        public override List<TableClass> GetDbTableList(string dbname)
        {
            List<TableClass> tblList = new List<TableClass>();
            // For rows of type 'table', SQLite stores the same value in name and tbl_name, so both
            // properties get the same text; the internal sqlite_sequence table is listed as well
            // once an AUTOINCREMENT column exists.
            string sql = "select name,tbl_name from sqlite_master where type='table'";
            foreach (DataRow dr in GetDataTable(sql).Rows)
            {
                TableClass tbl = new TableClass();
                tbl.TableName = dr["name"].ToString();
                tbl.TableCNName = dr["tbl_name"].ToString();
                tblList.Add(tbl);
            }
            return tblList;
        }

        /// <summary>
        /// Reads column metadata through the helper's GetReaderSchema for tblname and turns each
        /// schema row into a FieldClass with a C# type name.
        /// </summary>
        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            List<FieldClass> fields = new List<FieldClass>();

            foreach (DataRow dr in _SqliteHelper.GetReaderSchema(tblname).Rows)
            {
                FieldClass field = new FieldClass();
                field.FieldName = dr["ColumnName"].ToString();
                field.FieldCNName = dr["ColumnName"].ToString();
                // The flag comes from the text of AllowDBNull compared case-insensitively with
                // "TRUE"; any other text gives false.
                field.Nullable = dr["AllowDBNull"].ToString().ToUpper().Equals("TRUE") ? true : false;

                // Matching is by substring on the lowercased declared type, in this order.
                // "INTEGER" contains "int" but not "big", so it becomes int?. "bigint" becomes
                // long?. "datetime" contains "date", so it becomes DateTime, or DateTime? when the
                // column allows null. A type that matches none of the branches leaves
                // FieldTypeName unset.
                string fieldType = dr["DataTypeName"].ToString().ToLower();
                // 确定数据类型
                if (fieldType.IndexOf("int") > -1 && fieldType.IndexOf("big") < 0)
                {
                    field.FieldTypeName = "int";
                    field.FieldTypeName += "?";
                }
                else if (fieldType.IndexOf("bigint") > -1)
                {
                    field.FieldTypeName = "long";
                    field.FieldTypeName += "?";
                }
                else if (fieldType.IndexOf("decimal") > -1)
                {
                    field.FieldTypeName = "decimal";
                    field.FieldTypeName += "?";
                }
                else if (fieldType.IndexOf("real") > -1)
                {
                    field.FieldTypeName = "double";
                    field.FieldTypeName += "?";
                }
                else if (fieldType.IndexOf("varchar") > -1)
                    field.FieldTypeName = "string";
                else if (fieldType.IndexOf("text") > -1)
                    field.FieldTypeName = "string";
                else if (fieldType.IndexOf("date") > -1)
                {
                    field.FieldTypeName = "DateTime";

                    if (field.Nullable)
                    {
                        field.FieldTypeName += "?";
                    }
                }

                // For a key column the type is always overwritten with non-nullable "long",
                // whatever the earlier branch chose.
                field.IsPrimaryKey = dr["IsKey"].ToString().ToUpper().Equals("TRUE") ? true : false;
                if (field.IsPrimaryKey)
                    field.FieldTypeName = "long";

                fields.Add(field);
            }

            return fields;
        }

        /// <summary>
        /// 在当前数据库中新建一个表
        /// 必须重写
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override ExecuteResult CreateTable(string tableName)
        {
            // 创建表
            string sql = "Create TABLE " + tableName + "(";
            // In SQLite, an "INTEGER primary key" column is an alias of the rowid, so ID is filled
            // automatically when an insert leaves it out.
            sql += "ID INTEGER not null primary key";
            sql += ")";

            return ExecuteSQLWithResult(sql);
        }

        public override ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            // The table keeps its rows and columns; only its name changes.
            string sql = "ALTER  TABLE " + oldTableName + " RENAME TO " + newTableName;
            return ExecuteSQLWithResult(sql);

        }

        /// <summary>
        /// 还没用到暂时不实现
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public override ExecuteResult CreateField(FieldClass field)
        {
            string sql = string.Empty;
            return ExecuteSQLWithResult(sql);
        }

        public override ExecuteResult DeleteField(FieldClass field)
        {
            string sql = "ALTER TABLE " + field.TableName + " DROP COLUMN " + field.FieldName;
            return ExecuteSQLWithResult(sql);
        }

        public override ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            string sql = string.Empty;

            return ExecuteSQLWithResult(sql);
        }
        #endregion

        /// <summary>
        /// 根据对象创建数据表
        /// 必须重写
        /// </summary>
        /// <returns></returns>
        public override ExecuteResult CreateTable()
        {
            // 创建表
            string sql = "Create TABLE " + _TableName + " (\r\n";
            // Collects one "name TYPE" entry per property returned by GetPropertyInfoArray.
            string fieldAndType = string.Empty;

            foreach (PropertyInfo pi in GetPropertyInfoArray())
            {
                // The separator is placed before every entry except the first, which is detected
                // by the accumulator still being empty.
                if (!string.IsNullOrEmpty(fieldAndType))
                {
                    fieldAndType += ",\r\n";
                }

                fieldAndType += pi.Name + " ";

                string fieldType = string.Empty;

                // Contains() also matches nullable properties, because their type text embeds the
                // inner name, for example System.Nullable`1[System.Int64] matches "System.Int64".
                string typeName = pi.PropertyType.ToString();

                if (typeName.Contains("System.Int64"))
                {
                    fieldType = "INTEGER";
                    // Only an Int64 property named exactly "ID" becomes the autoincrement key; an
                    // Int32 ID stays a plain INTEGER column.
                    if ("ID".Equals(pi.Name))
                    {
                        fieldType += " PRIMARY KEY AUTOINCREMENT NOT NULL";
                    }
                }
                else if (typeName.Contains("System.Int32"))
                    fieldType = "INTEGER";
                else if (typeName.Contains("System.String"))
                    fieldType = "TEXT";
                else if (typeName.Contains("System.DateTime"))
                    fieldType = "TEXT";
                else if (typeName.Contains("System.Double"))
                    fieldType = "REAL";


                // An unmatched property type leaves fieldType empty, so the column is declared by
                // name alone, which SQLite accepts. Example: properties ID (long) and Name
                // (string) give "ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,\r\nName TEXT".
                fieldAndType += fieldType;
            }

            // DateTime columns are TEXT here, which matches CreateContentValues, where dates are
            // written as "yyyy-MM-dd HH:mm:ss" strings.
            sql += fieldAndType + ")\r\n"; 

            return ExecuteSQLWithResult(sql);
        }

        #region 工作流
        /// <summary>
        /// 创建业务视图
        /// </summary>
        /// <param name="flowCode"></param>
        /// <param name="bizViewName"></param>
        /// <returns></returns>
        public override ExecuteResult CreateBizFlowView(string flowCode, string bizViewName, string primary, string datasouceSQL)
        {
            string sql = string.Empty;

            // A null flowCode becomes an empty string, and single quotes are doubled so the code
            // stays inside the quoted SQL literals below, for example O'K becomes O''K.
            string safeFlowCode = (flowCode ?? string.Empty).Replace("'", "''");

            // The existing view is dropped before it is recreated, so repeated calls replace the
            // definition instead of failing. The ifnull defaults give rows with no workflow record
            // FlowCode = flowCode, BizRecordId = the row's own primary value, state 1 with the
            // HTML label, and node level 0.
            string bizViewSql = "DROP VIEW IF EXISTS " + bizViewName + ";CREATE VIEW " + bizViewName +
                " AS select t.*,ifnull(o.FlowCode,'" + safeFlowCode + "') as FlowCode,ifnull(o.BizRecordId,t." + primary + ") as BizRecordId,ifnull(o.BizRecordState,1) as BizRecordState,ifnull(o.BizRecordState_Text,'<span style=\"color:green\">未申报</span>') as BizRecordState_Text,ifnull(o.CurrentNodeLevel,0) as CurrentNodeLevel,o.ActorId,o.ActorName from ( " + datasouceSQL + ") t ";

            // A left join keeps every data-source row; WF_Current rows are narrowed with LIKE on
            // the flow code and matched by comparing the primary column with BizRecordGuid.
            sql = bizViewSql + 
                "left join (select * from WF_Current where FlowCode like '" + safeFlowCode + "') o on t." + primary + "=o.BizRecordGuid";

            return ExecuteSQLWithResult(sql);
        }
        #endregion

        #endregion

        #region 公共数据库方法

        /// <summary>
        /// 测试数据库连接
        /// 暂时未使用
        /// </summary>
        /// <returns></returns>
        public override ExecuteResult TestConnnection()
        {
            return null;
        }


        #region 数据库查询方法

        /// <summary>
        /// 返回一个DataRow
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override DataRow GetDataRow(String sql)
        {
            DataTable dt = new DataTable();

            try
            {
                dt = this.GetDataTable(sql, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Only the first row is returned; an empty result gives null rather than an exception.
            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            else
                return null;
        }

        /// <summary>
        /// 带参数返回一个DataRow
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override DataRow GetDataRow(String sql, NHashtable ht)
        {
            DataTable dt = new DataTable();

            try
            {
                dt = this.GetDataTable(sql, ht);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            else
                return null;
        }

        /// <summary>
        /// 返回一个DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override DataTable GetDataTable(String sql)
        {
            DataSet ds = new DataSet();

            try
            {
                ds = this._SqliteHelper.Query(sql, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Only the first table of the DataSet is returned, so from a multi-statement query
            // only the first result set is returned.
            return ds.Tables[0];
        }

        /// <summary>
        /// 带参数返回一个DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override DataTable GetDataTable(String sql, NHashtable ht)
        {
            DataSet ds = new DataSet();

            // Null or empty ht gives a null array, which is passed to the helper the same way the
            // parameterless overload passes null.
            SQLiteParameter[] parms = GetDbParameterArray(ht);

            try
            {
                ds = this._SqliteHelper.Query(sql, parms);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ds.Tables[0];
        }


        /// <summary>
        /// 执行存储过程（带参数），返回DataTable
        /// </summary>
        /// <param name="storeProcName">存储过程名</param>
        /// <returns></returns>
        public override DataTable GetDataTableWithStoreProc(string storeProcName)
        {
            // Forwards with a null parameter table.
            return this.GetDataTableWithStoreProc(storeProcName, null);
        }

        /// <summary>
        /// 执行存储过程（带参数），返回DataTable
        /// </summary>
        /// <param name="storeProcName">存储过程名</param>
        /// <param name="ht">参数Hashtable</param>
        /// <returns></returns>
        public override DataTable GetDataTableWithStoreProc(string storeProcName, NHashtable ht)
        {
            return null;
        }

        #endregion

        #region 执行SQL方法
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override ExecuteResult ExecuteSQLWithResult(String sql)
        {
            ExecuteResult result = new ExecuteResult();

            // Success starts true and is only cleared by an exception, so the method reports
            // failure through the result and never rethrows.
            result.Success = true;

            result.Sql = sql;

            try
            {
                // No transaction is passed here, unlike the parameterised overload, so schema
                // statements run outside any _DbTransaction.
                this._SqliteHelper.ExecuteSqlForScalar(sql, new SQLiteParameter[0]);
            }
            catch (Exception ex)
            {
                result.Success = false;
                // The full exception text, stack included, goes into ResultString for the caller
                // to display or log.
                result.ResultString = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override ExecuteResult ExecuteSQLWithConn(string conn, String sql)
        {
            ExecuteResult result = new ExecuteResult();

            result.Success = true;

            result.Sql = sql;

            try
            {
                // Uses a throwaway helper with the supplied connection string, so the statement
                // targets another database and leaves _SqliteHelper's connection string unchanged.
                new SqliteHelper { ConnectionString = conn }.ExecuteSqlForScalar(sql, new SQLiteParameter[0]);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// 带参数执行SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override ExecuteResult ExecuteSQLWithResult(String sql, NHashtable ht)
        {
            ExecuteResult result = new ExecuteResult();

            result.Success = true;

            result.Sql = sql;

            try
            {
                // The scalar returned by the statement becomes result.ID; with Insert's trailing
                // "select last_insert_rowid()" that scalar is the new row id.
                SQLiteParameter[] parms = GetDbParameterArray(ht);

                //传入事务时在事务的连接中执行
                result.ID = this._SqliteHelper.ExecuteSqlForScalar(sql, parms, _DbTransaction);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// 带参数执行事务SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override ExecuteResult ExcuteTransactionSQL(String sql, NHashtable ht)
        {
            ExecuteResult result = new ExecuteResult();

            result.Success = true;

            result.Sql = sql;

            try
            {
                SQLiteParameter[] parms = GetDbParameterArray(ht);

                long id = this._SqliteHelper.ExcuteTransactionSQL(sql, parms);

                // Only a positive id is copied into result.ID; zero or a negative value leaves ID
                // at its default.
                if (id > 0)
                    result.ID = (Int32)id;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }

            return result;
        }
        #endregion

        #region 查询具体数据
        /// <summary>
        /// 返回一个对象（Int32或string或其他）
        /// 返回第一行第一列结果
        /// 对于Int或long，当结果为空或非数字时返回0，转换失败将抛出异常
        /// 对于字符串类型当结果为空时返回null
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override object GetDataObject(String sql)
        {
            try
            {
                // Delegates with no parameters; the caught exception is rethrown unchanged.
                return this.GetDataObject(sql, null); 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 带参数返回一个对象（Int32或string或其他）
        /// 返回第一行第一列结果
        /// 对于Int或long，当结果为空或非数字时返回0，转换失败将抛出异常
        /// 对于字符串类型当结果为空时返回null
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override object GetDataObject(String sql, NHashtable ht)
        {
            SQLiteParameter[] parms = GetDbParameterArray(ht);

            try
            {
                // GetSingle yields the first column of the first row of the result.
                return this._SqliteHelper.GetSingle(sql, parms);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region 查询表格数据
        #region 底层通用
        /// <summary>
        /// 获取分页记录
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public override DataTable GetDataTable(PagedQuery pagedQuery)
        {
            String tableName = _TableName;

            // A table name set on the query takes precedence over the manager's own _TableName.
            if (!String.IsNullOrEmpty(pagedQuery.TableName))
            {
                tableName = pagedQuery.TableName;
            }

            String sql = String.Empty;

            String wherePlus = String.Empty;

            // Without a sort clause rows are ordered by ID ascending, which gives pages a stable
            // order.
            String orderBy = "order by " + (String.IsNullOrEmpty(pagedQuery.SortClause) ? "ID asc" : pagedQuery.SortClause); ;

            if (!String.IsNullOrEmpty(pagedQuery.TMPWhereClause))
            {
                wherePlus = " where " + pagedQuery.TMPWhereClause;
            }

            // The offset is left for SQLite to multiply. Example: PageSize 20 and PageIndex 3 give
            // "limit 20 offset 20*2", which skips 40 rows and returns rows 41 to 60, so PageIndex
            // counts from 1.
            sql = String.Format(
             "select * from " + tableName + wherePlus + " " + orderBy + " limit {0} offset {0}*{1}",
             pagedQuery.PageSize, pagedQuery.PageIndex - 1);

            DataTable dt = new DataTable();

            try
            {
                dt = this.GetDataTable(sql, pagedQuery.TMPParamList);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// 获取记录总数
        /// </summary>
        /// <returns></returns>
        public override int GetCount(PagedQuery pagedQuery)
        {
            // Uses the same table-name choice and where clause as the paged query, so the total
            // matches the rows the pages walk through.
            String sql = "select Count(*) from [" + (String.IsNullOrEmpty(pagedQuery.TableName) ? _TableName : pagedQuery.TableName) + "]" + (String.IsNullOrEmpty(pagedQuery.TMPWhereClause) ? String.Empty : " where " + pagedQuery.TMPWhereClause);

            try
            {
                // The scalar is converted through its text with Int32.Parse, so a non-numeric
                // result throws.
                return Int32.Parse(this.GetDataObject(sql, pagedQuery.TMPParamList).ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// 通用Insert
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override ExecuteResult Insert(String tableName, NHashtable ht)
        {
            // Builds two statements side by side. Example: keys Name and Age give "insert into
            // [T]([Name],[Age]) values(@Name,@Age);select last_insert_rowid();" for execution.
            String sql = "insert into [" + tableName + "](";

            // Readable twin of the statement in which each value is written inline as text; it is
            // used only for result.Sql.
            String sqlWithConsValue = sql;

            int i = 0;

            foreach (String key in ht.Keys)
            {
                sql += "[" + key + "]";

                // The counter i puts a comma after every column except the last one enumerated.
                if (i < ht.Count - 1)
                    sql += ",";

                i++;
            }

            //字段部分
            sql += ")";

            //值部分
            sql += " values(";

            //整体拼成带有变量的SQL
            sqlWithConsValue = sql;

            i = 0;

            String realVal = String.Empty;

            foreach (String key in ht.Keys)
            {
                sql += "@" + key;

                // TypeConvert.GetRealVal supplies the literal text shown in the readable copy; the
                // executed statement still uses @key parameters.
                realVal = TypeConvert.GetRealVal(ht[key]);

                sqlWithConsValue += realVal;

                if (i < ht.Count - 1)
                {
                    sql += ",";
                    sqlWithConsValue += ",";
                }

                i++;
            }

            //值部分
            sql += ")";


            //值部分
            sql += ";select last_insert_rowid();";


            //整体拼成带有变量的SQL
            sqlWithConsValue += ")";
            // The readable copy gets the same closing parenthesis and rowid query, so it mirrors
            // the executed text.
            sqlWithConsValue += ";select last_insert_rowid();";

            ExecuteResult result = new ExecuteResult();
            try
            {
                result.Success = true;
                // Success is overwritten by the result ExecuteSQLWithResult returns, which already
                // holds the outcome, the error text and the new row id.
                result = ExecuteSQLWithResult(sql, ht);
                result.IsAdd = true;
                // result.Sql is replaced with the literal-value version, so callers see the actual
                // values rather than @ placeholders.
                result.Sql = sqlWithConsValue;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// 将对象的字段按类型插入DataBase(根据对象类型插入)
        /// 不可以直接使用t.GetType()
        /// 放在此处是为了与其他Helper类保持统一
        /// requet :由id得到的T类型对象说那些guid字段为空，
        /// 即默认为空Guid(00000000,000-0000),插入数据库为NUll
        /// 更新时没问题数据库有相应的默认值
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override ExecuteResult Insert(T t)
        {
            //初始化..方法..
            NHashtable hsCV = this.CreateContentValues(t);

            // 删除可能的ID主键值
            PropertyInfo key = ReflectHelper.getFirstDbKeyField<T>();

            // The key column is removed from the values only when
            // ReflectHelper.IsUseWithDescription accepts the key property; otherwise its current
            // value is inserted with the rest.
            if (key != null)
            {
                if (ReflectHelper.IsUseWithDescription(key))
                {
                    hsCV.Remove(key.Name);
                }
            }

            return Insert(this._TableName, hsCV);
        }

        /// <summary>
        /// 将对象的字段按类型更新DataBase(根据对象类型更新)
        /// 不可以直接使用t.GetType()
        /// 放在此处是为了与其他Helper类保持统一
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override ExecuteResult Update(T t)
        {
            //初始化..方法..
            NHashtable hsCV = this.CreateContentValues(t);

            // Holds the key value read from t for the where clause and for result.ID.
            object keyObject = null;

            // 删除可能的ID主键值
            PropertyInfo key = ReflectHelper.getFirstDbKeyField<T>();

            if (key != null)
            {
                // The key is taken out and added back at the end so it is still present as the
                // @key parameter used by the where clause.
                hsCV.Remove(key.Name);
                keyObject = key.GetValue(t, null);
            }
            else
            {
                return new ExecuteResult()
                {
                    ResultString = "未找到主键！",
                    Success = false
                };
            }

            hsCV.Add(key.Name, keyObject);

            // Two where clauses are built: a parameterised one for execution and a literal one for
            // result.Sql. Example: key ID = 5 gives "Where ID = @ID" and "Where ID = 5".
            ExecuteResult result = Update(_TableName, hsCV, "Where " + key.Name + " = @" + key.Name, "Where " + key.Name + " = " 
                + TypeConvert.GetRealVal(keyObject)
                );
            // result.ID is set from the key value itself, since an update returns no new id.
            result.ID = ConvertHelper.ConvertToIntWithOutNull(keyObject);
            return result;
        }

        /// <summary>
        /// 直接根据表名称及插入的内容执行通用Update
        /// requet 目前都是out参数，尽量保持全面的在方法前初始函数时类型检查
        /// </summary>
        /// <param name="objAry">数据列表</param>
        /// <param name="strWhere">where 子句</param>
        /// <returns>true/false</returns>
        public ExecuteResult Update(String tableName, NHashtable ht, String where, String realWhere)
        {
            // Builds a parameterised SET list that is executed and, in parallel, a literal version
            // that is reported in result.Sql.
            String sql = "update [" + tableName + "] set ";

            String sqlWithConsValue = sql;

            int i = 0;

            // CountSetFields decides how many entries become SET assignments; ht is still passed
            // whole as parameters.
            int setCount = CountSetFields(ht, where);

            foreach (String key in ht.Keys)
            {
                // Enumeration stops at setCount, so only the first setCount keys become
                // assignments; any remaining keys serve only as parameters for the where clause.
                if (i == setCount)
                {
                    break;
                }

                sql += "[" + key + "]=@" + key;

                // The literal copy leaves column names unbracketed, unlike the executed text.
                sqlWithConsValue += key + "=" + TypeConvert.GetRealVal(ht[key]);

                if (i < setCount - 1)
                {
                    sql += ",";
                    sqlWithConsValue += ",";
                }

                i++;
            }

            sql = sql + " " + where;

            // With no literal where clause the readable copy falls back to the parameterised
            // statement, placeholders included.
            if (String.IsNullOrEmpty(realWhere))
            {
                sqlWithConsValue = sql;
            }
            else
            {
                sqlWithConsValue = sqlWithConsValue + " " + realWhere;
            }

            ExecuteResult result = new ExecuteResult();
            try
            {
                // The result of ExecuteSQLWithResult replaces the local one; IsAdd false marks it
                // as an update for callers.
                result = ExecuteSQLWithResult(sql, ht);
                result.IsAdd = false;
                result.Sql = sqlWithConsValue;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 直接根据表名称及插入的内容执行通用Update
        /// requet 目前都是out参数，尽量保持全面的在方法前初始函数时类型检查
        /// </summary>
        /// <param name="objAry">数据列表</param>
        /// <param name="strWhere">where 子句</param>
        /// <returns>true/false</returns>
        public override ExecuteResult Update(String tableName, NHashtable ht, String where)
        {
            return Update(tableName, ht, where, String.Empty);
        }

        public override ExecuteResult Delete(long id)
        {
            // Deletes by a column literally named ID, whereas Fetch(long) uses whatever key
            // property ReflectHelper finds.
            String sql = "Delete from " + _TableName + " Where ID = " + id;

            return ExecuteSQLWithResult(sql, null);
        }

        public override ExecuteResult Delete(Guid guid)
        {
            // The Guid is written as quoted text, so the guid column must hold the standard
            // hyphenated string form.
            String sql = "Delete from " + _TableName + " Where guid = '" + guid + "'";

            return ExecuteSQLWithResult(sql, null);
        }

        public override ExecuteResult Delete(T t)
        {
            String sql = "Delete from " + _TableName;

            // BuildWhere and BuildParams derive the condition and its parameters from t; when the
            // condition is empty, no where is appended and the statement removes every row.
            String where = BuildWhere(t);

            NHashtable ht = BuildParams(t);

            if (!String.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }

            sql += where;

            return ExecuteSQLWithResult(sql, ht);
        }

        #region 复用方法

        /// <summary>
        /// 初始化EntityBase中随数据库新添加的字段和属性如：
        /// createtime,createuser,createusername,
        /// modifytime,modifyuser,modifyusername,
        /// created,deleted, archive,batchnumber
        /// 注意：id可能是varchar永远不要为主键使用效果不好
        /// guid为默认主键
        /// 
        /// 通过分析Bean产生一个HashTable，其中Key为表的列(Bean的属性),Value是Bean的值
        /// 通用方法
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override NHashtable CreateContentValues(T t)
        {
            // Walks the properties from GetPropertyInfoArray and skips those IsOnlyReadField
            // reports, producing column-name to value pairs for Insert and Update.
            NHashtable values = new NHashtable();

            foreach (PropertyInfo pi in GetPropertyInfoArray())
            {
                if (!IsOnlyReadField(pi.Name))
                {
                    object val = pi.GetValue(t, null);

                    String mtype = pi.PropertyType.ToString().ToLower();

                    // Null values are left out of the table, except null DateTime properties,
                    // which are added as empty strings further down.
                    if (val != null)
                    {
                        // 如果是Int类型
                        if (mtype.IndexOf("int") > -1 && Convert.ToInt32(val) == int.MinValue)
                        {
                            // MinValue serves as a "not set" marker: an int property holding
                            // int.MinValue is stored as null, as are double and decimal properties
                            // holding their MinValue below.
                            val = null;
                        }

                        // 如果是Double类型
                        if (mtype.IndexOf("double") > -1 && Convert.ToDouble(val) == double.MinValue)
                        {
                            val = null;
                        }

                        if (mtype.IndexOf("decimal") > -1 && Convert.ToDecimal(val) == decimal.MinValue)
                        {
                            val = null;
                        }

                        // 如果是时间
                        if (mtype.IndexOf("datetime") > -1)
                        {
                            // Dates become text in a fixed "yyyy-MM-dd HH:mm:ss" format, which
                            // matches the TEXT columns CreateTable declares; DateTime.MinValue
                            // becomes an empty string.
                            DateTime dTime = Convert.ToDateTime(val);
                            if (dTime == DateTime.MinValue)
                            {
                                val = String.Empty;
                            }
                            else
                            {
                                val = dTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }

                        values.Add(pi.Name, val);
                    }
                    else if (mtype.IndexOf("datetime") > -1)
                    {
                        // A null DateTime value is still written, as an empty string, so the
                        // column is always included in the values.
                        values.Add(pi.Name, String.Empty);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// 将NHashtable键值对转化为SQLiteParameter[]数组
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        private SQLiteParameter[] GetDbParameterArray(NHashtable ht)
        {
            // Stays null when ht is null or empty, and callers pass that null straight to the
            // helper.
            SQLiteParameter[] parms = null;

            if (ht != null && ht.Count > 0)
            {
                parms = new SQLiteParameter[ht.Count];

                int i = 0;

                foreach (String key in ht.Keys)
                {
                    DbType mtype = TypeConvert.GetDbType(ht[key]);

                    // A null value is bound as DBNull.Value, while the DbType is chosen by
                    // TypeConvert.GetDbType from the original value.
                    Object mval = ht[key] == null ? DBNull.Value : ht[key];

                    SQLiteParameter parm = new SQLiteParameter("@" + key, mtype);

                    parm.Value = mval;

                    parms[i] = parm;

                    i++;
                }
            }
            return parms;
        }

        #endregion
        #endregion

        #region 实体查询

        #region 底层通用
        /// <summary>
        /// 根据主键查询实体对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override T Fetch(long id)
        {
            // The where column is the first key field found by ReflectHelper, so entities need not
            // name their key ID.
            PropertyInfo key = ReflectHelper.getFirstDbKeyField<T>();
            return Fetch("select * from " + _TableName + " where " + key.Name + "=" + id);
        }

        public override T Fetch(Guid guid)
        {
            // Matches the guid column against the Guid's string form, the same way Delete(Guid)
            // does.
            return Fetch("select * from " + _TableName + " where guid='" + guid.ToString() + "'");
        }

        public override T Fetch(String sql)
        {
            return Fetch(sql, null);
        }

        public override T Fetch(String sql, NHashtable nht)
        {
            // Uses only the first row returned; GetDataRow returns null when there are no rows,
            // and that null goes on to Fetch(DataRow).
            DataRow dr = this.GetDataRow(sql, nht);

            return Fetch(dr);
        }

        public override T Fetch(T t)
        {
            // Runs the same filtered query as FetchList(t) and keeps the first entity; with no
            // match the result is default(T).
            List<T> entityList = FetchList(t);

            if (entityList.Count > 0)
            {
                return entityList[0];
            }
            else
            {
                return default(T);
            }
        }

        public override List<T> FetchList()
        {
            // Loads every row of the manager's table with no filter.
            String sql = "select * from " + _TableName;

            return FetchList(sql, null);
        }

        public override List<T> FetchList(String sql)
        {
            return FetchList(sql, null);
        }

        public override List<T> FetchList(String sql, NHashtable ht)
        {
            List<T> list = new List<T>();

            DataTable dt = this.GetDataTable(sql, ht);

            // A null table gives an empty list rather than null.
            if (dt == null)
                return list;

            foreach (DataRow dr in dt.Rows)
            {
                T t = Fetch(dr);
                list.Add(t);
            }

            return list;
        }

        /// <summary>
        /// 根据数据行数组返回实体集合对象
        /// </summary>
        /// <param name="drs"></param>
        /// <returns></returns>
        public override List<T> FetchList(DataRow[] drs)
        {
            // Maps each given row in array order.
            List<T> list = new List<T>();

            foreach (DataRow dr in drs)
            {
                T t = Fetch(dr);
                list.Add(t);
            }

            return list;
        }

        /// <summary>
        /// 根据数据表返回实体集合对象
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<T> FetchList(DataTable dt)
        {
            // Same mapping as the public overloads; it serves FetchPageList, which already holds a
            // DataTable.
            List<T> list = new List<T>();

            if (dt == null)
                return list;

            foreach (DataRow dr in dt.Rows)
            {
                T t = Fetch(dr);
                list.Add(t);
            }

            return list;
        }
        #endregion

        #region 外部方法

        /// <summary>
        /// 根据对象及附加条件查询实体
        /// </summary>
        /// <param name="t"></param>
        /// <param name="whereClause"></param>
        /// <returns></returns>
        public override List<T> FetchList(T t, String whereClause)
        {
            String sql = "select * from " + _TableName;

            // Combines the condition built from t with the extra whereClause. With both present
            // the result is " where <built> and <whereClause>", with only whereClause it is "
            // where <whereClause>", and with neither nothing is appended.
            String where = BuildWhere(t);

            NHashtable ht = BuildParams(t);

            if (!String.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }

            // The joining keyword is chosen before whereClause is added, so an empty whereClause
            // never leaves a dangling "and".
            if (!String.IsNullOrEmpty(whereClause))
            {
                if (String.IsNullOrEmpty(where))
                {
                    where = " where ";
                }
                else
                {
                    where += " and ";
                }
            }

            where += whereClause;

            sql += where;

            return FetchList(sql, ht);
        }

        /// <summary>
        /// 实体查询
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override List<T> FetchList(T t)
        {
            String sql = "select * from " + _TableName;

            // Same filter construction as Delete(T) and FetchCount(T), so the three agree on which
            // rows t selects.
            String where = BuildWhere(t);

            NHashtable ht = BuildParams(t);

            if (!String.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }

            sql += where;

            return FetchList(sql,ht);
        }


        /// <summary>
        /// 分页查询实体获取实体
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override List<T> FetchPageList(T t, PagedQuery pagedQuery)
        {
            // InitPagedQuery fills pagedQuery from t before the paged select runs, so it must come
            // first.
            InitPagedQuery(t, pagedQuery);

            DataTable dt = GetDataTable(pagedQuery);

            // The private DataTable overload maps each row of the page into an entity.
            return FetchList(dt);
        }
        /// <summary>
        /// 根据实体及分页对象查询总数
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override int FetchCount(T t, PagedQuery pagedQuery)
        {
            // Initialised the same way as FetchPageList, so the count covers the same rows the
            // pages return.
            InitPagedQuery(t, pagedQuery);

            return GetCount(pagedQuery);
        }        
        
        /// <summary>
        /// 根据实体查询总数
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override int FetchCount(T t)
        {
            // Counts rows matching the condition built from t; an empty condition counts the whole
            // table.
            String sql = "select Count(*) from " + _TableName;

            String where = BuildWhere(t);

            NHashtable ht = BuildParams(t);

            if (!String.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }

            sql += where;

            // The scalar goes through ConvertHelper.ConvertToIntWithMinValue instead of
            // Int32.Parse as in GetCount.
            return ConvertHelper.ConvertToIntWithMinValue(this.GetDataObject(sql, ht));
        }

        #endregion
        #endregion
        #endregion
        #endregion
    }
}
