/*
 * Implements the generic data-access handler for entity type T against SQL Server. Each method
 * builds T-SQL text and hands it, with parameters made from an NHashtable by GetDbParameterArray,
 * to the private SqlDbHelper, which holds the connection string set in the constructors. The
 * schema methods read @@VERSION first, so that they can choose between the 2000 and the 2005
 * catalog query. The entity methods (Insert, Update, Delete, Fetch, FetchList, FetchCount) use
 * reflection helpers and base-class members such as CreateContentValues, BuildWhere and
 * BuildParams to map T's properties to columns and parameters. Parameterized writes, and Insert,
 * run inside _DbTransaction when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using Futil;


namespace Galritix.SqlServer
{
    /// <summary>
    /// SqlServer数据处理管理类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class Manager<T>:DBHandler<T>
    {
        /// <summary>
        /// Every query made through this Manager goes through this one helper, whose
        /// ConnectionString is set by both constructors. ExecuteSQLWithConn is the exception,
        /// because it makes its own temporary helper.
        /// </summary>
        private SqlDbHelper _SqlDbHelper = new SqlDbHelper();
        public Manager(string connectionString, DatabaseType databaseType)
            : base(databaseType)
        {
            _SqlDbHelper.ConnectionString = connectionString;
        }
        /// <summary>
        /// Same as the first constructor, but it also hands the transaction to the base class.
        /// ExecuteSQLWithResult(sql, ht) and Insert later read it back as _DbTransaction to enlist
        /// their commands.
        /// </summary>
        public Manager(string connectionString, DatabaseType databaseType, DbTransaction dbTransaction)
            : base(databaseType, dbTransaction)
        {

            _SqlDbHelper.ConnectionString = connectionString;
        }
        public override ExecuteResult CreateDB(string connectionString, string dbname)
        {

            return new ExecuteResult();
        }

        public string GetSQLVer()
        {
            // Checks the version text in the order 2000, 2005, 2008 and returns the first year it
            // finds. Any other text, including newer versions, is returned unchanged as the full
            // @@VERSION string.
            string ver = GetDataObject("select @@VERSION").ToString();
            if (ver.IndexOf("2000") >= 0)
            {
                return "2000";
            }
            else if (ver.IndexOf("2005") >= 0)
            {
                return "2005";
            }
            else if (ver.IndexOf("2008") >= 0)
            {
                return "2008";
            }
            else
            {
                return ver;
            }
        }
       
        /// <summary>
        /// 获取特定数据库的结构
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetOleDbSchemaTable()
        {
            
            // Returns one flat table that holds a row per column across all tables.
            // GetTblFieldList and GetFieldList filter its rows by the 表名 column, so the whole
            // catalog is read on every call.
            string ver = GetDataObject("select @@VERSION").ToString();
            // 只有2000版(版本号8.00)没有sys.*视图，2005及以后的版本都用2005的语句
            string sql = ver.IndexOf("- 8.00.") < 0 ? SqlServerUtil.getTableSQL_2005() : SqlServerUtil.getTableSQL_2000();
            return GetDataTable(sql);
        }
        public override List<TableClass> GetDbTableList(string dbname)
        {
            List<TableClass> tblist = new List<TableClass>();
            string ver = GetDataObject("select @@VERSION").ToString();
            // Uses the same version test as GetOleDbSchemaTable, but picks the table-list query
            // instead of the column query. Each result row becomes a TableClass built from the 表名
            // and 表说明 columns.
            string sql = ver.IndexOf("- 8.00.") < 0 ? SqlServerUtil.getDatabaseSQL_2005() : SqlServerUtil.getDatabaseSQL_2000();
            foreach (DataRow dr in GetDataTable(sql).Rows)
            {
                TableClass tc = new TableClass();
                tc.TableName = dr["表名"].ToString();
                tc.TableCNName = dr["表说明"].ToString();
                tblist.Add(tc);
            }
            return tblist;

        }
        /// <summary>
        /// 得到字段的定义
        /// </summary>
        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {

            // DataTable.Select filters the full schema table in memory, keeping the rows whose 表名
            // equals tblname. An unknown table name yields an empty array and therefore an empty
            // list.
            DataRow[] rows = GetOleDbSchemaTable().Select("表名='" + tblname + "'");
            List<FieldClass> flist = new List<FieldClass>();
            FieldClass fieldClass;
            foreach (DataRow row in rows)
            {
                fieldClass = new FieldClass();
                fieldClass.TableType = "SqlServer";
                // A check mark in the 标识 column marks the column as the primary key. That flag
                // then decides below whether numeric types get the nullable "?" suffix.
                if (row["标识"].ToString().Equals("√"))
                {
                    fieldClass.IsPrimaryKey = true;
                }
                fieldClass.TableCNName = row["表说明"].ToString();
                fieldClass.TableName = row["表名"].ToString();
                fieldClass.FieldCNName = row["字段说明"].ToString();
                fieldClass.FieldName = row["字段名"].ToString();
                // Convert.ToInt32 throws a FormatException when the length text is not a whole
                // number, including when it is empty. Such a failure aborts the whole list.
                fieldClass.FieldLength = Convert.ToInt32(row["长度"].ToString());
                fieldClass.Nullable = row["允许空"].ToString().Equals("√");

                fieldClass.FieldTypeName = row["类型"].ToString();
                // Lower-casing the type lets the substring tests below match every case variant.
                // The order of the tests matters, because several SQL type names contain one
                // another.
                string type = fieldClass.FieldTypeName.ToLower();
                                
                // Matches int, smallint and tinyint, and excludes bigint so that bigint reaches
                // the next branch. For example, a non-key "smallint" becomes "int?" and a key
                // "int" stays "int".
                if (type.IndexOf("int") > -1 && type.IndexOf("big") < 0)
                {
                    fieldClass.FieldTypeName = "int";
                    if (!fieldClass.IsPrimaryKey)
                    {
                        fieldClass.FieldTypeName += "?";
                    }
                    
                }
                else if (type.IndexOf("bigint") > -1)
                {
                    fieldClass.FieldTypeName = "long";
                    if (!fieldClass.IsPrimaryKey)
                    {
                        fieldClass.FieldTypeName += "?";
                    }

                    
                }
                else if (type.IndexOf("decimal") > -1)
                {
                    fieldClass.FieldTypeName = "decimal";
                    if (!fieldClass.IsPrimaryKey)
                    {
                        fieldClass.FieldTypeName += "?";
                    }
                }
                else if (type.IndexOf("numeric") > -1)
                {
                    fieldClass.FieldTypeName = "decimal";
                    if (!fieldClass.IsPrimaryKey)
                    {
                        fieldClass.FieldTypeName += "?";
                    }
                }
                else if (type.IndexOf("varchar") > -1)
                {
                    fieldClass.FieldTypeName = "string";
                    
                } else if (type.IndexOf("text") > -1)
                {
                    fieldClass.FieldTypeName = "string";

                }
                else if (type.IndexOf("char") > -1)
                {
                    fieldClass.FieldTypeName = "string";

                }
                else if (type.IndexOf("date") > -1)
                {
                    fieldClass.FieldTypeName = "DateTime";
                    fieldClass.FieldTypeName += "?";
                  
                }
                else if (type.IndexOf("image") > -1)
                {
                    fieldClass.FieldTypeName = "System.Drawing.Image";

                }
                else if (type.IndexOf("bit") > -1)
                {
                    fieldClass.FieldTypeName = "int";
                    if (!fieldClass.IsPrimaryKey)
                    {
                        fieldClass.FieldTypeName += "?";
                    }
                }
                else
                {
                    // Any type not matched above, such as float or money, is passed in lower case
                    // to TypeConvert for the C# type name.
                    fieldClass.FieldTypeName = TypeConvert.GetSqlserverCSharpType(type);
                }
                flist.Add(fieldClass);
            }
            return flist;
        }

        /// <summary>
        /// Reads the same rows as GetTblFieldList but keeps the raw SQL type name from 类型 with no
        /// mapping to C# types. It also does not set TableType differently per type.
        /// </summary>
        public List<FieldClass> GetFieldList(string tableName)
        {
           
              
            DataRow[] rows = GetOleDbSchemaTable().Select("表名='" + tableName + "'");
            List<FieldClass> flist = new List<FieldClass>();
            FieldClass fieldClass;
            foreach (DataRow row in rows)
            {
                fieldClass = new FieldClass();
                fieldClass.TableType = "SqlServer";
                fieldClass.TableCNName = row["表说明"].ToString();
                fieldClass.TableName =row["表名"].ToString();
                fieldClass.FieldCNName = row["字段说明"].ToString();
                fieldClass.FieldName = row["字段名"].ToString();

                fieldClass.FieldLength = Convert.ToInt32(row["长度"].ToString());
                fieldClass.Nullable = row["允许空"].ToString().Equals("√");
               
                fieldClass.FieldTypeName = row["类型"].ToString();
                if (row["标识"].ToString().Equals("√"))
                {
                    fieldClass.IsPrimaryKey = true;
                }
                flist.Add(fieldClass);
            }
            return flist;

        }
        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override ExecuteResult CreateTable(string tableName)
        {

            // Creates a table whose only column is an integer ID identity primary key, seeded at 1
            // and incremented by 1. Further columns are expected to be added afterwards.
            string sql = "Create TABLE " + tableName + "(";
            sql += "ID INT not null identity(1,1) primary key";
            sql += ")";
            return ExecuteSQLWithResult(sql);
        }
        public override ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            // SqlServer用sp_rename改表名
            NHashtable ht = new NHashtable();
            ht.Add("objname", oldTableName);
            ht.Add("newname", newTableName);
            // sp_rename takes the old and new names as parameters here, so the names are passed as
            // values and not spliced into the statement text.
            return ExecuteSQLWithResult("EXEC sp_rename @objname, @newname", ht);
        }
        public override ExecuteResult CreateField(FieldClass field)
        {
            string sql=string.Empty;

            return ExecuteSQLWithResult(sql);
        }
        public override ExecuteResult DeleteField(FieldClass field)
        {

            string sql = "ALTER TABLE " + field.TableName + " DROP COLUMN " + field.FieldName;
            return ExecuteSQLWithResult(sql);
        }
        public override ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            string sql=string.Empty;

            return ExecuteSQLWithResult(sql);
        }
        public override ExecuteResult CreateTable()
        {
            string sql;
            // Builds the CREATE statement from T's properties. _TableName and the property list
            // come from the base class, and the type test compares Type.ToString() text, which is
            // why nullable forms are spelled as "System.Nullable`1[...]".
            sql = "Create TABLE [" + _TableName + "](";
            string fieldList = string.Empty;
            foreach (PropertyInfo pi in GetPropertyInfoArray())
            {

                string type=string.Empty;
                switch (pi.PropertyType.ToString())
                {

                    case "System.Int64":
                    case "System.Nullable`1[System.Int64]":
                        type= "BIGINT";
                        break;
                    case "System.Int32":
                    case "System.Nullable`1[System.Int32]":
                        type = "INT";
                        break;
                    case "System.String":
                        type = "VARCHAR(200)";
                        break;
                    case "System.DateTime":
                    case "System.Nullable`1[System.DateTime]":
                        type = "DATETIME";
                        break;
                    case "System.Double":
                    case "System.Nullable`1[System.Double]":
                        type = "FLOAT";
                        break;
                    case "System.Boolean":
                    case "System.Nullable`1[System.Boolean]":
                        type = "BIT";
                        break;
                    case "System.Decimal":
                    case "System.Nullable`1[System.Decimal]":
                        type = "DECIMAL(18,4)";
                        break;
                }
                // For a key property ID of type long followed by a string Name, the loop builds
                // "Create TABLE [Tbl]([ID] BIGINT not null identity(1,1) primary key ,[Name]
                // VARCHAR(200) )". Each string property gets a fixed 200-character column.
                type = "[" + pi.Name + "] " + type + " ";
                //Insert(T)不插入主键，由数据库生成
                if (IsPrimaryKey(pi.Name))
                {
                    type += "not null identity(1,1) primary key ";
                }
                // A comma goes before every column after the first, so no leading or trailing
                // comma appears in the list.
                if (!string.IsNullOrEmpty(fieldList))
                {
                    type = "," + type;
                }
                fieldList += type;
            }
            sql += fieldList;
            sql += ")";
            return ExecuteSQLWithResult(sql);
        }
        public override ExecuteResult CreateBizFlowView(string flowCode, string bizViewName, string primary, string datasouceSQL)
        {

            string sql = string.Empty;
            NHashtable ht = new NHashtable();
            // The view name is passed as a parameter to OBJECT_ID. The rest of the view text is
            // concatenated from the arguments, so primary must name a column of the data-source
            // query.
            ht.Add("name", bizViewName);
            // SqlServer没有CREATE OR REPLACE VIEW：视图已存在时用ALTER VIEW，否则用CREATE VIEW
            string create = (GetDataObject("select OBJECT_ID(@name)", ht) == null ? "CREATE" : "ALTER") + " VIEW " + bizViewName + " AS " +
                    "select t.*,isnull(o.FlowCode,'" + flowCode + "') as FlowCode,isnull(o.BizRecordId,t." + primary + ") as BizRecordId,isnull(o.BizRecordState,1) as BizRecordState,isnull(o.BizRecordState_Text,'<span style=\"color:green\">未申报</span>') as BizRecordState_Text,isnull(o.CurrentNodeLevel,0) as CurrentNodeLevel,o.ActorId,o.ActorName from ( " + datasouceSQL +
                 ") t ";

            // flowCode is used with LIKE, so any % or _ inside it acts as a wildcard when
            // WF_Current rows are matched to the view.
            sql = create + "left join (select * from WF_Current where FlowCode like '" + flowCode + "') o on t." + primary + "=o.BizRecordGuid";
            return ExecuteSQLWithResult(sql);
        }
        public override ExecuteResult BeginTransaction()
        {
            ExecuteResult value = new ExecuteResult();
            // Opens a new connection separate from _SqlDbHelper. On success, both the open
            // connection and its transaction are returned in the ExecuteResult and are not closed
            // here, so the caller must commit or roll back and then close them.
            SqlConnection connection = new SqlConnection(_SqlDbHelper.ConnectionString);
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                value.ResultString = "打开数据库连接失败！- " + ex.ToString();
                value.Success = false;
                return value;
            }

            if (connection.State == ConnectionState.Open)
            {

                try
                {
                    value.DbTransaction = connection.BeginTransaction();
                    value.DbConnection = connection;
                }
                catch (Exception ex)
                {
                    value.ResultString = "开启事务失败！- " + ex.ToString();
                    value.Success = false;
                    return value;
                }


            }
            else
            {
                value.ResultString = "打开连接失败！";
                value.Success = false;
                return value;

            }
            return value;
        }
        public override ExecuteResult TestConnnection()
        {
            ExecuteResult value = new ExecuteResult();
            // Only proves that the connection string can open a connection. The connection is
            // closed right away, and an error puts the exception text into ResultString.
            SqlConnection connection = new SqlConnection(_SqlDbHelper.ConnectionString);
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                value.ResultString = "打开数据库连接失败！- " + ex.ToString();
                value.Success = false;
                return value;
            }

            if (connection.State == ConnectionState.Open)
            {

                connection.Close();
            }
            else
            {
                value.ResultString = "打开连接失败！";
                value.Success = false;
                return value;

            }
            return value;
        }
        public override DataRow GetDataRow(string sql, NHashtable ht)
        {
            DataTable tb = new DataTable();
            try
            {
                tb = GetDataTable(sql, ht);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns the first row of the result, or null when the query returns no rows. Callers
            // such as Fetch(sql, nht) pass that null on to Fetch(DataRow).
            if (tb.Rows.Count > 0)
            {

                return tb.Rows[0];
            }
            else
            {
                return null;
            }
        }
        public override DataRow GetDataRow(string sql)
        {
            DataTable tb = new DataTable();
            try
            {
                tb = GetDataTable(sql, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (tb.Rows.Count > 0)
            {

                return tb.Rows[0];
            }
            else
            {
                return null;
            }
        }
        public override DataTable GetDataTable(string sql)
        {
            DataSet ds = new DataSet();

            try
            {
                // The helper fills ds, and the first result table is returned, so only the first
                // SELECT of a multi-statement batch is seen.
                _SqlDbHelper.ExecuteSQL(sql, ref ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ds.Tables[0];

        }
        public override DataTable GetDataTable(string sql, NHashtable ht)
        {
            DataSet ds = new DataSet();
            // GetDbParameterArray returns null for a null or empty table, so the helper receives
            // no parameters at all in that case.
            SqlParameter[] sps = GetDbParameterArray(ht);
            try
            {
                 _SqlDbHelper.GetDataSet(sql, sps, ref ds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ds.Tables[0];

        }

        public override DataTable GetDataTableWithStoreProc(string storeProcName)
        {
            // Delegates with a null table, so the procedure is called with no parameters.
            return GetDataTableWithStoreProc(storeProcName, null);

        }
        public override DataTable GetDataTableWithStoreProc(string storeProcName, NHashtable ht)
        {

            DataSet ds = new DataSet();
            SqlParameter[] sps = GetDbParameterArray(ht);
            try
            {
                ds =  _SqlDbHelper.RunProcedureGetDataSet(storeProcName, sps);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ds.Tables[0];
        }
        /// <summary>
        /// 执行Sql，格式：Insert into Student Values(@id,@name,@age)
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override ExecuteResult ExecuteSQLWithResult(string sql)
        {
            ExecuteResult er = new ExecuteResult();
            er.Success = true;
            er.Sql = sql;
            try
            {
                // Runs through the helper without _DbTransaction, even when this Manager was built
                // with a transaction. Only the overload that takes parameters enlists in it.
                _SqlDbHelper.ExecuteSQL(sql);
            }
            catch (Exception ex)
            {
                er.Success = false;
                er.ResultString = ex.ToString();
            }
            return er;
        }
        public override ExecuteResult ExecuteSQLWithConn(string conn,string sql)
        {
            ExecuteResult er = new ExecuteResult();
            er.Success = true;
            er.Sql = sql;
            try
            {
                // Uses a throwaway helper for the given connection string, which leaves this
                // Manager's own connection string and transaction unchanged.
                new SqlDbHelper { ConnectionString = conn }.ExecuteSQL(sql);
            }
            catch (Exception ex)
            {
                er.Success = false;
                er.ResultString = ex.ToString();
            }
            return er;
        }
        public override Futil.ExecuteResult ExecuteSQLWithResult(string sql, NHashtable ht)
        {
            ExecuteResult er = new ExecuteResult();
            er.Success = true;
            er.Sql = sql;
            try
            {
                SqlParameter[] sps = GetDbParameterArray(ht);
                // With no transaction the helper runs the statement on its own. Otherwise the
                // result also carries the transaction and its connection, so the caller can keep
                // using them for later commands.
                if (this._DbTransaction == null)
                {
                    _SqlDbHelper.ExecuteSQL(sql, sps);
                }
                else
                {
                    er.DbTransaction = _DbTransaction;
                    er.DbConnection = this._DbTransaction.Connection;
                    _SqlDbHelper.ExcuteTransactionSQL(sql, sps, _DbTransaction);
                }

            }
            catch (Exception ex)
            {
                er.Success = false;
                er.ResultString = ex.ToString();
            }
            return er;

        }

        public override ExecuteResult ExcuteTransactionSQL(string sql,NHashtable ht)
        {
             ExecuteResult er = new ExecuteResult();
            er.Success = true;
            er.Sql = sql;
            try
            {
                SqlParameter[] sps = GetDbParameterArray(ht);
                // Only a positive return from the helper is stored as ID. In the default unchecked
                // context, the cast to int would wrap any value above 2,147,483,647.
                long objValue = _SqlDbHelper.ExcuteTransactionSQL(sql,sps);
                if (objValue > 0)
                {
                    er.ID = (int)objValue;
                }
            }
            catch (Exception ex)
            {
                er.Success = false;
                er.ResultString = ex.ToString();
            }
            return er;
        }
        public override object GetDataObject(string sql)
        {

            try
            {
                // Passes an empty table, which GetDbParameterArray turns into a null parameter
                // array.
                return GetDataObject(sql, new NHashtable());
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        public override object GetDataObject(string sql, NHashtable ht)
        {
            SqlParameter[] sps = GetDbParameterArray(ht);
            try
            {
                return _SqlDbHelper.GetSingle(sql, sps);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        public override DataTable GetDataTable(PagedQuery pagedQuery)
        {
            // Pages with TOP and NOT IN. For PageIndex 3, PageSize 10, IdField ID and no filter or
            // sort, the text becomes "select top 10 * from [T] where ID not in (select top 20 ID
            // from [T] order by ID asc) order by ID asc".
            string sql = "select top " + pagedQuery.PageSize + " * from " + "[" + pagedQuery.TableName + "]";
            string wheresql = string.Empty;
            string orderbysql = "order by " + (string.IsNullOrEmpty(pagedQuery.SortClause) ? pagedQuery.IdField + " asc" : pagedQuery.SortClause);

            if (pagedQuery.PageIndex > 1)
            {
                // The subquery skips the first (PageIndex-1)*PageSize ids under the same filter
                // and order as the outer query. Both queries use the same TMPParamList parameters,
                // so the parameter names appear twice in the text.
                wheresql = pagedQuery.IdField + " not in (select top " + ((pagedQuery.PageIndex - 1) * pagedQuery.PageSize)
                    + " " + pagedQuery.IdField + " from [" + pagedQuery.TableName + "]";
                wheresql += string.IsNullOrEmpty(pagedQuery.TMPWhereClause) ? "" : " where " + pagedQuery.TMPWhereClause;
                wheresql += " " + orderbysql + ")";
            }

            // The caller's filter is added to the outer query too, joined to the NOT IN clause
            // with "and", so both pages and skipped rows are measured against the same filter.
            if (!string.IsNullOrEmpty(pagedQuery.TMPWhereClause))
            {
                if (!string.IsNullOrEmpty(wheresql))
                {
                    wheresql = wheresql + " and ";
                }
                wheresql += pagedQuery.TMPWhereClause;
            }
            if (!string.IsNullOrEmpty(wheresql))
            {
                wheresql = " where " + wheresql;
            }
            sql += wheresql + " " + orderbysql;

            DataTable dt = new DataTable();
            try
            {
                dt = GetDataTable(sql, pagedQuery.TMPParamList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        public override int GetCount(PagedQuery pagedQuery)
        {
            string sql = "select Count(*) from " + "[" + pagedQuery.TableName + "]";
            sql += string.IsNullOrEmpty(pagedQuery.TMPWhereClause) ? string.Empty : " where " + pagedQuery.TMPWhereClause;
            try
            {
                // int.Parse reads the scalar COUNT(*) text. The same TMPWhereClause and parameters
                // as GetDataTable(PagedQuery) keep the total consistent with the pages.
                return int.Parse(GetDataObject(sql,pagedQuery.TMPParamList).ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override ExecuteResult Insert(string tablename, NHashtable ht)
        {
            string sql="insert into [" + tablename+ "](";
            
                string sret=string.Empty;
                int i = 0;
                // Both loops walk ht.Keys, so the i-th bracketed column lines up with the i-th
                // @parameter. For keys Name and Age this gives "insert into [T]([Name],[Age])
                // values(@Name,@Age)".
                foreach (string key in ht.Keys)
                {
                    sql += "["+key+"]";
                    if (i < ht.Count - 1)
                        sql += ",";
                    i++;
                }
                 sql += ")";

                 sql += " values(";
                 // sret repeats the column part but inlines each value through
                 // TypeConvert.GetRealVal. It is only stored in er.Sql as a readable record of the
                 // statement; the parameterized sql is the one executed.
                 sret = sql;
                 i = 0;
                string realVal = string.Empty;
                foreach (string key in ht.Keys)
                {
                    sql += "@" + key;
                    realVal  = TypeConvert.GetRealVal(ht[key]);
                    sret += realVal;
                    if (i < ht.Count - 1)
                    {
                        sql += ",";
                        sret += ",";
                    }

                    i++;
                }
                sql += ")";
                sret += ")";

                 ExecuteResult er = new ExecuteResult();
                try
                {
                    er.Success = true;
                    er.IsAdd = true;
                    er.Sql =sret;
                    er.DbTransaction = _DbTransaction;
                    er.DbConnection = _DbTransaction == null ? null : _DbTransaction.Connection;
                    // 插入和SCOPE_IDENTITY()在同一条命令中执行，取到的是本次插入的标识值，不会是其他会话插入的
                    object currVal = _SqlDbHelper.GetSingle(sql + ";SELECT SCOPE_IDENTITY()", GetDbParameterArray(ht), _DbTransaction);
                    // ID holds the value of SCOPE_IDENTITY() converted by ConvertToIntWithOutNull,
                    // so it is meaningful only for tables that have an identity column.
                    er.ID = Futil.ConvertHelper.ConvertToIntWithOutNull(currVal);
                  
                }
                catch (Exception ex)
                {
                    er.Success = false;
                    er.ResultString = ex.ToString();

                }


                return er;

        }
        public override ExecuteResult Insert(T t)
        {
            NHashtable ht = CreateContentValues(t);
            // Only when T has exactly one key property marked for IsUseWithDescription is that key
            // dropped from the values, so that the identity column is filled by the database.
            // Composite keys are inserted as given.
            if (ReflectHelper.getDbKeyFields<T>().Count == 1)
            {
                PropertyInfo pi = ReflectHelper.getFirstDbKeyField<T>();
                if (pi != null)
                {
                    if (ReflectHelper.IsUseWithDescription(pi))
                    {
                        ht.Remove(pi.Name);
                    }
                }
            }
            return Insert(_TableName, ht);
        }
        public ExecuteResult Update(string tableName, NHashtable ht, List<PropertyInfo> keyList, string where, string realWhere)
        {
            string sql = "update [" + tableName + "] set ";
            string retsql = sql;


            string setstr = "";
            string retsetstr = "";
          
            foreach (string key in ht.Keys)
            {
                // Columns named in keyList are left out of SET. Their values may still be in ht,
                // where they serve as parameters for the WHERE clause.
                if (keyList.Count(p => p.Name == key) > 0)
                    continue;
                string setstr1 = "[" + key+"]" + "=@" + key;
                string retsetstr1 = "[" + key + "]" + "=" + TypeConvert.GetRealVal(ht[key]);

                // The parameterized and the readable SET lists are built side by side, each with a
                // comma before every entry after the first.
                if (!string.IsNullOrEmpty(setstr))
                {
                    setstr1 = "," + setstr1;
                }
                if (!string.IsNullOrEmpty(retsetstr))
                {
                    retsetstr1 = "," + retsetstr1;
                }
                setstr += setstr1;
                retsetstr += retsetstr1;
            }
            sql += setstr;
            retsql += retsetstr;
            sql += " " + where;
            // With no readable where supplied, the parameterized statement is recorded in er.Sql
            // instead, so that the stored text is never cut short.
            if (string.IsNullOrEmpty(realWhere))
                retsql = sql;
            else
                retsql += " " + realWhere;
            ExecuteResult er = new ExecuteResult();
            try
            {

                // ExecuteSQLWithResult catches its own errors and reports them in er, and it
                // enlists in _DbTransaction when one is set. IsAdd and Sql are overwritten
                // afterwards.
                er = ExecuteSQLWithResult(sql, ht);
                er.IsAdd = false;
                er.Sql = retsql;
            }
            catch (Exception ex)
            {
                er.Success = false;
                er.ResultString = ex.ToString();

            }


            return er;
        }
        public override ExecuteResult Update(string tableName, NHashtable ht, string where)
        {
            // An empty key list means that every entry in ht goes into SET. The caller's where
            // text is appended as given.
            return Update(tableName, ht, new List<PropertyInfo>(), where, string.Empty);
        }
        public override ExecuteResult Update(T t)
        {
            NHashtable ht = CreateContentValues(t);
            List<PropertyInfo> keyList = ReflectHelper.getDbKeyFields<T>();
            if (keyList.Count == 0)
            {
                // Without a key the update could not be limited to one row, so it returns a
                // failure result before any SQL runs.
                return new ExecuteResult() { ResultString = "未找到主键！", Success = false };
            }
            foreach (PropertyInfo pi in keyList)
            {
                // Removing the keys first means the Add below never meets an existing entry. The
                // key values then go back in purely as WHERE parameters, while Update skips them
                // in SET through keyList.
                ht.Remove(pi.Name);
            }

            string where = "";
            string retwhere = "";

            //where部分的参数
            foreach (PropertyInfo pi in keyList)
            {
                ht.Add(pi.Name, pi.GetValue(t, null));
                // For a single key ID this yields "ID=@ID". Several keys are joined with " and ".
                string where2 = pi.Name+"=@" + pi.Name;
                 
                if (!string.IsNullOrEmpty(where))
                {
                    where2 = " and " + where2;
                }
                where += where2;
            }

            foreach (PropertyInfo pi in keyList)
            {
              
                // Builds the same condition with literal values, only for the readable statement
                // stored in er.Sql.
                string retwhere2 = pi.Name+"=" + TypeConvert.GetRealVal(pi.GetValue(t, null));
                if (!string.IsNullOrEmpty(retwhere))
                {
                    retwhere2 = " and " + retwhere2;
                }
                retwhere += retwhere2;
            }
            return Update(_TableName, ht, keyList, "Where " + where, "Where "+retwhere);
        }
        public override ExecuteResult Delete(long id)
        {
            // Always filters on a column named ID, whereas Fetch(long) uses T's first key
            // property.
            string sql = "Delete from " + _TableName + " Where ID = " + id;
            return ExecuteSQLWithResult(sql, null);
        }
        public override ExecuteResult Delete(Guid guid)
        {
            string sql = "Delete from " + _TableName + " Where guid = '" + guid + "'";
            return ExecuteSQLWithResult(sql,null);
        }
        public override ExecuteResult Delete(T t)
        {
            string sql = "Delete from " + _TableName;
            // The filter comes from the template's values through BuildWhere and BuildParams. If
            // BuildWhere returns an empty string, no WHERE is added and every row of the table is
            // deleted.
            string where = BuildWhere(t);
            NHashtable ht = BuildParams(t);
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            sql += where;
            return ExecuteSQLWithResult(sql, ht);
        }

        private SqlParameter[] GetDbParameterArray(NHashtable ht)
        {
            SqlParameter[] sps = null;
            // Returns null when ht is null or empty, and callers pass that null straight to the
            // helper as "no parameters".
            if (ht != null && ht.Count > 0)
            {
                sps = new SqlParameter[ht.Count];
                int i = 0;
                foreach (string key in ht.Keys)
                {
                    SqlDbType st = TypeConvert.ChangeToSqlserverType(ht[key]);

                    // The size is the length of the value's text, for example 5 for the number
                    // 12345 and 0 for null. Null values are sent as DBNull.Value.
                    int size = ht[key] == null ? 0 : ht[key].ToString().Length;
                    object vl = ht[key] == null ? DBNull.Value : ht[key];
                    // Image values are turned into bytes, and the size then becomes the byte count
                    // instead of the text length.
                    if (st == SqlDbType.Image && vl != DBNull.Value)
                    {
                        byte[] data = ImageHelper.ImageToBytes((System.Drawing.Image)vl);
                        size = data.Length;
                        vl = data;
                    }
                    SqlParameter sp = _SqlDbHelper.CreateInParam("@"+key, st, size, vl);
                    sps[i] = sp;
                    i++;
                }

            }
            return sps;
        }
        public override T Fetch(long id)
        {
            // Filters on the first key property of T. The id is inlined into the SQL as a number.
            PropertyInfo pi = ReflectHelper.getFirstDbKeyField<T>();
            return Fetch("select * from " + _TableName + " where " + pi.Name + "=" + id);
        }
        public override T Fetch(Guid guid)
        {
            return Fetch("select * from " + _TableName + " where guid='" + guid + "'");
        }
        public override T Fetch(string sql)
        {
            return Fetch(sql, null);
        }
        public override T Fetch(string sql, NHashtable nht)
        {
            DataRow dr = GetDataRow(sql, nht);
            return Fetch(dr);
        }

        /// <summary>
        /// 用模板进行单条数据查询
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override T Fetch(T t)
        {
            // Runs the full template query and keeps only the first row, returning default(T) when
            // nothing matches.
            List<T> tList = FetchList(t);
            if (tList.Count > 0)
            {
                return tList[0];
            }
            return default(T);
        }

        public override List<T> FetchList()
        {
            string sql = "select * from " + _TableName;
            return FetchList(sql, null);
           
        }
        public override List<T> FetchList(string sql)
        {
            return FetchList(sql, null);
        }
        public override List<T> FetchList(string sql, NHashtable ht)
        {
            List<T> tList = new List<T>();
            DataTable dt= GetDataTable(sql, ht);
            if (dt == null)
            {
                return tList;
            }
            foreach (DataRow dr in dt.Rows)
            {
                T t = Fetch(dr);
                tList.Add(t);
            }
            return tList;
        }
        public override List<T> FetchList(T t, string whereClause)
        {
            string sql = "select * from " + _TableName;
            string where = BuildWhere(t);
            NHashtable ht = BuildParams(t);
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            // Merges the template filter with the extra clause. For example, "A=@A" plus "B>1"
            // gives " where A=@A and B>1", and an empty template filter gives " where B>1".
            if (!string.IsNullOrEmpty(whereClause))
            {
                if (string.IsNullOrEmpty(where))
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
        public override List<T> FetchList(T t)
        {
            string sql = "select * from " + _TableName;
            string where = BuildWhere(t);
            NHashtable ht = BuildParams(t);
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            sql += where;
            return FetchList(sql, ht);

        }

        public override List<T> FetchList(System.Data.DataRow[] drs)
        {
            List<T> tList = new List<T>();
            foreach (DataRow dr in drs)
            {
                T t = Fetch(dr);
                tList.Add(t);
            }
            return tList;
        }
        private List<T> FetchList(DataTable dt)
        {
            List<T> tList = new List<T>();
            if (dt == null)
            {
                return tList;
            }
            foreach (DataRow dr in dt.Rows)
            {
                T t = Fetch(dr);
                tList.Add(t);
            }
            return tList;

        }

        public override List<T> FetchPageList(T t, PagedQuery pagedQuery)
        {

            // InitPagedQuery fills pagedQuery from the template t before the paged query runs.
            // FetchCount(T, PagedQuery) does the same, so pages and totals use the same filter.
            InitPagedQuery(t, pagedQuery);
            DataTable dt = GetDataTable(pagedQuery);
            return FetchList(dt);

        }
        public override int FetchCount(T t, PagedQuery pagedQuery)
        {
            InitPagedQuery(t, pagedQuery);
            return GetCount(pagedQuery);

        }
        public override int FetchCount(T t)
        {
            string sql = "select Count(*) from " + _TableName;
            string where = BuildWhere(t);
            NHashtable ht = BuildParams(t);
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            sql += where;
            // ConvertToIntWithMinValue converts the COUNT(*) scalar, using the template filter
            // built the same way as in FetchList(T).
            return Futil.ConvertHelper.ConvertToIntWithMinValue(GetDataObject(sql, ht));
        }
    }
}
