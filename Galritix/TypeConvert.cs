/*
 * Maps values and column type names between .NET and several database engines. The ...DbType and
 * ChangeTo... methods choose a parameter type from a value's exact runtime type name, so
 * subclasses and unlisted types such as Int64 or Decimal fall to a default. The Get...CSharpType
 * methods turn a column type (an OleDbType number, or a SQL Server or Oracle type name) into C#
 * type text and fall back to "string" or "". GetRealVal turns a value into SQL literal text by
 * means of GetDbType.
 */
using System;

using System.Data.OleDb;

using System.Data.Odbc;

using System.Data.SqlClient;
using System.Data;




namespace Galritix
{
    public class TypeConvert
    {
        #region Access Convert

        /// <summary>
        /// Matches on the exact runtime type name; null gives VarWChar and any unlisted type, such
        /// as a long, gives OleDbType.Empty.
        /// </summary>
        public static OleDbType ChangeToAccessType(Object value)
        {
            if (value == null)
            {
                return OleDbType.VarWChar;
            }

            switch (value.GetType().ToString())
            {
                case "System.Int32":
                    return OleDbType.Integer;

                case "System.String":
                    return OleDbType.VarWChar;

                case "System.DateTime":
                    return OleDbType.Date;

                case "System.Double":
                    return OleDbType.Double;

                case "System.Guid":
                    return OleDbType.Guid;

                default:
                    return OleDbType.Empty;
            }
        }

        /// <summary>
        /// Used by GetRealVal, so its choices decide which values are written into SQL without
        /// quotes.
        /// </summary>
        public static DbType GetDbType(object value)
        {
            if (value == null)
            {
                return DbType.String;
            }

            switch (value.GetType().ToString())
            {
                case "System.Int32":
                    return DbType.Int32;

                case "System.String":
                    return DbType.String;

                case "System.DateTime":
                    // DateTime maps to String here, so GetRealVal quotes it as text, whereas
                    // ChangeToSqlserverType maps it to DateTime.
                    return DbType.String;

                case "System.Double":
                    return DbType.Double;

                case "System.Guid":
                    return DbType.Guid;

                // Bitmap is matched by type name, so no reference to System.Drawing is needed; its
                // base type Image or other image types fall to the default String.
                case "System.Drawing.Bitmap":
                    return DbType.Binary;

                default:
                    return DbType.String;
            }
        }
        /// <summary>
        /// Follows the same table as GetDbType, but a Bitmap becomes MediumBlob; null and unlisted
        /// types give String.
        /// </summary>
        public static MySql.Data.MySqlClient.MySqlDbType GetMysqlDbType(object value)
        {
            if (value == null)
            {
                return MySql.Data.MySqlClient.MySqlDbType.String;
            }

            switch (value.GetType().ToString())
            {
                case "System.Int32":
                    return MySql.Data.MySqlClient.MySqlDbType.Int32;

                case "System.String":
                    return MySql.Data.MySqlClient.MySqlDbType.String;

                case "System.DateTime":
                    return MySql.Data.MySqlClient.MySqlDbType.DateTime;

                case "System.Double":
                    return MySql.Data.MySqlClient.MySqlDbType.Double;

                case "System.Guid":
                    return MySql.Data.MySqlClient.MySqlDbType.Guid;

                case "System.Drawing.Bitmap":
                    return MySql.Data.MySqlClient.MySqlDbType.MediumBlob;

                default:
                    return MySql.Data.MySqlClient.MySqlDbType.String;
            }
        }
        /// <summary>
        /// Finds the OleDbType member whose numeric value equals type and returns its name, for
        /// example the number for OleDbType.Integer gives "Integer".
        /// </summary>
        public static string GetAccessDbType(int type)
        {
            // Enum.GetValues yields OleDbType values, which foreach unboxes to int because the
            // enum's underlying type is int.
            foreach (int i in Enum.GetValues(typeof(OleDbType)))
            {
                string x = Enum.GetName(typeof(OleDbType), i);
                if (i == type)
                {
                    return x;
                }
            }

            // An unknown number gives an empty name, which GetAccessCSharpType then maps to an
            // empty type string.
            return string.Empty;
        }

        public static string GetAccessCSharpType(int type)
        {
            string oledb = GetAccessDbType(type);

            string csharp = string.Empty;

            // Compares the lower-cased enum name, so "VarWChar" matches "varwchar"; unlisted
            // members such as Currency, and unknown numbers, leave csharp empty.
            switch (oledb.ToLower())
            {
                case "integer":
                    csharp = "int";
                    break;

                case "date":
                    csharp = "DateTime";
                    break;

                case "boolean":
                    csharp = "bool";
                    break;

                case "numeric":
                    csharp = "double";
                    break;

                case "double":
                    csharp = "double";
                    break;

                case "varwchar":
                    csharp = "string";
                    break;

                case "wchar":
                    csharp = "string";
                    break;

                case "longvarwchar":
                    csharp = "string";
                    break;

                case "unsignedtinyint":
                    csharp = "byte";
                    break;

                case "guid":
                    csharp = "Guid";
                    break;

                case "longvarbinary":
                    csharp = "byte[]";
                    break;

                case "single":
                    csharp = "Single";
                    break;

                case "smallint":
                    csharp = "int";
                    break;

                case "binary":
                    csharp = "byte[]";
                    break;
            }

            return csharp;
        }
        #endregion Access Convert

        #region Sqlserver Convert

        #region GetType

