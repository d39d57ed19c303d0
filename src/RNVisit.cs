/*
 * Maps rows of rn_visits to visit objects whose properties read and write named column values:
 * client, employee, date, shift, status, subtype and cancel reason. It also builds display strings
 * and colors from them. LoadList builds a filtered, date-ordered query and fills a list.
 * RNPlanInfo groups loaded visits per client, sorts them by date, and works out the gaps between
 * neighbouring visits against an expected interval. PersonDict_t indexes visits in memory per
 * client and per employee by day, so schedule clashes can be found before a visit is saved.
 * Client, Employee and CancelReason lookups supply the names, addresses and codes shown.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;

using Common;
using CMN;
using KDC.DomainModel.Cloud.PCS;
using RegDoc;
using static Sql;

public class RNVisit : Sql.IdObject<RNVisit>, IVisit
{
    public CMN.DBItem<SecuredDocRecord>.List_t Docs { get { return docs_; } }

    public SVStatus? SVStatus { get; set; }
    public VSVForm ADHSV { get; set; }
    public VSVForm PCSSV { get; set; }
    public override uint GetHistoryType() { return (uint)HistoryRecord.HistoryType.RN_Visit; }

    public DateTime GetDate()
    {
        return Date;
    }

    public Shift GetShift()
    {
        return Shift;
    }

    /// <summary>
    /// Starts empty for every new object, including copies made by Copy. ClientText and
    /// EmployeeText append " (files)" when it holds any record.
    /// </summary>
    private CMN.DBItem<SecuredDocRecord>.List_t docs_ = new CMN.DBItem<SecuredDocRecord>.List_t();
    /// <summary>
    /// Indexed by (int)SubType through SubTypeTitle, so the order must follow the SubTypes enum:
    /// None is "SV", Admission is "ADM", and so on. A stored subtype above 4 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static string[] SubTypeTitles = new string[] { "SV", "ADM", "YF", "PH", "RE" };
    /// <summary>
    /// Parallel to SubTypeTitles and in the same enum order.
    /// </summary>
    public static string[] SubTypeNames = new string[] { "Superisory Visit", "Admission", "Yearly Follow Up", "Post Hospital", "Reevaluation" };

    public class RNPlanInfo
    {
        public DateTime? Missing { get; set; }
        public RNVisit MissingVisit { get; set; }

        /// <summary>
        /// Visit is the loaded visit these figures describe. Interval is the expected number of
        /// days to the next visit. PreviousInterval and NextInterval are whole days to the
        /// neighbouring visits of the same client, or -1 when there is no neighbour.
        /// </summary>
        public RNVisit Visit = null;
        public uint UnitsPerWeek = 0;
        public int Interval = 0;
        public int PreviousVisitInterval = 0;
        public int PreviousInterval = -1;
        public int NextInterval = -1;

        /// <summary>
        /// Passes client 0, employee 0 and null dates to LoadList, so client 0 loads visits of all
        /// clients with no date limit. Results are keyed by client and then visit date, with a list
        /// per date because one day can hold several visits. If the load fails, results is left
        /// untouched and false is returned.
        /// </summary>
        public static bool Load(IDbConnection conn, uint client, Dict_t results)
        {
            Sql.BaseObject<RNVisit>.List_t visits = new Sql.BaseObject<RNVisit>.List_t();
            bool loaded = LoadList(conn, client, 0, null, null, visits);
            if (loaded)
            {
                // Groups by client and sorts each group by date, so index i-1 and i+1 are the
                // chronologically neighbouring visits used below.
                var gbyc = visits.GroupBy(x => x.ClientId).ToDictionary(x => x.Key, x => x.OrderBy(d => d.Date).ToList());

                foreach (var clientid in gbyc.Keys)
                {
                    Client cln = Client.Get(clientid, false);

                    for (int i = 0; i < gbyc[clientid].Count; i++)
                    {
                        RNPlanInfo rnpi = new RNPlanInfo();

                        rnpi.Visit = gbyc[clientid][i];
                        rnpi.UnitsPerWeek = cln.UnitsPerWeek(rnpi.Visit.Date);
                        // Weekly hours are the default unit's length in hours times units per
                        // week. At 6 hours or less the interval is 90 days, otherwise 60. For
                        // example, 0.25 h × 20 units = 5 h gives 90, while 0.25 h × 30 = 7.5 h
                        // gives 60.
                        double unitHours = Common.StepType.Steps[cln.DefaultUnit(rnpi.Visit.Date)].Time.TotalHours;
                        rnpi.Interval = ((unitHours * rnpi.UnitsPerWeek) <= 6) ? 90 : 60;
                        // TotalDays is cast to int, so part days are truncated. Two visits 60 days
                        // apart give 60 here for the later one.
                        rnpi.PreviousInterval = (i == 0) ? -1 : (int)(rnpi.Visit.Date - gbyc[clientid][i - 1].Date).TotalDays;
                        rnpi.NextInterval = (i == gbyc[clientid].Count - 1) ? -1 : (int)(gbyc[clientid][i + 1].Date - rnpi.Visit.Date).TotalDays;

                        if (!results.ContainsKey(clientid))
                            results[clientid] = new Dictionary<DateTime, List<RNPlanInfo>>();

                        if (!results[clientid].ContainsKey(rnpi.Visit.Date))
                            results[clientid][rnpi.Visit.Date] = new List<RNPlanInfo>();

                        results[clientid][rnpi.Visit.Date].Add(rnpi);
                    }
                }
            }

            return loaded;
        }

        /// <summary>
        /// Runs the same per-client interval calculation for a set of clients, but returns one flat
        /// list and marks visits whose follow-up is overdue. Returns null when the load fails. An
        /// empty clientIds yields an empty list, because LoadList reports success with no rows.
        /// </summary>
        public static List<RNPlanInfo> LoadPlanInfoList(IDbConnection conn, List<int> clientIds)
        {
            List<RNPlanInfo> results = new List<RNPlanInfo>();

            Sql.BaseObject<RNVisit>.List_t visits = new Sql.BaseObject<RNVisit>.List_t();
            if (LoadList(conn, null, null, visits, clientIds))
            {
                var gbyc = visits.GroupBy(x => x.ClientId).ToDictionary(x => x.Key, x => x.OrderBy(d => d.Date).ToList());

                foreach (var clientid in gbyc.Keys)
                {
                    Client cln = Client.Get(clientid, false);

                    for (int i = 0; i < gbyc[clientid].Count; i++)
                    {
                        RNPlanInfo rnpi = new RNPlanInfo();

                        rnpi.Visit = gbyc[clientid][i];
                        rnpi.UnitsPerWeek = cln.UnitsPerWeek(rnpi.Visit.Date);
                        double unitHours = Common.StepType.Steps[cln.DefaultUnit(rnpi.Visit.Date)].Time.TotalHours;
                        rnpi.Interval = ((unitHours * rnpi.UnitsPerWeek) <= 6) ? 90 : 60;
                        rnpi.PreviousInterval = (i == 0) ? -1 : (int)(rnpi.Visit.Date - gbyc[clientid][i - 1].Date).TotalDays;
                        rnpi.NextInterval = (i == gbyc[clientid].Count - 1) ? -1 : (int)(gbyc[clientid][i + 1].Date - rnpi.Visit.Date).TotalDays;

                        // A follow-up counts as missing when there is no next visit or it comes
                        // more than two days after the interval. With Interval 60, a next visit 63
                        // days later triggers this (63 > 62), while 62 does not.
                        if (rnpi.NextInterval < 0 || rnpi.NextInterval > (rnpi.Interval + 2))
                        {
                            var end = rnpi.Visit.Date.AddDays(rnpi.Interval);
                            var enr = cln.EnrollDate(end, false);
                            var dis = cln.DischargeDate(end, false);
                            // Only flagged when EnrollDate returns a value and DischargeDate
                            // returns null for the due date.
                            if (enr != null && dis == null)
                            {
                                rnpi.Missing = rnpi.Visit.Date.AddDays(rnpi.Interval);
                                // MissingVisit is an unsaved copy of the visit: Id 0, status None,
                                // dated on the due date, keeping the other column values.
                                rnpi.MissingVisit = rnpi.Visit.Copy();
                                rnpi.MissingVisit.Id = 0;
                                rnpi.MissingVisit.Status = RNVisit.Statuses.None;
                                rnpi.MissingVisit.Date = rnpi.Visit.Date.AddDays(rnpi.Interval);
                            }
                        }
                        results.Add(rnpi);
                    }
                }

                return results;
            }

            return null;
        }

        public class Dict_t : Dictionary<uint, Dictionary<DateTime, List<RNPlanInfo>>>
        {
            /// <summary>
            /// Flattens every date's list for one client, in the dictionary's key order. Throws
            /// KeyNotFoundException when the client has no entry.
            /// </summary>
            public RNPlanInfo[] All(uint client)
            {
                List<RNPlanInfo> list = new List<RNPlanInfo>();
                foreach (DateTime dt in this[client].Keys)
                    list.AddRange(this[client][dt]);
                return list.ToArray();
            }
        }
    }

    /// <summary>
    /// Holds two indexes over the same visit objects: person id, then date, then a list of visits.
    /// Add puts a visit with both a client and an employee into both indexes. A visit with either
    /// id 0 is left out of that side.
    /// </summary>
    public class PersonDict_t
    {
        /// <summary>
        /// Uses DateDict, so an unknown person yields an empty list rather than an error.
        /// </summary>
        public Sql.BaseObject<RNVisit>.List_t GetVisits(uint person, bool byclient)
        {
            Sql.BaseObject<RNVisit>.List_t result = new Sql.BaseObject<RNVisit>.List_t();
            var dict = DateDict(person, byclient);
            foreach (var date in dict.Keys)
            {
                result.AddRange(dict[date]);
            }
            return result;
        }

        /// <summary>
        /// Gathers every visit in the employee index. Visits without an employee appear only in
        /// ClientVisits.
        /// </summary>
        public Sql.BaseObject<RNVisit>.List_t EmployeeVisits
        {
            get
            {
                Sql.BaseObject<RNVisit>.List_t result = new Sql.BaseObject<RNVisit>.List_t();

                foreach (var emplid in byemployee_.Keys)
                {
                    foreach (var date in byemployee_[emplid].Keys)
                    {
                        result.AddRange(byemployee_[emplid][date].ToArray());
                    }
                }
                return result;
            }
        }

        public Sql.BaseObject<RNVisit>.List_t ClientVisits
        {
            get
            {
                Sql.BaseObject<RNVisit>.List_t result = new Sql.BaseObject<RNVisit>.List_t();

                foreach (var clid in byclient_.Keys)
                {
                    foreach (var date in byclient_[clid].Keys)
                    {
                        result.AddRange(byclient_[clid][date].ToArray());
                    }
                }

                return result;
            }
        }

        private Dictionary<uint, Dictionary<DateTime, Sql.BaseObject<RNVisit>.List_t>> byclient_ =
            new Dictionary<uint, Dictionary<DateTime, Sql.BaseObject<RNVisit>.List_t>>();

        private Dictionary<uint, Dictionary<DateTime, Sql.BaseObject<RNVisit>.List_t>> byemployee_ =
            new Dictionary<uint, Dictionary<DateTime, Sql.BaseObject<RNVisit>.List_t>>();

        /// <summary>
        /// Compares v with the visits already held for the same client and date. It returns 0 when
        /// none are alike. It returns 1 when one has the same shift info with equal status and
        /// employee, and 3 when the same shift differs in status or employee. It returns 2 when a
        /// different shift overlaps. The loop keeps going after 1, so a later 3 or 2 replaces it.
        /// Both visits need a non-null Shift here.
        /// </summary>
        public int FindLike(RNVisit v)
        {
            int res = 0;
            Sql.BaseObject<RNVisit>.List_t vl = Get(v.ClientId, v.Date, true);
            if (vl.Count > 0)
            {
                foreach (RNVisit other in vl)
                {
                    if (other.Shift.Info == v.Shift.Info)
                    {
                        res = 1;
                        if (other.Status != v.Status || other.EmployeeId != v.EmployeeId)
                        {
                            res = 3;
                            break;
                        }
                    }
                    else if (Shift.Conflicted(other.Shift, v.Shift))
                    {
                            res = 2;
                            break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// The client's day is checked first, and the employee's day only if the client check
        /// passed. Entries with the same Id as the visit (itself) or Id 0 (unsaved) are skipped.
        /// The first overlap fills err and returns false; on success err is left as it was.
        /// </summary>
        public bool CheckVisit(RNVisit visit, ref string err)
        {
            bool res = true;

            if (res && visit.ClientId != 0)
            {
                Sql.BaseObject<RNVisit>.List_t vl = Get(visit.ClientId, visit.Date, true);
                foreach (RNVisit other in vl)
                {
                    if (other.Id == visit.Id || other.Id == 0)
                        continue;
                    if (Shift.Conflicted(other.Shift, visit.Shift))
                    {
                        res = false;
                        err = string.Format("Client {0} already busy in interval {1} on {2}", Client.Get(visit.ClientId, false).FullName,
                            visit.Shift.IntervalInfo, DTime.ToMMddyyyy(visit.Date, "/"));
                        break;
                    }
                }
            }

            if (res && visit.EmployeeId != 0)
            {
                Sql.BaseObject<RNVisit>.List_t vl = Get(visit.EmployeeId, visit.Date, false);
                foreach (RNVisit other in vl)
                {
                    if (other.Id == visit.Id || other.Id == 0)
                        continue;
                    if (Shift.Conflicted(other.Shift, visit.Shift))
                    {
                        res = false;
                        err = string.Format("Employee {0} already busy in interval {1} on {2}", Employee.Get(visit.EmployeeId).FullName,
                            visit.Shift.IntervalInfo, DTime.ToMMddyyyy(visit.Date, "/"));
                        break;
                    }
                }
            }
            return res;
        }

        public bool Contains(uint person, bool byclient)
        {
            if (byclient)
                return byclient_.ContainsKey(person);
            return byemployee_.ContainsKey(person);
        }
        public void Clear()
        {
            byclient_.Clear();
            byemployee_.Clear();
        }
        /// <summary>
        /// Returns the stored inner dictionary when present, so changes to it alter the index.
        /// Otherwise it returns a new empty dictionary that is not stored.
        /// </summary>
        public Dictionary<DateTime, Sql.BaseObject<RNVisit>.List_t> DateDict(uint person, bool byclient)
        {
            if (byclient)
                return byclient_.ContainsKey(person) ? byclient_[person] : new Dictionary<DateTime, BaseObject<RNVisit>.List_t>();
            return byemployee_.ContainsKey(person) ? byemployee_[person] : new Dictionary<DateTime, Sql.BaseObject<RNVisit>.List_t>();
        }
        /// <summary>
        /// There is no duplicate check, so adding the same visit twice lists it twice. The key is
        /// the Date property, which has the time stripped, so all of a day's visits share one list.
        /// </summary>
        public void Add(RNVisit v)
        {
            if (v.ClientId != 0)
            {
                if (!byclient_.ContainsKey(v.ClientId))
                    byclient_[v.ClientId] = new Dictionary<DateTime, Sql.BaseObject<RNVisit>.List_t>();
                if (!byclient_[v.ClientId].ContainsKey(v.Date))
                    byclient_[v.ClientId][v.Date] = new Sql.BaseObject<RNVisit>.List_t();
                byclient_[v.ClientId][v.Date].Add(v);
            }
            if (v.EmployeeId != 0)
            {
                if (!byemployee_.ContainsKey(v.EmployeeId))
                    byemployee_[v.EmployeeId] = new Dictionary<DateTime, Sql.BaseObject<RNVisit>.List_t>();
                if (!byemployee_[v.EmployeeId].ContainsKey(v.Date))
                    byemployee_[v.EmployeeId][v.Date] = new Sql.BaseObject<RNVisit>.List_t();
                byemployee_[v.EmployeeId][v.Date].Add(v);
            }
        }
        /// <summary>
        /// As with DateDict, a found list is the live stored one and a miss gives a fresh, unstored
        /// empty list.
        /// </summary>
        public Sql.BaseObject<RNVisit>.List_t Get(uint person, DateTime date, bool byclient)
        {
            if (byclient)
            {
                return (byclient_.ContainsKey(person) && byclient_[person].ContainsKey(date)) ? byclient_[person][date] : 
                    new Sql.BaseObject<RNVisit>.List_t();
            }
            return (byemployee_.ContainsKey(person) && byemployee_[person].ContainsKey(date)) ? byemployee_[person][date] :
                new Sql.BaseObject<RNVisit>.List_t();
        }
    }


    public class Factory : Sql.Factory<RNVisit>
    {
        public override RNVisit Create(IDataReader r)
        {
            RNVisit ret = new RNVisit();
            // Returns null instead of a half-read object when Read reports failure.
            return ret.Read(r) ? ret : null;
        }
        public override RNVisit Create() { return new RNVisit(); }
    }

    public enum RNMonitoringFilter
    {
        None = 0,
        NoSV = 1,
        Draft = 2,
        Published = 3,
        Signed = 4,
        Expired = 5,
        NurseNotMatch = 6
    } ;

    public enum SubTypes
    {
        None = 0,
        Admission,
        YearlyFU,
        PostHospital,
        Reevaluation
    };
    /// <summary>
    /// Values are stored as uints in the status column, with Billable = 3 and Cancelled = 4.
    /// CancelledWithoutLetter queries status = 4 directly, so these numbers must not change.
    /// </summary>
    public enum Statuses { None = 0, Planned, Visited, Cancelled = 4, Billable = 3 };

    public RNVisit()
    {
    }

    /// <summary>
    /// Copies the column values and the Id. The copy gets its own empty Docs list.
    /// </summary>
    public RNVisit Copy()
    {
        RNVisit newv = new RNVisit();
        Sql.copy(DbValues, newv.DbValues);
        newv.Id = Id;
        return newv;
    }

    public string SimpleClientText
    {
        get
        {
            // {0,-3} left-aligns the subtype title in three characters, so "SV" becomes "SV " and
            // the date columns line up.
            string res = string.Format("{0,-3}: {1}   {2}   ", SubTypeTitle, DTime.ToMMddyyyy(Date, "/"), Shift.IntervalInfo);
            if (EmployeeId != 0)
            {
                res += Employee.Get(EmployeeId).FullName;
            }
            return res;
        }
    }

    public string SimpleEmployeeText
    {
        get
        {
            string res = string.Format("{0,-3}: {1}   {2}   ", SubTypeTitle, DTime.ToMMddyyyy(Date, "/"), Shift.IntervalInfo);
            if (ClientId != 0)
            {
                res += Client.Get(ClientId, false).FullName;
            }
            return res;
        }
    }

    public string[] ClientText(int maxcount)
    {
        string filesMark = Docs.Count > 0? " (files)":"";
        string[] res = { SubTypeTitle + filesMark, Shift.IntervalInfo, EmployeeId > 0 ? Employee.Get(EmployeeId).FullName : " " };
        return res;
    }

    public string[] EmployeeText(int maxcount)
    {
        string filesMark = Docs.Count > 0 ? " (files)" : "";
        string[] res = { SubTypeTitle + filesMark, Shift.IntervalInfo, ClientId > 0 ? Client.Get(ClientId, false).FullName : " " };
        return res;
    }

    /// <summary>
    /// Picks the last candidate from Texts whose measured width fits, but always takes the first
    /// one, even if too wide, so something is shown. Since Texts lists the candidates from shortest
    /// content to longest, this usually gives the fullest text that fits.
    /// </summary>
    public string Text(float width, System.Drawing.Font f, System.Drawing.Graphics g, bool byclient)
    {
        List<string> all = Texts(byclient);
        string res = "";
        for (int i = 0; i < all.Count; i++)
        {
            System.Drawing.SizeF sz = g.MeasureString(all[i], f);
            if (i == 0 || sz.Width <= width)
                res = all[i];
        }
        return res;
    }

    public void GetDrawColors(ref System.Drawing.Color back, ref System.Drawing.Color fore)
    {
        back = System.Drawing.Color.White;
        fore = System.Drawing.Color.Black;

        // Unsaved visits keep white on black. Invalid visits take the invalid colors before status
        // is looked at. Status None makes IsInvalid true, so the switch only ever sees set
        // statuses.
        if (Id == 0)
        {
        }
        else if (IsInvalid)
        {
            fore = Global.Config.InvalidFColor;
            back = Global.Config.InvalidBGColor;
        }
        else
        {
            switch (Status)
            {
                case Statuses.Planned: fore = Global.Config.PlannedFColor; back = Global.Config.PlannedBGColor; break;
                case Statuses.Visited: fore = Global.Config.VisitedFColor; back = Global.Config.VisitedBGColor; break;
                case Statuses.Billable: fore = Global.Config.BillableFColor; back = Global.Config.BillableBGColor; break;
                case Statuses.Cancelled: fore = Global.Config.CanceledFColor; back = Global.Config.CanceledBGColor; break;
            }
        }
    }

    public List<string> Texts(bool byclient)
    {
        List<string> texts = new List<string>();
        // Needs a non-null Shift. The short form is the length in units, for example "4U".
        // Cancelled visits show "?", or the cancel reason's code when Reason is set, plus a "code
        // - name" candidate.
        string slen = Shift.Length.ToString() + "U";
        string sfull = "";
        if (Status == Statuses.Cancelled)
        {
            slen = "?";
            if (Reason != 0)
            {
                slen = CancelReason.Find(Reason).Code;
                sfull = slen + " - " + CancelReason.Find(Reason).Name;
            }
        }
        // The name is the employee when shown per client and the client when shown per employee.
        // Each later candidate extends the previous one with the shift interval and then the
        // client's address.
        string name = slen + " - ";
        if (byclient && EmployeeId != 0)
            name += Employee.Get(EmployeeId).FullName;
        if (!byclient && ClientId != 0)
            name += Client.Get(ClientId, false).FullName;
        string nameandinterval = name + "<";
        nameandinterval += Shift.IntervalInfo + ">";
        texts.Add(slen);
        if (sfull.Length > 0)
            texts.Add(sfull);
        texts.Add(name);
        texts.Add(nameandinterval);
        if (ClientId != 0)
        {
            string nameandintervalandaddress = nameandinterval + ", ";
            nameandintervalandaddress += Client.Get(ClientId, false).FullAddress;
            texts.Add(nameandintervalandaddress);
        }
        return texts;
    }

    public string SubTypeTitle { get { return SubTypeTitles[(int)SubType]; } }

    public SubTypes SubType
    {
        // The subtype is stored in the "adm" column as its enum number.
        get { return (SubTypes)getUInt("adm"); }
        set { @set("adm", (uint)value); }
    }

    public bool IsInvalid
    {
        get
        {
            // A visit with no Shift, because step or len is 0, is invalid too.
            if (EmployeeId == 0 || ClientId == 0 || Status == Statuses.None || Shift == null || Shift.Length == 0)
                return true;
            return false;
        }
    }

    public string Description
    {
        get
        {
            Client cl = Client.Get(ClientId, false);
            Employee em = Employee.Get(EmployeeId);
            // Placeholder {1} is the employee and {0} is the client, giving
            // "[employee]->[client]". An empty string stands in for either one when it is not
            // found.
            return string.Format("RN VISIT [{1}]->[{0}]", cl == null ? "" : cl.FullName, em == null ? "" : em.FullName);
        }
    }

    public Statuses Status
    {
        // Reads as None when the column has no value.
        get { return (Statuses)getUInt("status", (uint)Statuses.None); }
        set { @set("status", (uint)value); }
    }

    /// <summary>
    /// Passes client and employee 0, so no client or employee filter is applied beyond clientIds.
    /// </summary>
    public static bool LoadList(IDbConnection conn, DTime from, DTime to, Sql.BaseObject<RNVisit>.List_t visits, List<int> clientIds = null)
    {
        return LoadList(conn, 0, 0, from, to, visits, clientIds);
    }

    /// <summary>
    /// Finds the latest visit of the same client strictly before this visit's date. prevVisit is
    /// null when there is none or the load fails; the return value only reports whether the query
    /// ran.
    /// </summary>
    public static bool FindPrevious(IDbConnection conn, RNVisit visit, out RNVisit prevVisit)
    {
        string query = "select * from rn_visits where client = {0} and date < {1} order by date desc limit 1";
        query = string.Format(query, visit.ClientId, DB.Format.Value(visit.Date));

        Sql.BaseObject<RNVisit>.List_t res = new Sql.BaseObject<RNVisit>.List_t();
        var loaded = Sql.LoadList(SqlMacros.QueryCommand(query, conn), res);

        if (loaded && res.Any())
            prevVisit = res.First();
        else
            prevVisit = null;

        return loaded;
    }

    public static bool LoadList(IDbConnection conn, uint client, uint employee, DTime from, DTime to, Sql.BaseObject<RNVisit>.List_t visits, List<int> clientIds = null)
    {
        // An empty id list would otherwise produce "client in ()", which is not valid SQL, so it
        // returns an empty success at once.
        if (clientIds != null && !clientIds.Any())
        {
            visits.Clear();
            return true;
        }

        // Each given filter adds one condition, all joined with "and". For example, from set and
        // client 5 give "... where date >= <from> and client = 5 order by date". Client and
        // clientIds can both apply.
        string query = "select * from rn_visits ";
        List<string> wl = new List<string>();
        if (from != null)
            wl.Add("date >= " + DB.Format.Value(from));
        if (to != null)
            wl.Add("date <= " + DB.Format.Value(to));
        if (client != 0)
            wl.Add("client = " + client.ToString());
        if (clientIds != null)
        {
            wl.Add("client in (" + string.Join(",", clientIds.Select(x => x.ToString())) + ")");
        }
        if (employee != 0)
            wl.Add("employee = " + employee.ToString());
        if (wl.Count > 0)
            query += " where " + string.Join(" and ", wl.ToArray());
        query += " order by date ";

        return Sql.LoadList(SqlMacros.QueryCommand(query, conn), visits);
    }

    // fields below ---------
    public uint ClientId
    {
        get { return getUInt("client"); }
        set { @set("client", value); }
    }

    public uint EmployeeId
    {
        get { return getUInt("employee"); }
        // Setting 0 writes NULL to the column instead of 0.
        set
        {
            if (value != 0)
                @set("employee", value);
            else
                @set("employee", null);
        }
    }

    public uint CoSignEmployeeId
    {
        get { return getUInt("cosignemployee"); }
        set
        {
            if (value != 0)
                @set("cosignemployee", value);
            else
                @set("cosignemployee", null);
        }
    }


    protected override string DBTable() { return "rn_visits"; }


    public DateTime Date
    {
        // Reads and writes only the calendar day; any time part is dropped both ways.
        get { return base.getDate("date").Date.Date; }
        set { @set("date", new DTime(value.Date)); }
    }

    public Shift Shift
    {
        // Built from step, the start's time of day and len. It is null when step or len is 0, and
        // IsInvalid and Texts rely on that.
        get
        {
            uint step = getUInt("step", 0);
            DTime bt = getDate("start");
            uint len = getUInt("len", 0);
            if (step == 0 || len == 0)
                return null;

            return new Shift((Common.StepType.Type)step, bt.Value.TimeOfDay, len);

        }
        set
        {
            // Clearing stores NULL step and zero start and length, which the getter reads back as
            // null.
            if (value == null)
            {
                @set("step", null);
                @set("start", 0);
                @set("len", 0);
            }
            else
            {
                @set("start", value.StartTime);
                // For an unlisted step, the length is recomputed in minutes from start to end and
                // written back onto the passed Shift as well. A 9:00–10:30 shift stores 90.
                if (value.Step == Common.StepType.Type.Unlisted)
                {
                    value.Length = (uint)(value.EndTime.TotalMinutes - value.StartTime.TotalMinutes);
                }
                @set("step", (uint)value.Step);
                @set("len", value.Length);
            }
        }
    }

    public bool Warning
    {
        // Stored as 1 or 0; any other stored value reads as false.
        get { return base.getUInt("warning", 0) == 1; }
        set { @set("warning", value ? 1 : 0); }
    }

    public static bool CancelledWithoutLetter(IDbConnection conn, uint client, Sql.BaseObject<RNVisit>.List_t result)
    {
        // Status 4 is Cancelled. Only visits with no letter set are returned, newest first.
        string query = "select * from rn_visits where status = 4 and client = {0} and letter is null order by date desc";
        query = string.Format(query, client);
        return Sql.BaseObject<RNVisit>.LoadList(SqlMacros.QueryCommand(query, conn), result);
    }

    public uint Letter { get { return getUInt("letter"); } }

    public RNVisit(DateTime dt, uint client, uint employee, SubTypes st)
    {
        // Goes through the property setters, so the time is stripped from dt and an employee of 0
        // is stored as NULL.
        Date = dt;
        ClientId = client;
        EmployeeId = employee;
        SubType = st;
    }

    public uint Reason
    {
        get { return getUInt("creason"); }
        // Setting 0 stores NULL. Texts only looks up a cancel reason when this is non-zero.
        set
        {
            if (value != 0)
                @set("creason", value);
            else
                @set("creason", null);
        }
    }
}
