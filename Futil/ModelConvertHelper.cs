/*
 * Maps each DataRow to a new T by matching column names to public writable properties, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Futil
{
    /// <summary>
    /// DataTable转为实体列表，列按名称对应属性并转换类型
    /// </summary>
    public static class ModelConvertHelper<T> where T : new()
    {
        /// <summary>
        /// DataTable转为实体列表
        /// </summary>
        public static IList<T> ConvertToModel(DataTable dt)
        {
            IList<T> list = new List<T>();
            foreach (DataRow dr in dt.Rows)
            {
                T t = new T();
                foreach (DataColumn column in dt.Columns)
                {
                    PropertyInfo pi = typeof(T).GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    // A column with no matching property, a read-only property or a DBNull cell is
                    // skipped, and the property keeps its default.
                    if (pi == null || !pi.CanWrite || dr[column] == DBNull.Value) continue;
                    // Nullable properties convert to their underlying type. For example, an int?
                    // property takes Convert.ChangeType(value, typeof(int)), which throws if the
                    // cell cannot convert.
                    Type type = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                    pi.SetValue(t, Convert.ChangeType(dr[column], type), null);
                }
                list.Add(t);
            }
            return list;
        }
    }
}
