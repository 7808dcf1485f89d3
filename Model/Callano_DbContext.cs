/*
 * Holds one Galritix.Logic instance per entity type. The string constructor gives each of them,
 * plus the inherited Object member, the same connection string and database type. It reads the
 * database type from the fyydbtype app setting each time an instance is built. Callers reach an
 * entity's Logic through its field, for example context.Account. The parameterless constructor
 * sets none of these values.
 */
using Galritix;
using System;
using System.Configuration;
using Futil;
namespace Model
{
	public class Callano_DbContext : BaseDbContext
    {
        /// <summary>
        /// The fields are readonly and created at their declarations, so they already exist when
        /// the constructor body runs and the assignments below can set their properties. Their
        /// references cannot be replaced later, but their settings can still change.
        /// </summary>
        public readonly Galritix.Logic<Accesslog> Accesslog = new Galritix.Logic<Accesslog>();
        public readonly Galritix.Logic<Account> Account = new Galritix.Logic<Account>();
        public readonly Galritix.Logic<Affix> Affix = new Galritix.Logic<Affix>();
        public readonly Galritix.Logic<Diary> Diary = new Galritix.Logic<Diary>();
        public readonly Galritix.Logic<Dic> Dic = new Galritix.Logic<Dic>();
        public readonly Galritix.Logic<Dictype> Dictype = new Galritix.Logic<Dictype>();
        public readonly Galritix.Logic<Doc> Doc = new Galritix.Logic<Doc>();
        public readonly Galritix.Logic<Events> Events = new Galritix.Logic<Events>();
        public readonly Galritix.Logic<Person> Person = new Galritix.Logic<Person>();
        public readonly Galritix.Logic<Plan> Plan = new Galritix.Logic<Plan>();
        public readonly Galritix.Logic<Users> Users = new Galritix.Logic<Users>();
        public readonly Galritix.Logic<UserToken> UserToken = new Galritix.Logic<UserToken>();
        public readonly Galritix.Logic<Suggestion> Suggestion = new Galritix.Logic<Suggestion>();
        public readonly Galritix.Logic<Team> Team = new Galritix.Logic<Team>();
        public readonly Galritix.Logic<Friend> Friend = new Galritix.Logic<Friend>();
        public readonly Galritix.Logic<Message> Message = new Galritix.Logic<Message>();
        public readonly Galritix.Logic<Auth> Auth = new Galritix.Logic<Auth>();
        public readonly Galritix.Logic<PlanMember> PlanMember = new Galritix.Logic<PlanMember>();

        /// <summary>
        /// Sets no connection string or database type on Object or on any Logic field.
        /// </summary>
        public Callano_DbContext (){}
        public Callano_DbContext(String connectionString)
        {
            // Only the exact, case-sensitive value sqlite selects SQLite. A missing key (null) or
            // any other value, such as SQLite or mysql, keeps Mysql.
            String fyydbType = ConfigurationManager.AppSettings["fyydbtype"];
            DatabaseType dbType = DatabaseType.Mysql;
            if (fyydbType != null && fyydbType.Equals("sqlite"))
            {
                dbType = DatabaseType.SQLite;
            }

            // Each entity needs its own pair of assignments here. A Logic field added above
            // without a matching pair gets no connection string or database type from this
            // constructor.
            this.Object.ConnectionString=connectionString;
		    this.Object.DatabaseType= dbType;
            this.Accesslog.ConnectionString=connectionString;
		    this.Accesslog.DatabaseType=dbType;
            this.Account.ConnectionString=connectionString;
		    this.Account.DatabaseType=dbType;
            this.Affix.ConnectionString=connectionString;
		    this.Affix.DatabaseType=dbType;
            this.Diary.ConnectionString=connectionString;
		    this.Diary.DatabaseType=dbType;
            this.Dic.ConnectionString=connectionString;
		    this.Dic.DatabaseType=dbType;
            this.Dictype.ConnectionString=connectionString;
		    this.Dictype.DatabaseType=dbType;
            this.Doc.ConnectionString=connectionString;
		    this.Doc.DatabaseType=dbType;
            this.Events.ConnectionString=connectionString;
		    this.Events.DatabaseType=dbType;
            this.Person.ConnectionString=connectionString;
		    this.Person.DatabaseType=dbType;
            this.Plan.ConnectionString=connectionString;
		    this.Plan.DatabaseType=dbType;
            this.Users.ConnectionString=connectionString;
		    this.Users.DatabaseType=dbType;
            this.UserToken.ConnectionString = connectionString;
            this.UserToken.DatabaseType=dbType;
            this.Suggestion.ConnectionString = connectionString;
            this.Suggestion.DatabaseType=dbType;
            this.Team.ConnectionString = connectionString;
            this.Team.DatabaseType=dbType;
            this.Friend.ConnectionString = connectionString;
            this.Friend.DatabaseType=dbType;
            this.Message.ConnectionString = connectionString;
            this.Message.DatabaseType=dbType;
            this.Auth.ConnectionString=connectionString;
		    this.Auth.DatabaseType=dbType;
            this.PlanMember.ConnectionString=connectionString;
		    this.PlanMember.DatabaseType=dbType;
        }
	}
}
