/*
 * Checks how the Model's request types read JSON, which properties the response types write or
 * leave out, and how PlanEx turns a plan's end time into a countdown text and status code. Every
 * object is built from literals, so no database or session is involved.
 */
using System;
using System.Collections.Generic;
using Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Model's request and response JSON, and PlanEx's countdown.
    /// </summary>
    public class ModelJsonTests
    {
        [Fact]
        public void RequestsAndResponsesParse()
        {
            // The parse helpers are named differently per type (parse, ToObj, ToOBJ), but each
            // takes the JSON text.
            var login = RequestLogin.parse("{\"Name\":\"demo\",\"Password\":\"pw\",\"FromTime\":\"2024-01-02\"}");
            Assert.Equal(new[] { "demo", "pw", "2024-01-02" }, new[] { login.Name, login.Password, login.FromTime });
            Assert.Equal("tok", RequestLoginByToken.parse("{\"TOKEN\":\"tok\"}").TOKEN);
            var add = RequestAddPlan.ToObj("{\"TOKEN\":\"t\",\"PlanList\":[{\"PLANGUID\":\"g1\",\"PLANNAME\":\"n\",\"ENDTIME\":\"2024-03-05T10:00:00\"}]}");
            Assert.Equal("g1", add.PlanList[0].PLANGUID);
            // ENDTIME is read into a DateTime, while the FromTime fields keep the text exactly as
            // sent.
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), add.PlanList[0].ENDTIME);
            var fetch = RequestFetchPlan.ToObj("{\"TOKEN\":\"t\",\"FromTime\":\"2024-01-02 03:04:05\"}");
            Assert.Equal("2024-01-02 03:04:05", fetch.FromTime);
            var res = ResponseAddPlan.ToOBJ("{\"SuccGUIDList\":[\"a\",\"b\"],\"Result\":true,\"ErrorString\":\"\"}");
            Assert.True(res.Result);
            Assert.Equal(new[] { "a", "b" }, res.SuccGUIDList);
        }

        [Fact]
        public void ResponsesToJsonLeaveOutIgnored()
        {
            string login = new ResponseLogin() { Result = true, UserName = "demo", UserId = 42, Password = "secret", TOKEN = "tok" }.toJson();
            Assert.Contains("\"UserName\":\"demo\"", login);
            Assert.Contains("\"TOKEN\":\"tok\"", login);
            Assert.DoesNotContain("UserId", login);
            Assert.DoesNotContain("secret", login);

            // Plan's ID, CONTENT2 and USERID are left out of the JSON, while Events below keeps
            // its ID.
            string plans = new ResponseFetchPlan() { Result = true, PlanList = new List<Plan>() { new Plan() { ID = 3, PLANNAME = "p", CONTENT2 = "hidden", USERID = 8 } } }.toJson();
            Assert.Contains("\"PLANNAME\":\"p\"", plans);
            Assert.DoesNotContain("\"ID\"", plans);
            Assert.DoesNotContain("CONTENT2", plans);
            Assert.DoesNotContain("USERID", plans);

            string events = new ResponseFetchEvent() { Result = false, ErrorString = "e", EventList = new List<Events>() { new Events() { ID = 4, CONTENT = "c" } } }.toJson();
            Assert.Contains("\"EventList\":[{\"ID\":4,", events);
            // Result is followed directly by ErrorString, and both come after the event list.
            Assert.Contains("\"Result\":false,\"ErrorString\":\"e\"", events);
        }

        [Fact]
        public void PlanExCountsDownToEndTime()
        {
            // Builds a plan whose end is the given span from now, or one with no end for null, and
            // reads back the countdown text and status.
            Func<TimeSpan?, string> count = left =>
            {
                var p = new PlanEx(new Plan() { ENDTIME = left.HasValue ? DateTime.Now + left : null });
                return p.CountTime + "|" + p.Status;
            };
            // Status 0 means no end time, 1 means time is left, and 2 means overdue or due. Each
            // span sits a little past a whole unit, so the moments that pass before PlanEx
            // measures it don't change the whole count. For example, three days and one minute
            // still reads as three days left.
            Assert.Equal("|0", count(null));
            Assert.Equal("剩余3天|1", count(new TimeSpan(3, 0, 1, 0)));
            Assert.Equal("超期2天|2", count(new TimeSpan(-2, 0, -1, 0)));
            Assert.Equal("剩余5小时|1", count(new TimeSpan(5, 1, 0)));
            Assert.Equal("超期5小时|2", count(new TimeSpan(-5, -1, 0)));
            Assert.Equal("剩余30分钟|1", count(new TimeSpan(0, 30, 30)));
            Assert.Equal("超期30分钟|2", count(new TimeSpan(0, -30, -30)));
            // With only thirty seconds left, the plan already counts as due, with status 2.
            Assert.Equal("到期|2", count(new TimeSpan(0, 0, 30)));
        }

        [Fact]
        public void ExtendedViewsKeepTheAttachments()
        {
            Assert.Equal("a1", new DocEX(new Doc() { TITLE = "t", AFFIXGUID = "a1" }).AFFIXGUID);
            Assert.Equal("a2", new EventsEX(new Events() { CONTENT = "c", AFFIXGUID = "a2" }).AFFIXGUID);
        }
    }
}
