using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PantheonApi.Tests
{
    // Fresh SQLite files made from db/*.sql in a temporary folder, pointed at by the stand-in's setting.
    public sealed class TestDatabases : IDisposable
    {
        static TestDatabases()
        {
            // Mono's System.Web takes over ConfigurationManager when first touched, and outside a web host it then fails;
            // give the test assembly's own configuration back to it.
            var original = ConfigurationManager.ConnectionStrings != null ? typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) : null;
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            RuntimeHelpers.RunClassConstructor(typeof(System.Web.HttpRuntime).TypeHandle);
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, original);
        }

        public TestDatabases()
        {
            Folder = Path.Combine(Path.GetTempPath(), "pantheon-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var db = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(db, "db"))) db = Path.GetDirectoryName(db);
            foreach (var schema in Directory.GetFiles(Path.Combine(db, "db"), "*.sql"))
                Execute(Path.GetFileNameWithoutExtension(schema), File.ReadAllText(schema));
            Environment.SetEnvironmentVariable("sqlStandInFolder", Folder);
        }

        public string Folder { get; }

        public object Execute(string database, string sql)
        {
            using (var connection = new SqliteConnection($"Data Source={Path.Combine(Folder, database + ".db")}"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("sqlStandInFolder", null);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
