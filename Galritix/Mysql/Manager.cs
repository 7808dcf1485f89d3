/*
 * Implements the MySQL side of the generic DBHandler<T> data layer. It builds SQL text for schema
 * work (databases, tables, columns, a workflow view) and for CRUD on the table behind T, and runs
 * it through one MysqlHelper whose connection string is set in the constructor. Table and column
 * metadata come from information_schema. Entity mapping relies on base-class helpers such as
 * CreateContentValues, BuildWhere, BuildParams and Fetch(DataRow), and on the key field
 * ReflectHelper finds on T. Values travel as NHashtable pairs that GetDbParameterArray turns into
 * @-prefixed MySqlParameters. Most write methods report failure inside an ExecuteResult, while
 * read methods let exceptions reach the caller.
 */
using System; 
using System.Collections.Generic;
using System.Data;
using Futil;
using System.Reflection;
using MySql.Data.MySqlClient;

namespace Galritix.Mysql
{
    /// <summary>
    /// T is the entity whose properties map to columns of _TableName. The base class receives the
    /// database type and any transaction.
    /// </summary>
    internal class Manager<T> : Galritix.DBHandler<T>
    {
        /// <summary>
        /// Every method here that runs SQL goes through this helper, except CreateDB and
        /// ExecuteSQLWithConn, which use their own connection strings.
        /// </summary>
        MysqlHelper _MysqlHelper = new MysqlHelper();
        public Manager(string connectionString,DatabaseType databaseType)
            : base(databaseType) 
        {
            _MysqlHelper.ConnectionString = connectionString;
        }
        /// <summary>
        /// The base keeps the transaction as _DbTransaction. It is cast to MySqlTransaction only in
        /// the hashtable overload of ExecuteSQLWithResult, so it must come from a MySqlConnection.
        /// </summary>
        public Manager(string connectionString, DatabaseType databaseType, System.Data.Common.DbTransaction dbTransaction)
            : base(databaseType, dbTransaction)
        {
            _MysqlHelper.ConnectionString = connectionString;
        }
        #region 库操作
        /// <summary>
        /// 建立MYSQL数据库
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="dbname">数据库名称</param>
        /// <returns>执行结果</returns>
        public override Futil.ExecuteResult CreateDB(string connectionString, string dbname)
        {
            Futil.ExecuteResult result = new Futil.ExecuteResult();
            // Uses the connectionString argument, not the manager's. Open runs before the try, so
            // a failure to connect throws instead of being reported in the result.
            MySqlConnection cnn = new MySqlConnection(connectionString);
            MySqlCommand cmd = new MySqlCommand("CREATE DATABASE "+dbname+";",cnn);
            cnn.Open();
            try
            {
                cmd.ExecuteNonQuery();
                cnn.Close();
                result.Success = true;
            }
            catch (Exception ex)
            {
                cnn.Close();
                result.Success = false;
                result.ResultString = "建立数据库失败!" + ex.ToString();
            }
            return result;
        }
        #endregion