        public static string GetSqlserverCSharpType(string type)
        {
            string csharp = string.Empty;

            // Lower-cases the input, so "NVarChar" and "nvarchar" both give "string"; type must
            // not be null, since ToLower is called on it.
            switch (type.ToLower())
            {
                case "int":
                    csharp = "int";
                    break;
                case "text":
                    csharp = "string";
                    break;
                case "bigint":
                    csharp = "long";
                    break;
                case "binary":
                    csharp = "System.Byte[]";
                    break;
                case "bit":
                    csharp = "bool";
                    break;
                case "char":
                    csharp = "string";
                    break;
                case "datetime":
                    csharp = "DateTime";
                    break;
                case "decimal":
                    csharp = "double";
                    break;
                case "float":
                    csharp = "double";
                    break;
                case "image":
                    csharp = "System.Byte[]";
                    break;
                case "money":
                    csharp = "System.Decimal";
                    break;
                case "nchar":
                    csharp = "string";
                    break;
                case "ntext":
                    csharp = "string";
                    break;
                case "numeric":
                    csharp = "double";
                    break;
                case "nvarchar":
                    csharp = "string";
                    break;
                case "real":
                    csharp = "System.Single";
                    break;
                case "smalldatetime":
                    csharp = "DateTime";
                    break;
                case "smallint":
                    csharp = "int";
                    break;
                case "smallmoney":
                    csharp = "System.Decimal";
                    break;
                case "timestamp":
                    csharp = "System.Byte[]";
                    break;
                case "tinyint":
                    csharp = "System.Byte";
                    break;
                case "uniqueidentifier":
                    csharp = "System.Guid";
                    break;
                case "varbinary":
                    csharp = "System.Byte[]";
                    break;
                case "varchar":
                    csharp = "string";
                    break;
                case "variant":
                case "sql_variant":
                    csharp = "Object";
                    break;
                // Every unlisted SQL Server type name becomes "string", unlike the Access mapping,
                // which returns "".
                default:
                    csharp = "string";
                    break;
            }

            return csharp;
        }

        #endregion GetType

        #region ChangeTo

        /// <summary>
        /// Matches on the exact runtime type name; null and unlisted types give VarChar, and a
        /// Bitmap gives Image.
        /// </summary>
        public static SqlDbType ChangeToSqlserverType(Object value)
        {
            if (value == null)
            {
                return SqlDbType.VarChar;
            }

            switch (value.GetType().ToString())
            {
                case "System.Int32":
                    return SqlDbType.Int;

                case "System.String":
                    return SqlDbType.VarChar;

                case "System.DateTime":
                    return SqlDbType.DateTime;

                case "System.Double":
                    // A double is given the Decimal column type, not Float.
                    return SqlDbType.Decimal;

                case "System.Guid":
                    return SqlDbType.UniqueIdentifier;

                case "System.Drawing.Bitmap":
                    return SqlDbType.Image;

                default:
                    return SqlDbType.VarChar;
            }
        }

        #endregion ChangeTo

        #endregion Sqlserver Convert

        #region Oracle Convert

        #region GetType

        public static string GetOracleCSharpType(string type)
        {
            string csharp = string.Empty;

            // Lower-cases the input in the same way as the SQL Server mapping, and type must not
            // be null.
            switch (type.ToLower())
            {
                //String 数据类型

                case "char":
                    csharp = "string";
                    break;

                case "nchar":
                    csharp = "string";
                    break;

                case "varchar":
                    csharp = "string";
                    break;

                case "varchar2":
                    csharp = "string";
                    break;

                case "nvarchar2":
                    csharp = "string";
                    break;

                case "raw":
                    csharp = "string";
                    break;

                case "long":
                    csharp = "string";
                    break;

                case "clob":
                    csharp = "string";
                    break;

                case "nclob":
                    csharp = "string";
                    break;

                //数值数据类型

                case "number":
                    csharp = "double";
                    break;

                case "integer":
                    csharp = "int";
                    break;

                case "binary_float":
                    csharp = "double";
                    break;

                case "binary_double":
                    csharp = "double";
                    break;

                case "float":
                    csharp = "double";
                    break;

                case "real":
                    csharp = "double";
                    break;

                case "decimal":
                    csharp = "double";
                    break;

                //日期时间类型

                case "date":
                    csharp = "DateTime";
                    break;

                case "timestamp":
                    csharp = "DateTime";
                    break;

                // Unlisted Oracle type names, for example "blob", become "string".
                default:
                    csharp = "string";
                    break;
            }

            return csharp;
        }

        #endregion GetType

        #endregion Oracle Convert

        /// <summary>
        /// Builds the literal text of a value for direct insertion into SQL.
        /// </summary>
        public static string GetRealVal(object valObj)
        {
            if(valObj == null)
            {
                // Returns the unquoted keyword null, so a null value becomes SQL NULL and not the
                // string 'null'.
                return "null";
            }
            System.Data.DbType dbType = TypeConvert.GetDbType(valObj);

            // Only Int32 and Double are written without quotes and in the invariant culture, so 5
            // gives 5 and 1.5 gives 1.5; a long 5 is typed String by GetDbType and becomes '5'.
            if ((dbType == DbType.Int32) || (dbType == DbType.Double))
            {
                return Convert.ToString(valObj, System.Globalization.CultureInfo.InvariantCulture);
            }
            // Doubles every single quote and wraps the text in quotes, so O'Neil becomes
            // 'O''Neil'; a DateTime is quoted through its culture-dependent ToString() text.
            return "'" + valObj.ToString().Replace("'", "''") + "'";
        }
    }
}
