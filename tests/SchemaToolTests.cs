/*
 * Exercises the data-layer jobs that work on tables and connections rather than on single rows.
 * These are generating C# classes from a database, writing inside a transaction, renaming and
 * reshaping tables and fields, building a flow view, and running SQL on a connection string given
 * per call. Each test first picks MySQL or SQLite with TestDb.Use and then reaches the database
 * through a new Callano_DbContext on the fyydbconn setting.
 */
using System.CodeDom.Compiler;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Threading;
using Futil;
using Galritix;
using Microsoft.CSharp;
using MySql.Data.MySqlClient;
using Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of the data layer that are reached with something other than an entity: the class
    /// generator, the ...WithTrans calls, and the reading and changing of a database's structure.
    /// </summary>
    public class SchemaToolTests
    {
        /// <summary>
        /// Returns a fresh context on each call, so the helpers below never share one.
        /// </summary>
        static Callano_DbContext Db()
        {
            return new Callano_DbContext("fyydbconn");
        }

        /// <summary>
        /// Lists the table's columns in order as name:type pairs joined by commas, for example
        /// ID:long,PAGES:int? for a table with just those two. The MySQL database name is passed on
        /// both engines.
        /// </summary>
        static string Fields(string table)
        {
            return string.Join(",", Db().Object.GetTblFieldList(TestDb.MySqlDb, table).Select(f => f.FieldName + ":" + f.FieldTypeName));
        }

        /// <summary>
        /// Only the listed names are lower-cased, so the argument must already be lower case to
        /// match.
        /// </summary>
        static bool HasTable(string table)
        {
            return Db().Object.GetDbTableList(TestDb.MySqlDb).Any(t => t.TableName.ToLower() == table);
        }

        // 1. The class generator

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void MapperWritesEntitiesAndContextThatCompile(string engine)
        {
            TestDb.Use(engine);
            var info = engine == TestDb.MySql
                ? new DbInfo { DatabaseType = "mysql", IP = "127.0.0.1", DatabaseName = TestDb.MySqlDb, UserName = "organiser", Password = "organiser" }
                : new DbInfo { DatabaseType = "sqlite", IP = TestDb.SqliteFile };
            var mapper = new DataClassMapper(info);
            Assert.Equal(18, mapper.TableList.Count);

            string context = mapper.CreateDbContextClass();
            Assert.Contains("public readonly Logic<Suggestion> Suggestion = new Logic<Suggestion>();", context);
            string entity = mapper.CreateTableClass("Suggestion");
            // The key column is marked [DbKey] on the line above its property, with a CRLF break
            // between them.
            Assert.Matches(@"\[DbKey\]\r\npublic \w+ ID \{ get; set; \}", entity);
            Assert.Contains("public string CONTENT { get; set; }", entity);

            // Every table's entity class plus the context class are built into one assembly and
            // must give no errors. The build references the framework assemblies and the
            // assemblies holding DbInfo and DataClassMapper.
            var sources = mapper.TableList.Select(t => mapper.CreateTableClass(t.TableName)).Concat(new[] { context }).ToArray();
            var options = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Data.dll", typeof(DbInfo).Assembly.Location, typeof(DataClassMapper).Assembly.Location });
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, sources);
            Assert.Empty(result.Errors.Cast<CompilerError>().Select(e => e.ToString()));
        }

        [Fact]
        public void SqlServerTypesAndLiteralsOfTypeConvert()
        {
            // Both spellings of the variant type map to Object, and timestamp maps to a byte
            // array.
            Assert.Equal(new[] { "long", "bool", "System.Byte[]", "Object", "Object" },
                new[] { "bigint", "bit", "timestamp", "Variant", "sql_variant" }.Select(TypeConvert.GetSqlserverCSharpType));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A culture with a comma decimal separator shows that GetRealVal writes a point
            // whatever the thread's culture. The old culture is put back in finally, so later
            // tests on this thread keep theirs.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", TypeConvert.GetRealVal(1.5));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // 2. The ...WithTrans calls, given the setting name

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void WithTransCallsChangeTheDatabase(string engine)
        {
            TestDb.Use(engine);
            var db = Db();
            // BeginTransaction may give null, in which case the WithTrans calls below receive a
            // null transaction.
            ExecuteResult begun = db.Suggestion.BeginTransaction();
            DbTransaction tx = begun == null ? null : begun.DbTransaction;

            Assert.True(db.Suggestion.ExecuteSQLWithTrans("insert into suggestion(USERNAME,CONTENT) values('a','by sql')", tx).Success);
            ExecuteResult inserted = db.Suggestion.InsertWithTrans(new Suggestion { USERNAME = "b", CONTENT = "inserted" }, tx);
            Assert.True(inserted.Success, inserted.ResultString);
            Suggestion row = db.Suggestion.Fetch(inserted.ID);
            row.CONTENT = "updated";
            Assert.True(db.Suggestion.UpdateWithTrans(row, tx).Success);
            Assert.Equal("updated", db.Suggestion.Fetch(inserted.ID).CONTENT);
            // Deletes by the fields set on the example entity, here USERNAME a. That leaves only
            // row b, now updated.
            Assert.True(db.Suggestion.DeleteWithTrans(new Suggestion { USERNAME = "a" }, tx).Success);

            Assert.Equal(new[] { "updated" }, db.Suggestion.FetchList().Select(s => s.CONTENT));

            // What runs in a transaction of the caller's own is undone with it.
            using (DbConnection conn = engine == TestDb.MySql ? (DbConnection)new MySqlConnection(TestDb.MySqlConn) : new SQLiteConnection(TestDb.SqliteConn))
            {
                conn.Open();
                DbTransaction own = conn.BeginTransaction();
                Assert.True(db.Suggestion.InsertWithTrans(new Suggestion { USERNAME = "c", CONTENT = "undone" }, own).Success);
                own.Rollback();
            }
            Assert.Equal(new[] { "updated" }, db.Suggestion.FetchList().Select(s => s.CONTENT));
        }

        // 3. The structure of a database

        [Fact]
        public void StructureChangesOnMariaDb()
        {
            TestDb.Use(TestDb.MySql);
            var o = Db().Object;
            // On MariaDB a new table comes with ID, the add and edit user and time columns, Guid
            // and AffixGuid. AffixGuid is dropped below, which is why the final list lacks it.
            Assert.True(o.CreateTable("sketch").Success);
            Assert.True(o.ModifyTable("sketch", "drawing").Success);
            Assert.True(o.CreateField(new FieldClass { TableName = "drawing", FieldName = "NOTE", FieldType = 3 }).Success);
            // Renames NOTE to PAGES and retypes it; field type 1 shows up as int? in the final
            // list.
            Assert.True(o.ModifyField(new FieldClass { TableName = "drawing", FieldName = "NOTE" }, new FieldClass { FieldName = "PAGES", FieldType = 1 }).Success);
            Assert.True(o.DeleteField(new FieldClass { TableName = "drawing", FieldName = "AffixGuid" }).Success);

            Assert.False(HasTable("sketch"));
            Assert.Equal("ID:long,AddUser_Id:long?,AddUser_Name:string,AddTime:DateTime?,EditUser_Id:long?,EditUser_Name:string,EditTime:DateTime?,Guid:string,PAGES:int?", Fields("drawing"));
        }

        [Fact]
        public void StructureChangesOnSqlite()
        {
            TestDb.Use(TestDb.Sqlite);
            var o = Db().Object;
            Assert.True(o.ExecuteSQLWithResult("create table sketch (ID INTEGER PRIMARY KEY, NOTE TEXT, PAGES INT)").Success);
            Assert.True(o.ModifyTable("sketch", "drawing").Success);
            Assert.True(o.DeleteField(new FieldClass { TableName = "drawing", FieldName = "NOTE" }).Success);
            // Unlike on MariaDB, a table created here by name alone has only its ID column.
            Assert.True(o.CreateTable("plain").Success);
            Assert.True(Db().FetchDbLogic<Gadget>().CreateTable().Success);

            Assert.False(HasTable("sketch"));
            Assert.Equal("ID:long,PAGES:int?", Fields("drawing"));
            Assert.Equal("ID:long", Fields("plain"));
            // NAME and MADE are cut out wherever they appear, and Replace does nothing when they
            // are absent. So only ID, QTY and WEIGHT, with their types and order, are pinned.
            Assert.Equal("ID:long,QTY:int?,WEIGHT:double?", Fields("Gadget").Replace(",NAME:string", "").Replace(",MADE:string", ""));
        }

        [Fact]
        public void BizFlowViewOnSqlite()
        {
            TestDb.Use(TestDb.Sqlite);
            var o = Db().Object;
            // WF_Current is created with the flow columns and stays empty throughout.
            Assert.True(o.ExecuteSQLWithResult("create table WF_Current (FlowCode TEXT, BizRecordId INT, BizRecordGuid INT, BizRecordState INT, BizRecordState_Text TEXT, CurrentNodeLevel INT, ActorId INT, ActorName TEXT)").Success);
            Assert.True(o.CreateBizFlowView("f1", "bizview", "ID", "select * from dictype").Success);
            // A second view of the same name over another query succeeds, so the earlier view is
            // replaced rather than refused.
            ExecuteResult er = o.CreateBizFlowView("f1", "bizview", "ID", "select * from suggestion");
            Assert.True(er.Success, er.ResultString);
            Db().Suggestion.Insert(new Suggestion { USERNAME = "a", CONTENT = "c" });
            // Even with WF_Current empty, the row carries the flow code passed in and a state of
            // 1, which SQLite returns as a long.
            Assert.Equal(new object[] { "c", "f1", 1L }, o.FetchDataTable("select CONTENT, FlowCode, BizRecordState from bizview").Rows[0].ItemArray);
        }

        [Theory]
        [InlineData(TestDb.MySql)]
        [InlineData(TestDb.Sqlite)]
        public void ExecuteSqlWithConnUsesTheGivenConnection(string engine)
        {
            TestDb.Use(engine);
            // The setting name matches no setting, so the insert can only succeed through the
            // connection string passed to ExecuteSQLWithConn.
            var elsewhere = new Logic<object> { ConnectionString = "no such setting", DatabaseType = Db().Object.DatabaseType };
            string conn = engine == TestDb.MySql ? TestDb.MySqlConn : TestDb.SqliteConn;
            ExecuteResult er = elsewhere.ExecuteSQLWithConn(conn, "insert into suggestion(USERNAME,CONTENT) values('c','given')");
            Assert.True(er.Success, er.ResultString);
            Assert.Equal("given", Db().Suggestion.FetchList().Single().CONTENT);

            // A handler keeps its own connection for its later calls.
            var handler = DBHandlerFactory.GetHandler<Suggestion>("fyydbconn", elsewhere.DatabaseType);
            // Points the call at another database. The later FetchCount still counts the one
            // suggestion, so the given connection serves that call only.
            string other = engine == TestDb.MySql ? TestDb.MySqlConn.Replace(TestDb.MySqlDb, "information_schema") : "Data Source=:memory:";
            Assert.True(handler.ExecuteSQLWithConn(other, "select 1").Success);
            // An empty example entity counts every row of the table.
            Assert.Equal(1, handler.FetchCount(new Suggestion()));
        }
    }
}
