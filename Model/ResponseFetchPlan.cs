/*
 * Reply to a plan fetch, holding the plan list, a Result flag and an ErrorString. The toJson
 * method turns it into JSON through JsonHelper.
 */
using System.Collections.Generic;
using Futil;

namespace Model
{
    public class ResponseFetchPlan
    {
        /// <summary>
        /// PlanList starts null, so code that reads it before it is set must check for null.
        /// </summary>
        private List<Plan> _PlanList;
        public List<Plan> PlanList
        {
            get { return _PlanList; }
            set { _PlanList = value; }
        }

        private bool _result;
        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }

        private string _errorString;
        public string ErrorString
        {
            get { return _errorString; }
            set { _errorString = value; }
        }

        public string toJson()
        {
            return JsonHelper.SerializeObject(this);
        }
    }
}
