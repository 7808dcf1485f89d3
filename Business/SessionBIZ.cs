/*
 * Keeps the logged-in Users record in the ASP.NET session under one fixed key. Login checks the
 * posted credentials and stores the user, FetchCurrUser reads it back, and Refresh reloads it from
 * the database by its ID.
 */
using System;
using System.Web;
using Futil;
using Model;

namespace Business
{
    /// <summary>
    /// 当前登录人员，保存在ASP.NET会话中
    /// </summary>
    public static class SessionBIZ
    {
        private const string _UserKey = "USER";

        //当前登录人员
        public static Users FetchCurrUser()
        {
            // Returns null when nobody has logged in or the stored value is not a Users.
            return HttpContext.Current.Session[_UserKey] as Users;
        }

        //修改后从数据库重新读取当前登录人员
        public static void Refresh()
        {
            // Requires a logged-in user, since the ID is read from FetchCurrUser's result.
            HttpContext.Current.Session[_UserKey] = new Callano_DbContext("fyydbconn").Users.Fetch(FetchCurrUser().ID);
        }

        //登录，密码与修改密码时同样以MD5保存
        public static Result Login(HttpContext context)
        {
            var result = new Result();
            try
            {
                var param = new NHashtable();
                param.Add("LOGINNAME", context.Request["LOGINNAME"] ?? string.Empty);
                var user = new Callano_DbContext("fyydbconn").Users.Fetch("select * from users where LOGINNAME = @LOGINNAME", param);
                var password = context.Request["PASSWORD"] ?? string.Empty;
                // Hashes the posted password with MD5 and compares it to the stored value. An
                // unknown login name and a wrong password give the same message.
                if (user == null || System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(password, "MD5") != user.PASSWORD)
                {
                    result.Success = false;
                    result.ErrorString = "用户名或密码错误！";
                    return result;
                }
                context.Session[_UserKey] = user;
                result.Success = true;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                // Any database or request failure becomes a failed Result carrying the full
                // exception text instead of an error response.
                result.ErrorString = ex.ToString();
                return result;
            }
        }
    }
}
