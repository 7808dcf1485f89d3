/*
 * Finds properties marked with DbKeyAttribute so the data layer knows which column is the key on
 * insert, update and fetch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Futil
{
    /// <summary>
    /// 读取实体的主键等特性
    /// </summary>
    public static class ReflectHelper
    {
        /// <summary>
        /// 第一个主键属性，没有时为null
        /// </summary>
        public static PropertyInfo getFirstDbKeyField<T>()
        {
            // With several key properties, the first in GetProperties order wins, and reflection
            // does not promise declaration order.
            return getDbKeyFields<T>().FirstOrDefault();
        }

        /// <summary>
        /// 所有主键属性
        /// </summary>
        public static List<PropertyInfo> getDbKeyFields<T>()
        {
            return typeof(T).GetProperties().Where(p => p.IsDefined(typeof(DbKeyAttribute), true)).ToList();
        }

        /// <summary>
        /// 只读字段，实体没有标记只读的字段
        /// </summary>
        public static List<PropertyInfo> getDbOnlyReadFields<T>()
        {
            // Always empty, so no field is treated as read-only.
            return new List<PropertyInfo>();
        }

        /// <summary>
        /// 主键是否由数据库编号，是则新增时不写入
        /// </summary>
        public static bool IsUseWithDescription(PropertyInfo property)
        {
            // True for any property that carries DbKeyAttribute, so a key returned by
            // getFirstDbKeyField always passes.
            return property.IsDefined(typeof(DbKeyAttribute), true);
        }
    }
}
