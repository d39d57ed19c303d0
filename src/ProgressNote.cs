using System.Data;

/// <summary>
/// A dated note on a client's progress (table progress_notes), with the user who wrote it.
/// </summary>
public class ProgressNote : Sql.IdObject<ProgressNote>
{
    protected override string DBTable()
    {
        return "progress_notes";
    }

    /// <summary>
    /// The client's notes, newest first.
    /// </summary>
    public static List_t Load(IDbConnection conn, uint clientId)
    {
        List_t ls = new List_t();
        LoadList(CMN.DB.AddParam(SqlMacros.QueryCommand("select * from progress_notes where client = @client order by date desc, id desc", conn), "client", clientId), ls);
        return ls;
    }
}
