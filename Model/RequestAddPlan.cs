/*
 * Request body with a TOKEN and a list of plans to add. ToObj builds it from JSON through
 * JsonHelper.
 */
using Futil;
using System;
using System.Collections.Generic;

namespace Model
{
    public class RequestAddPlan
    {
        public string TOKEN { get; set; }
        public List<Plan> PlanList { get; set; }

        public static RequestAddPlan ToObj(String json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestAddPlan>(json);
        }
    }
}
