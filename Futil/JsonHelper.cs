/*
 * Thin wrappers over Newtonsoft JsonConvert with its default settings, except for an optional date
 * format. Deserialisation throws on malformed JSON or on values that do not fit T.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Futil
{
    /// <summary>
    /// JSON序列化，基于Newtonsoft，遵守[JsonIgnore]
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 对象转为JSON
        /// </summary>
        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        /// <summary>
        /// 对象转为JSON，日期按指定格式输出
        /// </summary>
        public static string SerializeObject(object o, string dateTimeFormat)
        {
            // IsoDateTimeConverter writes every DateTime with this format string. For example,
            // yyyy-MM-dd drops the time part.
            return JsonConvert.SerializeObject(o, new IsoDateTimeConverter() { DateTimeFormat = dateTimeFormat });
        }

        /// <summary>
        /// JSON转为对象
        /// </summary>
        public static T DeserializeJsonToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// JSON数组转为对象列表
        /// </summary>
        public static List<T> DeserializeJsonToList<T>(string json)
        {
            // Expects a JSON array at the top level.
            return JsonConvert.DeserializeObject<List<T>>(json);
        }
    }
}
