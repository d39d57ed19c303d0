/*
 * Builds parameterized INSERT and UPDATE commands from column-value dictionaries, wraps a few
 * database helpers, and packs a record's values into bytes that UnpackRecord reads back. Values
 * reach commands only through AddParam, while table and column names are written into the SQL
 * text. PackRecord tags each value with a Kind byte and UnpackRecord picks its reader by that tag,
 * so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace CMN
{
    /// <summary>
    /// Commands built from a table's values, each value passed as a parameter.
    /// </summary>
    public static class DB
    {
        public static IDbCommand AddParam(IDbCommand cmd, string name, object value)
        {
            IDbDataParameter p = cmd.CreateParameter();
            // Callers give names without the prefix, so "p0" becomes @p0 and matches the
            // placeholders that InsertCommand and UpdateCommand write.
            p.ParameterName = "@" + name;
            // A DTime is unwrapped to its DateTime, so the parameter carries a plain date value.
            if (value is DTime) value = ((DTime)value).Value;
            // Null becomes DBNull.Value, which the data provider sends as SQL NULL.
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
            return cmd;
        }

        /// <summary>
        /// INSERT of every value but the id column, followed by the new id; a user column, when
        /// named, is written with the user's value.
        /// </summary>
        public static IDbCommand InsertCommand(IDbConnection conn, IDbTransaction tran, string table, Dictionary<string, object> values, string idColumn, string userColumn, object user)
        {
            // The id column is dropped ignoring case, so with idColumn "id" a key "ID" is left out
            // too. The copy lets the user column be set without changing the caller's dictionary.
            Dictionary<string, object> vals = values.Where(kv => !string.Equals(kv.Key, idColumn, StringComparison.OrdinalIgnoreCase)).ToDictionary(kv => kv.Key, kv => kv.Value);
            if (userColumn != null) vals[userColumn] = user;
            // The list fixes the column order and ties the i-th column to @pi. For keys name and
            // city the text is insert into t (`name`,`city`) values (@p0,@p1); select
            // last_insert_id(), which returns the new id.
            List<string> cols = vals.Keys.ToList();
            IDbCommand cmd = SqlMacros.QueryCommand("insert into " + table + " (" + string.Join(",", cols.Select(c => "`" + c + "`"))
                + ") values (" + string.Join(",", cols.Select((c, i) => "@p" + i)) + "); select last_insert_id()", conn, tran);
            for (int i = 0; i < cols.Count; i++)
                AddParam(cmd, "p" + i, vals[cols[i]]);
            return cmd;
        }

        /// <summary>
        /// UPDATE of every value but the key column, for the row whose key column equals the
        /// parameter keyParam, which the caller adds.
        /// </summary>
        public static IDbCommand UpdateCommand(IDbConnection conn, IDbTransaction tran, string table, Dictionary<string, object> values, string keyColumn, string keyParam)
        {
            // With key column id, keyParam id and values id and name, the text is update t set
            // `name`=@p0 where `id`=@id. keyParam must not be one of the p0, p1 names the values
            // use.
            List<string> cols = values.Keys.Where(k => !string.Equals(k, keyColumn, StringComparison.OrdinalIgnoreCase)).ToList();
            IDbCommand cmd = SqlMacros.QueryCommand("update " + table + " set " + string.Join(",", cols.Select((c, i) => "`" + c + "`=@p" + i))
                + " where `" + keyColumn + "`=@" + keyParam, conn, tran);
            for (int i = 0; i < cols.Count; i++)
                AddParam(cmd, "p" + i, values[cols[i]]);
            return cmd;
        }

        public static bool InsertRow(IDbCommand cmd, ref long newId, ref string err)
        {
            return Sql.InsertRow(cmd, ref newId, ref err);
        }

        public static IDbCommand Select(string sql, IDbConnection conn)
        {
            return SqlMacros.QueryCommand(sql, conn);
        }

        public static IDbTransaction BeginTransaction(IDbConnection conn)
        {
            return DBUtils.BeginTransaction(conn);
        }

        /// <summary>
        /// Runs the statements; false with the message on an error.
        /// </summary>
        public static bool ExecuteOnRow(IDbConnection conn, IDbTransaction tran, string sql, ref string err)
        {
            // Any exception is caught and its message returned in err. The SQL runs as given, with
            // no parameters.
            try
            {
                SqlMacros.QueryCommand(sql, conn, tran).ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        public static class Format
        {
            public static string Value(DateTime d)
            {
                return SqlMacros.SqlValue(d);
            }

            public static string Value(DTime d)
            {
                return SqlMacros.SqlValue(d);
            }
        }
    }

    public static class Adapt
    {
        public static IDbConnection Open { get { return DBUtils.OpenConnection; } }
    }

    public static class Utils
    {
        /// <summary>
        /// Each kind's position is the tag byte PackRecord stores, with Null as 0, so reordering or
        /// inserting kinds changes how existing packed data reads back.
        /// </summary>
        private enum Kind : byte { Null, String, UInt, Int, Long, ULong, Bool, Double, Float, Decimal, Date, Time }

        /// <summary>
        /// The values in a binary form that UnpackRecord reads back with their types.
        /// </summary>
        public static byte[] PackRecord(Dictionary<string, object> values)
        {
            // The layout is an Int32 count, then for each entry its key as a length-prefixed
            // string, a Kind byte and the value, with dates and times stored as ticks. Unlisted
            // types such as short go through Convert.ToInt64 and come back as long, and a plain
            // DateTime throws there.
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(values.Count);
            foreach (KeyValuePair<string, object> kv in values)
            {
                w.Write(kv.Key);
                // DBNull is stored as Null, so it comes back as null rather than as DBNull.
                object v = kv.Value is DBNull ? null : kv.Value;
                if (v == null) w.Write((byte)Kind.Null);
                else if (v is string) { w.Write((byte)Kind.String); w.Write((string)v); }
                else if (v is uint) { w.Write((byte)Kind.UInt); w.Write((uint)v); }
                else if (v is int) { w.Write((byte)Kind.Int); w.Write((int)v); }
                else if (v is long) { w.Write((byte)Kind.Long); w.Write((long)v); }
                else if (v is ulong) { w.Write((byte)Kind.ULong); w.Write((ulong)v); }
                else if (v is bool) { w.Write((byte)Kind.Bool); w.Write((bool)v); }
                else if (v is double) { w.Write((byte)Kind.Double); w.Write((double)v); }
                else if (v is float) { w.Write((byte)Kind.Float); w.Write((float)v); }
                else if (v is decimal) { w.Write((byte)Kind.Decimal); w.Write((decimal)v); }
                else if (v is DTime) { w.Write((byte)Kind.Date); w.Write(((DTime)v).Value.Ticks); }
                else if (v is TimeSpan) { w.Write((byte)Kind.Time); w.Write(((TimeSpan)v).Ticks); }
                else { w.Write((byte)Kind.Long); w.Write(Convert.ToInt64(v)); }
            }
            return ms.ToArray();
        }

        public static bool UnpackRecord(Dictionary<string, object> target, byte[] data)
        {
            // Entries are added to target or overwrite its keys, and other keys stay. An unknown
            // tag returns false with the earlier entries already written, and data that ends early
            // makes the reader throw.
            BinaryReader r = new BinaryReader(new MemoryStream(data));
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string key = r.ReadString();
                switch ((Kind)r.ReadByte())
                {
                    case Kind.Null: target[key] = null; break;
                    case Kind.String: target[key] = r.ReadString(); break;
                    case Kind.UInt: target[key] = r.ReadUInt32(); break;
                    case Kind.Int: target[key] = r.ReadInt32(); break;
                    case Kind.Long: target[key] = r.ReadInt64(); break;
                    case Kind.ULong: target[key] = r.ReadUInt64(); break;
                    case Kind.Bool: target[key] = r.ReadBoolean(); break;
                    case Kind.Double: target[key] = r.ReadDouble(); break;
                    case Kind.Float: target[key] = r.ReadSingle(); break;
                    case Kind.Decimal: target[key] = r.ReadDecimal(); break;
                    case Kind.Date: target[key] = new DTime(new DateTime(r.ReadInt64())); break;
                    case Kind.Time: target[key] = new TimeSpan(r.ReadInt64()); break;
                    default: return false;
                }
            }
            return true;
        }
    }
}

namespace CMN
{
    /// <summary>
    /// A record whose table is named once for its type, in DBTable.
    /// </summary>
    public class DBItem<T> : Sql.IdObject<T> where T : Sql.BaseObject<T>
    {
        /// <summary>
        /// Hides an inherited member named DBTable. Because it is static in a generic class, each T
        /// has its own value.
        /// </summary>
        public static new string DBTable;
    }
}
