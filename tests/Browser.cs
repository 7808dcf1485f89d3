using System.IO;
using System.Web;
using System.Web.SessionState;
using Business;

namespace Tests
{
    /// <summary>
    /// Calls the program's own handler in process, as http://localhost/handler.ashx?QUERY would,
    /// keeping one ASP.NET session across calls like a browser's cookie.
    /// </summary>
    public class Browser
    {
        readonly HttpSessionStateContainer _Session = new HttpSessionStateContainer("test", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

        public string Get(string query)
        {
            var writer = new StringWriter();
            var context = new HttpContext(new HttpRequest("", "http://localhost/handler.ashx", query), new HttpResponse(writer));
            SessionStateUtility.AddHttpSessionStateToContext(context, _Session);
            HttpContext.Current = context;
            TestDb.Install();
            new Handler().ProcessRequest(context);
            return writer.ToString();
        }
    }
}
