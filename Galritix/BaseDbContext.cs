/*
 * Builds database contexts and generates C# source text from a live database. BaseDbContext holds
 * one untyped Logic<object> that carries the connection string and database type. FetchDbLogic
 * copies those settings into a new typed Logic<T>. DataClassMapper turns a DbInfo into a
 * connection string, creates a BaseDbContext with it and reads the database's table list once in
 * its constructor. Its two generators then emit code from that list and from per-table field
 * metadata. CreateDbContextClass writes a context subclass with one Logic field per selected
 * table, and CreateTableClass writes one entity class per table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Futil;

/// <summary>
/// 非强类型数据库上下文
/// </summary>
namespace Galritix
{
    /// <summary>
    /// 非强类型数据库上下文
    /// </summary>
    public class BaseDbContext
    {
        /// <summary>
        /// 默认构造方法
        /// </summary>
        public BaseDbContext()
        { }

        /// <summary>
        /// 全局数据库上下文构造方法
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        public BaseDbContext(string connectionString)
        {
            // Only the connection string is set here; Object.DatabaseType keeps the value
            // Logic<object> gives it, and FetchDbLogic copies both values as they stand.
            this.Object.ConnectionString = connectionString;
        }

        /// <summary>
        /// 实例化一个BaseDbContext对象
        /// </summary>
        public readonly Logic<object> Object = new Logic<object>();

        /// <summary>
        /// 根据BaseDbContext实例化一个通用逻辑对象
        /// </summary>
        /// <returns></returns>
        public Logic<object> FetchBaseDbLogic()
        {
            // Returns the shared Object instance itself, so settings changed through the result
            // are the ones later FetchDbLogic calls copy.
            return Object;
        }

        /// <summary>
        /// 根据BaseDbContext实例化一个某泛型的数据逻辑对象
        /// </summary>
        /// <typeparam name="T">要实例化的泛型实体类</typeparam>
        /// <returns></returns>
        public Logic<T> FetchDbLogic<T>()
        {
            // Each call builds a new Logic<T> from the current connection string and database type
            // of Object; changing Object afterwards does not reach logic objects already returned.
            return new Logic<T>() { ConnectionString = this.Object.ConnectionString, DatabaseType = this.Object.DatabaseType};
        }
    }

    //根据数据库连接字符串创建强类型的数据库上下文。
   public class DataClassMapper
    {
       //根据连接参数生成的连接字符串
       public BaseDbContext BaseDbContext = new BaseDbContext();
       //DbInfo对象用于保存创建数据库及表的连接参数
       public DbInfo DbInfo = new DbInfo();
       //数据库下表的集合
       public List<TableClass> TableList = new List<TableClass>();
       //要生成强类型的表名称
       public string ContextTbls = string.Empty;

       //构造方法
       public DataClassMapper(DbInfo dbInfo)
       {
           // The connection string must be built and the context created before the table list
           // below can be read through the context.
           this.BaseDbContext = new BaseDbContext(CreateConnString(dbInfo));
           this.DbInfo= dbInfo;
           // The table list is read once here; both generators reuse it, and its order defines the
           // indices that ContextTbls refers to.
           this.TableList = this.BaseDbContext.Object.GetDbTableListByConnString(dbInfo.DatabaseName, dbInfo.DatabaseType);
       }

       /// <summary>
       /// 根据数据库连接参数创建数据库连接字符串
       /// </summary>
       /// <param name="dbInfo"></param>
       /// <returns></returns>
       public string CreateConnString(DbInfo dbInfo)
       {
           string connectionString = string.Empty;
           // Matches exact lower-case type names; any other value, including other casing, falls
           // through and the empty string is returned.
           switch (dbInfo.DatabaseType)
           {
               case "mysql"://mysql连接字符串
                   connectionString = "Database='" + dbInfo.DatabaseName + "';Data Source='" + dbInfo.IP + "';User Id='" + dbInfo.UserName + "';Password='" + dbInfo.Password + "';charset='utf8';pooling=true;";
                   break;
               case "access"://access连接字符串
                   // For Access, and likewise for SQLite, the IP field serves as the data source
                   // path, and DatabaseName, UserName and Password are not used.
                   connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbInfo.IP;
                   break;
               case "sqlite"://sqlite连接字符串
                   connectionString = "Data Source=" + dbInfo.IP + ";Version=3";
                   break;
               case "sqlserver"://sqlserver连接字符串
                   connectionString =   "Data Source=" + dbInfo.IP + ";Initial Catalog=" + dbInfo.DatabaseName + ";Persist Security Info=True;User ID=" + dbInfo.UserName + ";Password=" + dbInfo.Password;
                   break;
               case "oracle":
                   // The Oracle string carries no database name; DbInfo.IP is the data source.
                   connectionString = "Data Source=" + dbInfo.IP + ";User Id=" + dbInfo.UserName + ";Password=" + dbInfo.Password + ";";
                   break;
           }
           return connectionString;
       }

       #region 生成C#强类型的代码方法 可自行增加java等强类型代码生成方法

       /// <summary>
       /// 生成数据库上下文强类型代码
       /// </summary>
       /// <returns>返回C#强类型的字符串</returns>
       public string CreateDbContextClass()
       {
           string databaseType = "";
           string classCodeText = string.Empty;
           // Maps the same lower-case names to the DatabaseType member names written into the
           // generated code; an unknown type leaves databaseType empty.
           switch (DbInfo.DatabaseType)
           {
               case "mysql"://mysql连接字符串
                   databaseType = "Mysql";
                   break;
               case "access"://access连接字符串
                   databaseType = "OLEDB";
                   break;
               case "sqlite"://sqlite连接字符串
                   databaseType = "SQLite";
                   break;
               case "sqlserver"://sqlserver连接字符串
                   databaseType = "SqlServer";
                   break;
               case "oracle"://oracle连接字符串
                   databaseType = "Oracle";
                   break;
           }
          
           classCodeText = string.Empty;
           classCodeText += "using System;\r\n";
           classCodeText += "using System.Collections.Generic;\r\n";
           classCodeText += "using System.Linq;\r\n";
           classCodeText += "using System.Text;\r\n";
           classCodeText += "using Futil;\r\n";
           classCodeText += "using Galritix;\r\n";
           classCodeText += "using Model;\r\n";
           classCodeText += "\r\n";
           // The generated class name is the database name with its first letter upper-cased plus
           // _DbContext, and it derives from BaseDbContext so it also has the untyped Object.
           classCodeText += "public class " + StringHelper.FirstLetterUpper(DbInfo.DatabaseName) + "_DbContext : BaseDbContext\r\n";
           classCodeText += "{\r\n";
           // c counts every table in TableList, skipped or not, so it is the table's position in
           // the list that ContextTbls indices match.
           int c = 0;
           foreach (TableClass table in TableList)
           {
               //如果选择了所要生成的表，那么只生成选择的表
               if (!string.IsNullOrEmpty(ContextTbls) && ("," + ContextTbls + ",").IndexOf("," + c + ",") == -1)
               {
                   // Example: ContextTbls "0,2" becomes ",0,2," and each index is searched as
                   // ",c,", so tables 0 and 2 are kept and table 1 is skipped; the surrounding
                   // commas stop 1 from matching inside 12. An empty ContextTbls keeps every
                   // table.
                   c++; continue;
               }
               // Rewrites the name inside the shared TableList entry; the next two loops emit
               // these same names without capitalising them again.
               table.TableName = Futil.StringHelper.FirstLetterUpper(table.TableName);
               classCodeText += "/// <summary>\r\n";
               classCodeText += "/// " + table.TableCNName + "逻辑对象\r\n";
               classCodeText += "/// </summary>\r\n";
               // Each selected table becomes a readonly Logic field whose field name equals its
               // entity class name.
               classCodeText += "public readonly Logic<" + table.TableName + "> " + table.TableName + " = new Logic<" + table.TableName + ">();\r\n";
               c++;
           }
           classCodeText += "/// <summary>\r\n";
           classCodeText += "/// 默认构造方法\r\n";
           classCodeText += "/// </summary>\r\n";
           classCodeText += "public " + StringHelper.FirstLetterUpper(DbInfo.DatabaseName) + "_DbContext()\r\n";
           classCodeText += "{\r\n";
           classCodeText += "}\r\n";
           classCodeText += "/// <summary>\r\n";
           classCodeText += "/// 全局数据库上下文构造方法\r\n";
           classCodeText += "/// </summary>\r\n";
           classCodeText += "/// <param name=\"connectionString\">数据库连接字符串</param>\r\n";
           classCodeText += "public " + StringHelper.FirstLetterUpper(DbInfo.DatabaseName) + "_DbContext(string connectionString)\r\n";
           classCodeText += "{\r\n";
           classCodeText += "    this.Object.ConnectionString = connectionString;\r\n";
           // The generated constructor sets connection string and database type on the untyped
           // Object, and the following loop repeats this for each table field.
           classCodeText += "    this.Object.DatabaseType = DatabaseType." + databaseType + ";\r\n";
           c = 0;
           // This loop and the CreateTable loop use the same ContextTbls filter as the field loop,
           // so every generated assignment and call names a field that was declared.
           foreach (TableClass table in TableList)
           {
               //如果选择了所要生成的表，那么只生成选择的表
               if (!string.IsNullOrEmpty(ContextTbls) && ("," + ContextTbls + ",").IndexOf("," + c + ",") == -1)
               {
                   c++; continue;
               }
               classCodeText += "    this." + table.TableName + ".ConnectionString = connectionString;\r\n";
               classCodeText += "    this." + table.TableName + ".DatabaseType = DatabaseType." + databaseType + ";\r\n";
               c++;
           }
           classCodeText += "}\r\n";
           classCodeText += "/// <summary>\r\n";
           classCodeText += "/// 创建所有系统表\r\n";
           classCodeText += "/// </summary>\r\n";
           classCodeText += "/// <returns></returns>\r\n";
           classCodeText += "public ExecuteResult CreateTable()\r\n";
           classCodeText += "{\r\n";
           // The generated CreateTable starts from a fresh ExecuteResult, so with no table
           // selected it returns that object unchanged.
           classCodeText += "ExecuteResult er = new ExecuteResult();\r\n"; 
           c = 0;
           foreach (TableClass table in TableList)
           {
               //如果选择了所要生成的表，那么只生成选择的表
               if (!string.IsNullOrEmpty(ContextTbls) && ("," + ContextTbls + ",").IndexOf("," + c + ",") == -1)
               {
                   c++; continue;
               }
               classCodeText += "er = " + table.TableName + ".CreateTable();\r\n";
               // The generated method returns the first failing table's result at once; otherwise
               // the last table's result is returned.
               classCodeText += "if (!er.Success) return er;\r\n";
               c++;
           }
           classCodeText += "return er;\r\n";
           classCodeText += "}\r\n";
           classCodeText += "}\r\n";
           return classCodeText;
       }

       /// <summary>
       /// 生成C#表结构实体类
       /// </summary>
       /// <param name="tableName">已选择的表名[区分大小写]</param>
       /// <returns>返回创建的C#类字符串</returns>
       public string CreateTableClass(string tableName)
       {
           // The field list is read from the live database with the stored DbInfo, so the table
           // must exist there.
           List<FieldClass> fieldList = this.BaseDbContext.Object.GetTblFieldListByConnString(DbInfo.DatabaseName, DbInfo.DatabaseType, tableName);
           string classCodeText = string.Empty;
           classCodeText += "using System;\r\n";
           classCodeText += "using System.Collections.Generic;\r\n";
           classCodeText += "using System.Linq;\r\n";
           classCodeText += "using System.Text;\r\n";
           classCodeText += "using System.Data;\r\n";
           classCodeText += "using Futil;\r\n";
           classCodeText += "\r\n";
           // Falls back to the table name itself when no TableList entry matches.
           string tableCNName =  tableName;
           foreach (TableClass table in TableList)
           {
               // Every entry visited is capitalised, including those before the match, and the
               // comparison ignores case, so tableName may differ in case from the stored name.
               table.TableName = Futil.StringHelper.FirstLetterUpper(table.TableName);
               if (table.TableName.ToLower().Equals(tableName.ToLower()))
               {
                   tableCNName = table.TableCNName;break;
               }
           }
           classCodeText += "namespace Model\r\n";
           classCodeText += "{\r\n";
           classCodeText += "/// <summary>\r\n";
           classCodeText += "/// " + tableCNName + "\r\n";
           // The generation time goes into the class comment, so two runs on the same table give
           // different text.
           classCodeText += "/// "+System.DateTime.Now+"\r\n";
           // More than one key field only adds an explanatory note; each key field still receives
           // its own DbKey attribute below.
           if (fieldList.Count(p => p.IsPrimaryKey) > 1)
           {
               classCodeText += "/// 注：此实体包含多个主键属性[DbKey]，请在对应数据表增加一个组合的字段，再生成实体代码。\r\n";
               classCodeText += "/// 此版本Fdb只支持单字段主键。\r\n";
               classCodeText += "/// 然后在实体代码中手动给组合的字段属性加上[DbKey]特性。\r\n";
           }
           classCodeText += "/// </summary>\r\n";
           // The class name is the tableName argument exactly as given, not the capitalised stored
           // name.
           classCodeText += "public class " + tableName + "\r\n";
           classCodeText += "{\r\n";
           foreach (FieldClass field in fieldList)
           {
               classCodeText += "/// <summary>\r\n";
               classCodeText += "/// " + field.FieldCNName + "\r\n";
               classCodeText += "/// </summary>\r\n";
               if (field.IsPrimaryKey)
               {
                   string seqStr = "[DbKey]\r\n";
                   // An Oracle key of type decimal gets a DbKey naming the sequence SEQ_ plus the
                   // table name with true as second argument; every other key gets a plain
                   // [DbKey].
                   if (DbInfo.DatabaseType.ToLower().Equals("oracle") && field.FieldTypeName.Equals("decimal"))
                   {
                       seqStr = "[DbKey(\"SEQ_" +tableName + "\",true)] //描述部分对应的是oracle序列，第二参数为true代表代码级别填充主键，false代表由数据表自动填充主键，如触发器完成填充。此处可自行修改！\r\n";
                   }
                   classCodeText += seqStr;
               }
               // Each field becomes an auto property from the type name and field name reported by
               // the database metadata.
               classCodeText +="public " + field.FieldTypeName + " " + field.FieldName + " { get; set; }\r\n";
           }
           classCodeText += "}\r\n";
           classCodeText += "}\r\n";
           return classCodeText;
       }
       #endregion
    }
}
