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
    }
}
