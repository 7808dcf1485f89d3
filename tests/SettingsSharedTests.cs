/*
 * Covers the SettingBIZ calls other modules use for the signed-in user: the theme suffixes read
 * from the stored DIYCODE, and the sharing of a record with persons. The theme tests save a code
 * through the handler and then read the static properties while the current HttpContext is still
 * set. The sharing tests call SettingBIZ directly after seeding persons and diaries.
 */
using System.Linq;
using System.Web;
using Business;
using Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The public calls other modules make on SettingBIZ for the signed-in user: the theme from
    /// DIYCODE and the sharing of records with persons.
    /// </summary>
    public class SettingsSharedTests
    {
        [Theory]
        [InlineData("69", "-black", "-black")]
        [InlineData("70", "-green", "")]
        [InlineData("71", "-purple", "")]
        [InlineData("68,69", "", "")]
        [InlineData("", "", "")]
        public void CssNameAndCssName2_ComeFromDiyCodeChars68To71(string ones, string css, string css2)
        {
            var b = Site.SignIn();
            // Builds a 72-character code of zeros with the listed positions set to 1; only
            // positions 68 to 71 are varied.
            var code = new string('0', 72).ToCharArray();
            foreach (var i in ones.Split(',').Where(x => x != ""))
            {
                code[int.Parse(i)] = '1';
            }
            Site.Ok(b.Json("optype=savediy&DIYCODE=" + new string(code)));
            Assert.NotNull(HttpContext.Current);
            // Position 69 gives -black for both names, while 70 and 71 give -green and -purple for
            // CssName only. Setting 68 as well as 69 clears both.
            Assert.Equal(new[] { css, css2 }, new[] { SettingBIZ.CssName, SettingBIZ.CssName2 });
        }

        [Fact]
        public void CssName_IsEmptyForACodeShorterThan72()
        {
            var b = Site.SignIn();
            // A 70-character code with position 69 set is too short to read, so the result is
            // empty rather than -black.
            Site.Ok(b.Json("optype=savediy&DIYCODE=" + new string('0', 69) + "1"));
            Assert.Equal("", SettingBIZ.CssName);
        }

        /// <summary>
        /// Persons 1 (the user's, in use), 2 (the user's, not in use) and 3 (another user's),
        /// and diaries 1 and 2.
        /// </summary>
        static Browser SignInWithPersonsAndDiaries()
        {
            var b = Site.SignIn();
            var db = Site.Db;
            db.Person.Insert(new Person() { PERSONNAME = "Ann", USERCODE = "demo", STATUS = 1 });
            db.Person.Insert(new Person() { PERSONNAME = "Bob", USERCODE = "demo", STATUS = 0 });
            db.Person.Insert(new Person() { PERSONNAME = "Cy", USERCODE = "other", STATUS = 1 });
            db.Diary.Insert(new Diary() { CONTENT2 = "shared", USERID = 2 });
            db.Diary.Insert(new Diary() { CONTENT2 = "private", USERID = 2 });
            return b;
        }

        [Fact]
        public void SaveAuth_SharesADiary_AndTellsWhoMaySeeIt()
        {
            SignInWithPersonsAndDiaries();
            var biz = new SettingBIZ();
            // Saves the persons for the record named by the arguments 1, 1, the same pair that
            // Fetch_Auth_List and DelAuth take below.
            var ex = biz.SaveAuth("[{\"PERSONID\":1,\"OPTYPE\":1},{\"PERSONID\":3,\"OPTYPE\":2}]", 1, 1);
            Assert.True(ex.Success, ex.ResultString);

            Assert.Equal(new[] { "Ann:1", "Cy:2" }, biz.Fetch_Auth_List(1, 1).Select(a => a.PERSONNAME + ":" + a.OPTYPE));
            Assert.Equal(1, Site.Db.Auth.FetchList().First().ADDUSERID);
            // Lists the IDs of the user's persons in use after -1. Person 2 is not in use and
            // person 3 belongs to another user, so only person 1 follows.
            Assert.Equal("-1,1", biz.FetchCurrPersonIDS());
            Assert.Equal(new int?[] { 1 }, biz.FetchAuthList(1).Select(a => a.PERSONID));
            Assert.Equal(1, biz.FetchAuth(1, 1).PERSONID);
            Assert.Null(biz.FetchAuth(1, 2));
            // The fragment is appended straight after where, and keeps only the diary shared with
            // one of the user's persons.
            Assert.Equal(new[] { "shared" }, Site.Db.Diary.FetchList("select * from diary where" + biz.BuildAuthWhere(1)).Select(d => d.CONTENT2));
            Assert.True(biz.IS_Data_Viewable(1, 1));
            Assert.False(biz.IS_Data_Viewable(1, 2));
        }

        [Fact]
        public void SaveAuth_ReplacesEarlierShares_PersonsNotInUseOrOthersGiveNoSight_DelAuthRemoves()
        {
            SignInWithPersonsAndDiaries();
            var biz = new SettingBIZ();
            Assert.True(biz.SaveAuth("[{\"PERSONID\":1,\"OPTYPE\":1}]", 1, 1).Success);
            // A second save replaces the first instead of adding to it, so person 1 is no longer
            // listed.
            Assert.True(biz.SaveAuth("[{\"PERSONID\":2,\"OPTYPE\":1},{\"PERSONID\":3,\"OPTYPE\":1}]", 1, 1).Success);
            // Malformed JSON throws rather than returning a failed result, and the shares saved
            // before stay in place.
            Assert.ThrowsAny<System.Exception>(() => biz.SaveAuth("[{\"PERSONID\":1,\"OPTYPE\":", 1, 1));

            Assert.Equal(new[] { "Bob", "Cy" }, biz.Fetch_Auth_List(1, 1).Select(a => a.PERSONNAME));
            // Persons not in use, or owned by another user, still appear in the saved list but
            // give the user no sight of the record.
            Assert.Empty(biz.FetchAuthList(1));
            Assert.False(biz.IS_Data_Viewable(1, 1));

            Assert.True(biz.DelAuth(1, 1).Success);
            Assert.Empty(biz.Fetch_Auth_List(1, 1));
        }
    }
}
