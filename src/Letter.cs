using System;
using System.Data;

/// <summary>
/// A client's MIF/CCNF letter (table letters), linked from a visit's letter column.
/// </summary>
public class Letter : Sql.IdObject<Letter>
{
    /// <summary>
    /// What the screens show of the letter: t1, its text.
    /// </summary>
    public class Info
    {
        public string t1;
    }

    protected override string DBTable()
    {
        return "letters";
    }

    public DateTime Date { get { return getDate("date").Date; } }
    public Info GetInfo { get { return new Info { t1 = getString("text") }; } }

    /// <summary>
    /// Adds the letters dated from from to to.
    /// </summary>
    public static bool Load(IDbConnection conn, DateTime from, DateTime to, List_t result)
    {
        IDbCommand cmd = SqlMacros.QueryCommand("select * from letters where date >= @from and date <= @to order by date", conn);
        CMN.DB.AddParam(cmd, "from", from.Date);
        CMN.DB.AddParam(cmd, "to", to.Date);
        return LoadList(cmd, result);
    }
}
