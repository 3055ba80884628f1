using System;
using System.Globalization;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    // T-SQL literals for queries built as text. The string forms only quote: callers escape first (EscapeSingleQuotes).
    public static class SqlParameterHelper
    {
        public static string EscapeSingleQuotes(this string value)
        {
            return value?.Replace("'", "''");
        }

        public static string ToSqlString(this string value)
        {
            return value == null ? "NULL" : "'" + value + "'";
        }

        public static string ToSqlNotNullString(this string value)
        {
            return "'" + (value ?? string.Empty) + "'";
        }

        public static string ToSqlString(this float? value)
        {
            return value.HasValue ? value.Value.ToString("R", CultureInfo.InvariantCulture) : "NULL";
        }

        public static string ToSqlString(this decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToSqlString(this DateTime value)
        {
            return "'" + value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }
    }
}
