/*
 * Represents a PCS visit stored as a row of selrabex_visits, with typed properties over its named
 * fields, display texts and colors for schedule views, and loading by date range. Shift is rebuilt
 * from the step, start and len fields and is null when step or units are 0, which makes the visit
 * invalid. GenerateFrom builds planned visits for a date range from a weekly template held in a
 * PersonDict_t, skipping client days listed in visits_custom, and groups them by how FindLike
 * matches them against existing visits. PersonDict_t indexes visits by client and by employee,
 * then by date.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using static Sql;
using Common;
using System.Drawing.Drawing2D;
using Billing;
using Report;
using KDC.Persistence;
using KDC.DomainModel;
using KDC.Persistence.Facade.Common;
using KDC.DomainModel.Common;
using KDC.Persistence.Facade.Cloud.Common;
using KDC.DomainModel.Billing;
using KDC.DomainModel.Cloud.Common;

public class SELRABEXVisit : IdObject < SELRABEXVisit >, IVisit
{
    /// <summary>
    /// Backs Changed; it is a plain field, not one of the stored named values.
    /// </summary>
    private bool changed_ = false;

    /// <summary>
    /// The numeric values are what the status field stores; GetDrawColors gives Volonteer the same
    /// colors as Visited.
    /// </summary>
    public enum Statuses
    { None = 0, Planned = 1, Visited = 2, Billable = 3, Cancelled = 4, Volonteer = 5 } ;

    #region [-interface IVisit-]

    public DateTime GetDate() { return Date; }
    public Shift GetShift() { return Shift; }

    #endregion

    public bool Warning
    {
        // Only a stored 1 reads as true.
        get { return (getUInt("warning", 0) == 1); }
        set { @set("warning", value ? 1 : 0); }
    }

    public float BillingRate
    {
        get { return getFloat("billingrate", 0); }
    }

    public bool Changed
    {
        get { return changed_; }
        set { changed_ = value; }
    }

    // util
    public static bool CancelledWithoutLetter(IDbConnection conn, uint client, SELRABEXVisit.List_t result)
    {
        String cmdText;
        cmdText = "select * from selrabex_visits where status = " + (uint)SELRABEXVisit.Statuses.Cancelled;
        cmdText += " and client = {0} and letter is null order by date desc";
        cmdText = string.Format(cmdText, client);

        return LoadList(SqlMacros.QueryCommand(cmdText, conn, null), result);
    }

    public string Code
    {
        get { return getString("code"); }
        // Empty text is stored as null rather than as an empty string.
        set { @set("code", String.IsNullOrEmpty(value) ? null : value); }
    }

    public PCSSubType SubType
    {
        get
        {
            return (PCSSubType)getInt("subType", 0);
        }
        set
        {
            @set("subType", (int)value);
        }
    }

    public uint Letter
    {
        get { return getUInt("letter"); }
    }

    public uint Reason
    {
        get { return getUInt("creason"); }
        // 0 clears the reason by storing null.
        set { @set("creason", (value != 0 ? value : (uint?)null) ); }
    }

    /// <summary>
    /// Copies the stored values and the id, so the copy refers to the same row; changed_ and
    /// InvalidUnitType start at false on the copy.
    /// </summary>
    public SELRABEXVisit Copy()
    {
        SELRABEXVisit n = new SELRABEXVisit();
        Sql.copy(DbValues, n.DbValues);
        n.id_ = Id;
        return n;
    }

    /// <summary>
    /// Builds "PCS - &lt;code&gt; (&lt;reason code&gt;)": the code part only when Code is
    /// non-empty, the bracketed reason code only for a cancelled visit with a reason.
    /// </summary>
    public string VisitCaption()
    {
        string result = "PCS";
        if (!string.IsNullOrEmpty(Code))
            result += " - " + Code;
        string reason = (Status == Statuses.Cancelled && Reason > 0) ?
            CancelReason.Find(Reason).Code : "";
        if (!string.IsNullOrEmpty(reason))
        {
            result += " (" + reason + ")";
        }
        return result;
    }

    public string SimpleClientText
    {
        get
        {
            // Date as MM/dd/yyyy, the shift interval, then the employee's name when one is
            // assigned; expects a non-null Shift.
            string result = "PCS: " + DTime.ToMMddyyyy(Date, "/") + "    " + Shift.IntervalInfo + "    ";
            if (EmployeeId != 0)
            {
                result += Employee.Get(EmployeeId).FullName;
            }

            return result;
        }
    }

    /// <summary>
    /// Three lines for a client view: caption, shift interval, and the employee's name or a single
    /// space.
    /// </summary>
    public String[] ClientText(int maxcount)
    {
        String[] result = new String[]
        {
            VisitCaption(),
            Shift.IntervalInfo,
            EmployeeId > 0 ? Employee.Get(EmployeeId).FullName : " ",
        };
        return result;
    }

    public String SimpleEmployeeText
    {
        get
        {
            string result = "PCS: " + DTime.ToMMddyyyy(Date, "/") + "    " + Shift.IntervalInfo + "    ";
            if (ClientId != 0)
            {
                result += Client.Get(ClientId).FullName;
            }

            return result;
        }
    }

    /// <summary>
    /// Mirror of ClientText with the client's name in the third line.
    /// </summary>
    public String[] EmployeeText(int maxcount)
    {
        String[] result = new String[]
        {
            VisitCaption(),
            Shift.IntervalInfo,
            ClientId > 0 ? Client.Get(ClientId).FullName : " "
        };

        return result;
    }

    /// <summary>
    /// Keeps the last text from Texts that fits width as measured with f; the first is kept even
    /// when too wide, so some text comes back. E.g. texts 30, 80 and 140 wide with width 100 return
    /// the 80-wide one.
    /// </summary>
    public String Text(float width, Font f, Graphics g, bool byclient)
    {
        List<string> texts = Texts(byclient);

        string result = "";
        for (int i = 0; i < texts.Count; i++)
        {
            SizeF sz = g.MeasureString(texts[i], f);

            if (i == 0 || sz.Width <= width)
                result = texts[i];
        }

        return result;
    }

    /// <summary>
    /// Starts from white background and black text; a visit with Id 0 keeps those, and an invalid
    /// visit takes the invalid colors before status is looked at.
    /// </summary>
    public void GetDrawColors(ref Color back, ref Color fore)
    {
        back = Color.White;
        fore = Color.Black;

        if (Id == 0) return;

        if (IsInvalid)
        {
            fore = Global.Config.InvalidFColor;
            back = Global.Config.InvalidBGColor;
            return;
        }

        switch (Status)
        {
            case Statuses.Planned:
                fore = Global.Config.PlannedFColor;
                back = Global.Config.PlannedBGColor;
                break;

            case Statuses.Visited:
            case Statuses.Volonteer:
                fore = Global.Config.VisitedFColor;
                back = Global.Config.VisitedBGColor;
                break;

            case Statuses.Billable:
                fore = Global.Config.BillableFColor;
                back = Global.Config.BillableBGColor;
                break;

            case Statuses.Cancelled:
                fore = Global.Config.CanceledFColor;
                back = Global.Config.CanceledBGColor;
                break;
        }
    }

    public override uint GetHistoryType()
    {
        return (uint)HistoryRecord.HistoryType.SELRABEXVisit;
    }

    /// <summary>
    /// Builds labels in growing detail for Text to choose from: the unit tag such as "4U", the
    /// reason code with its name for cancellations, the tag with the other party's name, that plus
    /// the shift interval in angle brackets, and that plus the client's address when a client is
    /// set.
    /// </summary>
    public List<string> Texts( bool byclient )
    {
        List<string> texts = new List<string>();

        String slen = Shift.Length.ToString() + "U";
        String sfull = "";

        // Cancelled visits replace the unit count with the reason code, or "?" when no reason is
        // set.
        if (Status == Statuses.Cancelled)
        {
            slen = "?";
            if (Reason != 0)
            {
                slen = CancelReason.Find(Reason).Code;
                sfull = slen + " - " + CancelReason.Find(Reason).Name;
            }
        }

        String name = slen + " - ";

        if (byclient && EmployeeId != 0)
            name += Employee.Get(EmployeeId).FullName;

        if (!byclient && ClientId != 0)
            name += Client.Get(ClientId).FullName;

        String nameandinterval = name + "<";
        nameandinterval += Shift.IntervalInfo + ">";

        texts.Add(slen);
        if (sfull.Length > 0)
            texts.Add(sfull);

        texts.Add(name);
        texts.Add(nameandinterval);

        if (ClientId != 0)
        {
            string nameandintervalandaddress = nameandinterval + ", ";
            nameandintervalandaddress += Client.Get(ClientId).FullAddress;
            texts.Add(nameandintervalandaddress);
        }

        return texts;
    }

    public bool InvalidUnitType { get; set; }
    /// <summary>
    /// A visit with no shift counts as invalid; Shift is null when step or units are 0.
    /// </summary>
    public bool IsInvalid {
        get {
            // A missing employee or client, status None or a flagged unit type also makes it
            // invalid.
            if (EmployeeId == 0 || ClientId == 0 || Status == Statuses.None || Shift == null || InvalidUnitType)
                return true;

            return false;
        }
    }

    public Statuses Status
    {
        // A stored 0 maps to None.
        get { return (Statuses)(getUInt("status", 0)); }
        set { @set("status", (uint)value); }
    }

    public SELRABEXVisit()
    {
    }

    /// <summary>
    /// Clears result only after the visits_custom load succeeds; on failure it returns false and
    /// leaves result alone. For every client and each day from..to inclusive that is not in
    /// visits_custom, on which the client is active and has template visits, it finds the day's
    /// program and unit type, asks the template for that weekday's visits and files each under its
    /// FindLike code against visits: 0 new, 1 same shift, 2 conflicting, 3 same shift but other
    /// status or employee.
    /// </summary>
    public static bool GenerateFrom(DateTime from, DateTime to,
        PersonDict_t template, PersonDict_t visits,
        Dictionary<int, PersonDict_t> result)
    {

        CustomVisit.Dict_t custom = new CustomVisit.Dict_t(); 
        bool res = CustomVisit.LoadList(from, to,
            DBUtils.OpenConnection, null, custom);
        if (res)
        {
            result.Clear();
            foreach (Client cl in Client.AllClients())
            {
                for (DateTime cur = from; cur <= to; cur = cur.AddDays(1))
                {
                    // Days listed in visits_custom for this client are skipped even when the
                    // template has visits.
                    if (custom.ContainsKey(cl.Id) && custom[cl.Id].Contains(cur))
                        continue;

                    if (cl.Active(cur))
                    {
                        if (template.Contains(cl.Id, true))
                        {
                            uint prog_id = cl.Program(cur);
                            MedicaidProvider program = MedicaidProvider.FindByDBId(prog_id);

                            // Without a known program the provider type falls back to its default
                            // value.
                            var unitType = ClientBillingInfoFacade.GetUnitType(cl.Medicaid, cur, program?.ProviderType ?? default(MedicaidProviderType));

                            List_t visit_list = template.Generate(cur, cl.Id, unitType);
                            foreach (SELRABEXVisit v in visit_list)
                            {
                                int k = visits.FindLike(v);
                                if (!result.ContainsKey(k))
                                    result[k] = new PersonDict_t();
                                result[k].Add(v);
                            }
                        }
                    }
                }
            }
        }

        return res;
    }

    public string Description
    {
        get
        {
            Client cl = Client.Get(ClientId);
            Employee em = Employee.Get(EmployeeId);

            // The format puts the employee ({1}) first and the client ({0}) second, as "PCS VISIT
            // [employee]->[client]"; a missing person shows as empty brackets.
            return string.Format("PCS VISIT [{1}]->[{0}]",
                cl == null ? "" : cl.FullName,
                em == null ? "" : em.FullName);
        }
    }

    /// <summary>
    /// Passing 0 for client and employee loads every visit in the range.
    /// </summary>
    public static bool LoadList(IDbConnection conn, DTime from, DTime to,
        List_t visits)
    {
        return LoadList(conn, 0, 0, from, to, visits);
    }

    public static bool LoadList(IDbConnection conn, uint client, uint employee,
        DTime from, DTime to, List_t visits)
    {
        // Both range ends are inclusive and compared by date only; client and employee filters are
        // added only when non-zero.
        string cmdText = "select * from selrabex_visits ";
        cmdText += " where date >= " + SqlMacros.SqlValue(from.Date.Date);
        cmdText += " and date <=" + SqlMacros.SqlValue(to.Date.Date);
        if (client != 0)
            cmdText += " and client = " + client.ToString();
        if (employee != 0)
            cmdText += " and employee = " + employee.ToString();
        return Sql.LoadList<SELRABEXVisit>(SqlMacros.QueryCommand(cmdText, conn, null), visits);
    }

    public uint ClientId
    {
        get { return getUInt("client"); }
        set { @set("client", value); }
    }

    public uint EmployeeId
    {
        get { return getUInt("employee"); }
        // 0 clears the employee by storing null, while ClientId stores 0 as given.
        set { @set("employee", value != 0 ? value : (uint?)null); }
    }

    protected override String DBTable()
    {
        return "selrabex_visits";
    }

    public DateTime Date
    {
        // Time of day is dropped on both read and write.
        get { return getDate("date").Date.Date; }
        set { @set("date", new DTime(value.Date)); }
    }

    public uint Step
    {
        get { return getUInt("step", 0); }
        set { @set("step", value); }
    }

    public uint Units
    {
        get { return getUInt("len", 0); }
        set { @set("len", value); }
    }

    public Shift Shift
    {
        get
        {
            // Rebuilt on every read from step, start time of day and units, so changing the
            // returned object does not change the visit; assign the property again to store
            // changes.
            DTime time = getDate("start");
            return (Step == 0 || Units == 0) ? null :
                new Shift( (StepType.Type)Step, time.Value.TimeOfDay, Units);
        }
        set
        {
            // Null clears step to null and start and len to 0, which makes the getter return null.
            if (value == null)
            {
                @set("step", null);
                @set("start", 0);
                @set("len", 0);
            }
            else
            {
                @set("step", (uint)value.Step);
                // The start's ticks are stored as a DateTime counted from year one; the getter
                // reads back only its time of day.
                @set("start", new DTime(new DateTime(value.StartTime.Ticks)));
                @set("len", value.Length);
            }
        }
    }

    /// <summary>
    /// Sets date, client and employee only; Shift and Status stay unset until assigned.
    /// </summary>
    public SELRABEXVisit(DateTime dt, uint client, uint employee)
    {
        Date = dt;
        ClientId = client;
        EmployeeId = employee;
    }

    /// <summary>
    /// A row of visits_custom: a client and date that GenerateFrom does not fill from the template,
    /// with the user who recorded it.
    /// </summary>
    public class CustomVisit : IdObject< CustomVisit > 
    {
        public uint UserId
        {
            get { return getUInt("userId"); }
        }

        public DateTime Date
        {
            get { return getDate("date").Date; }
        }

        public uint ClientId
        {
            get { return getUInt("client"); }
        }

        /// <summary>
        /// Deletes any row for the client and date, then inserts a new one with the current user's
        /// id, all in one command; any exception is swallowed and reported as false, and err is
        /// filled only by InsertRow.
        /// </summary>
        public static bool Update(DateTime dt, uint client, IDbConnection conn, IDbTransaction tran, ref string err)
        {
            bool res = false;
            try
            {
                string text = "DELETE from visits_custom where client = " + client.ToString() +
                    " and date = " + SqlMacros.SqlValue(dt);
                    text += ";";
                    text += string.Format("INSERT INTO visits_custom(client,date,userId) values({0},{1},{2})" +
                    "; SELECT LAST_INSERT_ID() ;", SqlMacros.SqlValue(client), SqlMacros.SqlValue(dt), SqlMacros.SqlValue((uint)CommonUserService.Current.UserId));

                IDbCommand comm = SqlMacros.QueryCommand(text, conn, tran);
                long id = 0;
                res = Sql.InsertRow(comm, ref id, ref err);
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// Clears result first, then lists each client's dates once, dropping duplicates.
        /// </summary>
        public static bool LoadList(DateTime from, DateTime to, IDbConnection conn, IDbTransaction tran, Dict_t result)
        {
            result.Clear();

            List_t list = new List_t();
            string cmdText = string.Format("select * from visits_custom where date >= {0} and date <= {1}",
                SqlMacros.SqlValue(from), SqlMacros.SqlValue(to));
            bool res = IdObject<CustomVisit>.LoadList(SqlMacros.QueryCommand(cmdText, conn, tran), list);
            if (res)
            {
                foreach (CustomVisit vis in list)
                {
                    if (!result.ContainsKey(vis.ClientId))
                        result[vis.ClientId] = new List<DateTime>();
                    if (!result[vis.ClientId].Contains(vis.Date))
                        result[vis.ClientId].Add(vis.Date);
                }
            }

            return res;
        }

        public class Dict_t : Dictionary< uint, List< DateTime > >
        {
        }
    }

    /// <summary>
    /// Indexes visits twice, by client then date and by employee then date; the same visit object
    /// goes into both maps, and a visit without a client or employee is left out of that map.
    /// </summary>
    public class PersonDict_t
    {
        Dictionary<uint, Dictionary<DateTime, List_t>> byclient_ =
            new Dictionary<uint, Dictionary<DateTime, List_t>>();
        Dictionary<uint, Dictionary<DateTime, List_t>> byemployee_ =
          new Dictionary<uint, Dictionary<DateTime, List_t>>();

        /// <summary>
        /// Returns planned copies dated dt of each template visit whose date lies a whole number of
        /// weeks from dt, so a template dated on a Monday serves every Monday; empty for clients
        /// not in the template.
        /// </summary>
        public List_t Generate(DateTime dt, uint client, PCSUnitType unitType)
        {
            List_t result = new List_t();
            if (Contains(client, true))
            {
                Dictionary<DateTime, List_t> dict_time = DateDict(client, true);
                foreach (System.DateTime date in dict_time.Keys)
                {
                    if ((date - dt).TotalDays % 7 == 0)
                    {
                        foreach (SELRABEXVisit v in dict_time[date])
                        {
                            SELRABEXVisit visit = new SELRABEXVisit(dt, v.ClientId, v.EmployeeId);
                            visit.Shift = v.Shift.Copy;
                            visit.Status = SELRABEXVisit.Statuses.Planned;

                            // For the 15-minute unit type, step 3 becomes step 4 with twice the
                            // units; 4 units of step 3 become 8 of step 4.
                            if (unitType == PCSUnitType.UNIT_15_MIN)
                            {
                                if (visit.Step == (uint)StepType.Type.Min30)
                                {
                                    visit.Units = visit.Units * 2;
                                    visit.Step = (uint)StepType.Type.Min15;
                                }
                            }

                            result.Add(visit);                            
                        }
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Flattens one person's visits over all dates; empty for an unknown person.
        /// </summary>
        public List_t GetVisits(uint person, bool byclient)
        {
            List_t visits = new List_t();
            Dictionary<DateTime, List_t> dict = DateDict(person, byclient);            
            foreach (System.DateTime date in dict.Keys)
            {
                visits.AddRange(dict[date]);
            }

            return visits;
        }

        /// <summary>
        /// Every visit with an employee; ClientVisits does the same for visits with a client, so a
        /// visit with both appears in each.
        /// </summary>
        public List_t EmployeeVisits
        {
            get
            {
                List_t result = new List_t();
                foreach( uint e in byemployee_.Keys )
                {
                    foreach (System.DateTime date in byemployee_[e].Keys)
                    {
                        result.AddRange(byemployee_[e][date].ToArray());
                    }
                }
            return result;
            }
        }

        public List_t ClientVisits
        {
            get
            {
                List_t result = new List_t();
                foreach (uint e in byclient_.Keys)
                {
                    foreach (System.DateTime date in byclient_[e].Keys)
                    {
                        result.AddRange(byclient_[e][date].ToArray());
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Grades v against the visits held for its client and date: 0 none, 1 the same Shift.Info
        /// with equal status and employee, 2 a shift Shift.Conflicted reports against, 3 the same
        /// Shift.Info but another status or employee. 2 and 3 end the scan, while a 1 can still
        /// turn into 2 or 3 from a later visit; both shifts must be non-null.
        /// </summary>
        public int FindLike(SELRABEXVisit v)
        {
            int match = 0;

            List_t visits = Get(v.ClientId, v.Date, true);
            if (visits.Count > 0)
            {
                foreach (SELRABEXVisit visit in visits)
                {
                    if (visit.Shift.Info == v.Shift.Info)
                    {
                        match = 1;

                        if (visit.Status != v.Status ||
                            visit.EmployeeId != v.EmployeeId)
                        {
                            match = 3;
                            break;
                        }

                        continue;
                    }

                    if (Shift.Conflicted(visit.Shift, v.Shift))
                    {
                        match = 2;
                        break;
                    }
                }
            }

            return match;
        }

        public bool Contains(uint person, bool byclient)
        {
            if (byclient) // by client
            {
                return byclient_.ContainsKey(person);
            }

            return byemployee_.ContainsKey(person);
        }

        public void Clear()
        {
            byclient_.Clear();
            byemployee_.Clear();
        }

        public Dictionary<DateTime, List_t> DateDict(uint person, bool byclient)
        {
            if (byclient) // by client
                return byclient_.ContainsKey(person) ? byclient_[person] : new Dictionary<DateTime, List_t>();

            return byemployee_.ContainsKey(person) ? byemployee_[person] : new Dictionary<DateTime, List_t>();
        }

        /// <summary>
        /// Visits are appended without any duplicate check; adding the same visit twice lists it
        /// twice.
        /// </summary>
        public void Add(SELRABEXVisit v)
        {
            if (v.ClientId != 0)
            {
                if (!byclient_.ContainsKey(v.ClientId))
                    byclient_[v.ClientId] = new Dictionary<DateTime, List_t>();

                if (!byclient_[v.ClientId].ContainsKey(v.Date))
                    byclient_[v.ClientId][v.Date] = new List_t();

                byclient_[v.ClientId][v.Date].Add(v);
            }
            if (v.EmployeeId != 0)
            {
                if (!byemployee_.ContainsKey(v.EmployeeId))
                    byemployee_[v.EmployeeId] = new Dictionary<DateTime, List_t>();

                if (!byemployee_[v.EmployeeId].ContainsKey(v.Date))
                    byemployee_[v.EmployeeId][v.Date] = new List_t();

                byemployee_[v.EmployeeId][v.Date].Add(v);
            }
        }

        /// <summary>
        /// Returns the live map, so changes by the caller change this index.
        /// </summary>
        public Dictionary<uint, Dictionary<DateTime, List_t>> GetDict(bool byclient)
        {
            return byclient ? byclient_ : byemployee_;
        }

        public List_t Get(uint person, DateTime date, bool byclient)
        {
            // An absent entry gives a new empty list; a present one returns the stored list
            // itself.
            if (byclient) // by client
                return byclient_.ContainsKey(person) && byclient_[person].ContainsKey(date) ?
                    byclient_[person][date] : new List_t(); 

            return byemployee_.ContainsKey(person) && byemployee_[person].ContainsKey(date) ?
                byemployee_[person][date] : new List_t(); 
        }
    }

    /// <summary>
    /// Creates visits for Sql loading; a row that Read rejects yields null.
    /// </summary>
    public class Factory : Sql.Factory < SELRABEXVisit >
    {
        public override SELRABEXVisit Create(IDataReader r)
        {
            SELRABEXVisit ret = new SELRABEXVisit();
            return ret.Read(r) ? ret : null;
        }
        public override SELRABEXVisit Create()
        {
            return new SELRABEXVisit();
        }
    }
}
