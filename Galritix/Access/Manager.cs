/*
 * Implements the DBHandler<T> operations for Access through one OleDbHelper. It builds SQL text
 * for the entity table and passes values as OleDb parameters made by GetDbParameterArray. Reads go
 * through GetDataTable or GetDataObject, and entity methods such as Fetch, FetchList and
 * FetchCount first compose a where clause from BuildWhere and BuildParams. Insert and Update turn
 * an NHashtable of column values into parameterised SQL, plus a readable copy with literal values
 * for ExecuteResult.Sql, and run it through ExecuteSQLWithResult. Paging skips earlier pages with
 * a top and not-in subquery.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using Futil;
namespace Galritix.Access
{
    /// <summary>
    /// Access 帮助类
    /// </summary>
    /// 
    internal class Manager<T> : DBHandler<T>
    {



        /// <summary>
        /// Shared by every method of this instance. Its connection string is set once, in the
        /// constructor.
        /// </summary>
        private OleDbHelper _OleDbHelper = new OleDbHelper();


        public Manager(string connectionString, DatabaseType databaseType)
            : base(databaseType)
        {
            _OleDbHelper.ConnectionString = connectionString;
        }

        /// <summary>
        /// The transaction goes to the base class. Of the methods here, only the parameterised
        /// ExecuteSQLWithResult hands _DbTransaction to OleDbHelper, so Insert, Update and Delete
        /// run in it while reads do not.
        /// </summary>
        public Manager(string connectionString, DatabaseType databaseType, System.Data.Common.DbTransaction dbTransaction)
            : base(databaseType, dbTransaction)
        {
            _OleDbHelper.ConnectionString = connectionString;
        }




        /// <summary>
        /// The fourth restriction filters TABLE_TYPE to TABLE, so views and system tables are left
        /// out.
        /// </summary>
        public override List<TableClass> GetDbTableList(string dbname)
        {
            List<TableClass> rList = new List<TableClass>();
            foreach (DataRow dr in _OleDbHelper.MyConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }).Rows)
            {
                TableClass tableinfo = new TableClass();
                tableinfo.TableName = dr["table_name"].ToString();
                tableinfo.TableCNName = dr["DESCRIPTION"].ToString();
                rList.Add(tableinfo);
            }
            return rList;
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            // Column rows are sorted by ORDINAL_POSITION, so fields come back in table order.
            DataRow[] dataRows = this.GetOleDbSchemaTable(tblname).Select("TABLE_NAME='" + tblname + "'", "ORDINAL_POSITION");
            // The restrictions are catalog, schema and table name, giving the primary-key rows of
            // this one table. They are checked per column below.
            DataTable dtPrimaryKey = _OleDbHelper.MyConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[]
			{
				null, 
				null, 
				tblname
			});
            List<FieldClass> rList = new List<FieldClass>();
            foreach (DataRow dataRow in dataRows)
            {
                FieldClass fieldInfo = new FieldClass();
                fieldInfo.TableType = "Access";
                // The table name also fills the table description.
                fieldInfo.TableCNName = dataRow["TABLE_NAME"].ToString();
                fieldInfo.TableName = dataRow["TABLE_NAME"].ToString();
                fieldInfo.FieldCNName = dataRow["DESCRIPTION"].ToString();
                fieldInfo.FieldName = dataRow["COLUMN_NAME"].ToString();
                // DATA_TYPE is the OLE DB type number. It is passed to
                // TypeConvert.GetAccessCSharpType for the C# type name.
                fieldInfo.FieldType = Convert.ToInt32(dataRow["DATA_TYPE"].ToString());
                fieldInfo.FieldTypeName = TypeConvert.GetAccessCSharpType(fieldInfo.FieldType);
                // Columns without a character length, such as numbers, hold DBNull, whose string
                // form is empty, so the length is 0.
                fieldInfo.FieldLength = (dataRow["CHARACTER_MAXIMUM_LENGTH"].ToString() == "") ? 0 : Convert.ToInt32(dataRow["CHARACTER_MAXIMUM_LENGTH"].ToString());
                // IS_NULLABLE is a boolean, so its string form is True or False.
                fieldInfo.Nullable = dataRow["IS_NULLABLE"].ToString().Equals("True");
                // A column is a key when any primary-key row names it, so every column of a
                // composite key is marked.
                fieldInfo.IsPrimaryKey = dtPrimaryKey.Select("COLUMN_NAME='" + fieldInfo.FieldName + "'").Length != 0;
                rList.Add(fieldInfo);
            }
            return rList;
        }

        /// <summary>
        /// The restrictions are catalog, schema, table and column, so a null column returns every
        /// column of the table.
        /// </summary>
        public DataTable GetOleDbSchemaTable(string tableName)
        {
            return _OleDbHelper.MyConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[]
			{
				null, 
				null, 
				tableName, 
				null
			});
        }


        #region GetDataTable，GetDbObject
        public override ExecuteResult TestConnnection()
        {
            return null;
        }


        #region GetDataTable

        /// <summary>
        /// 返回DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override DataTable GetDataTable(string sql)
        {
            DataSet ds = new DataSet();
            try
            {
                _OleDbHelper.ExecuteSQL(sql, ref ds); ;
            }
            catch (Exception e)
            {
                throw e;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 返回DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override DataTable GetDataTable(string sql, NHashtable ht)
        {
            DataSet ds = new DataSet();
            // A null or empty ht gives a null parameter array, and the query runs without
            // parameters.
            OleDbParameter[] sqlParam = GetDbParameterArray(ht);
            try
            {
                _OleDbHelper.ExecuteSQL(sql, sqlParam, ref ds);
            }
            catch (Exception e)
            {
                throw e;
            }
            return ds.Tables[0];
        }




        #endregion
        #region ExecuteSQL


        /// <summary>
        /// Failures come back in the result instead of being thrown. ResultString holds the full
        /// exception text.
        /// </summary>
        public override ExecuteResult ExecuteSQLWithResult(string sql)
        {
            ExecuteResult result = new ExecuteResult();
            result.Success = true;
            result.Sql = sql;
            try
            {
                _OleDbHelper.ExecuteSQL(sql);
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ResultString = e.ToString();
            }

            return result;
        }


        /// <summary>
        /// Runs on a separate OleDbHelper for the given connection string, apart from this
        /// instance's connection and transaction.
        /// </summary>
        public override ExecuteResult ExecuteSQLWithConn(string conn, string sql)
        {
            ExecuteResult result = new ExecuteResult();
            result.Success = true;
            result.Sql = sql;
            try
            {
                new OleDbHelper { ConnectionString = conn }.ExecuteSQL(sql);
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ResultString = e.ToString();
            }

            return result;
        }


        public override ExecuteResult ExecuteSQLWithResult(string sql, NHashtable ht)
        {
            ExecuteResult result = new ExecuteResult();
            result.Success = true;
            result.Sql = sql;
            try
            {
                // Parameters are built inside the try, so a value that fails to convert also comes
                // back as a failed result.
                OleDbParameter[] sqlParam = GetDbParameterArray(ht);
                //传入事务时在事务的连接中执行
                result.ID = _OleDbHelper.ExecuteSQL(sql, sqlParam, _DbTransaction);
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ResultString = e.ToString();
            }

            return result;
        }

        #endregion

        #region GetDbObject

        public override Object GetDataObject(string sql)
        {
            try
            {
                // Passes a null ht, which gives no parameters.
                return GetDataObject(sql, null);
            }
            catch( Exception e )
            {
                throw e;
            }
        }


        public override object GetDataObject(string sql, NHashtable ht)
        {
            OleDbParameter[] sqlParam = GetDbParameterArray(ht);
            OleDbDataReader dr = null;
            try
            {
                _OleDbHelper.ExecuteSQL(sql, sqlParam, out dr);
                // Only the first column of the first row is returned. An empty result falls
                // through to the final return after finally closes the reader.
                if (dr.Read())
                {
                    object obj = dr[0];
                    dr.Close();
                    return obj;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            // A query with no rows yields the boxed int 0, not null.
            return 0;
        }
        #endregion

        #endregion


        #region 分页
        public override DataTable GetDataTable(PagedQuery pagedQuery)
        {
            // The outer query takes one page of rows. For example, PageSize 10 gives select top 10
            // * from [T].
            string sql = "select top " + pagedQuery.PageSize + " * from [" + pagedQuery.TableName + "]";

            string sqlWhere = String.Empty;
            // Without SortClause the order falls back to a column named ID, whatever IdField is.
            string strorder = "order by " + (String.IsNullOrEmpty(pagedQuery.SortClause) ? "ID asc" : pagedQuery.SortClause);

            if (pagedQuery.PageIndex > 1)
            {
                // For page 3 of size 10 this excludes the first 20 IdField values under the same
                // filter and order: IdField not in (select top 20 IdField from [T] where filter
                // order by ...).
                sqlWhere = pagedQuery.IdField + " not in (select top " + (pagedQuery.PageIndex - 1) * pagedQuery.PageSize + " " + pagedQuery.IdField + " from [" + pagedQuery.TableName + "]";
                sqlWhere += String.IsNullOrEmpty(pagedQuery.TMPWhereClause) ? "" : " where " + pagedQuery.TMPWhereClause;
                sqlWhere = sqlWhere + " " + strorder + ")";
            }

            // The filter is applied again on the outer query, joined to the not-in test with and.
            if (!String.IsNullOrEmpty(pagedQuery.TMPWhereClause))
            {
                if (!String.IsNullOrEmpty(sqlWhere))
                {
                    sqlWhere += " and ";
                }
                sqlWhere += pagedQuery.TMPWhereClause;
            }

            if (!String.IsNullOrEmpty(sqlWhere))
            {
                sqlWhere = " where " + sqlWhere;
            }

            sql += sqlWhere + " " + strorder;

            OleDbParameter[] sqlParam = GetDbParameterArray(pagedQuery.TMPParamList);
            // On page 1 the filter appears once, so the parameters are used once. The second call
            // builds fresh parameter objects instead of reusing the first array.
            if (pagedQuery.PageIndex > 1 && sqlParam != null)
            {
                // OleDb按位置绑定参数：where条件在子查询和外层查询中各出现一次，参数也按顺序再给一遍
                sqlParam = sqlParam.Concat(GetDbParameterArray(pagedQuery.TMPParamList)).ToArray();
            }
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            try
            {
                _OleDbHelper.ExecuteSQL(sql, sqlParam, ref ds);
                dt = ds.Tables[0];
            }
            catch (Exception e)
            {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Counts rows under the same TMPWhereClause and TMPParamList as the page query, without
        /// top or order.
        /// </summary>
        public override int GetCount(PagedQuery pagedQuery)
        {
            string sql = "select Count(*) from [" + pagedQuery.TableName + "]" + (String.IsNullOrEmpty(pagedQuery.TMPWhereClause) ? String.Empty : " where " + pagedQuery.TMPWhereClause);
            try
            {
                // Count(*) always returns one row, so the count is read back by parsing the string
                // form of the single value.
                return int.Parse(GetDataObject(sql, pagedQuery.TMPParamList).ToString());
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion


        #region 增

        /// <summary>
        /// 传SQL插入
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public override ExecuteResult Insert(string tableName, NHashtable ht)
        {
            // Builds two statements over the same key order: sql with @key placeholders to
            // execute, and resultSql with literal values from TypeConvert.GetRealVal to record.
            // For example, keys NAME and AGE give insert into [T]([NAME],[AGE])
            // values(@NAME,@AGE).
            string sql = "insert into [" + tableName + "](";
            // 返回记录SQL
            string resultSql = string.Empty;

            int count = 0;
            foreach (string key in ht.Keys)
            {
                sql = sql + "[" + key + "]";
                // A comma follows every key except the last.
                if (count < ht.Count - 1)
                {
                    sql += ",";
                }
                count++;
            }

            sql += ")";

            sql += " values(";
            // resultSql branches off here, so it shares the column list but gets literal values.
            resultSql = sql;
            count = 0;
            string realValue = string.Empty;
            // Placeholders follow the same ht key order that GetDbParameterArray uses, which keeps
            // the values in step under positional binding.
            foreach (string key in ht.Keys)
            {
                sql = sql + "@" + key;
                realValue = TypeConvert.GetRealVal(ht[key]);
                resultSql += realValue;

                if (count < ht.Count - 1)
                {
                    sql += ",";
                    resultSql += ",";
                }
                count++;
            }

            sql += ")";
            resultSql += ")";

            ExecuteResult result = new ExecuteResult();
            result.Success = true;
            result.Sql = resultSql;
            try
            {
                // ExecuteSQLWithResult returns a new ExecuteResult that replaces the one prepared
                // above, so IsAdd and Sql are set again afterwards.
                result = this.ExecuteSQLWithResult(sql, ht);
                result.IsAdd = true;
                result.Sql = resultSql;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ResultString = e.ToString();
            }
            return result;
        }

        public override ExecuteResult Insert(T t)
        {
            // The values come from CreateContentValues. The key property is then dropped so the
            // database numbers it.
            NHashtable ht = CreateContentValues(t);

            PropertyInfo firstKeyPropertyInfo = ReflectHelper.getFirstDbKeyField<T>();
            // IsUseWithDescription is true for any DbKey property, so a found key is always
            // removed.
            if (firstKeyPropertyInfo != null && ReflectHelper.IsUseWithDescription(firstKeyPropertyInfo))
            {
                ht.Remove(firstKeyPropertyInfo.Name);
            }
            return this.Insert(_TableName, ht);
        }

        #endregion

        #region 改

        /// <summary>
        /// 按主键更新
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override ExecuteResult Update(T t)
        {
            // The entity's values come from CreateContentValues. The key is then moved so it is
            // the last entry.
            NHashtable ht = CreateContentValues(t);
            object ID = null;
            PropertyInfo firstKeyPropertyInfo = ReflectHelper.getFirstDbKeyField<T>();
            if (firstKeyPropertyInfo != null)
            {
                ht.Remove(firstKeyPropertyInfo.Name);
                ID = firstKeyPropertyInfo.GetValue(t, null);
            }
            else
            {
                // Without a DbKey property nothing runs and a failed result is returned.
                return new ExecuteResult() { ResultString = "未找到主键！", Success = false };
            }
            // Removing and re-adding puts the key last, so its parameter comes after every set
            // value and matches @key at the end of the where text. For example, NAME, ID, PWD
            // becomes NAME, PWD, ID.
            ht.Add(firstKeyPropertyInfo.Name, ID);
            // The second where text holds the literal key value and is used only for the recorded
            // Sql.
            ExecuteResult rs = this.Update(_TableName, ht, "Where " + firstKeyPropertyInfo.Name + " = @" + firstKeyPropertyInfo.Name, "Where " + firstKeyPropertyInfo.Name + " = " + TypeConvert.GetRealVal(ID));
            // rs.ID is set to the entity's key, with null giving 0, replacing whatever
            // ExecuteSQLWithResult stored.
            rs.ID = ConvertHelper.ConvertToIntWithOutNull(ID);

            return rs;
        }

        public override ExecuteResult Update(string tableName, NHashtable ht, string where)
        {
            // With no literal where, the recorded Sql is the parameterised statement.
            return Update(tableName, ht, where, string.Empty);
        }

        public ExecuteResult Update(string tableName, NHashtable ht, string where, string realWhere)
        {
            string sql = "update [" + tableName + "] set ";
            // 返回记录SQL
            string resultSql = sql;

            int count = 0;
            // Only the leading setCount keys become set clauses. Later keys, such as the key moved
            // last by Update(T), supply only where parameters.
            int setCount = CountSetFields(ht, where);
            foreach (string key in ht.Keys)
            {
                // where语句添加，此处特殊，应当一定保证where条件内字段在表汇中存在
                if (count == setCount)
                {
                    break;
                }

                // For example, setCount 2 with keys NAME, PWD and ID yields set
                // [NAME]=@NAME,[PWD]=@PWD.
                sql = sql + "[" + key + "]=@" + key;
                resultSql = resultSql + key + "=" + TypeConvert.GetRealVal(ht[key]);

                if (count < setCount - 1)
                {
                    sql += ",";
                    resultSql += ",";
                }
                count++;
            }

            sql = sql + " " + where;

            if (string.IsNullOrEmpty(realWhere))
            {
                resultSql = sql;
            }
            else
            {
                resultSql = resultSql + " " + realWhere;
            }

            ExecuteResult result = new ExecuteResult();
            result.Success = true;
            result.Sql = resultSql;

            try
            {
                // Every entry of ht, including those past setCount, is passed as a parameter in
                // key order.
                result = this.ExecuteSQLWithResult(sql, ht);
                result.IsAdd = false;
                result.Sql = resultSql;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ResultString = e.ToString();
            }
            return result;
        }
        #endregion

        #region 删

        /// <summary>
        /// 按主键删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override ExecuteResult Delete(long id)
        {
            // The key column name comes from _KeyProper, and id is written into the text as a
            // number, so no parameters are passed.
            string sql = "Delete from " + _TableName + " Where " + _KeyProper.Name + " = " + id;
            return this.ExecuteSQLWithResult(sql, null);
        }

        public override ExecuteResult Delete(Guid guid)
        {
            // Matches a column named guid, with the value written as a quoted string.
            string sql = "Delete from " + _TableName + " Where guid = '" + guid + "'";
            return this.ExecuteSQLWithResult(sql, null);
        }

        public override ExecuteResult Delete(T t)
        {
            string sql = "Delete from " + _TableName;
            // The filter and its parameters both come from the entity. If BuildWhere returns
            // empty, the statement has no where and removes every row.
            string where = BuildWhere(t);
            NHashtable paramHt = BuildParams(t);
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            sql += where;
            return ExecuteSQLWithResult(sql, paramHt);
        }

        #endregion


        #region GetParameterArray
        /// <summary>
        /// Converts ht to OleDb parameters in key order. A null or empty ht gives null, not an
        /// empty array.
        /// </summary>
        private OleDbParameter[] GetDbParameterArray(NHashtable ht)
        {
            OleDbParameter[] sqlParam = null;
            if (ht != null && ht.Count > 0)
            {
                sqlParam = new OleDbParameter[ht.Count];
                int i = 0;
                foreach (string key in ht.Keys)
                {
                    OleDbType dbtype = TypeConvert.ChangeToAccessType(ht[key]);

                    // The size is the length of the value's string form, so 12345 gives 5. A null
                    // value gets size 0 and is sent as DBNull.Value.
                    int size = ht[key] == null ? 0 : ht[key].ToString().Length;
                    object getvalue = ht[key] == null ? DBNull.Value : ht[key];
                    OleDbParameter temp = _OleDbHelper.CreateInParam("@" + key, dbtype, size, getvalue);
                    sqlParam[i] = temp;
                    i++;
                }
            }
            return sqlParam;
        }
        #endregion

        #region 查


        public override T Fetch(long id)
        {
            // The id is written into the text, and the key column name comes from _KeyProper.
            return Fetch("select * from " + _TableName + " where " + _KeyProper.Name + "=" + id);
        }
        public override T Fetch(Guid guid)
        {
            return Fetch("select * from " + _TableName + " where guid='" + guid.ToString() + "'");
        }
        public override T Fetch(String sql)
        {
            return Fetch(sql, null);
        }
        public override T Fetch(String sql, NHashtable nht)
        {
            // The row returned by GetDataRow is turned into a T by Fetch(DataRow).
            DataRow dr = GetDataRow(sql, nht);
            return Fetch(dr);
        }

        public override T Fetch(T t)
        {
            // Runs the entity's full filter query and keeps the first row, or default(T) when none
            // match.
            List<T> rList = FetchList(t);
            if (rList.Count > 0)
            {
                return rList[0];
            }
            return default(T);
        }

        public override List<T> FetchList()
        {
            string sql = "select * from " + _TableName;
            return this.FetchList(sql, null);
        }

        public override List<T> FetchList(String sql)
        {
            return FetchList(sql, null);
        }

        public override List<T> FetchList(String sql, NHashtable ht)
        {
            List<T> rList = new List<T>();
            DataTable dt = GetDataTable(sql, ht);
            // A null table gives an empty list rather than null.
            if (dt == null)
            {
                return rList;
            }
            foreach (DataRow dr in dt.Rows)
            {
                T rInfo = Fetch(dr);
                rList.Add(rInfo);
            }
            return rList;
        }

        /// <summary>
        /// whereClause is appended as raw text after the entity filter and joined with and. When
        /// both are empty the sql has no where.
        /// </summary>
        public override List<T> FetchList(T t, string whereClause)
        {
            string sql = "select * from " + _TableName;
            string where = BuildWhere(t);
            NHashtable paramHt = BuildParams(t);
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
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
            return FetchList(sql, paramHt);
        }

        public override List<T> FetchList(T t)
        {
            string sql = "select * from " + _TableName;
            string where = BuildWhere(t);
            NHashtable paramHt = BuildParams(t);
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            sql += where;
            return FetchList(sql, paramHt);
        }


        /// <summary>
        /// Converts already selected rows one by one, keeping their order.
        /// </summary>
        public override List<T> FetchList(DataRow[] drs)
        {
            List<T> rList = new List<T>();
            foreach (DataRow dr in drs)
            {
                T rInfo = Fetch(dr);
                rList.Add(rInfo);
            }
            return rList;
        }

        private List<T> FetchList(DataTable dt)
        {
            List<T> rList = new List<T>();
            if (dt == null)
            {
                return rList;
            }
            foreach (DataRow dr in dt.Rows)
            {
                T rInfo = Fetch(dr);
                rList.Add(rInfo);
            }
            return rList;
        }

        public override List<T> FetchPageList(T t, PagedQuery pagedQuery)
        {
            // InitPagedQuery runs first on the same pagedQuery, before GetDataTable reads its
            // TMPWhereClause and TMPParamList.
            InitPagedQuery(t, pagedQuery);
            DataTable dt = this.GetDataTable(pagedQuery);
            return this.FetchList(dt);
        }

        public override int FetchCount(T t, PagedQuery pagedQuery)
        {
            // Prepared the same way as FetchPageList, so the count matches the rows being paged.
            InitPagedQuery(t, pagedQuery);
            return this.GetCount(pagedQuery);
        }
        public override int FetchCount(T t)
        {
            string sql = "select Count(*) from " + _TableName;
            string where = BuildWhere(t);
            NHashtable paramHt = BuildParams(t);
            if (!string.IsNullOrEmpty(where))
            {
                where = " where " + where;
            }
            sql += where;

            // Unlike GetCount, a null or DBNull result here gives int.MinValue rather than 0.
            return ConvertHelper.ConvertToIntWithMinValue(GetDataObject(sql, paramHt));
        }
        #endregion


    }
}
