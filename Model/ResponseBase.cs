/*
 * A bare response with a bool Result, false by default, and an ErrorString, null until set.
 */
namespace Model
{
    public class ResponseBase
    {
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
    }
}
