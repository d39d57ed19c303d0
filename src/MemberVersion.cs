/*
 * Keeps an in-memory cache of member version rows, stored as nested dictionaries keyed by client
 * id, then year, then code. Load empties the cache, reads every row of member_versions into it
 * through Add, and then makes extra "CP" entries, each copying the text of the "MV" entry for the
 * same client and year. Get, Add and Remove work on this one static dictionary, so all callers
 * share it and see each other's changes.
 */
using Common;
using static Sql;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Eventing.Reader;


public class MemberVersion : Sql.IdObject<MemberVersion>
{
    public string Code { get { return getString("code"); } }
    public DTime Date { get { return getDate("date"); } }
    public string Text { get { return getString("text"); } }
    public uint Year { get { return getUInt("year"); } }
    public uint ClientId { get { return getUInt("client"); } }

    public class CodeDict_t : Dictionary<string, MemberVersion> { }
    public class YearDict_t : Dictionary<uint, CodeDict_t> { }
    public class ClientDict_t : Dictionary<uint, YearDict_t> { }
    /// <summary>
    /// Shared by every caller. The levels are client id, then year, then code, so a lookup needs
    /// all three keys. Inner dictionaries are made on demand by Add.
    /// </summary>
    private static ClientDict_t cd_ = new ClientDict_t();

    /// <summary>
    /// Does nothing when any of the three keys is missing. Emptied year or client dictionaries stay
    /// in place.
    /// </summary>
    public static void Remove(MemberVersion mv)
    {
        if (cd_.ContainsKey(mv.ClientId) && cd_[mv.ClientId].ContainsKey(mv.Year) && cd_[mv.ClientId][mv.Year].ContainsKey(mv.Code))
        {
            cd_[mv.ClientId][mv.Year].Remove(mv.Code);
        }
    }
    /// <summary>
    /// Intermediate dictionaries are created as needed. The first entry for a given (client, year,
    /// code) wins and later ones with the same keys are ignored. So in Load, a stored row already
    /// coded "CP" keeps its place over the synthesized one.
    /// </summary>
    public static void Add(MemberVersion mv)
    {
        if (!cd_.ContainsKey(mv.ClientId))
            cd_[mv.ClientId] = new YearDict_t();
        if (!cd_[mv.ClientId].ContainsKey(mv.Year))
            cd_[mv.ClientId][mv.Year] = new CodeDict_t();
        if (!cd_[mv.ClientId][mv.Year].ContainsKey(mv.Code))
            cd_[mv.ClientId][mv.Year][mv.Code] = mv;
    }
    /// <summary>
    /// Each level is checked in turn, and null is returned as soon as the client, year or code key
    /// is missing.
    /// </summary>
    public static MemberVersion Get(uint client, uint year, string code)
    {
        YearDict_t yd = cd_.ContainsKey(client) ? cd_[client] : null;
        if (yd != null)
        {
            CodeDict_t cd = yd.ContainsKey(year) ? yd[year] : null;
            if (cd != null)
            {
                return cd.ContainsKey(code) ? cd[code] : null;
            }
        }
        return null;
    }

    public override bool Read(IDataReader r)
    {
        return ReadAllMembers(r);
    }

    public override bool InitMembers(IDbConnection conn, IDbTransaction tran)
    {
        return true;
    }

    protected override string DBTable()
    {
        return "member_versions";
    }
    /// <summary>
    /// Rebuilds the whole cache from member_versions. Entries already in cd_ are discarded even
    /// if the load fails.
    /// </summary>
    public static bool Load(IDbConnection conn)
    {
        cd_.Clear();
        Sql.BaseObject<MemberVersion>.List_t mvl = new Sql.BaseObject<MemberVersion>.List_t();
        bool succ = Sql.BaseObject<MemberVersion>.LoadList(SqlMacros.QueryCommand("select * from member_versions", conn), mvl);
        foreach (var mv in mvl)
            Add(mv);
        // The CP entries are made once every row is in, so each finds its MV row whatever the
        // row order.
        foreach (var mv in mvl)
        {
            //---- CAPITATED ---
            if (mv.Id == 0 && mv.Code == "F5588")
            {
                MemberVersion cp = new MemberVersion();
                cp.@set("client", mv.ClientId);
                cp.@set("code", "CP");
                cp.@set("date", mv.Date);
                cp.@set("year", mv.Year);
                // If no "MV" entry exists for that client and year, the CP entry is still added,
                // with its text left unset.
                var ev = Get(mv.ClientId, mv.Year, "MV");
                if (ev != null)
                    cp.@set("text", ev.Text);
                Add(cp);
            }
        }
        
        return succ;
    }

}
