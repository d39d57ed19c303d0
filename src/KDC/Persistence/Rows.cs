using System;
using System.Collections.Generic;
using System.Data;

namespace KDC.Persistence
{
    /// <summary>
    /// Runs a query with its parameters and makes one object a row.
    /// </summary>
    public static class Rows
    {
        /// <summary>
        /// The statement with its arguments as the parameters @p0, @p1 …
        /// </summary>
        public static IDbCommand Command(IDbConnection conn, IDbTransaction tran, string sql, params object[] args)
        {
            IDbCommand cmd = SqlMacros.QueryCommand(sql, conn, tran);
            for (int i = 0; i < args.Length; i++)
                CMN.DB.AddParam(cmd, "p" + i, args[i]);
            return cmd;
        }

        public static List<T> Read<T>(IDbConnection conn, string sql, Func<IDataRecord, T> make, params object[] args)
        {
            List<T> res = new List<T>();
            using (IDataReader r = Command(conn, null, sql, args).ExecuteReader())
            {
                while (r.Read())
                    res.Add(make(r));
            }
            return res;
        }

        /// <summary>
        /// Runs a statement with its parameters; the first column of its first row, if any.
        /// </summary>
        public static object Exec(IDbConnection conn, string sql, params object[] args)
        {
            return Command(conn, null, sql, args).ExecuteScalar();
        }

        public static string Str(IDataRecord r, string column)
        {
            object v = r[column];
            return v is DBNull ? "" : v.ToString();
        }

        public static int? Int(IDataRecord r, string column)
        {
            object v = r[column];
            return v is DBNull ? (int?)null : Convert.ToInt32(v);
        }

        /// <summary>
        /// The ids as a list for IN (...); an empty list matches nothing.
        /// </summary>
        public static string IdList(IEnumerable<int> ids)
        {
            string s = string.Join(",", ids);
            return s == "" ? "NULL" : s;
        }
    }
}
