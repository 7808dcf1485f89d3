/*
 * Serves the settings endpoints of a web application. It covers reading and saving the user's
 * customization code and deriving a theme suffix from it, updating nickname, email and password,
 * paging the user's messages and access-log entries, and building a list of recent activity. The
 * HND methods and the list fetchers write a JSON-serialized Result straight to the response
 * through HttpHelper, while ViewDiy, SaveDiy, UpdateUserInfo, UpdatePWD and FetchLog return the
 * Result so other code can reuse it. The user-facing operations read the current user from
 * SessionBIZ and persist through the instance's _Callano_DbContext. Access-log URLs become
 * readable page names by matching them against the fixed ordered table from CreateURLList. The
 * authorization methods replace and query rows in the auth table keyed by data type and record id,
 * limited to active person rows that share the current user's USERCODE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;

using Futil;
using Galritix;
using Model;

namespace Business
{
    /// <summary>
    /// Holds no per-user state of its own: each call looks up the current user through SessionBIZ,
    /// so one instance can serve any request, but each instance opens its own database context
    /// through the fields at the bottom.
    /// </summary>
    public class SettingBIZ
    {
        /// <summary>
        /// Reads positions 68 to 71 of the user's DIYCODE as on/off flags and returns a
        /// stylesheet-name suffix. The positions are tested in order and the first '1' decides: a
        /// '1' at 68 forces the default (empty) suffix even if 69 to 71 are also set. For example,
        /// a code with '0' at 68 and '1' at both 69 and 70 yields "-black", not "-green". Any code
        /// with no '1' in those four positions also gives the empty suffix.
        /// </summary>
        public static string CssName
        {
            get
            {
                if (String.IsNullOrEmpty(SessionBIZ.FetchCurrUser().DIYCODE)) return string.Empty;
                // Codes shorter than 72 characters fall back to the default, which also guarantees
                // that index 71, the highest one read below, is in range.
                if (SessionBIZ.FetchCurrUser().DIYCODE.Length < 72) return string.Empty;
                if (SessionBIZ.FetchCurrUser().DIYCODE[68] == '1') return string.Empty;
                if (SessionBIZ.FetchCurrUser().DIYCODE[69] == '1') return "-black"; //黑
                if (SessionBIZ.FetchCurrUser().DIYCODE[70] == '1') return "-green"; //绿
                if (SessionBIZ.FetchCurrUser().DIYCODE[71] == '1') return "-purple"; //紫
                return string.Empty;
            }
        }
        /// <summary>
        /// Narrows CssName down to the single black variant: green and purple users get the empty
        /// suffix here. Pages that use this property therefore only switch resources for the black
        /// theme.
        /// </summary>
        public static string CssName2
        {
            get
            {
                if (CssName.Equals("-black")) return "-black"; //黑
                return string.Empty;
            }
        }
        /// <summary>
        /// The AppSettings indexer returns null for a missing key rather than throwing, so "local"
        /// is only returned when reading the configuration itself raises an exception.
        /// </summary>
        public static string DeployMode
        {
            get
            {
                try { return System.Configuration.ConfigurationManager.AppSettings["deploymode"]; }
                catch { return "local"; }
            }
        }
        /// <summary>
        /// Same pattern as DeployMode: an absent key yields null, and the empty string comes back
        /// only when reading the configuration throws.
        /// </summary>
        public static string EMKEY
        {
            get
            {
                try { return System.Configuration.ConfigurationManager.AppSettings["emkey"]; }
                catch { return ""; }
            }
        }
        /// <summary>
        /// Same fallback rule as EMKEY: null for a missing key, empty string only on a
        /// configuration exception.
        /// </summary>
        public static string EMTOKEN
        {
            get
            {
                try { return System.Configuration.ConfigurationManager.AppSettings["emtoken"]; }
                catch { return ""; }
            }
        }
        /// <summary>
        /// A fixed literal, not read from configuration, so changing it needs a rebuild.
        /// </summary>
        public static string SiteTitle
        {
            get
            {
                return "OKTODO";
            }
        }
        /// <summary>
        /// Like the other configuration readers, returns null when the key is absent and the empty
        /// string only if reading the configuration throws.
        /// </summary>
        public static string WINVER
        {
            get
            {
                try { return System.Configuration.ConfigurationManager.AppSettings["winver"]; }
                catch { return ""; }
            }
        }
        /// <summary>
        /// Same null-or-empty fallback behaviour as WINVER.
        /// </summary>
        public static string DESKVER
        {
            get
            {
                try { return System.Configuration.ConfigurationManager.AppSettings["deskver"]; }
                catch { return ""; }
            }
        }
        /// <summary>
        /// Same null-or-empty fallback behaviour as WINVER.
        /// </summary>
        public static string ANDVER
        {
            get
            {
                try { return System.Configuration.ConfigurationManager.AppSettings["andver"]; }
                catch { return ""; }
            }
        }
        //查看DIY
        public void ViewDiyHND(HttpContext context)
        {
            // Serializes whatever ViewDiy returns, including the failure case, so the client
            // always receives a Result object and must check Success.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ViewDiy(context)));
        }
        /// <summary>
        /// Returns the user's DIYCODE as the only element of Data. A user without a code produces a
        /// one-item list holding null, not an empty list. Any exception, including one from the
        /// session lookup, is reported as its full ToString text in ErrorString.
        /// </summary>
        public Result<string> ViewDiy(HttpContext context)
        {
            var result = new Result<string>();
            try
            {
                result.Success = true;
                var user = SessionBIZ.FetchCurrUser();
                result.Data = new List<string>();
                result.Data.Add(user.DIYCODE);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //保存DIY
        public void SaveDiyHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(SaveDiy(context)));
        }

        /// <summary>
        /// Stores the raw DIYCODE request value on the current user and writes the whole user row.
        /// The value gets no length or format check here, so CssName only honours it later if it is
        /// at least 72 characters. Unlike UpdateUserInfo, no SessionBIZ.Refresh follows the update.
        /// </summary>
        public Result SaveDiy(HttpContext context)
        {
            var result = new Result();
            try
            {
                //参数
                var diycode = context.Request["DIYCODE"];
                // An empty value is rejected, so this endpoint cannot clear an existing code.
                if (String.IsNullOrEmpty(diycode))
                {
                    result.Success = false;
                    result.ErrorString = "参数不全！";
                    return result;
                }
                var user = SessionBIZ.FetchCurrUser();
                user.DIYCODE = diycode;
                user.EDITTIME = System.DateTime.Now;
                // Success and message come from the database update result, so a failed write is
                // reported to the client rather than thrown.
                var ex = _Callano_DbContext.Users.Update(user);
                result.Success = ex.Success;
                result.ErrorString = ex.ResultString;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        //修改登录人员基础信息
        public void UpdateUserInfoHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(UpdateUserInfo(context)));
        }

        /// <summary>
        /// Validation runs in a fixed order: nickname present, email present, email format, email
        /// not used by another user, then the optional verification code. Each failure returns at
        /// once with its own message. USERNAME, EMAIL and possibly USERTYPE are assigned on the
        /// fetched user object before the uniqueness and code checks. A return from those checks
        /// therefore leaves the object changed but never calls Update.
        /// </summary>
        public Result UpdateUserInfo(HttpContext context)
        {
            var result = new Result();
            try
            {
                //参数
                var NC = context.Request["NC"];
                if (String.IsNullOrEmpty(NC))
                {
                    result.Success = false;
                    result.ErrorString = "请输入昵称！";
                    return result;
                }
                var EMAIL = context.Request["EMAIL"];
                if (String.IsNullOrEmpty(EMAIL))
                {
                    result.Success = false;
                    result.ErrorString = "请输入邮箱！";
                    return result;
                }
                if (!ValidateHelper.IsValidEmail(EMAIL))
                {
                    result.Success = false;
                    result.ErrorString = "邮箱格式不正确！";
                    return result;
                }
                var EMAILCODE = context.Request["EMAILCODE"];
                var user = SessionBIZ.FetchCurrUser();
                user.USERNAME = NC;
                // Changing the email resets USERTYPE to 0 and clears the stored test code. As a
                // result, a verification code sent in the same request as a new address is
                // compared against an empty string and is always refused at the check below.
                if (EMAIL!=user.EMAIL)
                {
                    user.USERTYPE = 0;
                    user.EMAILTESTCODE = string.Empty;
                }
                user.EMAIL = EMAIL;
                var param = new NHashtable();
                param.Add("EMAIL", EMAIL);
                // Counts other users with this email. The current user's own ID is excluded, so
                // resubmitting an unchanged email passes. The ID is converted to an int before it
                // is concatenated into the query text, and the email goes in as a parameter.
                if (_Callano_DbContext.FetchBaseDbLogic().FetchCount("select count(1) from Users where EMAIL = @EMAIL and ID <> "+user.ID.ToInt(),param) > 0)
                {
                    result.Success = false;
                    result.ErrorString = "邮箱已存在！";
                    return result;
                }
                // The code is optional. When it is absent, USERTYPE keeps whatever the
                // email-change step left it as. When it is present it must equal EMAILTESTCODE
                // exactly: a match with an unchanged email sets USERTYPE to 100, and a mismatch
                // fails the whole update.
                if (!String.IsNullOrEmpty(EMAILCODE))
                {
                    if (EMAILCODE == user.EMAILTESTCODE)
                    {
                        user.USERTYPE = 100;
                    }
                    else
                    {
                        result.Success = false;
                        result.ErrorString = "邮箱验证码不正确！";
                        return result;
                    }
                }
                user.EDITTIME = System.DateTime.Now;
                var ex = _Callano_DbContext.Users.Update(user);
                // USERTYPE is echoed back in OBJ2 so the client learns whether the account ended
                // up at 0 or 100 without another request.
                result.OBJ2 = user.USERTYPE.ToInt();
                result.Success = ex.Success;
                result.ErrorString = ex.ResultString;
                if (result.Success)
                {
                    // The session copy is reloaded only after a successful write, so later calls
                    // in this session see the new nickname, email and USERTYPE.
                    SessionBIZ.Refresh();
                }
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        //修改登录密码
        public void UpdatePWDHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(UpdatePWD(context)));
        }

        /// <summary>
        /// Requires all three fields, checks that the two new entries are identical, then verifies
        /// the old password. The old password is hashed with the framework's MD5 helper, which
        /// returns uppercase hex, and compared case-sensitively to the stored PASSWORD. A stored
        /// hash in any other form would never match. The new password is hashed the same way before
        /// the user row is updated.
        /// </summary>
        public Result UpdatePWD(HttpContext context)
        {
            var result = new Result();
            try
            {
                //参数
                var OLDPWD = context.Request["OLDPWD"];
                var NEWPWD1 = context.Request["NEWPWD1"];
                var NEWPWD2 = context.Request["NEWPWD2"];
                if (String.IsNullOrEmpty(OLDPWD))
                {
                    result.Success = false;
                    result.ErrorString = "请输入原密码！";
                    return result;
                }
                if (String.IsNullOrEmpty(NEWPWD1))
                {
                    result.Success = false;
                    result.ErrorString = "请输入新密码！";
                    return result;
                }
                if (String.IsNullOrEmpty(NEWPWD2))
                {
                    result.Success = false;
                    result.ErrorString = "请输入确认新密码！";
                    return result;
                }
                // This is an exact, case-sensitive string comparison of the two new entries.
                if (NEWPWD1 != NEWPWD2)
                {
                    result.Success = false;
                    result.ErrorString = "两次密码输入不一致！";
                    return result;
                }
                var user = SessionBIZ.FetchCurrUser();
                // The stored value is a hash, so the old password can only be checked by hashing
                // the input the same way and comparing the results.
                if (System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(OLDPWD, "MD5") != user.PASSWORD)
                {
                    result.Success = false;
                    result.ErrorString = "原密码错误！";
                    return result;
                }
                user.PASSWORD = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(NEWPWD1, "MD5");
                user.EDITTIME = System.DateTime.Now;
                var ex = _Callano_DbContext.Users.Update(user);
                result.Success = ex.Success;
                result.ErrorString = ex.ResultString;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        //查询消息管理分页列表
        public void FetchMessageList(HttpContext context)
        {
            var result = new Result<Message>();
            result.Data = new List<Message>();
            try
            {
                //查询条件                
                string searchyear = context.Request["YEAR"];
                string searchmonth = context.Request["MONTH"];
                string pageindex = context.Request["PAGEINDEX"];
                string keyword = context.Request["KEYWORD"];
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                var pagedquery = new PagedQuery();
                pagedquery.IdField = "ID";
                pagedquery.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);
                pagedquery.PageSize = _PageSize;
                // ORDERBY selects the column ("1" for CONTENT, "2" for ADDTIME), and ORDERTYPE "0"
                // appends desc while any other value appends asc. For example, ORDERBY=2 with
                // ORDERTYPE=0 gives "ADDTIME desc". Without ORDERBY the newest messages come
                // first.
                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            pagedquery.SortClause = "CONTENT ";
                            break;
                        case "2":
                            pagedquery.SortClause = "ADDTIME ";
                            break;
                    }
                    pagedquery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pagedquery.SortClause = "ADDTIME desc";
                }
                var searchbean = new Message();
                // Restricting the search bean to the current user's ID as receiver is what keeps
                // one user's messages out of another's list.
                searchbean.RECEIVER_ID =SessionBIZ.FetchCurrUser().ID.ToInt();
                if (!string.IsNullOrEmpty(keyword))
                {
                    // The keyword is wrapped in % wildcards as a contains-pattern on CONTENT.
                    searchbean.CONTENT = "%" + keyword + "%";
                }
                //年
                if (!string.IsNullOrEmpty(searchyear))
                {
                    // Only the integer result of the conversion is appended, so the clause reads,
                    // for instance, "year(ADDTIME)=" followed by digits.
                    pagedquery.WhereClause = pagedquery.WhereClause + "year(ADDTIME)=" + Convert.ToInt32(searchyear);
                }
                //月
                if (!string.IsNullOrEmpty(searchmonth))
                {
                    // The " and " joiner is added only when a year clause already exists. With
                    // MONTH=5 alone the clause is just "month(ADDTIME)=5", and with both fields it
                    // becomes the year clause, " and ", then the month clause.
                    if (!string.IsNullOrEmpty(pagedquery.WhereClause))
                    {
                        pagedquery.WhereClause += " and ";
                    }
                    pagedquery.WhereClause = pagedquery.WhereClause + "month(ADDTIME)=" + Convert.ToInt32(searchmonth);
                }
                result.Data = _Callano_DbContext.Message.FetchPageList(searchbean, pagedquery);
                // Messages of TYPE 1 carry a friend-record id in BIZID. The friend row's USERID
                // leads to the sending user, whose name replaces the stored content with the text
                // "<name> sent you a friend request". If either lookup finds nothing, the stored
                // content is kept. Each such message costs two extra queries.
                foreach (Message item in result.Data)
                {
                    if (item.TYPE == 1)
                    {
                        var friend = _Callano_DbContext.Friend.Fetch(item.BIZID.ToInt());
                        if (friend != null)
                        {
                            var person = _Callano_DbContext.Users.Fetch(friend.USERID.ToInt());
                            if (person != null)
                            {
                                item.CONTENT = person.USERNAME+" 向您发送添加朋友请求！";
                            }
                        }
                    }
                }
                result.Success = true;
                // The total comes from a separate count query, so paging on the client relies on
                // Total and PageSize together.
                result.Total = _Callano_DbContext.Message.FetchCount(pagedquery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            // Dates in the message list are serialized to minute precision.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }
        //查询消息管理-有记录的年
        public void FetchMessageYear(HttpContext context)
        {
            var result = new Result<IKey>();
            try
            {
                //SQL
                var sql = "select distinct '0' name,year(addtime) value from message where receiver_id="+SessionBIZ.FetchCurrUser().ID+" order by value desc";
                //查询
                var list_all = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Message.FetchDataTable(sql)).ToList();
                result.Data = list_all;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }

        //查看日志
        public void ViewLogHND(HttpContext context)
        {
            // Log details are serialized with seconds, unlike the message list.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchLog(context),"yyyy-MM-dd HH:mm:ss"));
        }
        /// <summary>
        /// Loads one access-log row by ID and adds a display page name. A row that belongs to
        /// another user gets the same "not found" message as a missing one, so the response does
        /// not reveal whether the ID exists.
        /// </summary>
        public Result<AccesslogEX> FetchLog(HttpContext context)
        {
            var result = new Result<AccesslogEX>();
            try
            {
                //参数
                var strID = context.Request["ID"];
                if (String.IsNullOrEmpty(strID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                var ID = ConvertHelper.stringToInt(strID);
                var bean = _Callano_DbContext.Accesslog.Fetch(ID);
                if (bean == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (bean.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                var model = new AccesslogEX(bean);
                // Only URLs that start with this request's host authority (host and, if any, port)
                // plus a table path can match. Entries recorded under another host name fall
                // through to "Other".
                var url = System.Web.HttpContext.Current.Request.Url.Authority;
                // The loop does not stop at the first hit, so the last matching table entry wins.
                // For a URL ending in "/handler.ashx?optype=diaryadd#7", both the plain diaryadd
                // entry and the later "diaryadd#" entry are prefixes, and the later one, the edit
                // label, is kept.
                foreach (var item in CreateURLList())
                {
                    var urlname = url + item.Code;
                    if (model.URL.Length >= urlname.Length && model.URL.Substring(0, urlname.Length) == urlname)
                    {
                        model.PAGENAME = item.Name;
                    }
                }
                //没找到
                if (string.IsNullOrEmpty(model.PAGENAME))
                {
                    // Any URL that matched no table entry is labelled "Other" rather than left
                    // blank.
                    model.PAGENAME = "其他";
                }
                result.Success = true;
                result.Data = new List<AccesslogEX>();
                result.Data.Add(model);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //查询日志管理分页列表
        public void FetchLogList(HttpContext context)
        {
            var result = new Result<AccesslogEX>();
            result.Data = new List<AccesslogEX>();
            try
            {
                //查询条件
                string pageindex = context.Request["PAGEINDEX"];
                string module = context.Request["MODULE"];
                string keyword = context.Request["KEYWORD"];
                string date = context.Request["DATE"];
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                var pagedquery = new PagedQuery();
                pagedquery.IdField = "ID";
                pagedquery.SortClause = "ID desc";
                pagedquery.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);
                var searchbean = new Accesslog();
                searchbean.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                pagedquery.PageSize = _PageSize;
                if (!string.IsNullOrEmpty(keyword))
                {
                    // The same pattern is put on both URL and IP, so one keyword can match either
                    // column.
                    searchbean.URL = "%" + keyword + "%";
                    searchbean.IP = "%" + keyword + "%";
                }
                if (!String.IsNullOrEmpty(date))
                {
                    // Convert.ToDateTime parses with the current culture and throws on an
                    // unparseable value, which ends in the error result. The clause pins year,
                    // month and day separately, so any time of that day matches.
                    DateTime searchDay = Convert.ToDateTime(date);
                    pagedquery.WhereClause = "year(accesstime)=" + searchDay.Year + " and month(accesstime)=" + searchDay.Month + " and day(accesstime)=" + searchDay.Day ;
                }
                if (!string.IsNullOrEmpty(module))
                {
                    searchbean.MODULE = Convert.ToInt32(module);
                }
                // ORDERBY "1", "2" and "3" sort by MODULE, ACCESSTIME and IP respectively, and
                // ORDERTYPE "0" appends desc, otherwise asc. Without ORDERBY the highest IDs come
                // first.
                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            pagedquery.SortClause = "MODULE ";
                            break;
                        case "2":
                            pagedquery.SortClause = "ACCESSTIME ";
                            break;
                        case "3":
                            pagedquery.SortClause = "IP ";
                            break;
                    }
                    pagedquery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pagedquery.SortClause = "id desc";
                }
                var searchresult = _Callano_DbContext.Accesslog.FetchPageList(searchbean, pagedquery);
                // The host authority and the URL table are fetched once, outside the loop, because
                // they are the same for every row on the page.
                var url = System.Web.HttpContext.Current.Request.Url.Authority;
                var urllist = CreateURLList();
                foreach (var item in searchresult)
                {
                    var model = new AccesslogEX(item);
                    //比对URL获取显示名称
                    foreach (var urlitem in urllist)
                    {
                        var urlname = url + urlitem.Code;
                        // As in FetchLog, every entry is tested and the last prefix match sets the
                        // name, which is why each "#" edit entry must stay after its plain
                        // counterpart in the table.
                        if (item.URL.Length >= urlname.Length && item.URL.Substring(0, urlname.Length) == urlname)
                        {
                            model.PAGENAME = urlitem.Name;
                        }
                    }
                    //没找到
                    if (string.IsNullOrEmpty(model.PAGENAME))
                    {
                        model.PAGENAME = "其他";
                    }
                    result.Data.Add(model);
                }
                result.Success = true;
                result.Total = _Callano_DbContext.Accesslog.FetchCount(pagedquery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result,"yyyy-MM-dd HH:mm:ss"));
        }
        //创建URL列表
        public List<Key> CreateURLList()
        {
            var urllist = new List<Key>();
            var one = new Key();
            one.Code = "/diaryadd.html";
            one.Name = "日志新建页面";
            urllist.Add(one);
            one = new Key();
            // The handler entries include the optype query value, so different operations on the
            // same handler get different names.
            one.Code = "/handler.ashx?optype=diaryadd";
            one.Name = "日志新建";
            urllist.Add(one);
            one = new Key();
            // The trailing "#" separates an edit call from a plain create call. Because it comes
            // after the plain entry, the last-match rule in the log views labels it as an edit.
            one.Code = "/handler.ashx?optype=diaryadd#";
            one.Name = "日志编辑";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=diarydel";
            one.Name = "日志删除";
            urllist.Add(one);
            one = new Key();
            one.Code = "/diarycld.html";
            one.Name = "日志日历页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/diaryimport.html";
            one.Name = "日志导入页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/diarylist.html";
            one.Name = "日志列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/diarytimeline.html";
            one.Name = "日志时间线页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/diary/diaryview.html";
            one.Name = "日志详情页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/plan/planadd.html";
            one.Name = "计划新增页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=planadd";
            one.Name = "计划新建";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=planadd#";
            one.Name = "计划编辑";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=plandel";
            one.Name = "计划删除";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/plan/plancld.html";
            one.Name = "计划日历页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/plan/planimport.html";
            one.Name = "计划导入页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/plan/planlist.html";
            one.Name = "计划列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/plan/plantask.html";
            one.Name = "计划任务列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/plan/plantimeline.html";
            one.Name = "计划时间线页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/plan/planview.html";
            one.Name = "计划详情页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/plan/planxiangxian.html";
            one.Name = "计划象限页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/events/eventadd.html";
            one.Name = "事件新建页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=eventadd";
            one.Name = "事件新建";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=eventadd#";
            one.Name = "事件编辑";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=eventsdel";
            one.Name = "事件删除";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/events/eventcld.html";
            one.Name = "事件日历页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/events/eventgrid.html";
            one.Name = "事件看板页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/events/eventimport.html";
            one.Name = "事件导入页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/events/eventlist.html";
            one.Name = "事件列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/events/eventtimeline.html";
            one.Name = "事件时间线页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/events/eventview.html";
            one.Name = "事件详情页面";
            urllist.Add(one);

            one = new Key();
            // The dictionary pages share one path and differ only in the dictype query value, so
            // the query string is part of the code to tell the categories apart.
            one.Code = "/biz/dic/diclist.html?dictype=events";
            one.Name = "事件分类页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/dic/diclist.html?dictype=events";
            one.Name = "事件分类页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/dic/dicadd.html?dictype=events";
            one.Name = "事件分类新建页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/dic/diclist.html?dictype=accounts";
            one.Name = "记账分类页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/dic/dicadd.html?dictype=accounts";
            one.Name = "记账分类新建页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/dic/diclist.html?dictype=doc";
            one.Name = "文档分类页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/dic/dicadd.html?dictype=doc";
            one.Name = "文档分类新建页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/dic/diclist.html?dictype=person";
            one.Name = "人员分类页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/dic/dicadd.html?dictype=person";
            one.Name = "人员分类新建页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/account/accountadd.html";
            one.Name = "记账新建页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=accountadd";
            one.Name = "记账新建";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=accountadd#";
            one.Name = "记账编辑";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=accountdel";
            one.Name = "记账删除";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/account/accountimport.html";
            one.Name = "记账导入页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/account/accountlist.html";
            one.Name = "记账列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/account/accountreport.html";
            one.Name = "记账报表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/account/accounttimeline.html";
            one.Name = "记账时间线页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/account/accountview.html";
            one.Name = "记账详情页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/doc/docadd.html";
            one.Name = "文档新建页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=docadd";
            one.Name = "文档新建";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=docadd#";
            one.Name = "文档编辑";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=docdel";
            one.Name = "文档删除";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/doc/docimport.html";
            one.Name = "文档导入页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/doc/doclist.html";
            one.Name = "文档列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/doc/doctimeline.html";
            one.Name = "文档时间线页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/doc/doctreelist.html";
            one.Name = "文档树列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/doc/docview.html";
            one.Name = "文档详情页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/person/personadd.html";
            one.Name = "人员新建页面";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=personadd";
            one.Name = "人员新建";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=personadd#";
            one.Name = "人员编辑";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=persondel";
            one.Name = "人员删除";
            urllist.Add(one);
            one = new Key();
            one.Code = "/biz/person/personimport.html";
            one.Name = "人员导入页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/person/personlist.html";
            one.Name = "人员列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/person/teamtreelist.html";
            one.Name = "团队树列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/person/personview.html";
            one.Name = "人员详情页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/setting/log.html";
            one.Name = "日志列表页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/setting/pwdupdate.html";
            one.Name = "密码修改页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/setting/userinfo.html";
            one.Name = "人员基础信息页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/portal.html";
            one.Name = "我的桌面页面";
            urllist.Add(one);

            one = new Key();
            one.Code = "/biz/search.html";
            one.Name = "全局搜索页面";
            urllist.Add(one);

            // The login page is also labelled, so sign-in visits show a name instead of "Other" in
            // the log views.
            one = new Key();
            one.Code = "/login.html";
            one.Name = "登录";
            urllist.Add(one);

            // Generic category handler calls. Their "#" edit entry follows the plain one, like the
            // other handler pairs.
            one = new Key();
            one.Code = "/handler.ashx?optype=dicadd";
            one.Name = "分类新建";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=dicadd#";
            one.Name = "分类编辑";
            urllist.Add(one);
            one = new Key();
            one.Code = "/handler.ashx?optype=dicdel";
            one.Name = "分类删除";
            urllist.Add(one);
            return urllist;
        }
        //查询最近记录
        public void FetchLastestAccess()
        {
            var result = new Result<Key>();
            try
            {
                var urllist = CreateURLList();
                var thislogs = _Callano_DbContext.Accesslog.FetchList("select * from accesslog where year(accesstime)=" + DateTime.Now.Year + " and month(accesstime)=" + DateTime.Now.Month + " and day(accesstime)=" + DateTime.Now.Day+" and userid="+SessionBIZ.FetchCurrUser().ID+" order by accesstime desc");                
                var loglist = new List<Key>();
                foreach (var accesslog in thislogs)
                {
                    if (loglist.Where(p => accesslog.URL.IndexOf(p.Code) > -1).Count() == 0 && accesslog.URL.IndexOf("handler.ashx") == -1)
                    {
                        if (accesslog.MODULE >= 1 && accesslog.MODULE <= 6)
                        {
                            // The scheme is prefixed because the stored URL starts at the host,
                            // and Uri needs an absolute address before its Query can be parsed for
                            // the id value.
                            Uri uri = new Uri("http://" + accesslog.URL);//加上"http://",以补全URL中可能存在的缺省值，
                            string searchid = System.Web.HttpUtility.ParseQueryString(uri.Query)["id"];
                            var logkey = new Key();
                            // Code keeps everything from the first "/" onward, meaning the path
                            // and query without the host. It is both the dedupe key and the string
                            // matched against the URL table.
                            logkey.Code = accesslog.URL.Substring(accesslog.URL.IndexOf("/"), accesslog.URL.Length - accesslog.URL.IndexOf("/"));
                            // Here the first table entry whose Code occurs in the path wins. A row
                            // that matches no entry is still added, with a null Name.
                            var p = urllist.Where(item => logkey.Code.IndexOf(item.Code) > -1).FirstOrDefault();
                            if (p != null)
                            {
                                // The name is the access time, "#", and the table name with the
                                // word "page" removed, so the client can split the time off at
                                // "#".
                                logkey.Name = accesslog.ACCESSTIME.ToDateString("HH:mm:ss") + "#" + p.Name.Replace("页面", string.Empty);
                                // When an id is present the visit concerned an existing record, so
                                // the word "new" is changed to "edit" and the record's title is
                                // appended. A non-numeric id makes Convert.ToInt32 throw, and the
                                // whole list then returns as an error.
                                if (!string.IsNullOrEmpty(searchid))
                                {
                                    logkey.Name = logkey.Name.Replace("新建", "编辑");
                                    // The module number selects the table: 1 diary, 2 plan, 3
                                    // events, 4 account, 5 doc, 6 person. Each title longer than
                                    // ten characters is cut to its first ten plus "...", so a
                                    // fourteen-character title shows ten characters and the
                                    // ellipsis.
                                    switch (accesslog.MODULE)
                                    {
                                        case 1:
                                            var diary = _Callano_DbContext.Diary.Fetch(Convert.ToInt32(searchid).ToLong());
                                            if (diary != null)
                                            {
                                                logkey.Name += "【" + (diary.CONTENT2.Length > 10 ? diary.CONTENT2.Substring(0, 10) + "..." : diary.CONTENT2) + "】";
                                            }
                                            break;
                                        case 2:
                                            var plan = _Callano_DbContext.Plan.Fetch(Convert.ToInt32(searchid).ToLong());
                                            if (plan != null)
                                            {
                                                logkey.Name += "【" + (plan.PLANNAME.Length > 10 ? plan.PLANNAME.Substring(0, 10) + "..." : plan.PLANNAME) + "】";
                                            }
                                            break;
                                        case 3:
                                            var events = _Callano_DbContext.Events.Fetch(Convert.ToInt32(searchid).ToLong());
                                            if (events != null)
                                            {
                                                logkey.Name += "【" + (events.CONTENT2.Length > 10 ? events.CONTENT2.Substring(0, 10) + "..." : events.CONTENT2) + "】";
                                            }
                                            break;
                                        case 4:
                                            var account = _Callano_DbContext.Account.Fetch(Convert.ToInt32(searchid).ToLong());
                                            if (account != null)
                                            {
                                                logkey.Name += "【" + (account.CONTENT2.Length > 10 ? account.CONTENT2.Substring(0, 10) + "..." : account.CONTENT2) + "】";
                                            }
                                            break;
                                        case 5:
                                            var doc = _Callano_DbContext.Doc.Fetch(Convert.ToInt32(searchid).ToLong());
                                            if (doc != null)
                                            {
                                                logkey.Name += "【" + (doc.TITLE.Length > 10 ? doc.TITLE.Substring(0, 10) + "..." : doc.TITLE) + "】";
                                            }
                                            break;
                                        case 6:
                                            var person = _Callano_DbContext.Person.Fetch(Convert.ToInt32(searchid).ToLong());
                                            if (person != null)
                                            {
                                                logkey.Name += "【" + (person.PERSONNAME.Length > 10 ? person.PERSONNAME.Substring(0, 10) + "..." : person.PERSONNAME) + "】";
                                            }
                                            break;
                                    }
                                }
                            }
                            loglist.Add(logkey);
                        }
                    }
                }
                // Take already stops at the list length, so this returns at most the seven most
                // recent distinct entries.
                result.Data = loglist.Take(loglist.Count > 7 ? 7 : loglist.Count).ToList();
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result,"yyyy-MM-dd"));
        }
        #region 保存授权信息
        /// <summary>
        /// Replaces the full set of authorizations for one record: it deletes every auth row of the
        /// data type and id, then inserts one row per parsed entry, stamped with the current user
        /// and time. An empty list leaves the record with no authorizations. Inserts stop at the
        /// first failure and return that result, and rows inserted before it stay in place.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public Futil.ExecuteResult SaveAuth(string authjson,int datatype,int dataid)
        {
            //先解析授权JSON，解析失败时不删除原有授权
            var authlist = JsonHelper.DeserializeJsonToList<AUTH_JS_JSON>(authjson);
            var ex = DelAuth(datatype, dataid);
            if (!ex.Success)
            {
                return ex;
            }
            foreach (var auth in authlist)
            {
                var bean = new Auth();
                bean.PERSONID = auth.PERSONID;
                bean.OPTYPE = auth.OPTYPE;
                bean.DATATYPE = datatype;
                bean.DATAID = dataid;
                bean.ADDUSERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                bean.ADDTIME = System.DateTime.Now;
                ex = _Callano_DbContext.Auth.Insert(bean);
                if (!ex.Success)
                {
                    return ex;
                }
            }
            // Success is forced to true on the last result so that the loop's final insert result,
            // or the delete result when the list is empty, can be returned as the overall outcome.
            ex.Success = true;
            return ex;
        }
        /// <summary>
        /// Deletes every auth row for the data type and record id, whoever added them, and passes
        /// the database result through. Both values are ints, so only digits are concatenated into
        /// the statement.
        /// </summary>
        public Futil.ExecuteResult DelAuth(int datatype, int dataid)
        {
            var ex = _Callano_DbContext.Auth.ExecuteSQLWithResult("delete from auth where datatype="+datatype+" and dataid="+dataid);
            if (!ex.Success)
            {
                return ex;
            }
            ex.Success = true;
            return ex;
        }
        #endregion
        #region 查权限
        /// <summary>
        /// Returns a comma-separated id list of the active person rows (STATUS 1) whose USERCODE
        /// equals the current user's. The list always starts with "-1", so an SQL IN list built
        /// from it is never empty. For example, persons 4 and 9 give "-1,4,9".
        /// </summary>
        public string FetchCurrPersonIDS()
        {
            string personids = "-1";
            foreach (var item in _Callano_DbContext.Person.FetchList(new Person() { USERCODE = SessionBIZ.FetchCurrUser().USERCODE, STATUS = 1 }))
            {
                personids += ",";
                personids += item.ID.ToInt();
            }
            return personids;
        }
        /// <summary>
        /// Produces a condition with a leading space that limits a query's ID column to records of
        /// this data type authorized for any of the current user's active persons. It is meant to
        /// be joined with "and" into a query on the record table.
        /// </summary>
        public string BuildAuthWhere(int datatype)
        {
            var personids = FetchCurrPersonIDS();
            return " ID in (select ah.dataid from auth ah join person pn on ah.personid=pn.id and pn.status=1 and ah.datatype="+datatype+" and pn.id in (" + personids + "))";
        }
        /// <summary>
        /// For data types 1, 3, 4 and 5 it queries the record by id together with the authorization
        /// condition. It returns false when the record is missing or not authorized. Any other data
        /// type, including 2 and 6, returns true without a query.
        /// </summary>
        public Boolean IS_Data_Viewable(int datatype,int dataid)
        {
            var sql = string.Empty;
            switch (datatype)
            {
                case 1:
                    sql = "select * from diary where id=" + dataid + " and " + BuildAuthWhere(datatype);
                    if(_Callano_DbContext.Diary.Fetch(sql)==null)return false;
                    break;
                case 3:
                    sql = "select * from events where id=" + dataid + " and " + BuildAuthWhere(datatype);
                    if(_Callano_DbContext.Events.Fetch(sql)==null)return false;
                    break;
                case 4:
                    sql = "select * from account where id=" + dataid + " and " + BuildAuthWhere(datatype);
                    if(_Callano_DbContext.Account.Fetch(sql)==null)return false;
                    break;
                case 5:
                    sql = "select * from doc where id=" + dataid + " and " + BuildAuthWhere(datatype);
                    if(_Callano_DbContext.Doc.Fetch(sql)==null)return false;
                    break;
            }
            return true;
        }
        /// <summary>
        /// Returns every auth row of the data type granted to any active person of the current
        /// user. One record can appear more than once if several of those persons hold grants on
        /// it.
        /// </summary>
        public List<Auth> FetchAuthList(int datatype)
        {
            var personids = FetchCurrPersonIDS();
            var sql = "select ah.* from auth ah join person pn on ah.personid=pn.id and pn.status=1 and ah.datatype="+datatype+" and pn.id in (" + personids + ")";
            return _Callano_DbContext.Auth.FetchList(sql);
        }
        /// <summary>
        /// Filters the full list in memory and returns the first row for the record, or null when
        /// the user holds no grant on it.
        /// </summary>
        public Auth FetchAuth(int datatype, int dataid)
        {
            return FetchAuthList(datatype).Where(p => p.DATAID == dataid).FirstOrDefault();
        }
         /// <summary>
         /// Lists all grants on a record, regardless of which user added them, as the same JSON
         /// shape SaveAuth accepts, with the person name added. Grants whose person row no longer
         /// exists are left out, so saving this list back removes them.
         /// </summary>
         public List<AUTH_JS_JSON> Fetch_Auth_List(int datatype, int dataid)
        {
            var auth_list = _Callano_DbContext.Auth.FetchList(new Auth() { DATATYPE = datatype, DATAID = dataid });
            var json_list = new List<AUTH_JS_JSON>();
            foreach (var bean in auth_list)
            {
                var auth_json = new AUTH_JS_JSON();
                var person = _Callano_DbContext.Person.Fetch(bean.PERSONID.ToInt());
                if (person != null)
                {
                    auth_json.PERSONNAME = person.PERSONNAME;
                    auth_json.PERSONID = bean.PERSONID.ToInt();
                    auth_json.OPTYPE = bean.OPTYPE.ToInt();
                    json_list.Add(auth_json);
                }
            }
            return json_list;
        }
        /// <summary>
        /// Static, so one value is shared by the whole application rather than held per instance.
        /// </summary>
        public static int _JsVer = 2026549;
        #endregion
        /// <summary>
        /// Every SettingBIZ instance creates its own database context from the named connection
        /// string, so contexts are not shared between instances.
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        public DicBIZ _DicBIZ = new DicBIZ();
        /// <summary>
        /// Both list methods use this page size and return it with Total, so the client can work
        /// out the page count. For example, 50 rows at 21 per page is 3 pages.
        /// </summary>
        public int _PageSize = 21;
    }
}