        #region 表操作
        public override List<TableClass> GetDbTableList(string dbname)
        {
            List<TableClass> returnTableList = new List<TableClass>(); 
            // Rows come from information_schema, so only schemas the connecting account can see
            // are listed. A null dbname is bound as an empty string.
            string sql = "select table_name,table_comment from information_schema.tables where table_schema=@dbname";//获取指定数据库的所有表和表注释 
            Futil.NHashtable ht = new Futil.NHashtable();
            ht.Add("dbname", dbname ?? string.Empty);
            foreach (System.Data.DataRow dr in GetDataTable(sql, ht).Rows)
            {
                TableClass tablehelper = new Futil.TableClass();
                tablehelper.TableName = dr["table_name"].ToString();
                tablehelper.TableCNName = dr["table_comment"].ToString();
                returnTableList.Add(tablehelper);
            }
            return returnTableList;
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            List<Futil.FieldClass> returnfieldlist = new List<Futil.FieldClass>();
            string sql = "select COLUMN_NAME,IS_NULLABLE,COLUMN_TYPE,COLUMN_KEY,COLUMN_COMMENT from information_schema.COLUMNS where table_name = @tblname and table_schema = @dbname";//获取指定数据库指定表的所有列
            Futil.NHashtable ht = new Futil.NHashtable();
            ht.Add("tblname", tblname ?? string.Empty);
            ht.Add("dbname", dbname ?? string.Empty);
            foreach (DataRow dr in this.GetDataTable(sql, ht).Rows)
            {
                Futil.FieldClass fieldhelper = new Futil.FieldClass();
                fieldhelper.FieldName = dr["COLUMN_NAME"].ToString();
                fieldhelper.FieldCNName = dr["COLUMN_COMMENT"].ToString();
                // Any IS_NULLABLE text containing YES, in any case, counts as nullable.
                fieldhelper.Nullable = dr["IS_NULLABLE"].ToString().ToUpper().IndexOf("YES") > -1 ? true : false;//是否允许空
                // The type text is lowercased and tested in order. int(11) and tinyint(1) give
                // int?, bigint(20) skips the first test and gives long?, decimal(18,4) gives
                // double?, varchar and any text type give string, and date or datetime give
                // DateTime (with ? only when nullable). Types matching none, such as float or
                // char(10), leave FieldTypeName as FieldClass sets it.
                string sqltype = dr["COLUMN_TYPE"].ToString().ToLower();
                if (sqltype.IndexOf("int") > -1 && sqltype.IndexOf("big") <= -1)
                {
                    fieldhelper.FieldTypeName = "int";
                    fieldhelper.FieldTypeName += "?";
                }
                else if (sqltype.IndexOf("bigint") > -1)
                {
                    fieldhelper.FieldTypeName = "long";
                    fieldhelper.FieldTypeName += "?";
                }
                else if (sqltype.IndexOf("decimal") > -1)
                {
                    fieldhelper.FieldTypeName = "double";
                    fieldhelper.FieldTypeName += "?";
                }
                else if (sqltype.IndexOf("varchar") > -1)
                {
                    fieldhelper.FieldTypeName = "string";
                }
                else if (sqltype.IndexOf("text") > -1)
                {
                    fieldhelper.FieldTypeName = "string";
                }
                else if (sqltype.IndexOf("date") > -1)
                {
                    fieldhelper.FieldTypeName = "DateTime";
                    if (fieldhelper.Nullable)
                    {
                        fieldhelper.FieldTypeName += "?";
                    }
                }
                // Primary-key columns get non-nullable long whatever their type, overriding the
                // mapping above. For example, an int(11) key reports long.
                fieldhelper.IsPrimaryKey = dr["COLUMN_KEY"].ToString().ToUpper().IndexOf("PRI") > -1 ? true : false;//是否主键
                if (fieldhelper.IsPrimaryKey)
                {
                    fieldhelper.FieldTypeName = "long";
                }
                returnfieldlist.Add(fieldhelper);
            }
            return returnfieldlist;
        }

