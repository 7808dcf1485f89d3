using Model;
using Xunit;

namespace Tests
{
    public class SmokeTest
    {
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
