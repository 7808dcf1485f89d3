/*
 * Reply to an add-plan request, with a Result flag, an ErrorString and SuccGUIDList. ToOBJ reads
 * it back from JSON through JsonHelper.
 */
using System;
using System.Collections.Generic;
using Futil;

namespace Model
{
    public class ResponseAddPlan
    {
        /// <summary>
        /// SuccGUIDList has no initializer, so it is null until set.
        /// </summary>
        public List<String> SuccGUIDList { get; set; }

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

        public static ResponseAddPlan ToOBJ(String json)
        {
            return JsonHelper.DeserializeJsonToObject<ResponseAddPlan>(json);
        }
    }
}
