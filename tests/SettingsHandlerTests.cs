/*
 * Drives the settings handler through a Browser that sends query strings and returns JSON. Each
 * test checks the reply, the database row and the session user the call should change. Site holds
 * the shared steps: pick an engine, sign in the demo user, parse a reply, and assert success or a
 * given refusal text. The demo user is row 1, so tests read that row to see a call's effect.
 */
using System.Linq;
using Business;
using Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A fresh database, the demo user signed in through the handler, and the JSON of a call.
    /// </summary>
    static class Site
    {
        /// <summary>
        /// Builds a new context on every access, so each read goes back to the database.
        /// </summary>
        public static Callano_DbContext Db { get { return new Callano_DbContext("fyydbconn"); } }

        /// <summary>
        /// The engine is chosen before the Browser is created and signs in, because the sign-in
        /// itself reads the database.
        /// </summary>
        public static Browser SignIn(string engine = TestDb.MySql)
        {
            TestDb.Use(engine);
            var b = new Browser();
            Ok(b.Json("optype=login&LOGINNAME=demo&PASSWORD=demo123"));
            return b;
        }

        public static JObject Json(this Browser b, string query)
        {
            return JObject.Parse(b.Get(query));
        }

        public static void Ok(JObject r)
        {
            // The reply's ErrorString becomes the assertion message, so a failed call shows why it
            // failed.
            Assert.True((bool)r["Success"], (string)r["ErrorString"]);
        }

        public static void Refused(JObject r, string error)
        {
            Assert.False((bool)r["Success"]);
            Assert.Equal(error, (string)r["ErrorString"]);
        }

        public static string[] Strings(JToken data, string field)
        {
            // Reads one field from each element of a reply array, for example the CONTENT of each
            // message in Data.
            return data.Select(x => (string)x[field]).ToArray();
        }
    }

    /// <summary>
    /// Sign-in and the settings of the signed-in user: theme code, nickname and e-mail, password.
    /// </summary>
    public class SettingsHandlerTests
    {
        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void Login_RefusesWrongPasswordAndSignsInWithTheRightOne(string engine)
        {
            TestDb.Use(engine);
            var b = new Browser();
            Site.Refused(b.Json("optype=login&LOGINNAME=demo&PASSWORD=demo124"), "用户名或密码错误！");
            // A refused sign-in leaves no current user in the session.
            Assert.Null(SessionBIZ.FetchCurrUser());
            Site.Ok(b.Json("optype=login&LOGINNAME=demo&PASSWORD=demo123"));
            Assert.Equal("demo", SessionBIZ.FetchCurrUser().LOGINNAME);
        }

        [Fact]
        public void ViewDiyReturnsTheUsersCode_SaveDiyStoresANewOne()
        {
            TestDb.Use(TestDb.MySql);
            // The code is set before signing in, so the user loaded at sign-in already carries it.
            Site.Db.Users.ExecuteSQLWithResult("update users set DIYCODE = 'old' where ID = 1");
            var b = new Browser();
            Site.Ok(b.Json("optype=login&LOGINNAME=demo&PASSWORD=demo123"));
            // viewdiy returns the code as the first element of Data.
            Assert.Equal("old", (string)b.Json("optype=viewdiy")["Data"][0]);

            Site.Ok(b.Json("optype=savediy&DIYCODE=new"));
            Assert.Equal("new", Site.Db.Users.Fetch(1).DIYCODE);
            Assert.Equal("new", (string)b.Json("optype=viewdiy")["Data"][0]);
        }

        [Fact]
        public void SaveDiy_RefusesAnEmptyCode()
        {
            var b = Site.SignIn();
            Site.Db.Users.ExecuteSQLWithResult("update users set DIYCODE = 'old' where ID = 1");
            Site.Refused(b.Json("optype=savediy&DIYCODE="), "参数不全！");
            // The refusal leaves the stored code untouched.
            Assert.Equal("old", Site.Db.Users.Fetch(1).DIYCODE);
        }

        [Fact]
        public void UpdateUserInfo_ChangesNicknameAndEmail_SessionSeesIt()
        {
            var b = Site.SignIn();
            var r = b.Json("optype=updateuserinfo&NC=Newname&EMAIL=new@example.com");
            Site.Ok(r);
            // OBJ2 carries the user type after the change, which is 0 here because no e-mail code
            // was sent.
            Assert.Equal(0, (int)r["OBJ2"]);
            var row = Site.Db.Users.Fetch(1);
            Assert.Equal(new[] { "Newname", "new@example.com" }, new[] { row.USERNAME, row.EMAIL });
            // The session user is updated along with the row, without signing in again.
            Assert.Equal("Newname", SessionBIZ.FetchCurrUser().USERNAME);
            Assert.Equal("new@example.com", SessionBIZ.FetchCurrUser().EMAIL);
        }

        [Fact]
        public void UpdateUserInfo_TheRightEmailCodeSetsUserType100()
        {
            var b = Site.SignIn();
            var r = b.Json("optype=updateuserinfo&NC=Demo&EMAIL=demo@example.com&EMAILCODE=246810");
            Site.Ok(r);
            // With the expected e-mail code, the user type becomes 100 in the reply, the row and
            // the session.
            Assert.Equal(100, (int)r["OBJ2"]);
            Assert.Equal(100, Site.Db.Users.Fetch(1).USERTYPE);
            Assert.Equal(100, SessionBIZ.FetchCurrUser().USERTYPE);
        }

        [Theory]
        [InlineData("", "demo@example.com", "", "请输入昵称！")]
        [InlineData("X", "demo.example.com", "", "邮箱格式不正确！")]
        [InlineData("X", "other@example.com", "", "邮箱已存在！")]
        [InlineData("X", "demo@example.com", "135790", "邮箱验证码不正确！")]
        public void UpdateUserInfo_Refuses(string nc, string email, string emailcode, string error)
        {
            var b = Site.SignIn();
            // Another user is given a second address in every case, so the duplicate-address case
            // has something to clash with.
            Assert.True(Site.Db.Users.Insert(new Users() { LOGINNAME = "other", USERNAME = "Other", EMAIL = "other@example.com" }).Success);
            Site.Refused(b.Json("optype=updateuserinfo&NC=" + nc + "&EMAIL=" + email + "&EMAILCODE=" + emailcode), error);
            var row = Site.Db.Users.Fetch(1);
            // Each refusal leaves the demo row as it was: the same nickname, address and user type
            // 0.
            Assert.Equal(new object[] { "Demo", "demo@example.com", 0 }, new object[] { row.USERNAME, row.EMAIL, row.USERTYPE });
        }

        [Fact]
        public void UpdatePwd_ThenLoginWorksWithTheNewPassword()
        {
            var b = Site.SignIn();
            Site.Ok(b.Json("optype=updatepwd&OLDPWD=demo123&NEWPWD1=new456&NEWPWD2=new456"));
            // A new Browser is used, so both sign-ins are made anew against the stored password.
            var fresh = new Browser();
            Site.Refused(fresh.Json("optype=login&LOGINNAME=demo&PASSWORD=demo123"), "用户名或密码错误！");
            Site.Ok(fresh.Json("optype=login&LOGINNAME=demo&PASSWORD=new456"));
        }

        [Theory]
        [InlineData("demo124", "new456", "new456", "原密码错误！")]
        [InlineData("demo123", "new456", "new457", "两次密码输入不一致！")]
        public void UpdatePwd_RefusesWrongOldOrDifferingNewPasswords(string oldpwd, string new1, string new2, string error)
        {
            var b = Site.SignIn();
            Site.Refused(b.Json("optype=updatepwd&OLDPWD=" + oldpwd + "&NEWPWD1=" + new1 + "&NEWPWD2=" + new2), error);
            // The old password still signs in after either refusal.
            Site.Ok(new Browser().Json("optype=login&LOGINNAME=demo&PASSWORD=demo123"));
        }
    }
}
