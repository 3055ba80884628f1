// Stand-in for SQL Server's System.Data.SqlClient (no SQL Server runs here): the SqlConnection, SqlCommand,
// SqlDataReader and SqlException members the code calls, compiled into each project that uses them and handing on
// to SQLite through Mono.Data.Sqlite. Each connection string's Initial Catalog (or Database) names a file
// "<catalog>.db" in one folder, given by the appSetting (or environment variable) "sqlStandInFolder".
// The T-SQL the code sends is translated by TSqlTranslator (TSqlTranslator.cs).
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal sealed class SqlConnection : DbConnection
    {
        private string _connectionString;
        private readonly SqliteConnection _inner = new SqliteConnection();

        public SqlConnection() { }

        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        internal SqliteConnection Inner => _inner;

        internal string UserId { get; private set; }

        public static string DatabaseFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            Environment.GetEnvironmentVariable("sqlStandInFolder") ?? ConfigurationManager.AppSettings["sqlStandInFolder"] ?? "App_Data");

        public static string DatabaseFile(string catalog) => Path.Combine(DatabaseFolder, catalog.Trim() + ".db");

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value;
                var builder = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
                object catalog = null, userId = null;
                if (!builder.TryGetValue("Initial Catalog", out catalog)) builder.TryGetValue("Database", out catalog);
                if (!builder.TryGetValue("User ID", out userId)) builder.TryGetValue("UID", out userId);
                UserId = userId as string;
                _database = catalog as string ?? "";
            }
        }

        private string _database = "";

        public override string Database => _database;

        public override string DataSource => Database;

        public override string ServerVersion => "SQLite " + SqliteConnection.SQLiteVersion;

        public override ConnectionState State => _inner.State;

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        public override void Open()
        {
            var file = DatabaseFile(Database);
            if (string.IsNullOrWhiteSpace(Database) || !File.Exists(file))
                throw new SqlException($"Cannot open database \"{Database}\" requested by the login. The login failed.", null);
            _inner.ConnectionString = $"Data Source={file};FailIfMissing=True;Enlist=N;Default Timeout=30;foreign keys=False";
            try
            {
                _inner.Open();
                var transaction = System.Transactions.Transaction.Current;
                if (transaction != null)
                {
                    // Like SQL Server's pool, an enlisted connection stays open until its transaction ends.
                    _enlisted = true;
                    transaction.EnlistVolatile(new Enlistment(_inner), System.Transactions.EnlistmentOptions.None);
                }
                using (var pragma = _inner.CreateCommand())
                {
                    pragma.CommandText = "PRAGMA busy_timeout = 30000;";
                    pragma.ExecuteNonQuery();
                }
            }
            catch (SqliteException ex) { throw new SqlException(ex.Message, ex); }
        }

        private bool _enlisted;

        public override void Close()
        {
            if (!_enlisted) _inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _inner.BeginTransaction();

        private sealed class Enlistment : System.Transactions.IEnlistmentNotification
        {
            private readonly SqliteConnection _connection;
            private readonly SqliteTransaction _transaction;

            public Enlistment(SqliteConnection connection)
            {
                _connection = connection;
                _transaction = connection.BeginTransaction();
            }

            public void Prepare(System.Transactions.PreparingEnlistment preparingEnlistment) => preparingEnlistment.Prepared();

            public void Commit(System.Transactions.Enlistment enlistment) => End(enlistment, _transaction.Commit);

            public void Rollback(System.Transactions.Enlistment enlistment) => End(enlistment, _transaction.Rollback);

            public void InDoubt(System.Transactions.Enlistment enlistment) => End(enlistment, _transaction.Rollback);

            private void End(System.Transactions.Enlistment enlistment, Action action)
            {
                action();
                _connection.Dispose();
                enlistment.Done();
            }
        }

        protected override DbCommand CreateDbCommand() => new SqlCommand(null, this);

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_enlisted) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    internal sealed class SqlCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlConnection _connection;

        public SqlCommand() { }

        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqliteParameterCollection Parameters => _inner.Parameters;

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => _connection = (SqlConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbTransaction DbTransaction
        {
            get => _inner.Transaction;
            set => _inner.Transaction = (SqliteTransaction)value;
        }

        public override void Cancel() { }

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public new SqlDataReader ExecuteReader() => new SqlDataReader(ExecuteDbDataReader(CommandBehavior.Default));

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var statements = Translate();
            if (statements != null)
            {
                RunBatch(statements);
                _inner.CommandText = "SELECT 0 WHERE 0";
            }
            return Run(() => _inner.ExecuteReader(behavior));
        }

        public override int ExecuteNonQuery()
        {
            var statements = Translate();
            return statements == null ? Run(() => _inner.ExecuteNonQuery()) : RunBatch(statements);
        }

        public override object ExecuteScalar()
        {
            var statements = Translate();
            return statements == null ? Run(() => _inner.ExecuteScalar()) : RunBatch(statements);
        }

        // Translates the command into _inner; a batch with BEGIN … END or IF comes back as statements to run one by one.
        private TSqlTranslator.Statement[] Translate()
        {
            _inner.Connection = _connection.Inner;
            foreach (SqliteParameter parameter in _inner.Parameters)
            {
                if (!parameter.ParameterName.StartsWith("@")) parameter.ParameterName = "@" + parameter.ParameterName;
                if (parameter.Value is DateTimeOffset offset) { parameter.DbType = DbType.DateTime; parameter.Value = offset.DateTime; }
                if (parameter.Value is DateTime && parameter.DbType != DbType.DateTime) parameter.DbType = DbType.DateTime;
            }
            _inner.CommandText = TSqlTranslator.Translate(CommandText, _connection.UserId);
            return TSqlTranslator.NeedsBatch(_inner.CommandText) ? TSqlTranslator.Parse(_inner.CommandText) : null;
        }

        private int RunBatch(TSqlTranslator.Statement[] statements) => Run(() => new TSqlTranslator.Batch(_inner).Execute(statements));

        private static T Run<T>(Func<T> action)
        {
            try { return action(); }
            catch (SqliteException ex) { throw new SqlException(ex.Message, ex); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    internal sealed class SqlDataReader : DbDataReader
    {
        private readonly DbDataReader _inner;

        internal SqlDataReader(DbDataReader inner) { _inner = inner; }

        public override object this[int ordinal] => _inner[ordinal];
        public override object this[string name] => _inner[name];
        public override int Depth => _inner.Depth;
        public override int FieldCount => _inner.FieldCount;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => _inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => _inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => _inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => _inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => _inner.GetDouble(ordinal);
        public override System.Collections.IEnumerator GetEnumerator() => _inner.GetEnumerator();
        public override Type GetFieldType(int ordinal) => _inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => _inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => _inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => _inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => _inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => _inner.GetName(ordinal);
        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
        public override DataTable GetSchemaTable() => _inner.GetSchemaTable();
        public override string GetString(int ordinal) => _inner.GetString(ordinal);
        public override object GetValue(int ordinal) => _inner.GetValue(ordinal);
        public override int GetValues(object[] values) => _inner.GetValues(values);
        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
        public override bool NextResult() => _inner.NextResult();
        public override bool Read() => _inner.Read();
        private bool _enlisted;

        public override void Close()
        {
            if (!_enlisted) _inner.Close();
        }
    }

    internal sealed class SqlException : DbException
    {
        public SqlException(string message, Exception inner) : base(message, inner) { }

        public int Number => InnerException is SqliteException sqlite ? (int)sqlite.ErrorCode : 0;
    }
}
