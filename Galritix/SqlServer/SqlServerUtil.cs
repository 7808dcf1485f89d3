/*
 * Builds, without running it, SQL text that reads table and column metadata from the connected SQL
 * Server database. There are two column-level queries and two table-level queries: one of each
 * uses the sys catalog views, and the other uses the sysobjects-era system tables. Every query
 * left-joins the MS_Description extended property and uses ISNULL to turn a missing description
 * into an empty string. Results are sorted by table name, and the column queries also sort by
 * column position.
 */
using System;
using System.Text;

namespace Galritix.SqlServer
{
    /// <summary>
    /// SqlServer数据库结构查询语句
    /// 字段结构查询的列：表名、表说明、字段名、字段说明、标识、类型、长度、允许空
    /// 表查询的列：表名、表说明
    /// 说明取自扩展属性 MS_Description；“标识”和“允许空”为“√”或空字符串
    /// </summary>
    public static class SqlServerUtil
    {
        /// <summary>
        /// 取所有用户表字段结构的SQL(SqlServer 2005及以上，使用sys.tables/sys.columns/sys.extended_properties)
        /// </summary>
        /// <returns>SQL语句</returns>
        public static string getTableSQL_2005()
        {
            // AppendLine ends each fragment with a newline, so clauses never run together in the
            // final text.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT");
            sb.AppendLine("    t.name AS [表名],");
            // The property value is a sql_variant, so it is converted to nvarchar(4000); a table
            // without a description gets NULL from the LEFT JOIN, which ISNULL turns into N''.
            sb.AppendLine("    ISNULL(CONVERT(nvarchar(4000), tp.value), N'') AS [表说明],");
            sb.AppendLine("    c.name AS [字段名],");
            sb.AppendLine("    ISNULL(CONVERT(nvarchar(4000), cp.value), N'') AS [字段说明],");
            // A column is flagged if it is an identity column or part of the primary key, so every
            // column of a composite key is flagged.
            sb.AppendLine("    CASE WHEN c.is_identity = 1 OR pk.column_id IS NOT NULL THEN N'√' ELSE N'' END AS [标识],");
            sb.AppendLine("    ty.name AS [类型],");
            // COLUMNPROPERTY PRECISION gives the precision for numeric types and the length for
            // character types. A NULL result becomes 0.
            sb.AppendLine("    ISNULL(COLUMNPROPERTY(c.object_id, c.name, 'PRECISION'), 0) AS [长度],");
            sb.AppendLine("    CASE WHEN c.is_nullable = 1 THEN N'√' ELSE N'' END AS [允许空]");
            sb.AppendLine("FROM sys.tables t");
            sb.AppendLine("INNER JOIN sys.columns c ON c.object_id = t.object_id");
            // The join is on user_type_id, so an alias type shows its own name rather than its
            // base type.
            sb.AppendLine("INNER JOIN sys.types ty ON ty.user_type_id = c.user_type_id");
            // minor_id 0 selects the description attached to the table itself. The join below
            // matches minor_id to column_id to get the description of each column.
            sb.AppendLine("LEFT JOIN sys.extended_properties tp ON tp.class = 1 AND tp.major_id = t.object_id AND tp.minor_id = 0 AND tp.name = 'MS_Description'");
            sb.AppendLine("LEFT JOIN sys.extended_properties cp ON cp.class = 1 AND cp.major_id = c.object_id AND cp.minor_id = c.column_id AND cp.name = 'MS_Description'");
            // The derived table lists the columns of each table's primary-key index. A table has
            // at most one primary key, so this join adds no duplicate rows.
            sb.AppendLine("LEFT JOIN (SELECT ic.object_id, ic.column_id FROM sys.indexes i");
            sb.AppendLine("    INNER JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id");
            sb.AppendLine("    WHERE i.is_primary_key = 1) pk ON pk.object_id = c.object_id AND pk.column_id = c.column_id");
            // is_ms_shipped = 0 keeps only tables created by users.
            sb.AppendLine("WHERE t.is_ms_shipped = 0");
            sb.AppendLine("ORDER BY t.name, c.column_id");
            return sb.ToString();
        }