        /// <summary>
        /// 建立业务表
        /// </summary>
        /// <param name="tableName">数据表名称</param>
        /// <returns>执行结果</returns>
        public override Futil.ExecuteResult CreateTable(string tableName)
        {
            //提取出来业务表通用的字段放在Create Table的sql语句里,而不要另外再去添加这些字段
            string sql = "Create TABLE " + tableName + "(";
            // AddTime and EditTime are DATE columns, so no time of day is stored. ID is an INT
            // auto-increment key.
            sql += "ID INT not null auto_increment primary key,";
            sql += "AddUser_Id bigint(20) DEFAULT NULL,";
            sql += "AddUser_Name varchar(200) DEFAULT NULL,";
            sql += "AddTime date DEFAULT NULL,";
            sql += "EditUser_Id bigint(20) DEFAULT NULL,";
            sql += "EditUser_Name varchar(200) DEFAULT NULL,";
            sql += "EditTime date DEFAULT NULL,";
            sql += "Guid varchar(200) DEFAULT NULL,";
            sql += "AffixGuid varchar(200) DEFAULT NULL"; 
            sql += ")";
            return this.ExecuteSQLWithResult(sql);
        }
        /// <summary>
        /// 建立表
        /// </summary>
        /// <returns></returns>
        public override Futil.ExecuteResult CreateTable()
        {
            // Column names are the property names, taken in the order GetPropertyInfoArray returns
            // them.
            string sql = "Create TABLE " + this._TableName + "(";
            string allSQL = String.Empty;
            PropertyInfo[] propertyinfoarray = this.GetPropertyInfoArray();
            foreach (PropertyInfo propertyinfo in propertyinfoarray)
            {
                string fieldtypestr = string.Empty;
                //所有的数据类型不但要去掉System. ，而且类型要与数据库类型一致而不能用C#数据类型
                string propertyType = propertyinfo.PropertyType.ToString();
                // Matching uses Type.ToString(), which renders a nullable int as
                // System.Nullable`1[System.Int32]. A property of an unlisted type, such as Guid,
                // leaves fieldtypestr empty, so its column is written with no type.
                switch (propertyType)
                {
                    case "System.Int64":
                        fieldtypestr = " BIGINT";
                        break;
                    case "System.Int32":
                        fieldtypestr = " INT";
                        break;
                    case "System.String":
                        fieldtypestr = " VARCHAR(200)";
                        break;
                    case "System.DateTime":
                        fieldtypestr = " DATETIME";
                        break;
                    case "System.Double":
                        fieldtypestr = " DOUBLE";
                        break;
                    //添加对可空类型的支持
                    case "System.Nullable`1[System.Int32]":
                        fieldtypestr = " INT";
                        break;
                    case "System.Nullable`1[System.Int64]":
                        fieldtypestr = " BIGINT";
                        break;
                    case "System.Nullable`1[System.DateTime]":
                        fieldtypestr = " DATETIME";
                        break;
                    case "System.Nullable`1[System.Double]":
                        fieldtypestr = " DOUBLE";
                        break;
                    case "System.Boolean":
                    case "System.Nullable`1[System.Boolean]":
                        fieldtypestr = " TINYINT(1)";
                        break;
                    case "System.Decimal":
                    case "System.Nullable`1[System.Decimal]":
                        fieldtypestr = " DECIMAL(18,4)";
                        break;
                }
                string addsql = propertyinfo.Name + fieldtypestr;
                // MySQL allows auto_increment only on a key column of integer type, so the
                // property IsPrimaryKey picks should be Int32 or Int64.
                if (IsPrimaryKey(propertyinfo.Name))
                {
                    addsql += " not null auto_increment primary key";
                }
                // A comma goes before every column except the first. Properties ID (long, key) and
                // Name (string) give "Create TABLE X(ID BIGINT not null auto_increment primary
                // key,Name VARCHAR(200))".
                if (!string.IsNullOrEmpty(allSQL))
                {
                    addsql = "," + addsql;
                }
                allSQL += addsql;
            }
            sql += allSQL;
            sql += ")";
            return this.ExecuteSQLWithResult(sql);
        }

        /// <summary>
        /// 修改表名
        /// </summary>
        /// <param name="oldTableName"></param>
        /// <param name="newTableName"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            string sql = "ALTER  TABLE " + oldTableName + " RENAME TO " + newTableName;
            return this.ExecuteSQLWithResult(sql);
        }
        #endregion

