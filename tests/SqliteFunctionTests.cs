using System;
using System.Data;
using System.Runtime.CompilerServices;
using Galritix.Sqlite;
using Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The MySQL-named functions that the SQLite manager registers, called inside queries.
    /// </summary>
    public class SqliteFunctionTests
    {
        static object[] Row(string select)
        {
            TestDb.Use(TestDb.Sqlite);
            var db = new Callano_DbContext("fyydbconn");
            var t = db.Dictype.Insert(new Dictype() { DICTYPE_CODE = "color", DICTYPE_NAME = "Colour" });
            db.Dic.Insert(new Dic() { DICTYPEID = t.ID, USERID = 5, ISSYS = 0, DICCODE = "r", DICNAME = "red" });
            db.Dic.Insert(new Dic() { DICTYPEID = t.ID, USERID = 9, ISSYS = 1, DICCODE = "g", DICNAME = "green" });
            Reload();
            DataTable dt = db.FetchBaseDbLogic().FetchDataTable("select " + select);
            return dt.Rows[0].ItemArray;
        }

        /// <summary>
        /// fetchdic's helper reads the setting fyydbconn when the class is initialised, which Mono
        /// may do when it compiles a method that touches the class. Kept out of Row (and not
        /// inlined into it), so that happens only after Row has pointed the setting at SQLite.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Reload()
        {
            fetchdic._IsLoad = true;
        }

        static string[] Text(object[] row)
        {
            return Array.ConvertAll(row, Convert.ToString);
        }

        [Fact]
        public void FunctionsAnswerInQueries()
        {
            Assert.Equal(new[] { "2024", "3", "5", "2024-03-05 10:20", "05.03.2024", "5", "1", "3.46", "7", "red", "green", "", "1", "1", "0" }, Text(Row(
                "year('2024-03-05 10:20:30'), month('2024-03-05'), day('2024-03-05'), DATE_FORMAT('2024-03-05 10:20:30', '%Y-%m-%d %H:%i'),"
                + " STR_TO_DATE('2024-03-05', '%d.%m.%Y'), char_length('héllo'), find_in_set('2', '1,2,3'), convert(3.456, 2), decimal(10, 7),"
                + " fetchdic(5, 'r', 'color'), fetchdic(5, 'g', 'color'), fetchdic(6, 'r', 'color'),"
                + " istxwithday(1, '1', 1, '2024-01-01', '', '2024-03-05 09:00', '2024-03-05 18:00', '', ''),"
                + " istxwithday(1, '3', 1, '2024-01-01', '2024-12-31', '', '2024-03-05', '', '12,1'),"
                + " istxwithday(1, '3', 1, '2024-01-01', '2024-12-31', '', '2024-03-05', '', '12,21')")));
        }

        /// <summary>
        /// Empty input gives a neutral value, bad input -1 or false where the function catches it,
        /// and NULL in the query where the function throws (DATE_FORMAT, convert).
        /// </summary>
        [Fact]
        public void EmptyAndBadInput()
        {
            Assert.Equal(new[] { "0", "0", "-1", "-1", "0", "", "", "0", "0", "0", "0", "", "", "-1", "0", "0", "1", "1" }, Text(Row(
                "year(''), year(null), year('bad'), month('bad'), day(''), DATE_FORMAT('', '%Y'), STR_TO_DATE(null, '%Y'),"
                + " char_length(''), char_length(null), find_in_set('', '1,2'), find_in_set('2', '1, 2'),"
                + " fetchdic(5, '', 'color'), fetchdic(5, 'r', 'nope'), fetchdic('x', 'r', 'color'),"
                + " istxwithday(0, '1', 1, '2024-01-01', '', '', '', '', ''), istxwithday(1, '2', 1, 'bad', '', '', '2024-03-05', '', ''),"
                + " DATE_FORMAT('bad', '%Y') is null, convert('abc', 2) is null")));
        }
    }
}
