using Model;
using Xunit;

namespace Tests
{
    public class SmokeTest
    {
        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void InsertThenFetch(string engine)
        {
            TestDb.Use(engine);
            var db = new Callano_DbContext("fyydbconn");
            var er = db.Suggestion.Insert(new Suggestion() { USERNAME = "a", CONTENT = "c", ADDTIME = System.DateTime.Now });
            Assert.True(er.Success, er.ResultString);
            Assert.Equal("c", db.Suggestion.Fetch(er.ID).CONTENT);
        }

        [Fact]
        public void LoginOverHandler()
        {
            TestDb.Use(TestDb.MySql);
            var b = new Browser();
            Assert.Contains("\"Success\":false", b.Get("optype=login&LOGINNAME=demo&PASSWORD=x"));
            Assert.Contains("\"Success\":true", b.Get("optype=login&LOGINNAME=demo&PASSWORD=demo123"));
            Assert.Contains("\"Success\":true", b.Get("optype=viewdiy"));
        }
    }
}
