/*
 * Keeps the rows of cancel_reasons, ordered by code, in a static list that Load replaces only when
 * the read succeeds.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

/// <summary>
/// Why a visit was cancelled (table cancel_reasons), loaded once at the start.
/// </summary>
public class CancelReason : Sql.IdObject<CancelReason>
{
    private static List_t items_ = new List_t();

    public static IEnumerable<CancelReason> Items { get { return items_; } }

    public static bool Load(IDbConnection conn)
    {
        List_t ls = new List_t();
        bool ok = LoadList(SqlMacros.QueryCommand("select * from cancel_reasons order by code", conn), ls);
        if (ok) items_ = ls;
        return ok;
    }

    public static CancelReason Find(uint id)
    {
        // Null when no loaded reason has the id, as is every id before Load.
        return items_.FirstOrDefault(x => x.Id == id);
    }

    public string Code { get { return getString("code"); } }
    public string Name { get { return getString("name"); } }
    /// <summary>
    /// Code and name are joined by " - ", and a null part adds nothing.
    /// </summary>
    public string FullName { get { return Code + " - " + Name; } }

    protected override string DBTable()
    {
        return "cancel_reasons";
    }
}
