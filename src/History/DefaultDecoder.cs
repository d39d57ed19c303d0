using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace History
{
    /// <summary>
    /// The history rows of some types: with ObjectId, those of that record and of the items it
    /// owns (their reference value); with ValueFilter, those whose changes hold that
    /// member&lt;=&gt;value pair.
    /// </summary>
    public class DefaultDecoder : Common.HistoryRecord.Decoder
    {
        private uint[] types_;
        public uint ObjectId = 0;
        public string ValueFilter = "";

        public DefaultDecoder(uint[] types, string title)
        {
            types_ = types;
            Title = title;
        }

        public override List<Common.HistoryRecord> Load(IDbConnection conn)
        {
            string sql = "select * from history where type in (" + KDC.Persistence.Rows.IdList(types_.Select(x => (int)x)) + ")";
            if (ObjectId != 0) sql += " and (refvalue = @p0 or (refvalue = 0 and record = @p0))";
            sql += " order by date desc, id desc";
            return KDC.Persistence.Rows.Read(conn, sql, r => new Common.HistoryRecord
            {
                Record = Convert.ToUInt32(r["record"]), Type = Convert.ToUInt32(r["type"]), Text = KDC.Persistence.Rows.Str(r, "text"),
                RefValue = Convert.ToInt32(r["refvalue"]), User = KDC.Persistence.Rows.Int(r, "user"), Date = Convert.ToDateTime(r["date"]),
            }, ObjectId).Where(x => ValueFilter == "" || x.Text.Split(new[] { "<;>" }, StringSplitOptions.None).Contains(ValueFilter)).ToList();
        }

        /// <summary>
        /// "member = value" pairs, separated by "; ".
        /// </summary>
        public override string Describe(Common.HistoryRecord rec)
        {
            return string.Join("; ", rec.Text.Split(new[] { "<;>" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Replace("<=>", " = ")));
        }
    }
}
