/*
 * Tests the data layer end to end against each test engine. Db selects an engine through TestDb
 * and builds a context from the fyydbconn setting, and Add inserts a Suggestion and returns its
 * new key. Each theory runs once per engine through InlineData. The asserted counts assume the
 * suggestion table starts empty in every test. The facts after the theories check the SQL text
 * built for one engine or provider, row mapping and conversion helpers.
 */
using System;
using System.Data;
using System.Linq;
using Futil;
using Galritix;
using Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An entity that no schema has, for CreateTable.
    /// </summary>
    public class Gadget
    {
        /// <summary>
        /// Marks ID as the key. CreateTableFromEntity relies on this to get a generated ID back
        /// from Insert and fetch by it.
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        public string NAME { get; set; }
        /// <summary>
        /// The nullable int, date and double properties give the created table one column of each
        /// kind, and each must survive the round trip.
        /// </summary>
        public int? QTY { get; set; }
        public DateTime? MADE { get; set; }
        public double? WEIGHT { get; set; }
    }

    /// <summary>
    /// The data layer's jobs, through Callano_DbContext("fyydbconn") as the program uses it.
    /// </summary>
    public class DataLayerTests
    {
        static Callano_DbContext Db(string engine)
        {
            // The engine is selected before the context is built from the same named setting every
            // test uses.
            TestDb.Use(engine);
            return new Callano_DbContext("fyydbconn");
        }

        /// <summary>
        /// Fails the test with the handler's message when the insert does not succeed; otherwise
        /// returns the key reported in er.ID.
        /// </summary>
        static long Add(Callano_DbContext db, string user, string content, string email = null)
        {
            var er = db.Suggestion.Insert(new Suggestion() { USERNAME = user, CONTENT = content, EMAIL = email, ADDTIME = new DateTime(2024, 1, 2, 3, 4, 5) });
            Assert.True(er.Success, er.ResultString);
            return er.ID;
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void InsertFetchUpdateDelete(string engine)
        {
            var db = Db(engine);
            long id = Add(db, "ann", "first");
            Assert.True(id > 0);
            var s = db.Suggestion.Fetch(id);
            Assert.Equal("first", s.CONTENT);
            // The exact time, down to the second, must come back, so each engine must store the
            // full time of day.
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), s.ADDTIME);

            s.CONTENT = "second";
            s.ADDTIME = new DateTime(2025, 6, 7, 8, 9, 10);
            var er = db.Suggestion.Update(s);
            Assert.True(er.Success, er.ResultString);
            s = db.Suggestion.Fetch(id);
            Assert.Equal("second", s.CONTENT);
            Assert.Equal(new DateTime(2025, 6, 7, 8, 9, 10), s.ADDTIME);
            Assert.Equal("ann", s.USERNAME);

            // Delete takes an int, hence the cast. Fetch of the deleted key then returns null
            // rather than throwing.
            Assert.True(db.Suggestion.Delete((int)id).Success);
            Assert.Null(db.Suggestion.Fetch(id));

            Add(db, "bob", "x");
            Add(db, "cid", "y");
            // Delete by example removes only rows that match its set property, here USERNAME bob.
            // That leaves cid as the only row, because ann was already deleted.
            Assert.True(db.Suggestion.Delete(new Suggestion() { USERNAME = "bob" }).Success);
            Assert.Equal(new[] { "cid" }, db.Suggestion.FetchList().Select(x => x.USERNAME));
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void FindByExample(string engine)
        {
            var db = Db(engine);
            Add(db, "ann", "apple");
            Add(db, "ann", "pear", "a@b.c");
            Add(db, "bob", "grape");

            // Only the properties set on the example become conditions, so USERNAME ann matches
            // two rows.
            Assert.Equal(2, db.Suggestion.FetchList(new Suggestion() { USERNAME = "ann" }).Count);
            // A value containing % is matched as a pattern, so %ap% finds apple and grape but not
            // pear. The asserted order is the order the rows were added.
            Assert.Equal(new[] { "apple", "grape" }, db.Suggestion.FetchList(new Suggestion() { CONTENT = "%ap%" }).Select(x => x.CONTENT));
            // The extra clause is combined with the example's condition, leaving the single ann
            // row that has an email.
            Assert.Equal("pear", db.Suggestion.FetchList(new Suggestion() { USERNAME = "ann" }, "EMAIL is not null").Single().CONTENT);
            Assert.Equal("bob", db.Suggestion.Fetch(new Suggestion() { CONTENT = "grape" }).USERNAME);
            Assert.Null(db.Suggestion.Fetch(new Suggestion() { CONTENT = "plum" }));
            Assert.Equal(2, db.Suggestion.FetchCount(new Suggestion() { USERNAME = "ann" }));
            // An empty example adds no condition, so all three rows are counted.
            Assert.Equal(3, db.Suggestion.FetchCount(new Suggestion()));
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void PagedList(string engine)
        {
            var db = Db(engine);
            foreach (var c in new[] { "a1", "b1", "a2", "a3", "b2", "a4" })
            {
                Add(db, c.Substring(0, 1), c);
            }
            // Trace: rows with USERNAME a are a1, a2, a3 and a4. The where clause drops a4 through
            // @not. Sorted by CONTENT descending they are a3, a2, a1, and page 1 of size 2 is a3,
            // a2.
            var pq = new PagedQuery() { PageIndex = 1, PageSize = 2, IdField = "ID", SortClause = "CONTENT desc", WhereClause = "CONTENT <> @not" };
            pq.ParamList = new NHashtable();
            // The key is written without the @ sign that the where clause uses.
            pq.ParamList.Add("not", "a4");
            var page = db.Suggestion.FetchPageList(new Suggestion() { USERNAME = "a" }, pq);
            Assert.Equal(new[] { "a3", "a2" }, page.Select(x => x.CONTENT));
            // The asserted 3 is the a rows other than a4 (a1, a2, a3), not the five rows the where
            // clause alone would leave.
            Assert.Equal(3, db.Suggestion.FetchCount(pq));
            // With only a table name and no where clause, the count covers all six rows.
            Assert.Equal(6, db.FetchBaseDbLogic().FetchCount(new PagedQuery() { TableName = "suggestion" }));
        }

        /// <summary>
        /// A handler kept for several calls: a paged query of another table does not change the
        /// table of its later calls.
        /// </summary>
        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void PagedQueryOfAnotherTable(string engine)
        {
            var db = Db(engine);
            // One handler instance is taken from the factory for the context's database type and
            // serves both calls below.
            var h = DBHandlerFactory.GetHandler<Suggestion>("fyydbconn", db.Suggestion.DatabaseType);
            Assert.Empty(h.GetDataTable(new PagedQuery() { TableName = "dic", IdField = "ID" }).Rows);
            Assert.True(h.Insert(new Suggestion() { USERNAME = "ann", CONTENT = "c" }).Success);
            // Reading back through the context confirms the insert landed in suggestion and not in
            // dic.
            Assert.Equal("c", db.Suggestion.FetchList().Single().CONTENT);
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void OwnSql(string engine)
        {
            var db = Db(engine);
            var bare = db.FetchBaseDbLogic();
            // Literal SQL without parameters runs through the logic that is not tied to an entity.
            Assert.True(bare.ExecuteSQLWithResult("insert into suggestion (USERNAME, CONTENT) values ('ann', 'one')").Success);
            var ht = new NHashtable();
            ht.Add("u", "bob");
            // The NHashtable key u supplies the value for @u in the statement.
            Assert.True(db.Suggestion.ExecuteSQLWithResult("insert into suggestion (USERNAME, CONTENT) values (@u, 'two')", ht).Success);

            Assert.Equal(2, bare.FetchDataTable("select * from suggestion").Rows.Count);
            Assert.Equal("two", db.Suggestion.FetchDataTable("select CONTENT from suggestion where USERNAME = @u", ht).Rows[0][0]);
            // FetchDataObject returns the raw value of the first column of the first row.
            Assert.Equal("one", bare.FetchDataObject("select CONTENT from suggestion where USERNAME = 'ann'"));
            Assert.Equal(1, bare.FetchCount("select count(*) from suggestion where USERNAME = @u", ht));
            // max over no rows yields NULL, which FetchCount reports as 0.
            Assert.Equal(0, bare.FetchCount("select max(ID) from suggestion where USERNAME = 'nobody'", null));
            // FetchList with SQL maps each returned row onto a Suggestion, here in ID order.
            Assert.Equal(new[] { "ann", "bob" }, db.Suggestion.FetchList("select * from suggestion order by ID").Select(x => x.USERNAME));
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void WriteToDbInsertsThenUpdates(string engine)
        {
            var db = Db(engine);
            // No ID is set, so WriteToDb inserts and reports IsAdd.
            var er = db.Suggestion.WriteToDb(new Suggestion() { USERNAME = "ann", CONTENT = "old" });
            Assert.True(er.Success && er.IsAdd, er.ResultString);
            // With the ID set, this call updates. Only CONTENT is given, yet USERNAME ann survives
            // below, so properties left unset are not written.
            er = db.Suggestion.WriteToDb(new Suggestion() { ID = er.ID, CONTENT = "new" });
            Assert.True(er.Success && !er.IsAdd, er.ResultString);
            var s = db.Suggestion.FetchList().Single();
            Assert.Equal("ann", s.USERNAME);
            Assert.Equal("new", s.CONTENT);
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void CreateTableFromEntity(string engine)
        {
            var gadget = Db(engine).FetchDbLogic<Gadget>();
            // The table is created from Gadget's properties. The insert and fetch that follow
            // check that each column type round-trips.
            var er = gadget.CreateTable();
            Assert.True(er.Success, er.ResultString);
            er = gadget.Insert(new Gadget() { NAME = "cog", QTY = 3, MADE = new DateTime(2024, 5, 6, 7, 8, 9), WEIGHT = 2.5 });
            Assert.True(er.Success, er.ResultString);
            var g = gadget.Fetch(er.ID);
            Assert.Equal("cog", g.NAME);
            Assert.Equal(3, g.QTY);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), g.MADE);
            Assert.Equal(2.5, g.WEIGHT);
        }

        /// <summary>
        /// INSERT leaves out the key of a bare [DbKey]; Update(T) sets every other column in
        /// property order and puts the key, added last, in the WHERE; Update(table, ht, where)
        /// does not SET the last entry of the NHashtable (which keeps insertion order) when the
        /// where clause takes it as its parameter.
        /// </summary>
        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void InsertAndUpdateSql(string engine)
        {
            var db = Db(engine);
            // The 77 passed in is not used: the returned key differs and no row 77 exists
            // afterwards.
            var er = db.Suggestion.Insert(new Suggestion() { ID = 77, USERNAME = "ann", CONTENT = "c" });
            Assert.True(er.Success, er.ResultString);
            Assert.NotEqual(77, er.ID);
            // The text up to the first closing parenthesis is the column list, and it must not
            // name ID.
            Assert.DoesNotContain("ID", er.Sql.Substring(0, er.Sql.IndexOf(")")));
            Assert.Null(db.Suggestion.Fetch(77));

            er = db.Suggestion.Update(new Suggestion() { ID = er.ID, USERNAME = "bob", EMAIL = "e", CONTENT = "d", ADDTIME = new DateTime(2024, 1, 2) });
            // The pattern expects the columns in property order, the key only in the where clause,
            // the date quoted in any format, and the key value with or without quotes.
            Assert.Matches(@"set USERNAME='bob',EMAIL='e',CONTENT='d',ADDTIME='[^']*' Where ID = '?" + er.ID + "'?$", er.Sql);

            var ht = new NHashtable();
            ht.Add("ID", 0);
            ht.Add("CONTENT", "z");
            // Removing ID and adding it again moves it after CONTENT, which the next assert
            // confirms before the update depends on it.
            ht.Remove("ID");
            ht.Add("ID", er.ID);
            Assert.Equal(new[] { "CONTENT", "ID" }, ht.Keys.Cast<string>());
            Assert.True(db.Suggestion.Update("suggestion", ht, "where ID = @ID").Success);
            var s = db.Suggestion.Fetch(er.ID);
            Assert.Equal("z", s.CONTENT);
            // USERNAME from the earlier Update is unchanged, because the hashtable carried only
            // CONTENT and ID.
            Assert.Equal("bob", s.USERNAME);
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void UpdateByTableSetsEveryColumn(string engine)
        {
            var db = Db(engine);
            long id = Add(db, "ann", "a");
            var ht = new NHashtable();
            ht.Add("ID", id);
            ht.Add("CONTENT", "b");
            ht.Add("EMAIL", "e");
            // The same hashtable, with ID first, is used twice: once with a parameterised where
            // clause and once with the key written into the text. Both calls must succeed and set
            // CONTENT and EMAIL.
            Assert.True(db.Suggestion.Update("suggestion", ht, "where ID = @ID").Success);
            Assert.True(db.Suggestion.Update("suggestion", ht, "where ID = " + id).Success);
            var s = db.Suggestion.Fetch(id);
            Assert.Equal("b", s.CONTENT);
            Assert.Equal("e", s.EMAIL);
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void PageOffsets(string engine)
        {
            var db = Db(engine);
            for (int i = 1; i <= 5; i++)
            {
                Add(db, "u", "c" + i);
            }
            // Pages are numbered from 1. With five rows and size 2, page 2 holds the third and
            // fourth rows, page 3 holds the last row alone, and page 4 is empty.
            Func<int, string[]> page = ix => db.Suggestion.FetchPageList(new Suggestion(),
                new PagedQuery() { PageIndex = ix, PageSize = 2, IdField = "ID" }).Select(x => x.CONTENT).ToArray();
            Assert.Equal(new[] { "c3", "c4" }, page(2));
            Assert.Equal(new[] { "c5" }, page(3));
            Assert.Empty(page(4));
        }

        /// <summary>
        /// The Access manager's insert and update give the SQL with the values written in; no
        /// OLE DB provider is here, so the statements fail, but the result still carries the SQL.
        /// </summary>
        [Fact]
        public void AccessInsertAndUpdateSql()
        {
            // A Logic is built directly with an OLE DB connection string and type, bypassing the
            // context. Only the Sql text of each result is checked.
            var logic = new Galritix.Logic<Suggestion>() { ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=none.accdb", DatabaseType = Galritix.DatabaseType.OLEDB };
            Assert.EndsWith("values('ann','c')", logic.Insert(new Suggestion() { USERNAME = "ann", CONTENT = "c" }).Sql);
            // Values are written in quoted, and the key appears as the quoted text 5 in the where
            // clause.
            Assert.EndsWith("set USERNAME='bob' Where ID = '5'", logic.Update(new Suggestion() { ID = 5, USERNAME = "bob" }).Sql);
        }

        [Fact]
        public void KeysBeyondInt32()
        {
            var db = Db(TestDb.MySql);
            // 3000000000 is above int.MaxValue, so both the fetch by example and the insert must
            // carry the key as a long.
            Assert.True(db.FetchBaseDbLogic().ExecuteSQLWithResult("insert into suggestion (ID, USERNAME, CONTENT) values (3000000000, 'ann', 'one')").Success);
            var s = db.Suggestion.Fetch(new Suggestion() { ID = 3000000000 });
            Assert.Equal("one", s.CONTENT);
            var er = db.Suggestion.Insert(new Suggestion() { ID = 3000000000, USERNAME = "bob", CONTENT = "two" });
            Assert.True(er.Success, er.ResultString);
            // The explicit ID is not used, so the engine assigns the next key, 3000000001.
            Assert.Equal("two", db.Suggestion.Fetch(3000000001).CONTENT);
        }

        [Fact]
        public void BitColumnsFillIntProperties()
        {
            var t = new DataTable();
            t.Columns.Add("ID", typeof(long));
            t.Columns.Add("NAME");
            // QTY is typed bool here, as a bit column would read, while Gadget.QTY is int?.
            t.Columns.Add("QTY", typeof(bool));
            t.Columns.Add("MADE", typeof(DateTime));
            t.Columns.Add("WEIGHT", typeof(double));
            var handler = DBHandlerFactory.GetHandler<Gadget>("fyydbconn", DatabaseType.Mysql);
            // Rows.Add returns the new row, which is passed straight to Fetch. true must map to 1
            // and false to 0.
            Assert.Equal(1, handler.Fetch(t.Rows.Add(1L, "cog", true, DBNull.Value, DBNull.Value)).QTY);
            Assert.Equal(0, handler.Fetch(t.Rows.Add(2L, "nut", false, DBNull.Value, DBNull.Value)).QTY);
        }

        /// <summary>
        /// OLE DB binds parameters by position, so they come in the order of the where clause,
        /// which puts the like conditions last.
        /// </summary>
        [Fact]
        public void ParametersInTheOrderOfTheWhere()
        {
            var h = DBHandlerFactory.GetHandler<Suggestion>("fyydbconn", DatabaseType.OLEDB);
            var s = new Suggestion() { USERNAME = "%a%", CONTENT = "c" };
            // The @ names in the generated where clause, in order of appearance, must equal the
            // parameter keys in their order. Because USERNAME holds %a%, its condition is expected
            // after CONTENT's.
            Assert.Equal(System.Text.RegularExpressions.Regex.Matches(h.BuildWhere(s), "@(\\w+)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value),
                h.BuildParams(s).Keys.Cast<string>());
        }

        [Fact]
        public void ConversionsOfBoxedValues()
        {
            // Boxed long and decimal values convert to int.
            Assert.Equal(5, ConvertHelper.ConvertToIntWithOutNull((object)5L));
            Assert.Equal(7, ConvertHelper.ConvertToIntWithOutNull((object)7m));
            Assert.Equal(0, ConvertHelper.ConvertToIntWithOutNull(DBNull.Value));
            // DBNull gives 0 from the plain conversion but int.MinValue from the MinValue variant.
            Assert.Equal(int.MinValue, ConvertHelper.ConvertToIntWithMinValue(DBNull.Value));
            // A decimal beyond the int range still converts exactly to long.
            Assert.Equal(3000000000L, ConvertHelper.ConvertToLongWithOutNull((object)3000000000m));
            // Unparseable text converts to 0.
            Assert.Equal(0, ConvertHelper.stringToInt("x"));
            // The extension methods convert between boxed int and long, and map DBNull and null to
            // 0.
            Assert.Equal(9, ((object)9L).ToInt());
            Assert.Equal(9L, ((object)9).ToLong());
            Assert.Equal(0L, ((object)DBNull.Value).ToLong());
            Assert.Equal(0, ((object)null).ToInt());
            // A null date formats as an empty string and converts to DateTime.MinValue.
            Assert.Equal(string.Empty, ((DateTime?)null).ToDateString("yyyy-MM-dd"));
            Assert.Equal("2024-01-02", ((DateTime?)new DateTime(2024, 1, 2)).ToDateString("yyyy-MM-dd"));
            Assert.Equal(DateTime.MinValue, ((DateTime?)null).ToDateTime());
        }
    }
}
