/*
 * Login reply holding the result, error text, user names, TOKEN, CODE and FromTime, and toJson
 * serializes it through JsonHelper. UserId and Password stay on the object but carry Newtonsoft's
 * JsonIgnore attribute.
 */
using System;
using Futil;
using Newtonsoft.Json;

namespace Model
{
    public class ResponseLogin
    {
        //响应结果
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

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// CnUserName has no JsonIgnore, so it is written out alongside UserName.
        /// </summary>
        public string CnUserName { get; set; }

        private int _userId;
        /// <summary>
        /// Newtonsoft.Json skips properties marked JsonIgnore. UserId therefore stays out of its
        /// output and remains 0 when such JSON is read back.
        /// </summary>
        [JsonIgnoreAttribute]
        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private string _Password;
        /// <summary>
        /// The same attribute keeps Password out of Newtonsoft.Json output, and it reads back as
        /// null.
        /// </summary>
        [JsonIgnoreAttribute]
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        private string _TOKEN;
        public string TOKEN
        {
            get { return _TOKEN; }
            set { _TOKEN = value; }
        }

        private string _CODE;
        public string CODE
        {
            get { return _CODE; }
            set { _CODE = value; }
        }

        private string _fromTime;
        public string FromTime
        {
            get { return _fromTime; }
            set { _fromTime = value; }
        }

        public String toJson()
        {
            return JsonHelper.SerializeObject(this);
        }
    }
}