        #region 字段操作
        /// <summary>
        /// Codes 1 and 2 map to INT, 3 to VARCHAR(200) and 4 to DATE. Any other code also gives
        /// VARCHAR(200). Each result begins with a space.
        /// </summary>
        public string GetFieldTypeName(int fieldTypeCode)
        {
            switch (fieldTypeCode)
            {
                case 1:
                    return " INT";
                case 2:
                    return " INT";
                case 3:
                    return " VARCHAR(200)";
                case 4:
                    return " DATE";
            }
            return " VARCHAR(200)";
        }
        public override Futil.ExecuteResult CreateField(FieldClass field)
        {
            // The type text begins with a space, so the statement contains a double space, which
            // MySQL accepts.
            string strSql="ALTER TABLE "+ field.TableName +" ADD "+ field.FieldName +" "+GetFieldTypeName(field.FieldType);
            return ExecuteSQLWithResult(strSql);
        }
        public override Futil.ExecuteResult DeleteField(FieldClass field)
        {
            string strSql = "ALTER TABLE " + field.TableName + " DROP COLUMN " + field.FieldName + "";
            return ExecuteSQLWithResult(strSql);
        }
        public override Futil.ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            // MySQL's CHANGE renames and retypes in one step from the full new definition.
            // Attributes not restated here, such as NOT NULL, a default or a comment, are dropped.
            // The table name comes from oldField.
            string strSql = "ALTER TABLE " + oldField.TableName + " CHANGE " + oldField.FieldName + " " + newField.FieldName + " " + GetFieldTypeName(newField.FieldType);
            return ExecuteSQLWithResult(strSql);
        }
        #endregion
        public override Futil.ExecuteResult CreateBizFlowView(string flowCode, string bizViewName, string primary, string datasouceSQL)
        { 
            Futil.ExecuteResult result = new Futil.ExecuteResult();
            string sql = string.Empty; 
            // EscapeString escapes quotes and backslashes so the code can sit inside the quoted
            // literals below. It is also used with LIKE, where % and _ still act as wildcards.
            string flowCodeLiteral = MySqlHelper.EscapeString(flowCode ?? string.Empty);
            // Every row of datasouceSQL is kept (t.*) and given workflow columns from the
            // WF_Current row whose BizRecordGuid equals t.<primary>. With no match, the view falls
            // back to: FlowCode = flowCode, BizRecordGuid = t.<primary>, BizRecordId = t.ID, state
            // 1 with a fixed HTML label, node level 0, and null actor. datasouceSQL must therefore
            // expose an ID column and the primary column. A record matching several WF_Current
            // rows appears once per match.
            sql = "CREATE OR REPLACE VIEW " + bizViewName + " AS select t.*,"
            + "IF(o.FlowCode IS NULL,'" + flowCodeLiteral + "',o.FlowCode) as FlowCode,"
            + "IF(o.BizRecordGuid IS NULL,t." + primary + ",o.BizRecordGuid) as BizRecordGuid,"
            + "IF(o.BizRecordId IS NULL,t.ID,o.BizRecordId) as BizRecordId,"
            + "IF(o.BizRecordState IS NULL,1,o.BizRecordState) as BizRecordState,"
            + "IF(o.BizRecordState_Text IS NULL,'<span style=\"color:green\">未申报</span>',o.BizRecordState_Text) as BizRecordState_Text,"
            + "IF(o.CurrentNodeLevel IS NULL,0,o.CurrentNodeLevel) as CurrentNodeLevel,"
            + "o.ActorId,o.ActorName" 
            + " from ( "+datasouceSQL+") t ";
            sql += "left join (select * from WF_Current where FlowCode like '" + flowCodeLiteral + "') o on t." + primary + "=o.BizRecordGuid";
            return this.ExecuteSQLWithResult(sql);
        }
        #region 统一数据库操作
        /// <summary>
        /// 测试连接
        /// </summary>
        /// <returns></returns>
        public override Futil.ExecuteResult TestConnnection()
        {
            return null;
        }
        /// <summary>
        /// 返回一个DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override System.Data.DataTable GetDataTable(string sql)
        {
            // Only the first table of the DataSet is returned. If the helper returns a DataSet
            // with no tables, Tables[0] throws.
            DataSet ds = new DataSet();
            try
            {
                ds = _MysqlHelper.GetDataSet(System.Data.CommandType.Text, sql, null);
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 带参数的返回一个DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override DataTable GetDataTable(string sql, Futil.NHashtable ht)
        {
            DataSet ds = new DataSet();
            // A null or empty hashtable yields a null array, so the query runs without parameters.
            MySqlParameter[] para = this.GetDbParameterArray(ht);
            try
            {
                ds = _MysqlHelper.GetDataSet(System.Data.CommandType.Text, sql, para);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 执行存储过程返回一个DataTable
        /// </summary>
        /// <param name="storeProcName"></param>
        /// <returns></returns>
        public override DataTable GetDataTableWithStoreProc(string storeProcName)
        {
            return GetDataTableWithStoreProc(storeProcName, null);
        }

        /// <summary>
        /// 带参数执行存储过程返回一个DataTable
        /// </summary>
        /// <param name="storeProcName"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override DataTable GetDataTableWithStoreProc(string storeProcName, Futil.NHashtable ht)
        {
            DataSet ds = new DataSet();
            MySqlParameter[] para = this.GetDbParameterArray(ht);
            try
            {
                // storeProcName is sent as the procedure name, and each hashtable key becomes a
                // parameter named @key.
                ds = _MysqlHelper.GetDataSet(System.Data.CommandType.StoredProcedure, storeProcName, para);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 执行SQL,返回执行结果
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult ExecuteSQLWithResult(string sql)
        {
            // Success starts true and turns false only if the helper throws, with the exception
            // text stored in ResultString. This overload never uses _DbTransaction.
            Futil.ExecuteResult result = new Futil.ExecuteResult();
            result.Success = true;
            result.Sql = sql;
            try
            { 
                _MysqlHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, null);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 执行SQL,返回执行结果
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult ExecuteSQLWithConn(string conn, string sql)
        {
            Futil.ExecuteResult result = new Futil.ExecuteResult();
            result.Success = true;
            result.Sql = sql;
            try
            {
                // A throwaway helper targets the given connection string, leaving _MysqlHelper
                // unchanged.
                new MysqlHelper { ConnectionString = conn }.ExecuteNonQuery(System.Data.CommandType.Text, sql, null);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 带参数的执行SQL语句，返回ID
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult ExecuteSQLWithResult(string sql, Futil.NHashtable ht)
        {
            Futil.ExecuteResult result = new Futil.ExecuteResult();
            result.Success = true;
            result.Sql = sql;
            try
            { 
                MySqlParameter[] para = GetDbParameterArray(ht);
                //传入事务时在事务的连接中执行
                long lid = _DbTransaction == null ? _MysqlHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, para) : _MysqlHelper.ExecuteNonQuery((MySqlTransaction)_DbTransaction, System.Data.CommandType.Text, sql, para);
                // Only a positive helper result is copied into ID. Zero or negative leaves ID as
                // ExecuteResult sets it.
                if (lid > 0)
                {
                    result.ID = (int)lid;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }
            return result;
        }

        

        /// <summary>
        /// 支持事务的SQL执行（带参数）
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult ExcuteTransactionSQL(string sql, Futil.NHashtable ht)
        {
            Futil.ExecuteResult result = new Futil.ExecuteResult();
            result.Success = true;
            result.Sql = sql;
            try
            { 
                MySqlParameter[] sqlparams = this.GetDbParameterArray(ht); 
                // Like the overload above, only a positive return value is stored as ID.
                // _DbTransaction is not passed on.
                long lresult = _MysqlHelper.ExcuteTransactionSQL(sql, sqlparams); 
                if (lresult > 0)
                {
                    result.ID = (int)lresult;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 返回第一条记录第一列
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override object GetDataObject(string sql)
        {
            object o = null;
            try
            {
                // Delegates with no parameters, so the helper gets a null parameter array.
                o = GetDataObject(sql, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return o;
        }

        /// <summary>
        /// 带参数的返回第一条记录第一列
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override object GetDataObject(string sql, Futil.NHashtable ht)
        {
            MySqlParameter[] para = this.GetDbParameterArray(ht);
            try
            {
                // The first column of the first row is returned as the helper produces it, with no
                // conversion.
                return _MysqlHelper.ExecuteScalar(CommandType.Text, sql, para);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 通用方法
        /// <summary>
        /// 一次性数据集查询
        /// PagedQuery中包含TMPWhere和TMPParamList
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public override System.Data.DataTable GetDataTable(PagedQuery pagedQuery)
        {
            string tableName = this._TableName;
            // A non-empty TableName on the query replaces the manager's own table, so a view or
            // another table can be paged.
            if (!string.IsNullOrEmpty(pagedQuery.TableName))
            {
                tableName = pagedQuery.TableName;
            }
            string ispagestr = string.Empty;
            string whereStr = string.Empty;
            string sortStr = string.Empty;

            // TMPWhereClause is used as-is after where. It may refer to the alias t, and every
            // @name in it must have an entry in TMPParamList.
            if (!string.IsNullOrEmpty(pagedQuery.TMPWhereClause))
            {
                whereStr = " where " + pagedQuery.TMPWhereClause;
            }
            if (!string.IsNullOrEmpty(pagedQuery.SortClause))
            {
                sortStr = pagedQuery.SortClause;
            }
            else
            {
                // With no SortClause, rows are ordered by IdField so paging has a stable order.
                sortStr = pagedQuery.IdField;
            }
            // PageIndex is 1-based, and the offset is PageSize*(PageIndex-1). PageSize 20 and
            // PageIndex 3 give "limit 40,20", and PageIndex 1 gives offset 0.
            ispagestr = string.Format("select * from " + tableName + " t " + whereStr + " order by " + sortStr + " limit {0},{1}", pagedQuery.PageSize * (pagedQuery.PageIndex - 1), pagedQuery.PageSize);
            DataTable dt = new DataTable();
            try
            {
                dt = GetDataTable(ispagestr, pagedQuery.TMPParamList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// 统计所有记录数
        /// PagedQuery中包含TMPWhere和TMPParamList
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public override int GetCount(PagedQuery pagedQuery)
        {
            string tableName = this._TableName;
            if (!string.IsNullOrEmpty(pagedQuery.TableName))
            {
                tableName = pagedQuery.TableName;
            }
            // Uses the same table choice and where text as GetDataTable(PagedQuery), so the count
            // matches the rows being paged.
            string cntpagestr = "select Count(1) from " + tableName + " t " + (string.IsNullOrEmpty(pagedQuery.TMPWhereClause) ? string.Empty : " where " + pagedQuery.TMPWhereClause);
            try
            {
                // The scalar is parsed through its string form into an int.
                return int.Parse(GetDataObject(cntpagestr, pagedQuery.TMPParamList).ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 插入指定的键值对
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult Insert(string tableName, Futil.NHashtable ht)
        {
            string sql = "insert into " + tableName + "(";

            string allsql = string.Empty;

            int ix = 0;
            // Both key loops walk ht.Keys in the same order, so column names and @placeholders
            // line up. Keys Name and Age give "insert into T(Name,Age) values(@Name,@Age)".
            foreach (string fieldName in ht.Keys)
            {
                sql += fieldName;
                if (ix < ht.Count - 1)
                {
                    sql += ",";
                }
                ix++;

            }
            sql += ")";
            sql += " values(";
            allsql = sql;
            ix = 0;
            string val = string.Empty;
            foreach (string fieldName in ht.Keys)
            {
                sql += "@" + fieldName;
                // allsql mirrors sql but holds literal values from TypeConvert.GetRealVal. It is
                // only reported in result.Sql and is never executed.
                val = TypeConvert.GetRealVal(ht[fieldName]);
                allsql += val;
                if (ix < ht.Count - 1)
                {
                    sql += ",";
                    allsql += ",";
                }
                ix++;
            }
            sql += ")";
            allsql += ")";
            Futil.ExecuteResult result = new Futil.ExecuteResult();
            try
            {
                result.Success = true;
                // The assignment replaces the object created above, so Success and ID come from
                // ExecuteSQLWithResult. Only IsAdd and Sql are set afterwards.
                result = ExecuteSQLWithResult(sql, ht);
                result.IsAdd = true;
                result.Sql = allsql;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 根据业务单元对象插入数据，必须要有主键和ID字段
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult Insert(T t)
        {
            Futil.NHashtable nht = this.CreateContentValues(t);
            PropertyInfo dbKey = Futil.ReflectHelper.getFirstDbKeyField<T>();
            if (dbKey != null)
            {
                //只要是添加操作，无论是否是已存在的记录，都不需要添加主键
                if (Futil.ReflectHelper.IsUseWithDescription(dbKey))
                {
                    nht.Remove(dbKey.Name);
                }
            }
            return this.Insert(this._TableName, nht);
        }
        /// <summary>
        /// 根据键值对更新指定值
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="ht"></param>
        /// <param name="where"></param>带参数的where句
        /// <param name="realWhere"></param>真实执行的where句
        /// <returns></returns>
        public Futil.ExecuteResult Update(string tableName, Futil.NHashtable ht, string where, string realWhere)
        {
            string updateSql = "update " + tableName + " set ";
            string updateRealSql = updateSql;
            int ix = 0;
            // Only the first setCount keys, in enumeration order, become SET columns. Later keys
            // are treated as parameters of the where text, yet every key is still bound. With keys
            // Name, Age, ID and a where of "Where ID = @ID", setCount 2 would give "update T set
            // Name=@Name,Age=@Age Where ID = @ID".
            int setCount = CountSetFields(ht, where);
            foreach (string fieldName in ht.Keys)
            {
                //去掉主键列的值
                if (ix == setCount)
                {
                    break;
                }
                else
                {
                    updateSql = updateSql + fieldName + "=@" + fieldName;
                    updateRealSql = updateRealSql + fieldName + "=" + TypeConvert.GetRealVal(ht[fieldName]);
                    // A comma is placed after every SET column except the last counted one.
                    if (ix < setCount - 1)
                    {
                        updateSql += ",";
                        updateRealSql += ",";
                    }
                }
                ix++;
            }
            updateSql = updateSql + " " + where;
            // With no realWhere, the reported text is the parameterized statement, so result.Sql
            // shows @names instead of values.
            if (string.IsNullOrEmpty(realWhere))
            {
                updateRealSql = updateSql;
            }
            else
            {
                updateRealSql = updateRealSql + " " + realWhere;
            }
            Futil.ExecuteResult result = new Futil.ExecuteResult();
            try
            {
                result = this.ExecuteSQLWithResult(updateSql, ht);
                result.IsAdd = false;
                result.Sql = updateRealSql;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ResultString = ex.ToString();
            }

            return result;
        }
        /// <summary>
        /// 根据键值对更新指定值
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="ht"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult Update(string tableName, Futil.NHashtable ht, string where)
        {
            return Update(tableName, ht, where, string.Empty);
        }
        /// <summary>
        /// 根据业务单元对象更新数据集
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult Update(T t)
        {
            Futil.NHashtable nht = this.CreateContentValues(t);
            object primaryKeyValue = null;
            PropertyInfo dbKey = Futil.ReflectHelper.getFirstDbKeyField<T>();
            //如果不存在主键则验证操作出错
            if (dbKey != null)
            {
                //赋完值在去掉主键
                nht.Remove(dbKey.Name);
                primaryKeyValue = dbKey.GetValue(t, null);//值不能是空

            }
            else
            {
                // Without a key field, nothing is executed and a failed result is returned.
                return new Futil.ExecuteResult() { ResultString = "未找到主键！", Success = false };
            }
            nht.Add(dbKey.Name, primaryKeyValue);
            Futil.ExecuteResult result = this.Update(this._TableName, nht, "Where " + dbKey.Name + " = @" + dbKey.Name + string.Empty, "Where " + dbKey.Name + " = " + TypeConvert.GetRealVal(primaryKeyValue) + string.Empty);
            // ID is overwritten with the entity's own key value, whatever the helper returned.
            result.ID = Futil.ConvertHelper.ConvertToIntWithOutNull(primaryKeyValue);
            return result;
        }

        /// <summary>
        /// 根据业务表的key值来进行操作对象的删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult Delete(long id)
        {
            // Matches on a column literally named ID, while Fetch(long) uses the key field's name.
            string sql = "Delete from " + _TableName + " Where ID = " + id;
            return this.ExecuteSQLWithResult(sql, null);
        }
        /// <summary>
        /// 根据业务表的key值来进行操作对象的删除
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult Delete(Guid guid)
        {
            // The Guid is written in its default hyphenated form inside quotes and compared with
            // the guid column.
            string sql = "Delete from " + _TableName + " Where guid = '" + guid + "'";
            return this.ExecuteSQLWithResult(sql, null);
        }

        /// <summary>
        /// 根据用户操作对象，设置好条件字段与条件值后进行删除操作
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override Futil.ExecuteResult Delete(T t)
        {
            string sql = "Delete from " + _TableName;
            string where = BuildWhere(t);
            NHashtable ht = BuildParams(t);
            // If BuildWhere returns nothing, no where is added and every row of the table is
            // deleted.
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            sql += where;
            return this.ExecuteSQLWithResult(sql, ht);
        }
        /// <summary>
        /// 将NHashtable中的键值对转换为MySqlParameter数组
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        private MySqlParameter[] GetDbParameterArray(NHashtable ht)
        {
            MySqlParameter[] sqlparams = null;
            if (ht != null && ht.Count > 0)
            {
                // One parameter per key, in ht.Keys order. Each is named @key and typed by
                // TypeConvert.GetMysqlDbType from the raw value before null becomes DBNull.Value.
                sqlparams = new MySqlParameter[ht.Count];
                int ix = 0;
                foreach (string key in ht.Keys)
                {
                    MySqlDbType sqltype = TypeConvert.GetMysqlDbType(ht[key]);
                    object val = ht[key] == null ? DBNull.Value : ht[key];
                    MySqlParameter sqlparam = new MySqlParameter("@" + key, sqltype);
                    sqlparam.Value = val;
                    sqlparams[ix] = sqlparam;
                    ix++;
                }
            }
            return sqlparams;
        }
        #endregion     
        #region 具体的每个项目不能在DBHelper中重载的方法
        /// <summary>
        /// 主键与外键必须都是Long类型的
        /// 修改数据库列表内容的两种方式(1:datarow/2:对象)
        /// 查询指定值---常见查询方式
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override T Fetch(long id)
        {
            // T must declare a key field, because its Name is read without a check. The id is
            // written into the SQL as a number.
            PropertyInfo dbKey = Futil.ReflectHelper.getFirstDbKeyField<T>();
            string sql = "select * from " + _TableName + " where " + dbKey.Name + "=" + id;
            return Fetch(sql);
        }

        /// <summary>
        /// 根据业务表的key值来进行操作对象的查询
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public override T Fetch(Guid guid)
        {
            // The Guid is formatted in its default hyphenated form and compared with the guid
            // column.
            string sql = "select * from " + _TableName + " where guid='" + guid.ToString() + "'";
            return Fetch(sql);
        }

        /// <summary>
        /// 根据SQL查询数据库
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override T Fetch(string sql)
        {
            return Fetch(sql, null);
        }
        /// <summary>
        /// 带参数执行查询SQL语句并返回第一条记录对应的对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="nht"></param>
        /// <returns></returns>
        public override T Fetch(string sql, Futil.NHashtable nht)
        {
            // GetDataRow and Fetch(DataRow) come from the base class and turn the query result
            // into one entity.
            DataRow dr = GetDataRow(sql, nht);
            return Fetch(dr);
        }
        /// <summary>
        /// 返回单个对象
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override T Fetch(T t)
        {
            // Every match is loaded and only the first is kept. With no match, default(T) is
            // returned, which is null for a class.
            List<T> datalist = this.FetchList(t);
            if (datalist.Count > 0)
            {
                return datalist[0];
            }
            else
            {
                return default(T);
            }
        }
        /// <summary>
        /// 查询指定表的所有数据---常见查询方式
        /// </summary>
        /// <returns></returns>
        public override List<T> FetchList()
        {
            string sql = "select * from " + _TableName;
            return FetchList(sql, null);
        }

        /// <summary>
        /// 根据SQL语句查询数据库并返回符合要求的对象列表
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override List<T> FetchList(string sql)
        {
            return FetchList(sql, null);
        }

        /// <summary>
        /// 根据带参数的SQL语句查询数据库并返回符合要求的对象列表
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override List<T> FetchList(string sql, Futil.NHashtable ht)
        {
            List<T> modelList = new List<T>();
            DataTable dt = GetDataTable(sql, ht);
            // A null table yields an empty list, not null.
            if (dt == null)
            {
                return modelList;
            }
            foreach (DataRow dr in dt.Rows)
            {
                T model = this.Fetch(dr);
                modelList.Add(model);
            }
            return modelList;
        }

        /// <summary>
        /// 根据用户条件设置条件对象列表，如果存在条件对象不为空，则使用其不为空的属性作为条件，并使用and进行连接，如果不存在条件对象则参数中的sql直接作为条件，带自定义where条件
        /// </summary>
        /// <returns></returns>
        public override List<T> FetchList(T t, string whereClause)
        {
            string sql = "select * from " + _TableName;
            string where = BuildWhere(t);
            NHashtable ht = BuildParams(t);
            // Conditions built from t come first, and whereClause is joined with and. "Name=@Name"
            // plus "Age>3" gives " where Name=@Name and Age>3", and an empty whereClause adds
            // nothing.
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            //如果这时候没有条件，则直接作为where条件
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
            // ht holds only the parameters from t, so whereClause must carry its values literally.
            sql += where;
            return this.FetchList(sql, ht);
        }

        /// <summary>
        /// 根据用户条件设置条件对象列表，如果存在条件对象不为空，则使用其不为空的属性作为条件，并使用and进行连接
        /// </summary>
        /// <returns></returns>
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
        /// <summary>
        /// 批量记录加载
        /// </summary>
        /// <param name="drs"></param>
        /// <returns></returns>
        public override List<T> FetchList(DataRow[] drs)
        {
            List<T> modelList = new List<T>();
            // Each row goes through Fetch(DataRow), so the list order follows the array order.
            foreach (DataRow dr in drs)
            {
                T model = this.Fetch(dr);
                modelList.Add(model);
            }
            return modelList;
        }

        /// <summary>
        /// 根据DataTable批量记录加载
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<T> FetchList(DataTable dt)
        {
            // Used by FetchPageList. A null table gives an empty list.
            List<T> modelList = new List<T>();
            if (dt == null)
            {
                return modelList;
            }
            foreach (DataRow dr in dt.Rows)
            {
                T model = this.Fetch(dr);
                modelList.Add(model);
            }
            return modelList;
        }
        /// <summary>
        /// 根据用户条件设置条件对象列表,PagedQuery中包含TMPWhere和TMPParamList
        /// </summary>
        /// <param name="t"></param>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public override List<T> FetchPageList(T t, PagedQuery pagedQuery)
        {
            // InitPagedQuery runs first, before GetDataTable builds its SQL from pagedQuery's
            // TMPWhereClause and TMPParamList.
            InitPagedQuery(t, pagedQuery);
            System.Data.DataTable dt = this.GetDataTable(pagedQuery);
            return FetchList(dt);
        }
        /// <summary>
        /// 获取业务表指定条件的记录数
        /// </summary>
        /// <param name="t"></param>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public override int FetchCount(T t, PagedQuery pagedQuery)
        {
            // FetchPageList and FetchCount prepare pagedQuery in the same way, so page contents
            // and total describe the same filter.
            InitPagedQuery(t, pagedQuery);
            return this.GetCount(pagedQuery);
        }
        /// <summary>
        /// 获取业务表指定条件的记录数
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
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
            // Uses the same condition-building as FetchList(T), so the count matches that list's
            // length.
            return Futil.ConvertHelper.ConvertToIntWithMinValue(GetDataObject(sql, ht));
        }
        #endregion
    }
}
