/*
 * Keeps a static list of cultures loaded from the cultures table and looks up a culture's name by
 * id, giving empty text when no entry matches.
 */
using System.Data;
using System.Linq;
using static Sql;
using DataModel;

///<summary>
///Культури
///</summary>
public class Culture : DictItem
{
    private static List_t items_ = new List_t();

    public static List_t Items { get { return items_; } }

    public static bool LoadList(IDbConnection conn, IDbTransaction tran)
    {
        // The list is replaced before loading, so a reload never keeps entries from an earlier
        // load.
        items_ = new List_t();
        return LoadList(SqlMacros.QueryCommand("select id,name from cultures", conn, tran), items_);
    }

    public static string CultureName(uint id)
    {
        return items_?.FirstOrDefault(x=> x.Id == id) ?.Name ?? string.Empty;
    }
}
