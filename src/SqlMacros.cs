/*
 * Creates commands on a connection and renders single values as literal text for SQL statements.
 */
using System;
using System.Data;
using System.Globalization;

public static class SqlMacros
{
    public static IDbCommand QueryCommand(string sql, IDbConnection conn, IDbTransaction tran = null)
    {
        IDbCommand cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.Transaction = tran;
        return cmd;
    }

    /// <summary>
    /// A value as a MariaDB literal: NULL, a number, or a quoted string or date.
    /// </summary>
    public static string SqlValue(object v)
    {
        // Both null and DBNull become the keyword NULL.
        if (v == null || v is DBNull) return "NULL";
        if (v is DTime) v = ((DTime)v).Value;
        if (v is DateTime)
        {
            DateTime d = (DateTime)v;
            // A value at exactly midnight is written as the date alone; any other time adds hours,
            // minutes and seconds.
            return "'" + d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
        if (v is bool) return (bool)v ? "1" : "0";
        if (v is string || v is TimeSpan || v is char)
            return "'" + v.ToString().Replace("\\", "\\\\").Replace("'", "''") + "'";
        // Numbers use the invariant culture, so decimals keep a dot.
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}

public static class Str
{
    public static string Join<T>(System.Collections.Generic.IEnumerable<T> items, string sep)
    {
        return string.Join(sep, items);
    }
}
