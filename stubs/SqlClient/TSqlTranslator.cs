// Part of the SQL Server stand-in (see SqlClient.cs): turns the T-SQL that the code sends into SQLite SQL.
// Only what the code sends: [dbo]. prefixes, TOP n, OFFSET … FETCH NEXT, SCOPE_IDENTITY(), GETDATE(), ISNULL, SUM,
// DATEPART(yyyy, …), sys.sql_logins (kept as a table), INFORMATION_SCHEMA.TABLES/COLUMNS, dbo.fPA_UserGetCurrentUserId(), and batches with
// BEGIN … END and IF <condition> blocks, which are run statement by statement.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal static class TSqlTranslator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private const string InformationSchemaTables =
            "(SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, " +
            "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE " +
            "FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%')";

        private const string InformationSchemaColumns =
            "(SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, p.name AS COLUMN_NAME, " +
            "p.cid + 1 AS ORDINAL_POSITION, " +
            "lower(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END) AS DATA_TYPE, " +
            "CASE WHEN instr(p.type, '(') > 0 THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH, " +
            "NULL AS NUMERIC_PRECISION, NULL AS NUMERIC_SCALE, NULL AS DATETIME_PRECISION, " +
            "CASE p.\"notnull\" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE " +
            "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')";

        public static string Translate(string sql, string userId)
        {
            sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", Options);
            sql = Regex.Replace(sql, @"\bsys\.sql_logins\b", "sql_logins", Options);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLES\b", InformationSchemaTables, Options);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b", InformationSchemaColumns, Options);
            sql = Regex.Replace(sql, @"\[?fPA_UserGetCurrentUserId\]?\s*\(\s*\)",
                "(SELECT anUserId FROM tPA_User WHERE acUserId = '" + (userId ?? "").Replace("'", "''") + "')", Options);
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Options);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now', 'localtime')", Options);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Options);
            // SQL Server's SUM of a decimal column is decimal; SQLite's SUM is an integer or a real row by row, TOTAL always a real.
            sql = Regex.Replace(sql, @"\bSUM\s*\(", "TOTAL(", Options);
            sql = Regex.Replace(sql, @"\bDATEPART\s*\(\s*(?:yyyy|yy|year)\s*,\s*([^()]+?)\s*\)", "CAST(strftime('%Y', $1) AS INTEGER)", Options);
            sql = Regex.Replace(sql, @"\bOFFSET\s*\(?\s*(@?\w+)\s*\)?\s*ROWS\s*FETCH\s+NEXT\s*\(?\s*(@?\w+)\s*\)?\s*ROWS\s+ONLY",
                "LIMIT $2 OFFSET $1", Options);
            sql = Regex.Replace(sql, @"\bOFFSET\s*\(?\s*(@?\w+)\s*\)?\s*ROWS\b", "LIMIT -1 OFFSET $1", Options);
            var top = Regex.Match(sql, @"\bSELECT\s+TOP\s*\(?\s*(@?\w+)\s*\)?", Options);
            if (top.Success)
            {
                sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "SELECT ").TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            }
            return sql;
        }

        public static bool NeedsBatch(string sql) => Regex.IsMatch(sql, @"^\s*(BEGIN\b|IF\b|IF\()", Options | RegexOptions.Multiline);

        internal class Statement
        {
            public string Sql;
            public string Condition;
            public Statement[] Body;
        }

        public static Statement[] Parse(string sql)
        {
            var position = 0;
            return ParseBlock(sql, ref position, false);
        }

        private static Statement[] ParseBlock(string sql, ref int position, bool untilEnd)
        {
            var statements = new List<Statement>();
            while (true)
            {
                while (position < sql.Length && (char.IsWhiteSpace(sql[position]) || sql[position] == ';')) position++;
                if (position >= sql.Length) break;
                if (IsWord(sql, position, "END"))
                {
                    position += 3;
                    if (untilEnd) break;
                }
                else if (IsWord(sql, position, "BEGIN"))
                {
                    position += 5;
                    statements.Add(new Statement { Body = ParseBlock(sql, ref position, true) });
                }
                else if (IsWord(sql, position, "IF"))
                {
                    position += 2;
                    var condition = ReadUntil(sql, ref position, stopAtBegin: true);
                    var body = ParseBody(sql, ref position);
                    statements.Add(new Statement { Condition = condition, Body = body });
                }
                else
                {
                    statements.Add(new Statement { Sql = ReadUntil(sql, ref position, stopAtBegin: false) });
                }
            }
            return statements.ToArray();
        }

        // The body of an IF: a BEGIN … END block or one statement.
        private static Statement[] ParseBody(string sql, ref int position)
        {
            while (position < sql.Length && char.IsWhiteSpace(sql[position])) position++;
            if (IsWord(sql, position, "BEGIN"))
            {
                position += 5;
                return ParseBlock(sql, ref position, true);
            }
            return new[] { new Statement { Sql = ReadUntil(sql, ref position, stopAtBegin: false) } };
        }

        private static string ReadUntil(string sql, ref int position, bool stopAtBegin)
        {
            var text = new StringBuilder();
            int depth = 0, caseDepth = 0;
            while (position < sql.Length)
            {
                var c = sql[position];
                if (c == '\'')
                {
                    var end = sql.IndexOf('\'', position + 1);
                    while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == '\'') end = sql.IndexOf('\'', end + 2);
                    end = end < 0 ? sql.Length - 1 : end;
                    text.Append(sql, position, end - position + 1);
                    position = end + 1;
                    continue;
                }
                if (c == '(') depth++;
                if (c == ')') depth--;
                if (depth == 0)
                {
                    if (!stopAtBegin && c == ';') break;
                    if (IsWord(sql, position, "CASE")) caseDepth++;
                    else if (IsWord(sql, position, "END"))
                    {
                        if (caseDepth == 0) break;
                        caseDepth--;
                    }
                    else if (stopAtBegin && IsWord(sql, position, "BEGIN")) break;
                }
                text.Append(c);
                position++;
            }
            return text.ToString().Trim();
        }

        private static bool IsWord(string sql, int position, string word)
        {
            if (position + word.Length > sql.Length || string.Compare(sql, position, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            bool Boundary(int i) => i < 0 || i >= sql.Length || !(char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '[');
            return Boundary(position - 1) && (position + word.Length >= sql.Length || !(char.IsLetterOrDigit(sql[position + word.Length]) || sql[position + word.Length] == '_' || sql[position + word.Length] == ']'));
        }

        internal class Batch
        {
            private readonly SqliteCommand _command;

            public Batch(SqliteCommand command) { _command = command; }

            public int Execute(Statement[] statements)
            {
                var affected = 0;
                foreach (var statement in statements)
                {
                    if (statement.Condition != null)
                    {
                        _command.CommandText = "SELECT CASE WHEN " + statement.Condition + " THEN 1 ELSE 0 END";
                        if (Convert.ToInt32(_command.ExecuteScalar()) == 1) affected += Execute(statement.Body);
                    }
                    else if (statement.Body != null) affected += Execute(statement.Body);
                    else if (statement.Sql.Length > 0)
                    {
                        // SCOPE_IDENTITY() holds still while an INSERT … SELECT runs; last_insert_rowid() would not.
                        _command.CommandText = "SELECT last_insert_rowid()";
                        _command.CommandText = statement.Sql.Replace("last_insert_rowid()", Convert.ToString(_command.ExecuteScalar()));
                        affected += _command.ExecuteNonQuery();
                    }
                }
                return affected;
            }
        }
    }
}
