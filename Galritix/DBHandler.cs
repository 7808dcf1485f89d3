/*
 * Defines the abstract data-access base for model type T. Subclasses implement querying, insert,
 * update, delete and fetch, and this base supplies shared reflection helpers. The constructors
 * derive the table name from T's class name and the key property from the first DbKey property.
 * BuildWhere and BuildParams walk T's public properties in the same order with the same filters,
 * yielding a parameterised condition and its matching parameters, which InitPagedQuery merges into
 * a PagedQuery. WriteToDb combines FetchByKey, Insert and Update into one save call, and
 * Fetch(DataRow) turns result rows back into T instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Futil;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using Galritix;

namespace Galritix
{
    /// <summary>
    /// 数据访问基类，抽象类 2012-01-18
    /// </summary>
    public abstract class DBHandler<T>
    {
        // 抽象方法定义

        //主键属性[暂时只支持单字段]
        public PropertyInfo _KeyProper;
        //协定的SQL数据库类型
        public DatabaseType _DatabaseType;
        //非协定数据库类型时，保持数据库连接字符串
        public String connectionString;
        /// <summary>
        /// 数据表名称
        /// </summary>
        public String _TableName = String.Empty;
        //已提交的连接状态
        public DbTransaction _DbTransaction;
        /// <summary>
        /// 获数据表名字列表，不包括系统表
        /// </summary>
        public abstract List<TableClass> GetDbTableList(string dbname);

        /// <summary>
        /// 获取数据表字段名和类型
        /// </summary>
        /// <param name="tablename">数据表名</param>
        /// <returns>NHashtable</returns>
        public abstract List<FieldClass> GetTblFieldList(string dbname, string tblname);

        /// <summary>
        /// 连接测试
        /// </summary>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult TestConnnection();

        /// <summary>
        /// 返回数据表，查询结果集
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>DataTable</returns>
        public abstract DataTable GetDataTable(String sql);

        /// <summary>
        /// 返回数据表，查询结果集
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="nht">NHashtable 查询参数</param>
        /// <returns>DataTable</returns>
        public abstract DataTable GetDataTable(String sql, NHashtable ht);

        /// <summary>
        /// 执行SQL语句，并返回ExecuteResult, 支持ORACLE的NUMBER(NULL)类型转换
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult ExecuteSQLWithResult(String sql);

        /// <summary>
        /// 执行SQL语句，并返回ExecuteResult, 支持ORACLE的NUMBER(NULL)类型转换
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult ExecuteSQLWithConn(String conn, String sql);

        /// <summary>
        /// 执行SQL语句，查询参数，并返回ExecuteResult, 支持ORACLE的NUMBER(NULL)类型转换
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="nht">nht参数</param>
        /// <param name="isModifyTable">执行修改表结构类型</param>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult ExecuteSQLWithResult(String sql, NHashtable ht);

        /// <summary>
        /// 查询获取第一行第一列数据
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>object</returns>
        public abstract object GetDataObject(String sql);

        /// <summary>
        /// 查询获取第一行第一列数据
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="ht">ht参数</param>
        /// <returns>object</returns>
        public abstract object GetDataObject(string sql, NHashtable ht);

        /// <summary>
        /// 获取分页查询的数据集
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public abstract DataTable GetDataTable(PagedQuery pagedQuery);

        /// <summary>
        /// 获取指定条件的数据记录总数
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public abstract int GetCount(PagedQuery pagedQuery);

        /// <summary>
        /// 把tableName的相关字段插入到数据表
        /// </summary>
        /// <param name="tableName">数据表名</param>
        /// <param name="ht">NHashTable </param>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult Insert(String tableName, NHashtable ht);

        /// <summary>
        /// 数据模型对应表的增加操作 万能插入
        /// </summary>
        /// <param name="t">Propert 支持 string int </param>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult Insert(T t);

        /// <summary>
        ///  把tableName的相关字段更新到Where表达式的表中
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <param name="ht">NHashtable 数据集</param>
        /// <param name="where">Where格式的查询字符串，主键id一般作为过滤条件 </param>
        ///  /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult Update(string tableName, NHashtable ht, string where);

        /// <summary>
        /// 数据模型对应表的更新操作  万能更新，作后的执行语句 Where id + "" = id
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public abstract ExecuteResult Update(T t);

        /// <summary>
        /// 按数据表主键编号删除数据表纪录
        /// </summary>
        /// <param name="id">数据表主键编号</param>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult Delete(long id);

        /// <summary>
        /// 按数据表主键GUID删除数据表纪录
        /// </summary>
        /// <param name="guid">数据表主键GUID</param>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult Delete(Guid guid);

        /// <summary>
        /// 数据模型对应表的删除操作
        /// </summary>
        /// <param name="t">待删除的数据实体类</param>
        /// <returns>ExecuteResult</returns>
        public abstract ExecuteResult Delete(T t);

        /// <summary>
        /// 按主键ID从数据表中获取一条记录
        /// </summary>
        /// <param name="id">主键ID, id小于0返回null</param>
        /// <returns>对应的数据模型</returns>
        public abstract T Fetch(Int64 id);

        /// <summary>
        /// 按主键GUID从数据表中获取一条记录
        /// </summary>
        /// <param name="guid">主键GUID</param>
        /// <returns>对应的数据模型 或者为空</returns>
        public abstract T Fetch(Guid guid);

        /// <summary>
        /// 按SQL语句查询数据模型
        /// </summary>
        /// <param name="sql"></param>
        /// <returns> 对应的T类型的数据模型 或者为空</returns>
        public abstract T Fetch(String sql);

        /// <summary>
        /// 按SQL语句查询数据模型
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="ht">SQL参数</param>
        /// <returns>对应的T类型的数据模型 或者为空</returns>
        public abstract T Fetch(String sql, NHashtable ht);

        /// <summary>
        /// 获取满足条件的一个对象，按vote_name属性或Create_by属性，获取数据记录
        /// </summary>
        /// <param name="t">调用者自己定义的包含查询条件的数据模型，条件字段不为null，将用于构建查询</param>
        /// <returns>对应的T类型的数据模型 或者为空</returns>
        public abstract T Fetch(T t);

        /// <summary>
        /// 获取数据表相应的数据模型
        /// </summary>
        /// <returns>数据表相应的数据模型 或者为空</returns>
        public abstract List<T> FetchList();

        /// <summary>
        /// 获取符合条件的数据模型集
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>数据表相应的数据模型 或者为空</returns>
        public abstract List<T> FetchList(String sql);

        /// <summary>
        /// 获取符合条件的数据模型集
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="ht">SQL参数</param>
        /// <returns>数据表相应的数据模型 或者为空</returns>
        public abstract List<T> FetchList(String sql, NHashtable ht);

        /// <summary>
        /// 获取符合条件的数据模型集
        /// </summary>
        /// <param name="t">非空属性作为合法条件，t为空时返回全部数据实体对象</param>
        /// <param name="whereClause">用户自己定义的查询条件,为空时忽略</param>
        /// <returns>数据表相应的数据模型 或者为空</returns>
        public abstract List<T> FetchList(T t, String whereClause);

        /// <summary>
        /// 获取符合条件的数据模型集, 获取所有数据时，t置为空即可
        /// </summary>
        /// <param name="t">非空属性作为合法条件，t为空时返回全部数据实体对象，比如 new Admin(), 设置Admin属性</param>
        /// <returns>数据表相应的数据模型 或者为空</returns>
        public abstract List<T> FetchList(T t);

        /// <summary>
        /// 从DataRow数组获取数据模型集 如 System.Data.DataRow[] drs = dataTable.Select("id=1");
        /// </summary>
        /// <param name="drs">DataRow数组</param>
        /// <returns>数据表相应的数据模型 或者为空</returns>
        public abstract List<T> FetchList(DataRow[] drs);

        /// <summary>
        /// 针对pagedQuery分页查询类的实体对象，返回对象List集合
        /// </summary>
        /// <param name="t"></param>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public abstract List<T> FetchPageList(T t, PagedQuery pagedQuery);

        /// <summary>
        /// 针对pagedQuery分页查询类的实体对象，返回记录条数
        /// </summary>
        /// <param name="t"></param>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public abstract int FetchCount(T t, PagedQuery pagedQuery);

        /// <summary>
        /// 获取符合条件的记录条数
        /// </summary>
        /// <param name="t">条件类</param>
        /// <returns></returns>
        public abstract int FetchCount(T t);

        //构造方法，函数
        #region  构造方法
        /// <summary>
        /// 数据操作行为对象
        /// </summary>
        /// <param name="t">对象</param>
        public DBHandler(DatabaseType databaseType)
        {
            Type myType = typeof(T);

            // The table name is always T's class name, so a model class has to be named exactly
            // like its table.
            _TableName = myType.Name;
            // Only the first DbKey property is kept as the key.
            _KeyProper = Futil.ReflectHelper.getFirstDbKeyField<T>();

            _DatabaseType = databaseType;
        }

        /// <summary>
        ///  数据操作对象
        /// </summary>
        /// <param name="t">对象</param>
        /// <param name="conn">连接对象</param>
        /// <param name="databaseType">数据库类型</param>
        /// <param name="dm">数据库操作对象</param>
        public DBHandler(DatabaseType databaseType, DbTransaction dbTransaction)
        {
            Type myType = typeof(T);

            _TableName = myType.Name;
            _KeyProper = Futil.ReflectHelper.getFirstDbKeyField<T>(); 
            _DatabaseType = databaseType;
            // The transaction is only stored for subclasses; nothing in this base class reads it.
            _DbTransaction = dbTransaction;
        }
        #endregion

        #region  构造方法，词典键值对，用于新增修改执行语句使用
        /// <summary>
        /// 构造方法，词典键值对，用于新增修改执行语句使用
        /// </summary>
        /// <param name="obj">数据模型的修改值，T object</param>
        /// <returns>NHashtable NameValuePair类型</returns>
        public virtual NHashtable CreateContentValues(T t)
        {
            //数据属性对值键值对
            NHashtable hash = new NHashtable();
            // Properties marked read-only are skipped; key properties are not, so the key is
            // included in the returned pairs.
            foreach (PropertyInfo p in GetPropertyInfoArray())
            {
                //如果属性是只读字段，则不用增加和更新
                if (IsOnlyReadField(p.Name)) { continue; }
                object oValue = p.GetValue(t, null);
                // The lower-cased type text also covers nullable types, e.g.
                // system.nullable`1[system.int32] contains "int".
                string propName = p.PropertyType.ToString().ToLower();
                // A null property is left out of the pairs entirely, so an insert or update built
                // from them does not set that column.
                if (oValue != null)
                {
                    //判断类型，数值类型不能为最小值
                    if (propName.IndexOf("int") > -1 && Convert.ToInt64(oValue) == int.MinValue)
                    {
                        // A numeric or date value equal to its type's minimum is replaced by null
                        // but, unlike a null property, is still added, so it is written as NULL.
                        // Int64 properties are compared with int.MinValue, not long.MinValue.
                        oValue = null;
                    }
                    if (propName.IndexOf("double") > -1 && Convert.ToDouble(oValue) == double.MinValue)
                    {
                        oValue = null;
                    }
                    if (propName.IndexOf("decimal") > -1 && Convert.ToDecimal(oValue) == decimal.MinValue)
                    {
                        oValue = null;
                    }
                    if (propName.IndexOf("datetime") > -1 && Convert.ToDateTime(oValue) == DateTime.MinValue)
                    {
                        oValue = null;
                    }

                    // Keys are the property names exactly as declared on T.
                    hash.Add(p.Name, oValue);
                }
              
            }
            return hash;
        }
        #endregion

        #region 构造where条件
        /// <summary>
        /// 构造where条件
        /// </summary>
        /// <param name="t">T object</param>
        /// <returns>string</returns>
        public string BuildWhere(T t)
        {
            // With no model there is no condition; BuildParams returns null in the same case.
            if (t == null)
            {
                return string.Empty;
            }
            // Oracle placeholders start with ':' and those of every other database type with '@'.
            string firstLetter = "@";
            if (_DatabaseType == DatabaseType.Oracle)
            {
                firstLetter = ":";
            }
            //构造where条件
            string where = string.Empty;
            //构造多个模糊条件的where，在SQL中如果括号起来
            PropertyInfo[] infoArray = this.GetPropertyInfoArray();
            string likeWhere = string.Empty;
            // Properties are visited in the same order and with the same filters as in
            // BuildParams, so each placeholder here has a parameter of the same name there.
            foreach (PropertyInfo p in infoArray)
            {
                object obj = p.GetValue(t, null);
                if (obj != null)
                {
                    // The value's runtime type picks the branch; a value that is neither a string
                    // nor of a type whose name contains Int or Decimal, such as DateTime, Double,
                    // Boolean or Guid, adds no condition.
                    string typeStr = obj.GetType().ToString();
                    //主键如果是0值并且不是字符串的主键，不应该构造为where条件
                    if (IsPrimaryKey(p.Name) && typeStr.IndexOf("System.String") == -1 && obj.ToString().Equals("0"))
                    {
                        // A non-string key whose value is 0 is treated as unset, so a freshly
                        // created model does not filter on its key.
                        continue;
                    }
                    // A string of exactly "%%" adds no condition; any other string containing %
                    // becomes a like condition and one without % an equality.
                    if (typeStr.IndexOf("System.String") > -1 && !obj.ToString().Equals("%%"))
                    {
                        string sign = obj.ToString().IndexOf("%") > -1 ? " like " : "=";
                        if (sign.Trim().Equals("like"))
                        {
                            if (!string.IsNullOrEmpty(likeWhere))
                            {
                                likeWhere += " or  ";
                            }
                            // Like conditions are joined with or and collected apart from the
                            // equalities, so together they form one alternative group.
                            likeWhere += p.Name + sign + firstLetter + p.Name;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(where))
                            {
                                where += " and ";
                            }
                            where += p.Name + sign + firstLetter + p.Name;
                        }
                    }
                    else if (typeStr.IndexOf("Int") > -1)
                    {
                        // Values of any type whose name contains Int, including Int64 and Int16,
                        // become equalities unless their text is -10000, which adds nothing.
                        if (!obj.ToString().Equals("-10000"))
                        {
                            if (!string.IsNullOrEmpty(where))
                            {
                                where += " and ";
                            }
                            where += p.Name + "=" + firstLetter + p.Name;
                        }
                    }
                    else if (typeStr.IndexOf("Decimal") > -1 )
                    {
                        // Decimal values follow the same rule as the integer branch, including the
                        // -10000 exclusion.
                        if (!obj.ToString().Equals("-10000"))
                        {
                            if (!string.IsNullOrEmpty(where))
                            {
                                where += " and ";
                            }
                            where += p.Name + "=" + firstLetter + p.Name;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(likeWhere))
            {
                // Example: Id=0 (key), Name="%ab%", Code="x", Age=5 in that order give "Code=@Code
                // and Age=@Age and (Name like @Name)": the equalities first, the like group last
                // in parentheses.
                likeWhere = "(" + likeWhere + ")";
            }
            //如果有等值条件，又有多个模糊条件，两种条件要加and
            if (!string.IsNullOrEmpty(where) && !string.IsNullOrEmpty(likeWhere))
            {
                where += " and ";
            }
            where += likeWhere;
            // Yields an empty string when no property qualifies.
            return where;
        }

        #endregion

        #region 构造where语句条件的参数
        /// <summary>
        /// 构造where语句条件的参数
        /// </summary>
        /// <param name="t">T object</param>
        /// <returns>NHashtable</returns>
        public NHashtable BuildParams(T t)
        {
            // Returns null rather than an empty table for a null model; InitPagedQuery checks for
            // this.
            if(t == null)
            {
                return null;
            }

            //构造参数列表
            NHashtable parameters = new NHashtable();
            //模糊条件在BuildWhere中排在等值条件之后，参数也放在最后(OleDb按位置绑定参数)
            NHashtable likeParameters = new NHashtable();
            PropertyInfo[] infoArray = GetPropertyInfoArray();
            foreach (PropertyInfo p in infoArray)
            {
                object obj = p.GetValue(t, null);
                if (obj != null)
                {
                    string typeStr = obj.GetType().ToString();
                    //主键如果是0值并且不是字符串的主键，不应该构造为where条件
                    if (IsPrimaryKey(p.Name) && typeStr.IndexOf("System.String") == -1 && obj.ToString().Equals("0"))
                    {
                        continue;
                    }

                    // Same skip rules as BuildWhere, so for the example there the parameters come
                    // out as Code, Age, Name.
                    if (typeStr.IndexOf("System.String") > -1 && !obj.ToString().Equals("%%"))
                    {
                        (obj.ToString().IndexOf("%") > -1 ? likeParameters : parameters).Add(p.Name, obj);
                    }
                    else if (typeStr.IndexOf("Int") > -1)
                    {
                        if (!obj.ToString().Equals("-10000"))
                        {
                            parameters.Add(p.Name, obj);
                        }
                    }
                    else if (typeStr.IndexOf("Decimal") > -1 )
                    {
                        if (!obj.ToString().Equals("-10000"))
                        {
                            parameters.Add(p.Name, obj);
                        }
                    }
                }
            }
            foreach (string key in likeParameters.Keys)
            {
                parameters.Add(key, likeParameters[key]);
            }
            return parameters;
        }
        #endregion

        #region Update(tableName, ht, where)要SET的列数
        /// <summary>
        /// Update(tableName, ht, where)要SET的列数：最后一项是where子句的参数时(如Update(T)最后加入的主键)不更新该列
        /// </summary>
        /// <param name="ht">要更新的列及where参数，按加入顺序</param>
        /// <param name="where">带参数的where子句</param>
        /// <returns>从第一项起要SET的项数</returns>
        protected int CountSetFields(NHashtable ht, string where)
        {
            // Example: keys Name, Age, Id with where "Id=@Id" give 2, leaving Id for the where
            // clause only. The word boundary keeps @Id from matching @IdX, a null where counts
            // every entry, and only an '@' prefix is checked.
            return Regex.IsMatch(where ?? string.Empty, "@" + ht.Keys.Cast<string>().LastOrDefault() + @"\b") ? ht.Count - 1 : ht.Count;
        }
        #endregion

        #region 获取对象的属性
        /// <summary>
        /// 获取对象的属性
        /// </summary>
        /// <param name="t">object</param>
        /// <returns>PropertyInfo[]</returns>
        public PropertyInfo[] GetPropertyInfoArray()
        {
            PropertyInfo[] infoArray = null;
            //判断泛型T是否可以实例化
            try
            {
                Type myType = typeof(T);
                // The instance is created only to check that T can be built through a public
                // parameterless constructor; if that throws, the exception is swallowed and null
                // is returned.
                object obj = Activator.CreateInstance(myType);

                // Only public instance properties are returned; this is the order every builder in
                // this class walks.
                infoArray = myType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            }
            catch (Exception)
            { }
            return infoArray;
        }
        #endregion

        #region  根据对象，获取对象中某个属性
        /// <summary>
        /// 根据对象，获取对象中某个属性
        /// </summary>
        /// <param name="t">t对象</param>
        /// <param name="properName">属性名</param>
        /// <returns>查到的字段值，否则为null</returns>
        public object GetPropertyValue(T t, string propertyName)
        {
            // Looks the property up by exact public name; an unknown name returns null instead of
            // throwing.
            PropertyInfo dbKeyProper = typeof(T).GetProperty(propertyName);
            if (dbKeyProper == null)
            {
                return null;
            }
            else
            {
                return dbKeyProper.GetValue(t, null);
            }
        }
        #endregion

        #region 判断属性是否是主键
        /// <summary>
        /// 判断属性是否是主键
        /// </summary>
        /// <param name="properName">属性名</param>
        /// <returns>属性是主键，主键不能作为更新和增加操作</returns>
        public bool IsPrimaryKey(string properName)
        {
            // The DbKey properties are read by reflection on every call and matched
            // case-sensitively by name.
            List<PropertyInfo> dbkeyList = Futil.ReflectHelper.getDbKeyFields<T>();
            foreach (PropertyInfo p in dbkeyList)
            {
                if (p.Name.Equals(properName))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 判断属性是否是只读字段
        /// <summary>
        /// 判断属性是否是只读字段
        /// </summary>
        /// <param name="properName"></param>
        /// <returns></returns>
        public bool IsOnlyReadField(string properName)
        {
            // Same lookup as IsPrimaryKey but against the properties marked read-only.
            List<PropertyInfo> dbOnlyReadList = Futil.ReflectHelper.getDbOnlyReadFields<T>();
            foreach (PropertyInfo p in dbOnlyReadList)
            {
                if (p.Name.Equals(properName))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region  数据库维护及操作语句
        /// <summary>
        /// 创建DB
        /// </summary>
        /// <param name="connectionString">数据的连接字符串</param>
        /// <param name="dbname">数据库名称</param>
        /// <returns>ExecuteResult</returns>
        public virtual ExecuteResult CreateDB(string connectionString, string dbname)
        {
            // The base version does nothing and returns null; the operation only happens in a
            // subclass that overrides it, and the same holds for the other maintenance methods
            // here.
            return null;
        }

        /// <summary>
        /// 创建数据表
        /// </summary>
        /// <param name="tableName">表名称</param>
        /// <returns>ExecuteResult</returns>
        public virtual ExecuteResult CreateTable(string tableName)
        {
            return null;
        }

        /// <summary>
        /// 修改数据表名称
        /// </summary>
        /// <param name="oldTableName">旧表名</param>
        /// <param name="newTableName">新表名</param>
        /// <returns>ExecuteResult</returns>
        public virtual ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            return null;
        }

        /// <summary>
        /// 创建数据字段
        /// </summary>
        /// <param name="field">字段名</param>
        /// <returns>ExecuteResult</returns>
        public virtual ExecuteResult CreateField(FieldClass field)
        {
            return null;
        }

        /// <summary>
        ///  删除数据字段
        /// </summary>
        /// <param name="field">字段名</param>
        /// <returns>ExecuteResult</returns>
        public virtual ExecuteResult DeleteField(FieldClass field)
        {
            return null;
        }

        /// <summary>
        /// 修改数据表字段名
        /// </summary>
        /// <param name="oldField">旧字段名</param>
        /// <param name="newField">新字段名</param>
        /// <returns>ExecuteResult</returns>
        public virtual ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            return null;
        }

        /// <summary>
        /// 创建数据表
        /// </summary>
        /// <returns></returns>
        public virtual ExecuteResult CreateTable()
        {
            return null; 
        }

        /// <summary>
        /// 创建业务对象视图 
        /// </summary>
        /// <param name="flowCode">工作流标识</param>
        /// <param name="bizViewName">业务流实体视图</param>
        /// <param name="primary">工作流程序ID</param>
        /// <param name="datasouceSQL">查询的业务实体 SQL</param>        
        public virtual ExecuteResult CreateBizFlowView(string flowCode, string bizViewName, string primary, string datasouceSQL)
        {
            return null;
        }
        #endregion

        #region 获取数据记录编号，简化代码
        /// <summary>
        /// 获取数据记录编号，简化代码
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <param name="itemIndex"></param>
        /// <returns></returns>
        public int GetRowNum(PagedQuery pagedQuery, object itemIndex)
        {
            int index = 0;
            try
            {
                index = int.Parse(itemIndex.ToString());
            }
            catch { index = 0; }
            // Example: PageIndex 3, PageSize 10, itemIndex "4" give 4 + 2 * 10 = 24. A null or
            // non-numeric itemIndex counts as 0, giving just the page offset.
            return index + (pagedQuery.PageIndex - 1) * pagedQuery.PageSize;
        }
        #endregion



        #region 添加空行，简化代码
        /// <summary>
        /// 添加空行，简化代码
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <param name="rows"></param>
        /// <returns></returns>
        public string AddEmptyRows(PagedQuery pagedQuery, int rows)
        {
            string html = string.Empty;
            // Adds PageSize - PageRecordCount rows of `rows` blank cells, e.g. PageSize 10, 7
            // records and rows 3 give 3 rows of 3 cells; a full or over-full page adds nothing.
            for (int i = 0; i < pagedQuery.PageSize - pagedQuery.PageRecordCount; i++)
            {
                html += "<tr>";
                for (int row = 0; row < rows; row++)
                {
                    html += "<td>";
                    html += "&nbsp;";
                    html += "</td>";
                }
                html += "</tr>\n";
            }
            return html;
        }
        #endregion

        #region 将T模型实例及pagedQuery分页查询对象赋值
        /// <summary>
        /// 将T模型实例及pagedQuery分页查询对象赋值
        /// </summary>
        /// <param name="t"></param>
        /// <param name="pagedQuery"></param>
        public void InitPagedQuery(T t, PagedQuery pagedQuery)
        {
            // Builds the TMP copies afresh each time, so WhereClause and ParamList stay unchanged
            // and the method can run again on the same PagedQuery.
            pagedQuery.TMPWhereClause = pagedQuery.WhereClause;
            pagedQuery.TMPParamList.Clear();
            //用户自己定义的查询条件与实体模型里的参数值拷贝
            if (pagedQuery.ParamList != null)
            {
                foreach (string key in pagedQuery.ParamList.Keys)
                {
                    pagedQuery.TMPParamList.Add(key, pagedQuery.ParamList[key]);
                }
            }
            // The model's condition is appended after the user's clause and its parameters after
            // the user's, keeping clause and parameters in the same order.
            string where = this.BuildWhere(t);
            NHashtable ht = this.BuildParams(t);
            // Overwrites any earlier table name with the handler's own.
            pagedQuery.TableName = _TableName;

            if (!string.IsNullOrEmpty(pagedQuery.TMPWhereClause) && !string.IsNullOrEmpty(where))
            {
                pagedQuery.TMPWhereClause += " and ";
            }
            pagedQuery.TMPWhereClause += where;

            // BuildParams returns null only for a null model, when the built condition is also
            // empty and nothing is added.
            if (ht != null)
            {
                foreach (string key in ht.Keys)
                {
                    pagedQuery.TMPParamList.Add(key, ht[key]);
                }
            }
        }
        #endregion

        #region 数据库高级特性方法
        /// <summary>
        ///  执行存储过程，有返回值，返回影响行数
        /// </summary>
        /// <param name="storedProcName">存储过程名称</param>
        /// <param name="parameters">相关参数,可以为空</param>
        /// <returns>int,若成功的话会将相应的值带回到出参参数中</returns>
        public virtual int RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            // The base version runs nothing and returns -1; the other members of this region
            // return null in the same way.
            return -1;
        }

        /// <summary>
        /// 开始本地事物处理
        /// </summary>
        public virtual ExecuteResult BeginTransaction()
        {
            return null;
        }

        /// <summary>
        /// 使用存储过程获取数据表
        /// </summary>
        /// <param name="storeProcName">存储过程名</param>
        /// <returns>返回数据集</returns>
        public virtual DataTable GetDataTableWithStoreProc(string storeProcName)
        {
            return null;
        }

        /// <summary>
        /// 使用存储过程获取数据表
        /// </summary>
        /// <param name="storeProcName">存储过程名</param>
        /// <param name="ht">接收参数的输出参数</param>
        /// <returns></returns>
        public virtual DataTable GetDataTableWithStoreProc(string storeProcName, NHashtable ht)
        {
            return null;
        }

        /// <summary>
        /// 事务处理中执行SQL
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="ht">ht参数</param>
        /// <returns>ExecuteResult</returns>
        public virtual ExecuteResult ExcuteTransactionSQL(string sql, NHashtable ht)
        {
            return null;
        }
        #endregion

        #region 数据库一些常用操作方法

        /// <summary>
        /// 按SQL语句查询数据模型, 极为接近SQLHelper.ExecuteDataRow实现
        /// </summary>
        /// <param name="sql">select * from Admin where vote_id = ‘哈哈’</param>
        /// <returns>DataRow</returns>
        public virtual DataRow GetDataRow(String sql)
        {
            // Calls GetDataTable with a null parameter table and rethrows any exception; an empty
            // result gives null, otherwise only the first row is returned and later rows are
            // ignored.
            DataTable dt = new DataTable();
            try
            {
                //没有数据只返回null
                dt = GetDataTable(sql, null);
            }
            catch (Exception e)
            {
                throw e;
            }
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.Rows[0];
        }

        /// <summary>
        ///按SQL语句查询数据模型, 极为接近SQLHelper.ExecuteDataRow实现
        /// </summary>
        /// <param name="sql"> selcet * from Admin where vote_id = @vote_id</param>
        /// <param name="ht">NHashtable ht.Add("@vote_id", '哈哈')</param>
        /// <returns>DataRow</returns>
        public virtual DataRow GetDataRow(String sql, NHashtable ht)
        {
            // Same as the overload above, with the parameters passed through.
            DataTable dt = new DataTable();
            try
            {
                //没有数据只返回null
                dt = GetDataTable(sql, ht);
            }
            catch (Exception e)
            {
                throw e;
            }
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.Rows[0];
        }

        /// <summary>
        /// 根据数据表的主键id和guid获取对应的数据模型, 没有对应的返回null
        /// </summary>
        /// <param name="t">如 new Admin(), 设置admin属性，返回新数据模型，没有找到，返回null</param>
        /// <returns>新数据模型</returns>
        public virtual T FetchByKey(T t)
        {
            Type myType = typeof(T);
            // The key property is looked up again by reflection rather than read from _KeyProper.
            PropertyInfo keyPro = Futil.ReflectHelper.getFirstDbKeyField<T>();

            T obj = Activator.CreateInstance<T>();
            string prokeytype = keyPro.PropertyType.ToString().ToLower();
            object proper = keyPro.GetValue(t, null);
            // Keys whose type text contains int, double or decimal are fetched by numeric id; any
            // other key type, such as Guid or string, goes through Fetch(T) with only the key
            // copied onto a new instance.
            if (prokeytype.IndexOf("int") > -1 || prokeytype.IndexOf("double") > -1 || prokeytype.IndexOf("decimal") > -1)
            {
                //设置为 0 值以及以下，返回新空数据模型，这样下面代码不会执行，程序顺序运行。
                Int64 id = ConvertHelper.ConvertToLongWithOutNull(proper);
                obj = Fetch(id);

                //这个表的主键存在0值的记录时，将出现错误
                if (obj != null && id == 0)
                {
                    // A stored row with id 0 would be treated by WriteToDb as the existing record
                    // for a new model, so this throws instead of letting it be updated.
                    throw new Exception("表" + myType.Name + "中主键字段"+keyPro.Name+"存在0值的记录，"
                        +"WriteToDb方法不适用于新增。建议针对该表单独使用Insert或Update方法。");
                }
              }
            else
            {
                //Guid
                keyPro.SetValue(obj, proper, null);
                obj = Fetch(obj);
            }
            return obj;
        }

        /// <summary>
        /// datarow to model object
        /// </summary>
        /// <param name="dr">数据行</param>
        /// <returns>返回查询到的对象模型，没有对应的为null</returns>
        public virtual T Fetch(DataRow dr)
        {
            // A null row yields default(T), which is null for class models.
            if (dr == null)
            {
                return default(T);
            }

            T oInstance = Activator.CreateInstance<T>();

            // Each public property of T is read from the row column of the same name, so every
            // property needs a matching column in the result.
            foreach (PropertyInfo pInfo in this.GetPropertyInfoArray())
            {
                string objProType = pInfo.PropertyType.ToString();
                string pName = pInfo.Name;
                object oData = dr[pName]; //数据类型
                // Order of checks matters: DBNull first, then Int64, Boolean into Int32, byte
                // arrays and the exact nullable names, before the broad Decimal and Int32
                // substring checks.
                if (oData == DBNull.Value)
                {
                    // A database null becomes an empty string for string properties and null for
                    // all others.
                    if (objProType.IndexOf("System.String") > -1)
                    {
                        pInfo.SetValue(oInstance, string.Empty, null);
                    }
                    else
                    {
                        pInfo.SetValue(oInstance, null, null);
                    }
                }
                else if (objProType.IndexOf("System.Int64") > -1)
                {
                    // IndexOf also matches Nullable<Int64>, so both forms are converted through
                    // the value's text.
                    pInfo.SetValue(oInstance, Convert.ToInt64(oData.ToString()), null);
                }
                else if (oData.GetType().ToString().Equals("System.Boolean") && objProType.IndexOf("System.Int32") > -1)
                {
                    // A Boolean column read into an Int32 property is stored as 1 for true and 0
                    // for false.
                    oData = oData.ToString().Equals("True") ? 1 : 0;
                    pInfo.SetValue(oInstance, oData, null);
                }
                else if (oData.GetType().ToString().ToLower().Equals("system.byte[]"))
                {
                    // Binary data is set only on properties whose type is named Image, decoded
                    // with System.Drawing; any other property for a binary column keeps its
                    // default.
                    if (pInfo.PropertyType.Name.ToLower().Equals("image"))
                    {
                        oData = System.Drawing.Image.FromStream(new MemoryStream((byte[])oData));
                        pInfo.SetValue(oInstance, oData, null);
                    }
                }
                else if (objProType.Equals("System.Nullable`1[System.Double]"))
                {
                    // Nullable double and nullable decimal take null for empty text; these
                    // exact-name checks sit before the Decimal substring check so they are
                    // reached.
                    if (string.IsNullOrEmpty(oData.ToString()))
                    {
                        oData = null;
                    }
                    else
                    {
                        oData = Convert.ToDouble(oData.ToString());
                    }
                    pInfo.SetValue(oInstance, oData, null);
                }
                else if (objProType.Equals("System.Nullable`1[System.Decimal]"))
                {
                    if (string.IsNullOrEmpty(oData.ToString()))
                    {
                        oData = null;
                    }
                    else
                    {
                        oData = Convert.ToDecimal(oData.ToString());
                    }
                    pInfo.SetValue(oInstance, oData, null);
                }
                else if (objProType.IndexOf("System.Decimal") > -1)
                {
                    pInfo.SetValue(oInstance, Convert.ToDecimal(oData.ToString()), null);
                }

                else if (objProType.IndexOf("System.Int32") > -1)
                {
                    // Also covers Nullable<Int32>, whose type text contains System.Int32.
                    pInfo.SetValue(oInstance, Convert.ToInt32(oData.ToString()), null);
                }
                else if (objProType.IndexOf("System.DateTime") > -1 )
                {
                    // Empty text becomes null; other text is parsed as a date using the current
                    // culture.
                    if (oData != null && !string.IsNullOrEmpty(oData.ToString()))
                    {
                        oData = Convert.ToDateTime(oData.ToString());
                    }
                    else
                    {
                        oData = null;
                    }
                    pInfo.SetValue(oInstance, oData, null);
                }
                else
                {
                    // Any other property type, including plain double, bool and Guid, receives the
                    // column value unconverted, so its runtime type must already fit the property.
                    pInfo.SetValue(oInstance, oData, null);
                }

            }
            return oInstance;
        }

        /// <summary>
        /// 万能更新或插入方法，包含 insert 和 update 两个方法
        /// </summary>
        /// <param name="t">数据模型对象</param>
        /// <returns>ExecuteResult</returns>
        public virtual ExecuteResult WriteToDb(T t)
        {
            //如果主键字段值大于0，认为是更新
            T itemFetch = FetchByKey(t);
            //数据库中不存在，则插入
            if (itemFetch == null)
            {
                // No stored record for t's key means t is inserted as given.
                return Insert(t);
            }
            //数据库存在，先判断哪些不同属性赋值到 itemFetch，再调用数据更新
           
            foreach (PropertyInfo pInfo in this.GetPropertyInfoArray())
            {
                // Merges field by field: a non-null new value that differs replaces the stored
                // one, and a null keeps it. Example: stored Name "a", Age 3 and t with Name null,
                // Age 5 give Name "a", Age 5. Non-nullable value types are never null, so their
                // value in t always wins.
                object oDBValue = pInfo.GetValue(itemFetch, null);
                object oNewValue = pInfo.GetValue(t, null);
                if (oNewValue != null && !oNewValue.Equals(oDBValue))
                {
                    oDBValue = oNewValue;
                }
                pInfo.SetValue(itemFetch, oDBValue, null);
            }
            // The update is issued with the merged stored record, not with t.
            return Update(itemFetch);
        }
        #endregion
    }
}