        /// <summary>
        /// 取所有用户表字段结构的SQL(SqlServer 2000，使用sysobjects/syscolumns/sysproperties)
        /// </summary>
        /// <returns>SQL语句</returns>
        public static string getTableSQL_2000()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT");
            sb.AppendLine("    d.name AS [表名],");
            sb.AppendLine("    ISNULL(CONVERT(nvarchar(4000), f.value), N'') AS [表说明],");
            sb.AppendLine("    a.name AS [字段名],");
            sb.AppendLine("    ISNULL(CONVERT(nvarchar(4000), g.value), N'') AS [字段说明],");
            // The 2000 catalog has no is_identity flag or primary-key index flag. Identity comes
            // from COLUMNPROPERTY, and the primary key is found as the PK constraint object whose
            // name matches an index on the same table.
            sb.AppendLine("    CASE WHEN COLUMNPROPERTY(a.id, a.name, 'IsIdentity') = 1 OR EXISTS (");
            sb.AppendLine("        SELECT 1 FROM sysobjects o");
            sb.AppendLine("        INNER JOIN sysindexes i ON i.id = o.parent_obj AND i.name = o.name");
            sb.AppendLine("        INNER JOIN sysindexkeys k ON k.id = i.id AND k.indid = i.indid");
            sb.AppendLine("        WHERE o.xtype = 'PK' AND o.parent_obj = a.id AND k.colid = a.colid)");
            sb.AppendLine("        THEN N'√' ELSE N'' END AS [标识],");
            sb.AppendLine("    b.name AS [类型],");
            sb.AppendLine("    ISNULL(COLUMNPROPERTY(a.id, a.name, 'PRECISION'), 0) AS [长度],");
            sb.AppendLine("    CASE WHEN a.isnullable = 1 THEN N'√' ELSE N'' END AS [允许空]");
            sb.AppendLine("FROM syscolumns a");
            // xtype 'U' selects user tables; dtproperties is left out by name even though it also
            // carries that type.
            sb.AppendLine("INNER JOIN sysobjects d ON d.id = a.id AND d.xtype = 'U' AND d.name <> 'dtproperties'");
            // The LEFT JOIN keeps a column even when no systypes row matches; its type then comes
            // back as NULL.
            sb.AppendLine("LEFT JOIN systypes b ON b.xusertype = a.xusertype");
            // smallid 0 marks the table description, and smallid = colid marks a column
            // description, the same roles as minor_id in the 2005 query.
            sb.AppendLine("LEFT JOIN sysproperties f ON f.id = d.id AND f.smallid = 0 AND f.name = 'MS_Description'");
            sb.AppendLine("LEFT JOIN sysproperties g ON g.id = a.id AND g.smallid = a.colid AND g.name = 'MS_Description'");
            // colorder keeps columns in their defined order within each table.
            sb.AppendLine("ORDER BY d.name, a.colorder");
            return sb.ToString();
        }

        /// <summary>
        /// 取所有用户表及其说明的SQL(SqlServer 2005及以上)
        /// </summary>
        /// <returns>SQL语句</returns>
        public static string getDatabaseSQL_2005()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT");
            sb.AppendLine("    t.name AS [表名],");
            // The same table-description lookup as the column query, with N'' when no description
            // exists.
            sb.AppendLine("    ISNULL(CONVERT(nvarchar(4000), p.value), N'') AS [表说明]");
            sb.AppendLine("FROM sys.tables t");
            // class 1 with minor_id 0 limits the match to descriptions on the table object itself,
            // not on its columns.
            sb.AppendLine("LEFT JOIN sys.extended_properties p ON p.class = 1 AND p.major_id = t.object_id AND p.minor_id = 0 AND p.name = 'MS_Description'");
            sb.AppendLine("WHERE t.is_ms_shipped = 0");
            sb.AppendLine("ORDER BY t.name");
            return sb.ToString();
        }

        /// <summary>
        /// 取所有用户表及其说明的SQL(SqlServer 2000)
        /// </summary>
        /// <returns>SQL语句</returns>
        public static string getDatabaseSQL_2000()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT");
            sb.AppendLine("    d.name AS [表名],");
            sb.AppendLine("    ISNULL(CONVERT(nvarchar(4000), f.value), N'') AS [表说明]");
            sb.AppendLine("FROM sysobjects d");
            sb.AppendLine("LEFT JOIN sysproperties f ON f.id = d.id AND f.smallid = 0 AND f.name = 'MS_Description'");
            // The same user-table filter as the 2000 column query, applied directly to sysobjects.
            sb.AppendLine("WHERE d.xtype = 'U' AND d.name <> 'dtproperties'");
            sb.AppendLine("ORDER BY d.name");
            return sb.ToString();
        }
    }
}
