/*
 * Request body with a TOKEN and a FromTime string. ToObj builds it from JSON through JsonHelper.
 */
using System;
using Futil;

namespace Model
{
    public class RequestFetchPlan
    {
        public string TOKEN { get; set; }
        public string FromTime { get; set; }

        public static RequestFetchPlan ToObj(String json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestFetchPlan>(json);
        }
    }
}
