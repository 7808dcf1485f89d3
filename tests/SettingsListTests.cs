/*
 * Checks the signed-in user's list calls. These cover paged, filtered and sorted messages, the
 * years that have messages, and single and listed access-log entries with page names derived from
 * their URLs. They also cover today's recently visited pages. Rows are inserted straight into the
 * database with the helpers below and read back through the handler, so each expectation follows
 * from the inserted rows and the page size of 21. Most tests add a row for another user to show it
 * is left out.
 */
using System;
using System.Linq;
using Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The lists of the signed-in user: messages, the years that have messages, the access log
    /// and today's pages.
    /// </summary>
    public class SettingsListTests
    {
        /// <summary>
        /// Inserts a message for the given receiver and returns its new ID. Type 1 with a BIZID
        /// pointing at a friend row makes the friend request used below.
        /// </summary>
        static long AddMessage(int receiver, string content, DateTime addtime, int type = 0, int? bizid = null)
        {
            var er = Site.Db.Message.Insert(new Message() { RECEIVER_ID = receiver, CONTENT = content, ADDTIME = addtime, TYPE = type, BIZID = bizid });
            Assert.True(er.Success, er.ResultString);
            return er.ID;
        }

        /// <summary>
        /// Inserts an access-log entry and returns its ID; MODULE is the numeric code the log list
        /// can filter on.
        /// </summary>
        static long AddLog(int userid, string url, int module, string ip, DateTime time)
        {
            var er = Site.Db.Accesslog.Insert(new Accesslog() { USERID = userid, URL = url, MODULE = module, IP = ip, ACCESSTIME = time });
            Assert.True(er.Success, er.ResultString);
            return er.ID;
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void FetchMessageList_GivesTheUsersMessages21APageNewestFirst(string engine)
        {
            var b = Site.SignIn(engine);
            // Adds 22 messages, one per day, so m21 is newest. Page 1 holds m21 down to m01, and
            // page 2 only m00.
            for (int i = 0; i < 22; i++)
            {
                AddMessage(1, "m" + i.ToString("00"), new DateTime(2024, 1, 1).AddDays(i));
            }
            // Another user's message, newer than all the others, must neither appear nor count in
            // Total.
            AddMessage(2, "someone else's", new DateTime(2024, 12, 1));

            var page1 = b.Json("optype=fetchmessagelist");
            Site.Ok(page1);
            Assert.Equal(new[] { 22, 21 }, new[] { (int)page1["Total"], (int)page1["PageSize"] });
            Assert.Equal(Enumerable.Range(1, 21).Select(i => "m" + i.ToString("00")).Reverse(), Site.Strings(page1["Data"], "CONTENT"));
            Assert.Equal(new[] { "m00" }, Site.Strings(b.Json("optype=fetchmessagelist&PAGEINDEX=2")["Data"], "CONTENT"));
        }

        /// <summary>
        /// ORDERBY 1 sorts by content and ORDERBY 2 by add time, with ORDERTYPE 1 ascending and 0
        /// descending. Without ORDERBY the newest comes first. MONTH alone matches that month in
        /// any year, which is why the other year's message appears. KEYWORD matches part of the
        /// content.
        /// </summary>
        [Theory]
        [InlineData("YEAR=2024", "apple pie,banana,date")]
        [InlineData("YEAR=2024&MONTH=5", "banana")]
        [InlineData("MONTH=5", "banana,cherry apple")]
        [InlineData("KEYWORD=apple", "apple pie,cherry apple")]
        [InlineData("ORDERBY=1&ORDERTYPE=1", "apple pie,banana,cherry apple,date")]
        [InlineData("ORDERBY=1&ORDERTYPE=0", "date,cherry apple,banana,apple pie")]
        [InlineData("ORDERBY=2&ORDERTYPE=1", "cherry apple,date,banana,apple pie")]
        public void FetchMessageList_FiltersByYearMonthKeywordAndSorts(string query, string expected)
        {
            var b = Site.SignIn();
            // Four messages of the demo user spread over two years, plus one of another user that
            // also contains the keyword.
            AddMessage(1, "apple pie", new DateTime(2024, 6, 20, 9, 0, 0));
            AddMessage(1, "banana", new DateTime(2024, 5, 3, 9, 0, 0));
            AddMessage(1, "date", new DateTime(2024, 1, 15, 9, 0, 0));
            AddMessage(1, "cherry apple", new DateTime(2023, 5, 10, 9, 0, 0));
            AddMessage(2, "apple tart", new DateTime(2024, 5, 5, 9, 0, 0));

            var r = b.Json("optype=fetchmessagelist&" + query);
            Site.Ok(r);
            Assert.Equal(expected.Split(','), Site.Strings(r["Data"], "CONTENT"));
            // Total counts the filtered rows, not all of the user's messages.
            Assert.Equal(expected.Split(',').Length, (int)r["Total"]);
        }

        [Fact]
        public void FetchMessageList_WordsAFriendRequestWithTheSendersName()
        {
            var b = Site.SignIn();
            // The sender is the USERID of the friend row that the message's BIZID points to. The
            // list rewrites a type 1 message's content with that user's name.
            var sender = Site.Db.Users.Insert(new Users() { LOGINNAME = "alice", USERNAME = "Alice", EMAIL = "alice@example.com" }).ID;
            var friend = Site.Db.Friend.Insert(new Friend() { USERID = (int)sender, FRIENDID = 1, STATUS = 0 }).ID;
            AddMessage(1, "raw", new DateTime(2024, 2, 1), 1, (int)friend);

            Assert.Equal("Alice 向您发送添加朋友请求！", (string)b.Json("optype=fetchmessagelist")["Data"][0]["CONTENT"]);
        }

        [Fact]
        public void FetchMessageYear_ListsTheYearsThatHaveMessages()
        {
            var b = Site.SignIn();
            AddMessage(1, "a", new DateTime(2023, 3, 1));
            AddMessage(1, "b", new DateTime(2024, 3, 1));
            AddMessage(1, "c", new DateTime(2024, 7, 1));
            AddMessage(2, "d", new DateTime(2021, 3, 1));

            var r = b.Json("optype=fetchmessageyear");
            Site.Ok(r);
            // Only the years of the user's own messages appear, each once. The test sorts them
            // itself, so the reply's order is not checked.
            Assert.Equal(new[] { 2023, 2024 }, r["Data"].Select(x => (int)x["value"]).OrderBy(y => y));
        }

        /// <summary>
        /// Each query gives a filter or page index that is not a plain number, or a date that does
        /// not parse. The call must fail and return an empty Data array.
        /// </summary>
        [Theory]
        [InlineData("optype=fetchmessagelist&YEAR=2024%20or%201=1")]
        [InlineData("optype=fetchmessagelist&PAGEINDEX=x")]
        [InlineData("optype=fetchloglist&MODULE=1%20or%201=1")]
        [InlineData("optype=fetchloglist&DATE=yesterday")]
        public void Lists_RefuseMalformedFilters(string query)
        {
            var b = Site.SignIn();
            AddMessage(1, "a", new DateTime(2024, 3, 1));
            AddLog(1, "localhost/portal.html", 1, "10.0.0.1", new DateTime(2024, 3, 1));

            var r = b.Json(query);
            Assert.False((bool)r["Success"]);
            Assert.Empty(r["Data"]);
        }

        /// <summary>
        /// Four entries of the demo user (IDs 1 to 4) and one of another user (ID 5).
        /// </summary>
        static void AddLogs()
        {
            // IDs 1 to 4 hold only on a fresh database where IDs start at 1; the tests below name
            // entries by these IDs.
            AddLog(1, "localhost/diaryadd.html?id=1", 1, "10.0.0.1", new DateTime(2024, 3, 1, 9, 0, 0));
            AddLog(1, "localhost/biz/plan/planlist.html", 2, "10.0.0.2", new DateTime(2024, 3, 2, 10, 0, 0));
            AddLog(1, "localhost/handler.ashx?optype=diaryadd#3", 1, "192.168.1.9", new DateTime(2024, 3, 2, 8, 0, 0));
            AddLog(1, "localhost/unknown.html", 7, "10.0.0.3", new DateTime(2024, 3, 3, 9, 0, 0));
            AddLog(2, "localhost/portal.html", 1, "10.0.0.1", new DateTime(2024, 3, 2, 9, 0, 0));
        }

        [Fact]
        public void ViewLog_GivesTheEntryWithItsPageName()
        {
            var b = Site.SignIn();
            AddLogs();
            var r = b.Json("optype=viewlog&ID=1");
            Site.Ok(r);
            Assert.Equal("localhost/diaryadd.html?id=1", (string)r["Data"][0]["URL"]);
            Assert.Equal("日志新建页面", (string)r["Data"][0]["PAGENAME"]);
            // ACCESSTIME comes back as text in year-month-day hour:minute:second form.
            Assert.Equal("2024-03-01 09:00:00", (string)r["Data"][0]["ACCESSTIME"]);
        }

        [Fact]
        public void ViewLog_RefusesAnotherUsersEntryAndAMissingID()
        {
            var b = Site.SignIn();
            AddLogs();
            // Entry 5 exists but belongs to another user, and is refused the same way as a missing
            // entry.
            Site.Refused(b.Json("optype=viewlog&ID=5"), "未找到！");
            Site.Refused(b.Json("optype=viewlog"), "缺少参数！");
        }

        [Fact]
        public void FetchLogList_GivesTheUsersEntries21APageWithPageNames()
        {
            var b = Site.SignIn();
            AddLogs();
            // These 18 entries are older than the four above and bring the user's total to 22.
            // Entry 6 is the only diary-list page among them.
            for (int i = 0; i < 18; i++)
            {
                AddLog(1, i == 0 ? "localhost/diarylist.html" : "localhost/portal.html", 1, "10.0.0.9", new DateTime(2024, 2, 1));
            }

            var page1 = b.Json("optype=fetchloglist");
            Site.Ok(page1);
            Assert.Equal(new[] { 22, 21 }, new[] { (int)page1["Total"], (int)page1["PageSize"] });
            // The list runs by ID, highest first, not by access time. It goes 23 down to 6, then
            // 4, 3 and 2, skipping 5 as another user's entry, which leaves entry 1 for page 2.
            Assert.Equal(Enumerable.Range(6, 18).Reverse().Concat(new[] { 4, 3, 2 }), page1["Data"].Select(x => (int)x["ID"]));
            // The last four names on page 1 belong to entries 6, 4, 3 and 2. The unknown page gets
            // the fallback name, and the handler call with optype=diaryadd is named like a diary
            // edit page.
            Assert.Equal(new[] { "日志列表页面", "其他", "日志编辑", "计划列表页面" }, Site.Strings(page1["Data"], "PAGENAME").Skip(17));
            var page2 = b.Json("optype=fetchloglist&PAGEINDEX=2");
            Assert.Equal(new[] { "日志新建页面" }, Site.Strings(page2["Data"], "PAGENAME"));
        }

        /// <summary>
        /// KEYWORD matches the IP (entry 3) as well as the URL (entry 2), and DATE keeps the
        /// entries of that day. ORDERBY 2 sorts by access time; entry 3 came earlier in its day
        /// than entry 2, so ascending gives 1, 3, 2, 4. ORDERBY 3 sorts the IP as text, so
        /// descending puts entry 3's address, which starts with a higher digit, first, giving 3, 4,
        /// 2, 1.
        /// </summary>
        [Theory]
        [InlineData("MODULE=1", "3,1")]
        [InlineData("KEYWORD=192.168", "3")]
        [InlineData("KEYWORD=plan", "2")]
        [InlineData("DATE=2024-03-02", "3,2")]
        [InlineData("ORDERBY=2&ORDERTYPE=1", "1,3,2,4")]
        [InlineData("ORDERBY=3&ORDERTYPE=0", "3,4,2,1")]
        public void FetchLogList_FiltersByModuleKeywordAndDateAndSorts(string query, string expected)
        {
            var b = Site.SignIn();
            AddLogs();
            var r = b.Json("optype=fetchloglist&" + query);
            Site.Ok(r);
            Assert.Equal(expected.Split(','), Site.Strings(r["Data"], "ID"));
            Assert.Equal(expected.Split(',').Length, (int)r["Total"]);
        }

        [Fact]
        public void FetchLastestAccess_NamesTodaysPagesAfterTheRecordsTheyShow()
        {
            var b = Site.SignIn();
            // The diary content runs past ten characters, which shows that its title is cut to ten
            // characters plus an ellipsis.
            var diary = Site.Db.Diary.Insert(new Diary() { CONTENT2 = "一二三四五六七八九十十一", USERID = 1 }).ID;
            var doc = Site.Db.Doc.Insert(new Doc() { TITLE = "Budget", USERID = 1 }).ID;
            AddLog(1, "localhost/diaryadd.html?id=" + diary, 1, "10.0.0.1", DateTime.Today.AddHours(9));
            AddLog(1, "localhost/biz/doc/docview.html?id=" + doc, 5, "10.0.0.1", DateTime.Today.AddHours(10));
            AddLog(1, "localhost/biz/plan/planlist.html", 2, "10.0.0.1", DateTime.Today.AddHours(11));

            var r = b.Json("optype=fetchlastestaccess");
            Site.Ok(r);
            // Each Name is the access time, a #, the page title and, for a page of one record,
            // that record's title in brackets. Code is the URL with the host removed.
            Assert.Equal(new[] { "11:00:00#计划列表", "10:00:00#文档详情【Budget】", "09:00:00#日志编辑【一二三四五六七八九十...】" }, Site.Strings(r["Data"], "Name"));
            Assert.Equal(new[] { "/biz/plan/planlist.html", "/biz/doc/docview.html?id=" + doc, "/diaryadd.html?id=" + diary }, Site.Strings(r["Data"], "Code"));
        }

        [Fact]
        public void FetchLastestAccess_LeavesOutOtherDaysUsersModulesHandlerCallsAndRepeats_KeepsSeven()
        {
            var b = Site.SignIn();
            // Eight visits to different planlist URLs early today. The limit of seven drops the
            // oldest one, p=1.
            for (int i = 1; i <= 8; i++)
            {
                AddLog(1, "localhost/biz/plan/planlist.html?p=" + i, 2, "10.0.0.1", DateTime.Today.AddMinutes(60 + i));
            }
            // A later visit to p=8 counts only once, with its latest time, so p=8 leads with
            // 15:00:00 and is not repeated.
            AddLog(1, "localhost/biz/plan/planlist.html?p=8", 2, "10.0.0.1", DateTime.Today.AddHours(15));
            // A handler call, a settings-module page, another user's visit and yesterday's visit
            // are all left out.
            AddLog(1, "localhost/handler.ashx?optype=planadd", 2, "10.0.0.1", DateTime.Today.AddHours(16));
            AddLog(1, "localhost/biz/setting/log.html", 7, "10.0.0.1", DateTime.Today.AddHours(17));
            AddLog(2, "localhost/biz/plan/planview.html", 2, "10.0.0.1", DateTime.Today.AddHours(18));
            AddLog(1, "localhost/biz/plan/planview.html", 2, "10.0.0.1", DateTime.Today.AddHours(-1));

            var r = b.Json("optype=fetchlastestaccess");
            Site.Ok(r);
            Assert.Equal(new[] { 8, 7, 6, 5, 4, 3, 2 }.Select(i => "/biz/plan/planlist.html?p=" + i), Site.Strings(r["Data"], "Code"));
            Assert.Equal("15:00:00#计划列表", (string)r["Data"][0]["Name"]);
        }
    }
}
