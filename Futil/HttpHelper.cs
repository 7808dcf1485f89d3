/*
 * Writes a JSON string to the current response with a JSON content type and UTF-8 charset. The
 * text is appended, and ending the response is left to the caller.
 */
using System.Web;

namespace Futil
{
    /// <summary>
    /// HTTP输出
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// 向当前请求的响应写出JSON
        /// </summary>
        public static void ResponseJsonWrite(string json)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.ContentType = "application/json";
            response.Charset = "utf-8";
            response.Write(json);
        }
    }
}
