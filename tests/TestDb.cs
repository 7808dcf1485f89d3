using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using MySql.Data.MySqlClient;
using System.Data.SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Points the settings fyydbconn and fyydbtype at a fresh database of the given engine,
    /// made from the site's schema (web/App_Data), so that Callano_DbContext("fyydbconn") and
    /// the handler run on it as the program does.
    /// </summary>
    public static class TestDb
    {
        public const string MySql = "mysql";
        public const string Sqlite = "sqlite";

        static readonly string Root = FindRoot();
        public static readonly string MySqlDb = Environment.GetEnvironmentVariable("TEST_DB_NAME") ?? "organiser_test";
        static readonly string MySqlServer = "Data Source='127.0.0.1';User Id='organiser';Password='organiser';charset='utf8';";
        public static readonly string MySqlConn = "Database='" + MySqlDb + "';" + MySqlServer + "pooling=true;";
        public static readonly string SqliteFile = Path.Combine(Path.GetTempPath(), MySqlDb + ".db");
        public static readonly string SqliteConn = "Data Source=" + SqliteFile;

        /// <summary>
        /// Makes a new database for the engine and points the settings at it.
        /// </summary>
        public static void Use(string engine)
        {
            string schema = File.ReadAllText(Path.Combine(Root, "web", "App_Data", engine + ".sql"));
            if (engine == MySql)
            {
                using (var conn = new MySqlConnection(MySqlServer))
                {
                    conn.Open();
                    new MySqlCommand("DROP DATABASE IF EXISTS " + MySqlDb + "; CREATE DATABASE " + MySqlDb + " DEFAULT CHARSET utf8mb4; USE " + MySqlDb + ";" + schema, conn).ExecuteNonQuery();
                }
                Set(MySqlConn, MySql);
            }
            else
            {
                // Set first: fetchdic's static helper keeps the setting it reads when the class is
                // initialised, at the first open that binds the functions or earlier, when Mono
                // compiles a method that touches the class.
                Set(SqliteConn, Sqlite);
                SQLiteConnection.ClearAllPools();
                File.Delete(SqliteFile);
                using (var conn = new SQLiteConnection(SqliteConn))
                {
                    conn.Open();
                    new SQLiteCommand(schema, conn).ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The test assembly's own configuration. System.Web puts its web configuration in place
        /// once a request exists, which finds no site here, so Install puts this one back.
        /// </summary>
        static readonly object ClientConfig = Activator.CreateInstance(
            typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true);

        public static void Install()
        {
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, ClientConfig);
        }

        /// <summary>
        /// Mono builds AppSettings anew from the loaded configuration on every read, so the
        /// values are changed there.
        /// </summary>
        static void Set(string conn, string type)
        {
            Install();
            ConfigurationManager.GetSection("appSettings");
            var config = (Configuration)ClientConfig.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ClientConfig);
            config.AppSettings.Settings["fyydbconn"].Value = conn;
            config.AppSettings.Settings["fyydbtype"].Value = type;
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Organiser.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }
}
