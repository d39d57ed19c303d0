using System;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// A note on a client's visits from Date to DateTo (table report_notes), printed in the monthly
/// attendance report.
/// </summary>
public class ReportNote : Sql.IdObject<ReportNote>
{
    /// <summary>
    /// Notes by client, then by their first day.
    /// </summary>
    public class ClientDict_t : Dictionary<uint, SortedList<DateTime, List_t>> { }

    public ReportNote()
    {
    }

    public ReportNote(uint clientId, DateTime date)
    {
        set("client", clientId);
        set("date", date.Date);
        set("dateto", date.Date);
    }

    protected override string DBTable()
    {
        return "report_notes";
    }

    public uint ClientId { get { return getUInt("client"); } }
    public DateTime Date { get { return getDate("date").Date; } }
    public DateTime DateTo { get { return getDate("dateto").Date; } }
    public string Text { get { return getString("text"); } }

    /// <summary>
    /// Adds the notes that cover any day from from to to, of one client or of all for 0.
    /// </summary>
    public static bool Load(DateTime from, DateTime to, uint clientId, IDbConnection conn, List_t result)
    {
        IDbCommand cmd = SqlMacros.QueryCommand("select * from report_notes where date <= @to and dateto >= @from"
            + (clientId != 0 ? " and client = @client" : "") + " order by client, date", conn);
        CMN.DB.AddParam(cmd, "from", from.Date);
        CMN.DB.AddParam(cmd, "to", to.Date);
        CMN.DB.AddParam(cmd, "client", clientId);
        return LoadList(cmd, result);
    }

    /// <summary>
    /// The client's note that covers date, the latest to begin when several do; null for none.
    /// </summary>
    public static ReportNote Get(uint clientId, DateTime date, ClientDict_t notes)
    {
        ReportNote res = null;
        SortedList<DateTime, List_t> byDate;
        if (notes.TryGetValue(clientId, out byDate))
        {
            foreach (KeyValuePair<DateTime, List_t> kv in byDate)
            {
                if (kv.Key > date.Date) break;
                foreach (ReportNote n in kv.Value)
                    if (n.DateTo >= date.Date) res = n;
            }
        }
        return res;
    }
}
