/*
 * Reads optype from the request, lower-cases it so matching ignores case, and routes the request
 * to one method. Login is answered here by serialising the Result of SessionBIZ.Login as JSON.
 * Every other operation gets the context from a fresh SettingBIZ and writes its own response.
 * IRequiresSessionState lets SessionBIZ read and write the session during these calls. An absent
 * or unknown optype matches no case, so nothing is written.
 */
using System.Web;
using System.Web.SessionState;
using Futil;

namespace Business
{
    /// <summary>
    /// 站点根目录handler.ashx的处理类，按optype调用设置模块的方法，返回JSON
    /// </summary>
    public class Handler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            // ASP.NET builds a new handler for each request, so no state carries over between
            // requests.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var biz = new SettingBIZ();
            switch ((context.Request["optype"] ?? string.Empty).ToLower())
            {
                case "login":
                    HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(SessionBIZ.Login(context)));
                    break;
                case "viewdiy":
                    biz.ViewDiyHND(context);
                    break;
                case "savediy":
                    biz.SaveDiyHND(context);
                    break;
                case "updateuserinfo":
                    biz.UpdateUserInfoHND(context);
                    break;
                case "updatepwd":
                    biz.UpdatePWDHND(context);
                    break;
                case "fetchmessagelist":
                    biz.FetchMessageList(context);
                    break;
                case "fetchmessageyear":
                    biz.FetchMessageYear(context);
                    break;
                case "viewlog":
                    biz.ViewLogHND(context);
                    break;
                case "fetchloglist":
                    biz.FetchLogList(context);
                    break;
                case "fetchlastestaccess":
                    // This is the one case that is not passed the context.
                    biz.FetchLastestAccess();
                    break;
            }
        }
    }
}
