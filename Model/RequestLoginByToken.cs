/*
 * Request that carries only a TOKEN. The parse method builds it from a JSON string through
 * JsonHelper.
 */
using System;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Linq;
using Futil;

namespace Model
{
    public class RequestLoginByToken
    {
        public string TOKEN { get; set; }

        public static RequestLoginByToken parse(String json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestLoginByToken>(json);
        }
    }
}
