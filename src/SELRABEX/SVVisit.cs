/*
 * Stores a supervisory visit form as a header row in DBTable plus named date and text fields in
 * two side tables, each linked by the visit's id. Find reads the header only. LoadFields fills
 * Dates and Texts once, or FromJSON fills them from the shape ToJSON writes. Save writes the
 * header and then replaces every field row. The three table names are static strings spliced into
 * the SQL text, so they must be set before any query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SELRABEX
{
    /// <summary>
    /// A supervisory visit form of a client on a date; Client.Init names its tables. Its fields
    /// are held by name: date fields in DField's table, text fields in SField's.
    /// </summary>
    public class SVVisit
    {
        public static string DBTable;

        public class DField
        {
            public static string DBTable;
        }

        public class SField
        {
            public static string DBTable;
        }

        public uint Id { get; set; }
        public uint ClientId { get; set; }
        public DateTime Date { get; set; }
        public uint UserRecord { get; set; }
        public DTime DateRecord { get; set; }

        /// <summary>
        /// Field values by name; when the same name is read twice, the later value replaces the
        /// earlier one.
        /// </summary>
        public Dictionary<string, DateTime> Dates { get; set; } = new Dictionary<string, DateTime>();
        public Dictionary<string, string> Texts { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Set by LoadFields and FromJSON, so a later LoadFields without force keeps the fields
        /// already in memory.
        /// </summary>
        private bool fieldsLoaded_ = false;

        /// <summary>
        /// The client's form on the date, without its fields; null when there is none.
        /// </summary>
        public static SVVisit Find(uint clientId, DateTime date)
        {
            // Opens its own connection instead of taking one. The time part of date is dropped
            // before matching, and when several rows match, the one with the lowest id is
            // returned.
            IDbCommand cmd = KDC.Persistence.Rows.Command(DBUtils.OpenConnection, null, "select * from " + DBTable + " where client = @p0 and date = @p1 order by id limit 1", clientId, date.Date);
            using (IDataReader r = cmd.ExecuteReader())
            {
                if (!r.Read()) return null;
                // A null userrecord becomes 0 and a null daterecord a null DTime; the fields stay
                // unloaded.
                return new SVVisit
                {
                    Id = Convert.ToUInt32(r["id"]),
                    ClientId = Convert.ToUInt32(r["client"]),
                    Date = Convert.ToDateTime(r["date"]),
                    UserRecord = r["userrecord"] is DBNull ? 0 : Convert.ToUInt32(r["userrecord"]),
                    DateRecord = r["daterecord"] is DBNull ? null : new DTime(Convert.ToDateTime(r["daterecord"])),
                };
            }
        }

        /// <summary>
        /// Reads the fields once; force reads them again.
        /// </summary>
        public void LoadFields(IDbConnection conn, bool force)
        {
            if (fieldsLoaded_ && !force) return;
            // Both dictionaries are cleared first, so names no longer in the tables do not linger.
            Dates.Clear();
            Texts.Clear();
            IDbCommand cmd = KDC.Persistence.Rows.Command(conn, null, "select name, value from " + DField.DBTable + " where visit = @p0 order by id", Id);
            using (IDataReader r = cmd.ExecuteReader())
            {
                // Rows are read in id order, so for a repeated name the highest id wins.
                while (r.Read())
                    Dates[r.GetString(0)] = Convert.ToDateTime(r[1]);
            }
            cmd = KDC.Persistence.Rows.Command(conn, null, "select name, value from " + SField.DBTable + " where visit = @p0 order by id", Id);
            using (IDataReader r = cmd.ExecuteReader())
            {
                // A null text is read as an empty string.
                while (r.Read())
                    Texts[r.GetString(0)] = r.IsDBNull(1) ? "" : r.GetString(1);
            }
            fieldsLoaded_ = true;
        }

        /// <summary>
        /// The fields as {"dates": {name: date, …}, "texts": {name: text, …}}.
        /// </summary>
        public string ToJSON()
        {
            // Both dictionaries are written as they are, under the lowercase keys dates and texts,
            // which FromJSON reads back.
            return JsonConvert.SerializeObject(new { dates = Dates, texts = Texts });
        }

        /// <summary>
        /// Takes the fields from ToJSON's form.
        /// </summary>
        public void FromJSON(string json)
        {
            JObject o = JObject.Parse(json);
            // A missing key gives an empty dictionary; both dictionaries are replaced, not merged.
            Dates = o["dates"]?.ToObject<Dictionary<string, DateTime>>() ?? new Dictionary<string, DateTime>();
            Texts = o["texts"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();
            fieldsLoaded_ = true;
        }

        /// <summary>
        /// Adds the form, or updates it, and writes its fields anew.
        /// </summary>
        public bool Save(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            try
            {
                // A zero Id inserts a row and returns its new id; otherwise the row is updated by
                // Id and @p4 is selected back, so one ExecuteScalar sets Id either way. The insert
                // leaves @p4 unused.
                IDbCommand cmd = KDC.Persistence.Rows.Command(conn, tran, Id == 0
                    ? "insert into " + DBTable + " (client, date, userrecord, daterecord) values (@p0, @p1, @p2, @p3); select last_insert_id()"
                    : "update " + DBTable + " set client = @p0, date = @p1, userrecord = @p2, daterecord = @p3 where id = @p4; select @p4",
                    ClientId, Date.Date, UserRecord, DateRecord, Id);
                Id = Convert.ToUInt32(cmd.ExecuteScalar());
                // Once Id is known, all field rows are deleted and rewritten, so the stored fields
                // match Dates and Texts exactly, with dates cut to the day.
                DeleteFields(conn, tran);
                foreach (KeyValuePair<string, DateTime> f in Dates)
                    Exec(conn, tran, "insert into " + DField.DBTable + " (visit, name, value) values (@p0, @p1, @p2)", Id, f.Key, f.Value.Date);
                foreach (KeyValuePair<string, string> f in Texts)
                    Exec(conn, tran, "insert into " + SField.DBTable + " (visit, name, value) values (@p0, @p1, @p2)", Id, f.Key, f.Value);
                return true;
            }
            catch (Exception e)
            {
                // Any exception becomes err and a false result; undoing earlier statements is left
                // to whoever owns tran.
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes the form with its fields.
        /// </summary>
        public bool Delete(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            try
            {
                // The field rows go first, then the header row their visit column points to.
                DeleteFields(conn, tran);
                Exec(conn, tran, "delete from " + DBTable + " where id = @p0", Id);
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        private void DeleteFields(IDbConnection conn, IDbTransaction tran)
        {
            Exec(conn, tran, "delete from " + DField.DBTable + " where visit = @p0", Id);
            Exec(conn, tran, "delete from " + SField.DBTable + " where visit = @p0", Id);
        }

        private static void Exec(IDbConnection conn, IDbTransaction tran, string sql, params object[] args)
        {
            KDC.Persistence.Rows.Command(conn, tran, sql, args).ExecuteNonQuery();
        }
    }
}
