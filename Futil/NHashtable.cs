/*
 * OrderedDictionary with string-keyed Add, Remove and a getter, so SQL builders walk parameters in
 * insertion order. The order matters because OleDb binds parameters by position.
 */
using System.Collections.Specialized;

namespace Futil
{
    /// <summary>
    /// 按加入顺序保存的键值对，先Remove再Add的键排在最后
    /// </summary>
    public class NHashtable : OrderedDictionary
    {
        /// <summary>
        /// 加入键值对
        /// </summary>
        public void Add(string key, object value)
        {
            // Adding a key that already exists throws ArgumentException.
            base.Add(key, value);
        }

        /// <summary>
        /// 删除键
        /// </summary>
        public void Remove(string key)
        {
            base.Remove(key);
        }

        /// <summary>
        /// 按键取值，不存在时为null
        /// </summary>
        public object this[string key]
        {
            get { return base[key]; }
        }
    }
}
