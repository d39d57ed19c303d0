using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Common
{
    /// <summary>
    /// A row of the history table: which record changed, of what type, the changed values as
    /// member&lt;=&gt;value pairs joined by &lt;;&gt;, a reference value (the owning client of a
    /// client's item), the user and the time.
    /// </summary>
    public class HistoryRecord
    {
        public enum HistoryType
        {
            Client = 1,
            ClientEnroll = 2,
            ClientHold = 3,
            SELRABEXVisit = 4,
            RN_Visit = 5,
            ClientSchedule = 7,
            ClientScheduleLine = 8,
            ClientCCP = 9,
            Program = 10,
            MedProfile = 11,
            MIF = 12,
            CCNF = 13,
            Letter = 14,
            Diagnosis = 15,
            DiagnosisRecord = 16,
            EMPVisit = 17,
        }

        public uint Record;
        public uint Type;
        public string Text = "";
        public int RefValue;
        public int? User;
        public DateTime Date;

        /// <summary>
        /// Which rows a history window lists under its title, newest first.
        /// </summary>
        public abstract class Decoder
        {
            public string Title = "";

            public abstract List<HistoryRecord> Load(IDbConnection conn);

            /// <summary>
            /// The row's changes as the window shows them.
            /// </summary>
            public virtual string Describe(HistoryRecord rec)
            {
                return rec.Text;
            }

            public override string ToString()
            {
                return Title;
            }
        }

        public static bool UpdateItem(IDbConnection conn, IDbTransaction tran, ref string err, uint recordId, uint historyType, string text, int refValue)
        {
            IDbCommand cmd = SqlMacros.QueryCommand("insert into history (record, type, text, refvalue, user, date) values (@record, @type, @text, @refvalue, @user, now())", conn, tran);
            CMN.DB.AddParam(cmd, "record", recordId);
            CMN.DB.AddParam(cmd, "type", historyType);
            CMN.DB.AddParam(cmd, "text", text);
            CMN.DB.AddParam(cmd, "refvalue", refValue);
            CMN.DB.AddParam(cmd, "user", KDC.Persistence.Facade.Common.CommonUserService.Current.UserId);
            return Sql.ExecuteOnRow(cmd, ref err);
        }

        /// <summary>
        /// The whole record, under its own history type; a schedule line's refers to the client
        /// as its schedule's does.
        /// </summary>
        public static bool UpdateItem<T>(Sql.BaseObject<T> item, IDbConnection conn, IDbTransaction tran, ref string err) where T : Sql.BaseObject<T>
        {
            string text = string.Join("<;>", item.DbValues.Select(kv => kv.Key + "<=>" + SqlMacros.SqlValue(kv.Value)));
            DataItem di = item is global::Client.Schedule.Line ? (item as global::Client.Schedule.Line).Schedule : item as DataItem;
            return UpdateItem(conn, tran, ref err, item.Id, item.GetHistoryType(), text, di == null ? 0 : di.GetHistoryRefValue());
        }
    }
}
