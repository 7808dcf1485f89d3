/*
 * Login request holding Name, Password and FromTime strings. The parse method builds an instance
 * from JSON through JsonHelper.
 */
using System;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Linq;
using Futil;

namespace Model
{
    public class RequestLogin
    {
        private string _name;
        public string Name 
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _password;
        public string Password 
        {
            get { return _password; }
            set { _password = value; }
        }
        private string _fromTime;
        /// <summary>
        /// FromTime is kept as a string, not a DateTime, so converting it to a time is left to the
        /// code that reads it.
        /// </summary>
        public string FromTime
        {
            get { return _fromTime; }
            set { _fromTime = value; }
        }
        public static RequestLogin parse(String json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestLogin>(json);
        }
    }
}
