/*
 * Keeps an in-memory cache of clients keyed by id, loads them from the local "clients" table, and
 * attaches related data from several sources: diagnoses, lock-in providers and medications from
 * cloud facades, plus enrollment, hold, schedule, care-plan and TB-test records. LoadClients fills
 * the static cache first, because the nested loaders find each record's owner through Client.Get.
 * Date-based queries resolve "the item in force on a date" over each client's Profile storage.
 * Most of them take an extended flag that falls back to a later item when nothing is in force yet.
 * The nested Schedule and Line types turn weekly plans into unit counts, hours and report text,
 * and CCP maps care-plan form field codes to values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using System.Text.RegularExpressions;
using KDC.DomainModel.Cloud.Common;
using KDC.DomainModel.Common;
using KDC.Persistence.Billing;

/// <summary>
/// A client record whose column values live in the base IdObject value store, read and written
/// through get/set by member name.
/// </summary>
public class Client : Sql.IdObject<Client>, KDC.DomainModel.Cloud.Common.ILocalClient, KDC.DomainModel.Cloud.Common.ILocalClientWithAddress
{
    #region Properties

    // r_

    public int? RealCountyId
    {
        get { return getNullInt("r_county"); }
    }
    public string RealAddress
    {
        get { return getString("r_address"); }
    }
    public string RealCity
    {
        get { return getString("r_city"); }
    }
    public string RealRoom
    {
        get { return getString("r_room"); }
    }
    public string RealZip
    {
        get { return getString("r_zip"); }
    }
    public string RealState
    {
        get { return getString("r_state"); }
    }
    public string MapAddress
    {
        get { return getString("mapaddress"); }
    }

    //Legal
    public int? LegalCountyId
    {
        get { return getNullInt("county"); }
    }
    public string LegalAddress
    {
        get { return getString("Address"); }
    }
    public string LegalCity
    {
        get { return getString("City"); }
    }
    public string LegalRoom
    {
        get { return getString("Room"); }
    }
    public string LegalZip
    {
        get { return getString("Zip"); }
    }
    public string LegalState
    {
        get { return getString("State"); }
    }

    //Hospital

    public int? HospitalId1
    {
        get
        {
            uint val = getUInt("Hospital1"); return val <= 0 ? (int?)null : (int)val;
        }
        set
        {
            this.set("Hospital1", value == null || value <= 0 ? (uint?)null : (uint)value.Value);
        }
    }
    /// <summary>
    /// Same mapping as HospitalId1, but for the second hospital slot ("Hospital2").
    /// </summary>
    public int? HospitalId2
    {
        get
        {
            uint val = getUInt("Hospital2"); return val <= 0 ? (int?)null : (int)val;
        }
        set
        {
            this.set("Hospital2", value == null || value <= 0 ? (uint?)null : (uint)value.Value);
        }
    }

    #endregion Properties

    #region Lists

    /// <summary>
    /// Starts empty and is replaced in LoadClients with the medications found under RemoteId,
    /// sorted by date.
    /// </summary>
    public List<KDC.DomainModel.ClientMedication> Medications { get; set; } = new List<KDC.DomainModel.ClientMedication>();

    public EligibilityStatus EligibilityStatus { get; set; }
    public KDC.DomainModel.Common.ClientPA LastPA { get; set; }
    public string AppliedPackages { get; set; }

    #endregion Lists

    #region Helpers

    #region Infos for Billing

    // Doctor

    public int? DoctorId
    {
        get
        {
            object obj = this.get("Doctor");
            return obj == null ? (int?)null : Convert.ToInt32(obj);
        }
        set
        {
            if (value == null || value <= 0)
            {
                this.set("Doctor", null);
            }
            else
            {
                this.set("Doctor", value.Value);
            }
        }
    }

    // Pharmacy

    public int? PharmacyId
    {
        get
        {
            object obj = this.get("Pharmacy");
            return obj == null ? (int?)null : Convert.ToInt32(obj);
        }
        set
        {
            if (value == null || value <= 0)
            {
                this.set("Pharmacy", null);
            }
            else
            {
                this.set("Pharmacy", value.Value);
            }
        }
    }

    #endregion Infos for Billing

    /// <summary>
    /// Same null and non-positive handling as DoctorId, applied to the "CaseManager" value.
    /// </summary>
    public int? CaseManagerId
    {
        get
        {
            object obj = this.get("CaseManager");
            return obj == null ? (int?)null : Convert.ToInt32(obj);
        }
        set
        {
            if (value == null || value <= 0)
            {
                this.set("CaseManager", null);
            }
            else
            {
                this.set("CaseManager", value.Value);
            }
        }
    }

    #region Edit

    public string Phone1
    {
        get { return getString("Phone1"); }
    }
    public string Phone2
    {
        get { return getString("Phone2"); }
    }
    public string PhoneExt1
    {
        get { return getString("PhoneExt1"); }
        set { this.set("PhoneExt1", value); }
    }
    public string PhoneExt2
    {
        get { return getString("PhoneExt2"); }
        set { this.set("PhoneExt2", value); }
    }
    /// <summary>
    /// Alias of MidName; both read and write the same "MidName" value.
    /// </summary>
    public string MiddleName
    {
        get { return this.MidName; }
        set { this.MidName = value; }
    }

    /// <summary>
    /// A stored 0 (or a missing value, through the default of 0) is reported as null. The setter
    /// writes the nullable value through unchanged.
    /// </summary>
    public int? SexId
    {
        get { int r = getInt("Sex", 0); return r == 0 ? (int?)null : r; }
        set { set("Sex", value); }
    }
    /// <summary>
    /// Same zero-to-null rule as SexId, for "Race".
    /// </summary>
    public int? RaceId
    {
        get { int r = getInt("Race", 0); return r == 0 ? (int?)null : r; }
        set { set("Race", value); }
    }
    /// <summary>
    /// Same zero-to-null rule as SexId, for "Marital".
    /// </summary>
    public int? MaritalId
    {
        get { int r = getInt("Marital", 0); return r == 0 ? (int?)null : r; }
        set { set("Marital", value); }
    }
    public string SSN
    {
        get { return getString("SSN"); }
        set { this.set("SSN", value); }
    }

    #endregion Edit

    // Intake & Evaluation

    public DateTime? ReceivedDate { get; set; }
    public string PAInfo { get; set; }
    public bool IsPackageReceived { get; set; }
    public bool IsPackageCompleted { get; set; }
    public bool IsActiveNow { get; set; }
    public string EligibilityInfo { get; set; }
    /// <summary>
    /// Int view of the unsigned Id. Assigning a negative value wraps when cast to uint.
    /// </summary>
    public int ClientId
    {
        get { return (int)this.Id; }
        set { this.Id = (uint)value; }
    }

    /// <summary>
    /// Id of this client on the remote (cloud) side. Zero or negative reads as null, and only
    /// clients with a value receive diagnoses, providers and medications in LoadClients.
    /// </summary>
    public int? RemoteId
    {
        get { int r = getInt("remoteId", 0); return r <= 0 ? (int?)null : r; }
        set { set("remoteId", value); }
    }
    #endregion Helpers

    /// <summary>
    /// Takes the schedule in force on the date, or the first stored one if none is in force
    /// (extended = true), and returns its weekly unit total. It returns 0 when the client has no
    /// schedule at all.
    /// </summary>
    public uint UnitsPerWeek(DateTime date)
    {
        Schedule sched = Schedule.ItemOnDate(date, this.Profile, true);
        return sched == null ? 0 : sched.UnitsPerWeek;
    }

    /// <summary>
    /// Chains the client's schedules so that each one ends the day before the next one starts.
    /// Example: schedules starting on day 1, day 10 and day 20 get DateTo day 9, day 19 and null
    /// (open-ended). Keys are calendar days, so two schedules starting on the same day make
    /// SortedList.Add throw.
    /// </summary>
    public void AdjustSchedule()
    {
        SortedList<DateTime, Schedule> dict = new SortedList<DateTime, Schedule>();
        foreach (Schedule sched in this.Profile.GetItems(typeof(Schedule)))
        {
            dict.Add(sched.Date.Date, sched);
        }

        for (int j = 0; j < dict.Count; j++)
        {
            DTime d = (j < dict.Count - 1) ? new DTime(dict[dict.Keys[j + 1]].Date.Date.AddDays(-1)) : null;
            dict[dict.Keys[j]].DateTo = d;
        }
    }

    /// <summary>
    /// Same chaining as the instance AdjustSchedule, applied to a given list. It returns the
    /// schedules sorted by start day, and the DateTo values are set on the passed objects
    /// themselves.
    /// </summary>
    public static List<Schedule> AdjustSchedule(List<Schedule> list)
    {
        SortedList<DateTime, Schedule> dict = new SortedList<DateTime, Schedule>();
        foreach (Schedule sched in list)
            dict.Add(sched.Date.Date, sched);

        for (int j = 0; j < dict.Count; j++)
        {
            DTime d = (j < dict.Count - 1) ? new DTime(dict[dict.Keys[j + 1]].Date.Date.AddDays(-1)) : null;
            dict[dict.Keys[j]].DateTo = d;
        }
        return new List<Schedule>(dict.Values);
    }

    public string BirthdayInfo
    {
        get { return DTime.ToMMddyyyy(getDate("DBirth"), "/"); }
    }

    /// <summary>
    /// Assigns table names to the static DBTable fields of TBTest and the SVVisit types. It must
    /// run before TBTest.Load, which builds its query from TBTest.DBTable.
    /// </summary>
    public static void Init()
    {
        TBTest.DBTable = "client_tbtest";
        SELRABEX.SVVisit.DBTable = "sv_visits";
        SELRABEX.SVVisit.DField.DBTable = "sv_visits_d";
        SELRABEX.SVVisit.SField.DBTable = "sv_visits_s";
    }

    public uint SpecialMark
    {
        get
        {
            return getUInt("specmark");
        }
    }

    /// <summary>
    /// Collects group ids from roles of the form "client_&lt;number&gt;": "client_12" yields 12.
    /// Substring(7) skips the seven characters of "client_". A non-numeric suffix makes
    /// Convert.ToUInt32 throw.
    /// </summary>
    public static List<uint> UserGroups(CommonUser u)
    {
        List<uint> ids = new List<uint>();
        foreach (string role in u.GetRoles())
        {
            if (role.StartsWith("client_"))
            {
                ids.Add(Convert.ToUInt32(role.Substring(7)));
            }
        }
        return ids;
    }

    /// <summary>
    /// Scans group_1, group_2, … in order and stops at the first key missing from the value store,
    /// returning the numbers whose flag is true. Example: group_1 true, group_2 false and no
    /// group_3 gives [1].
    /// </summary>
    public List<uint> ClientGroups
    {
        get
        {
            List<uint> ids = new List<uint>();
            uint i = 1;
            while (values_.ContainsKey("group_" + i.ToString()))
            {
                if (getBool("group_" + i.ToString())) ids.Add(i);
                i++;
            }
            return ids;
        }
    }

    /// <summary>
    /// Sorts by "FullName SSNReport" with OrderBy and keeps every client, including those with
    /// equal keys.
    /// </summary>
    public static List_t NameOrdered1(Client[] list)
    {
        IOrderedEnumerable<Client> ls = list.OrderBy(c => c.FullName + " " + c.SSNReport);
        List_t res = new List_t();
        res.AddRange(ls);
        return res;
    }

    /// <summary>
    /// Sorts by the same "FullName SSNReport" key through a SortedList. Clients whose keys are
    /// equal overwrite each other, so only the last one of them stays in the result.
    /// </summary>
    public static List_t NameOrdered(Client[] list)
    {
        SortedList<string, Client> ls = new SortedList<string, Client>();
        foreach (Client c in list)
        {
            ls[c.FullName + " " + c.SSNReport] = c;
        }
        List_t res = new List_t();
        res.AddRange(ls.Values);
        return res;
    }

    /// <summary>
    /// Returns the id of the client after this one in the name-ordered list of clients active
    /// between today and 30 days ahead. It returns 0 for an unknown id or for the last client. If
    /// the client is not in that list, IndexOf gives -1 and the first active client's id is
    /// returned, or 0 when the list is empty.
    /// </summary>
    public static uint NextActive(uint id)
    {
        Client c = Get(id);
        if (c == null) return 0;
        List_t ls = NameOrdered(ActiveClients(DateTime.Now.Date, DateTime.Now.Date.AddDays(30)).ToArray());
        int index = ls.IndexOf(c);
        if (index >= ls.Count - 1)
            return 0;
        else
            return ls[index + 1].Id;
    }

    /// <summary>
    /// Mirror of NextActive: returns the previous active client's id, or 0 for an unknown id, the
    /// first client, or a client not in the list (index -1).
    /// </summary>
    public static uint PriorActive(uint id)
    {
        Client c = Get(id);
        if (c == null) return 0;
        List_t ls = NameOrdered(ActiveClients(DateTime.Now.Date, DateTime.Now.Date.AddDays(30)).ToArray());
        int index = ls.IndexOf(c);
        if (index <= 0)
            return 0;
        else
            return ls[index - 1].Id;
    }

    /// <summary>
    /// Id of the first client in the name-ordered list for the same 30-day window, or 0 when the
    /// list is empty.
    /// </summary>
    public static uint FirstActive()
    {
        List_t ls = NameOrdered(ActiveClients(DateTime.Now.Date, DateTime.Now.Date.AddDays(30)).ToArray());
        return ls.Count == 0 ? 0 : ls[0].Id;
    }

    /// <summary>
    /// Id of the last client in that name-ordered list, or 0 when the list is empty.
    /// </summary>
    public static uint LastActive()
    {
        List_t ls = NameOrdered(ActiveClients(DateTime.Now.Date, DateTime.Now.Date.AddDays(30)).ToArray());
        return ls.Count == 0 ? 0 : ls[ls.Count - 1].Id;
    }

    /// <summary>
    /// Id 0 always gives null. The non-short-circuit | means force reloads the client even when it
    /// is cached. LoadClient goes through LoadClients, which adds the result to clients_, so the
    /// lookup after it sees the fresh object. An id the database lacks still returns null.
    /// </summary>
    public static Client Get(uint id, bool force = false)
    {
        if (id == 0) return null;

        if (!clients_.ContainsKey(id) | force)
            LoadClient(CMN.Adapt.Open, (int)id);

        return clients_.ContainsKey(id) ? clients_[id] : null;
    }

    /// <summary>
    /// Searches only the cache, with First, so a Medicaid number that matches no cached client
    /// throws rather than returning null.
    /// </summary>
    public static Client Get(string medicaid)
    {
        return clients_.Values.First(c => c.Medicaid == medicaid);
    }

    /// <summary>
    /// Adds or replaces the cache entry. Clients with Id 0 (not yet saved) are ignored.
    /// </summary>
    public static void Set(Client c)
    {
        if (c.Id != 0)
        {
            clients_[c.Id] = c;
        }
    }

    /// <summary>
    /// Treats a client as active across the window if it is enrolled (state 1) on either end date,
    /// or if it has no enroll record at the start but one by the end. Example: a client first
    /// enrolled and then discharged inside the window passes through the third test even though it
    /// is discharged on both the start and the end day.
    /// </summary>
    public static List_t ActiveClients(DateTime date, DateTime date1)
    {
        List_t ls = new List_t();
        foreach (Client c in clients_.Values)
        {
            EnrollItem enroll = Common.StateDataItem.ItemOnDate(date, c.Profile, typeof(EnrollItem)) as EnrollItem;
            EnrollItem enroll1 = Common.StateDataItem.ItemOnDate(date1, c.Profile, typeof(EnrollItem)) as EnrollItem;

            if ((enroll != null && enroll.State == 1) || (enroll1 != null && enroll1.State == 1) || (enroll == null && enroll1 != null))
            {
                ls.Add(c);
            }
        }
        return ls;
    }

    /// <summary>
    /// Filters the cache by Active, which looks at the single day only.
    /// </summary>
    public static List_t ActiveClients(DateTime date)
    {
        List_t ls = new List_t();
        foreach (Client c in clients_.Values)
        {
            if (c.Active(date))
            {
                ls.Add(c);
            }
        }
        return ls;
    }

    public static List_t ActiveClients()
    {
        return ActiveClients(DateTime.Now.Date);
    }

    /// <summary>
    /// Complement of ActiveClients(date): clients with no enroll record on the date, or whose
    /// record there is a discharge.
    /// </summary>
    public static List_t InactiveClients(DateTime date)
    {
        List_t ls = new List_t();
        foreach (Client c in clients_.Values)
        {
            if (!c.Active(date))
            {
                ls.Add(c);
            }
        }
        return ls;
    }

    public static List_t InactiveClients()
    {
        return InactiveClients(DateTime.Now.Date);
    }

    /// <summary>
    /// Copies every cached client, in the dictionary's enumeration order, with no filtering.
    /// </summary>
    public static List_t AllClients()
    {
        List_t ls = new List_t();
        foreach (Client c in clients_.Values)
            ls.Add(c);
        return ls;
    }

    /// <summary>
    /// Reads a public property by name through reflection. A null item or an unknown property gives
    /// null.
    /// </summary>
    private object getPropertyValue(object item, string name)
    {
        if (item == null)
            return null;
        System.Reflection.PropertyInfo prop = item.GetType().GetProperty(name);
        return prop == null ? null : prop.GetValue(item);
    }

    /// <summary>
    /// Resolves a report field name. Computed names (schedule, care-plan, ICD, program, lookup
    /// names and dates) are evaluated for today. Any other name is read from the value store, with
    /// column names in fieldMembers translated back to member names first. "ScheduleLines" with no
    /// schedule falls through the chain and ends in this.get("ScheduleLines").
    /// </summary>
    public object getValue(string member)
    {
        if (member == "ScheduleLines")
        {
            Schedule s = Schedule.ItemOnDate(DateTime.Now.Date, this.Profile, true);
            if (s != null)
            {
                List<string> lns = new List<string>();
                foreach (Schedule.Line ln in s.Lines)
                {
                    lns.Add(ln.Text);
                }
                return lns;
            }
        }
        else if (member == "ScheduleInterval")
        {
            Schedule s = Schedule.ItemOnDate(DateTime.Now.Date, this.Profile, true);
            // An empty string, not null, when there is no schedule, so text reports print nothing.
            return s == null ? "" : s.Interval;
        }
        else if (member == "UPW")
        {
            uint upw = UnitsPerWeek(DateTime.Now.Date);
            // Example: 24 units gives "24 units per week". Zero units gives an empty string.
            return upw == 0 ? "" : upw.ToString() + " units per week";
        }
        else if (member == "CCPFrom")
        {
            CCP ccp = CCP.ItemOnDate(DateTime.Now.Date, this.Profile, true);
            return ccp == null ? null : ccp.Date;
        }
        else if (member == "CCPTo")
        {
            CCP ccp = CCP.ItemOnDate(DateTime.Now.Date, this.Profile, true);
            return ccp == null ? null : ccp.DateTo;
        }
        else if (member == "ICD10")
        {
            return PrimaryICD10(DateTime.Now.Date, true);
        }
        else if (member == "Program")
        {
            // The program is the short name of the lock-in provider in force today, or an empty
            // string when there is none.
            int? id = ProviderOnDate(DateTime.Today)?.LockInProviderId;
            return LockInProviderFacade.Get(id)?.ShortName ?? string.Empty;
        }
        else if (member == "ProgramDate")
        {
            return ProviderOnDate(DateTime.Today)?.Date;
        }
        else if (member == "emroominfo")
        {
            return KDC.Persistence.Facade.Common.Services.ClientEmergencyRoomService.GetLastInfo(this);
        }
        else if (member == "SexInfo")
        {
            return KDC.Persistence.Facade.Common.Services.SexService.GetName(this);
        }
        else if (member == "RaceInfo")
        {
            return KDC.Persistence.Facade.Common.Services.RaceService.GetName(this);
        }
        else if (member == "MaritalInfo")
        {
            return KDC.Persistence.Facade.Common.Services.MaritalService.GetName(this);
        }
        else if (member == "HospitalInfo1")
        {
            return KDC.Persistence.Facade.Common.Services.HospitalService.GetName(this, 1);
        }
        else if (member == "HospitalInfo2")
        {
            return KDC.Persistence.Facade.Common.Services.HospitalService.GetName(this, 2);
        }
        else if (member == "tbtestinfo")
        {
            return KDC.Persistence.Facade.Common.Services.ClientTBTestService.GetLastInfo(this);
        }
        else if (member == "HoldDate")
        {
            return HoldDate(DateTime.Now.Date, true);
        }
        else if (member == "EnrollDate")
        {
            return EnrollDate(DateTime.Now.Date, true);
        }
        else if (member == "DischargeDate")
        {
            return DischargeDate(DateTime.Now.Date, true);
        }
        else if (memberFields.ContainsKey(member))
        {
            // A member-side name is read directly.
            return this.get(member);
        }
        else if (fieldMembers.ContainsKey(member))
        {
            // A column-side name is mapped back to its member name before reading.
            return this.get(fieldMembers[member]);
        }
        return this.get(member);
    }

    /// <summary>
    /// Enrolled means the enroll record in force on the date has state 1 ("Enrolled" in
    /// EnrollItem.Titles).
    /// </summary>
    public bool Active(DateTime date)
    {
        EnrollItem enroll = Common.StateDataItem.ItemOnDate(date, this.Profile, typeof(EnrollItem)) as EnrollItem;
        return enroll != null && enroll.State == 1;
    }

    #region Static members

    /// <summary>
    /// Builds the two name maps before any instance can call FieldName or Read, and starts with an
    /// empty cache that is not marked as loaded.
    /// </summary>
    static Client()
    {
        memberFields = null;
        fieldMembers = null;
        loaded_ = false;
        clients_ = new Dictionary<uint, Client>();
        InitFieldNames();
    }
    /// <summary>
    /// Member name to column name. Used by FieldName, Read and DBCreate/DBUpdate.
    /// </summary>
    static Dictionary<string, string> memberFields = null;
    /// <summary>
    /// Reverse of memberFields, used by getValue to accept column names.
    /// </summary>
    static Dictionary<string, string> fieldMembers = null;
    /// <summary>
    /// True only after a LoadAll whose LoadClients call succeeded. LoadAll skips reloading while it
    /// is set.
    /// </summary>
    private static bool loaded_ = false;
    /// <summary>
    /// Shared cache of every loaded client by id. The nested loaders resolve record owners through
    /// it.
    /// </summary>
    private static Dictionary<uint, Client> clients_ = new Dictionary<uint, Client>();

    #endregion Static members

    /// <summary>
    /// A 9-character value is first grouped 3-2-4 with dashes, then every digit except those in the
    /// last five characters is masked. Example: "123456789" becomes "123-45-6789" and then
    /// "***-**-6789". A value of five characters or fewer is returned unmasked.
    /// </summary>
    public string SSNReport
    {
        get
        {
            string ssn = getString("SSN");
            if (ssn != null && ssn.Length == 9)
            {
                string formatted = ssn.Substring(0, 3);
                formatted = formatted + "-" + ssn.Substring(3, 2);
                formatted = formatted + "-" + ssn.Substring(5);
                ssn = formatted;
            }
            return ssn.Length <= 5 ? ssn : Regex.Replace(ssn.Substring(0, ssn.Length - 5), "[0-9]", "*") + ssn.Substring(ssn.Length - 5);
        }
    }

    /// <summary>
    /// "Last, First Middle" with the trailing space trimmed when there is no middle name. Example:
    /// LastName "A", FirstName "B", MiddleName "" gives "A, B".
    /// </summary>
    public string FullName
    {
        get { return string.Format("{0}, {1} {2}", LastName, FirstName, MiddleName).Trim(); }
    }

    /// <summary>
    /// Legal address as "address[ room], city state zip"; the room and its leading space appear
    /// only when the room is non-empty.
    /// </summary>
    public string FullAddress
    {
        get { return string.Format("{0}{1}, {2} {3} {4}", LegalAddress, LegalRoom.Length > 0 ? " " + LegalRoom : "", LegalCity, LegalState, LegalZip); }
    }

    /// <summary>
    /// Same layout built from the r_ (real) address fields, with a null room treated as empty.
    /// </summary>
    public string FullRealAddress
    {
        get
        {
            string room = string.IsNullOrEmpty(RealRoom) ? "" : " " + RealRoom;
            return string.Format("{0}{1}, {2} {3} {4}", RealAddress, room, RealCity, RealState, RealZip);
        }
    }

    /// <summary>
    /// Writes one member as a single-column UPDATE on clients by id. Only after the row update
    /// succeeds does it change the in-memory value and log a history entry of the form
    /// "member&lt;=&gt;sqlvalue". It returns false if the update fails, and otherwise the history
    /// result.
    /// </summary>
    public bool UpdateMember(IDbConnection conn, IDbTransaction tran, string member, object newValue, ref string err)
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        values[FieldName(member)] = newValue;
        IDbCommand cmd = CMN.DB.UpdateCommand(conn, tran, "clients", values, "id", "id");
        cmd = CMN.DB.AddParam(cmd, "id", id_);
        if (Sql.ExecuteOnRow(cmd, ref err))
        {
            this.set(member, newValue);
            return Common.HistoryRecord.UpdateItem(conn, tran, ref err, id_, (uint)(Common.HistoryRecord.HistoryType.Client), member + "<=>" + SqlMacros.SqlValue(newValue), 0);
        }
        return false;
    }

    public override uint GetHistoryType()
    {
        return (uint)(Common.HistoryRecord.HistoryType.Client);
    }

    /// <summary>
    /// Walks back through enroll records from the end of the range. If the record in force on `to`
    /// is an enrollment, the result is true. If it is a discharge dated on or before `from`, the
    /// result is false. Otherwise it retries with `to` set to the day before that discharge.
    /// Example: enrolled day 5, discharged day 20, range day 10 to day 30 gives discharge at day
    /// 30, then day 19 → enrolled → true. No record at `to` gives false.
    /// </summary>
    public bool IsActive(DateTime from, DateTime to)
    {
        EnrollItem enroll = Common.StateDataItem.ItemOnDate(to, this.Profile, typeof(EnrollItem)) as EnrollItem;
        if (enroll == null)
            return false;
        if (enroll.State == 1)
            return true;
        else if (from >= enroll.Date.Date)
            return false;
        else
            return IsActive(from, enroll.Date.Date.AddDays(-1));
    }

    /// <summary>
    /// Inserts only the first name, last name and SSN for a client with no id, stores the new id
    /// and logs a creation history entry. It returns false if the id is already set, if the insert
    /// fails, or if an exception occurs; in that last case the message is put in front of err.
    /// </summary>
    public bool Create(IDbConnection conn, IDbTransaction tran, ref string err)
    {
        if (id_ == 0)
        {
            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values["firstname"] = FirstName;
                values["lastname"] = LastName;
                values["ssn"] = SSN;
                long newId = 0;
                IDbCommand cmd = CMN.DB.InsertCommand(conn, tran, "clients", values, "id", null, null);
                if (CMN.DB.InsertRow(cmd, ref newId, ref err))
                {
                    id_ = (uint)newId;
                    return Common.HistoryRecord.UpdateItem(conn, tran, ref err, id_, (uint)(Common.HistoryRecord.HistoryType.Client),
                        string.Format("firstName<=>{0}<;>lastName<=>{1}", SqlMacros.SqlValue(FirstName), SqlMacros.SqlValue(LastName)), 0);
                }
            }
            catch (Exception e)
            {
                err = "Error: " + e.Message + "\n" + err;
            }
        }
        return false;
    }

    /// <summary>
    /// Every column name must be unique, because the reverse map is filled with Add and would throw
    /// on a repeat. Adding a new persisted field means adding its pair here so that Read, FieldName
    /// and DBCreate/DBUpdate can see it.
    /// </summary>
    private static void InitFieldNames()
    {
        fieldMembers = new Dictionary<string, string>();
        memberFields = new Dictionary<string, string>();
        memberFields.Add("FirstName", "firstName");
        memberFields.Add("LastName", "lastName");
        memberFields.Add("MidName", "midName");
        memberFields.Add("DReferral", "d_referral");
        memberFields.Add("DContact", "d_contact");
        memberFields.Add("DAdmission", "d_admission");
        memberFields.Add("DSOF", "d_sof");
        memberFields.Add("DDischarge", "d_discharge");
        memberFields.Add("DBirth", "d_birth");
        memberFields.Add("RealBirthday", "real_birthday");
        memberFields.Add("Address", "address");
        memberFields.Add("City", "city");
        memberFields.Add("Room", "room");
        memberFields.Add("State", "state");
        memberFields.Add("Phone1", "phone1");
        memberFields.Add("Phone2", "phone2");
        memberFields.Add("PhoneExt1", "phoneext1");
        memberFields.Add("PhoneExt2", "phoneext2");
        memberFields.Add("Zip", "zip");
        memberFields.Add("County", "county");
        memberFields.Add("Sex", "sex");
        memberFields.Add("Marital", "marital");
        memberFields.Add("Race", "race");
        memberFields.Add("culture", "culture");
        memberFields.Add("Language", "language");
        memberFields.Add("Doctor", "doctor");
        memberFields.Add("Nurse", "nurse");
        memberFields.Add("Nurse1", "nurse1");
        memberFields.Add("Pharmacy", "pharmacy");
        memberFields.Add("SSN", "ssn");
        memberFields.Add("Medicaid", "medicaid");
        memberFields.Add("Medicare", "medicare");
        memberFields.Add("MedicaidA", "medicaidA");
        memberFields.Add("MedicaidB", "medicaidB");
        memberFields.Add("MedicaidC", "medicaidC");
        memberFields.Add("MedicaidD", "medicaidD");
        memberFields.Add("PrivateInsurance", "privInsurance");
        memberFields.Add("Indigent", "indigent");
        memberFields.Add("PrivatePay", "privpay");
        memberFields.Add("CaseManager", "casemanager");
        memberFields.Add("Hospital1", "hospital1");
        memberFields.Add("Hospital2", "hospital2");
        memberFields.Add("allergies", "allergies");
        memberFields.Add("AdvanceDirectives", "advDir");
        memberFields.Add("LivingWill", "livWill");
        memberFields.Add("admission", "admission");
        memberFields.Add("r_address", "r_address");
        memberFields.Add("r_city", "r_city");
        memberFields.Add("r_room", "r_room");
        memberFields.Add("r_state", "r_state");
        memberFields.Add("r_zip", "r_zip");
        memberFields.Add("r_county", "r_county");
        memberFields.Add("mapaddress", "mapaddress");
        memberFields.Add("group_1", "group_1");
        memberFields.Add("codes", "codes");
        memberFields.Add("specmark", "specmark");
        memberFields.Add("remoteId", "remoteId");
        foreach (string member in memberFields.Keys)
        {
            fieldMembers.Add(memberFields[member], member);
        }
    }

    public string SearchCodes
    {
        get { return getString("codes"); }
    }

    /// <summary>
    /// Fills the map address once, only when it is empty. Real address and city are trimmed of
    /// surrounding spaces, commas and periods, so joining them with ", " does not double the
    /// punctuation. Values already set are left alone.
    /// </summary>
    public override bool InitMembers(IDbConnection conn, IDbTransaction tran)
    {
        if (MapAddress == "")
        {
            string address = RealAddress.Trim(' ', ',', '.');
            string city = RealCity.Trim(' ', ',', '.');
            string map = address + ", " + city + ", " + RealState + " " + RealZip;
            this.set("mapaddress", map);
        }
        return true;
    }

    public string MaritalName
    {
        get { return KDC.Persistence.Facade.Common.Services.MaritalService.GetName(this); }
    }

    /// <summary>
    /// Looks the stored culture id up in Culture.Items. It returns an empty string when no id is
    /// stored or the id matches no item.
    /// </summary>
    public string CultureName
    {
        get
        {
            string res = "";
            object obj = this.get("culture");
            if (obj != null)
            {
                DataModel.DictItem item = DataModel.DictItem.FindItem(Convert.ToUInt32(obj), Culture.Items);
                if (item != null)
                {
                    res = item.Name;
                }
            }
            return res;
        }
    }

    public string RaceName
    {
        get { return KDC.Persistence.Facade.Common.Services.RaceService.GetName(this); }
    }

    public string RaceShortName
    {
        get { return KDC.Persistence.Facade.Common.Services.RaceService.GetAbbreviation(this); }
    }

    /// <summary>
    /// Age on the given day from the "DBirth" value. The as-cast passes null when that value is not
    /// a DTime.
    /// </summary>
    public int AgeOnDate(DateTime dt)
    {
        return DTime.AgeOn(dt, this.get("DBirth") as DTime);
    }

    /// <summary>
    /// Date-only view of "DBirth". Setting null clears it.
    /// </summary>
    public DateTime? DOB
    {
        get
        {
            DTime d = getDate("DBirth");
            return d == null ? (DateTime?)null : d.Date;
        }
        set { this.set("DBirth", value == null ? null : new DTime(value.Value)); }
    }

    /// <summary>
    /// Same date handling as DOB, for the separate "RealBirthday" value.
    /// </summary>
    public DateTime? RealDOB
    {
        get
        {
            DTime d = getDate("RealBirthday");
            return d == null ? (DateTime?)null : d.Date;
        }
        set { this.set("RealBirthday", value == null ? null : new DTime(value.Value)); }
    }

    /// <summary>
    /// Returns an empty string for names not in memberFields, so callers writing values get an
    /// empty column name for unmapped members.
    /// </summary>
    public static string FieldName(string memberName)
    {
        return memberFields.ContainsKey(memberName) ? memberFields[memberName] : "";
    }

    /// <summary>
    /// Hands the member-to-column map to the base reader, which fills the value store from the data
    /// reader's columns.
    /// </summary>
    public override bool Read(IDataReader r)
    {
        return ReadMembers(r, memberFields);
    }

    public string FirstName
    {
        get { return getString("FirstName"); }
        set { this.set("FirstName", value); }
    }
    public string MidName
    {
        get { return getString("MidName"); }
        set { this.set("MidName", value); }
    }
    public string LastName
    {
        get { return getString("LastName"); }
        set { this.set("LastName", value); }
    }
    /// <summary>
    /// Trimmed on both write and read. Get(string) compares against the trimmed form.
    /// </summary>
    public string Medicaid
    {
        get { return getString("Medicaid").Trim(); }
        set { this.set("Medicaid", value?.Trim()); }
    }
    public string FirstMidName
    {
        get { return string.Format("{0} {1}", FirstName, MidName).Trim(); }
    }

    /// <summary>
    /// Replaced in LoadClients by the remote diagnoses sorted by StartDate. ICDOnDate reads from
    /// it.
    /// </summary>
    public List<KDC.DomainModel.ClientICD> Diagnosis = new List<KDC.DomainModel.ClientICD>();
    /// <summary>
    /// Replaced in LoadClients by the remote lock-in providers sorted by Date. ProviderOnDate reads
    /// from it.
    /// </summary>
    public List<KDC.DomainModel.ClientLockInProvider> Providers = new List<KDC.DomainModel.ClientLockInProvider>();
    /// <summary>
    /// Per-type date-item storage for enroll, hold, schedule and CCP records. Each nested Load
    /// clears its own type here before adding fresh items.
    /// </summary>
    public Common.DataItemMultiStorage Profile = new Common.DataItemMultiStorage();
    /// <summary>
    /// Holds the TB tests added at the end of LoadClients.
    /// </summary>
    public Profile.ItemTypedStorage Storage = new Profile.ItemTypedStorage();

    public Client(uint id)
    {
        id_ = id;
    }
    /// <summary>
    /// SSN is set through set() directly, with the same effect as the SSN property setter.
    /// </summary>
    public Client(string lastName, string firstName, string ssn)
    {
        LastName = lastName;
        FirstName = firstName;
        this.set("SSN", ssn);
    }
    public Client()
    {
    }

    public DTime EnrollDate()
    {
        return EnrollDate(DateTime.Now.Date, false);
    }
    /// <summary>
    /// Date of the enrollment record (state 1) in force on the date, or null. With extended, a
    /// later record may be used when none is in force yet.
    /// </summary>
    public DTime EnrollDate(DateTime date, bool extended)
    {
        Common.StateDataItem enroll = Common.StateDataItem.ItemOnDate(1, date, this.Profile, typeof(EnrollItem), extended);
        return enroll == null ? null : enroll.Date;
    }

    /// <summary>
    /// True only when the hold in force on the date is "Hold On" (state 1).
    /// </summary>
    public bool IsHold(DateTime date)
    {
        return HoldDate(date, false) != null;
    }
    public DTime HoldDate()
    {
        return HoldDate(DateTime.Now.Date, false);
    }
    /// <summary>
    /// Returns the hold record in force on the date whatever its state, without the extended
    /// fallback.
    /// </summary>
    public HoldItem GetHold(DateTime date)
    {
        return (HoldItem)Common.StateDataItem.ItemOnDate(date, this.Profile, typeof(HoldItem), false);
    }
    /// <summary>
    /// A "Hold Off" record (state 0) counts as no hold, so the result is null.
    /// </summary>
    public DTime HoldDate(DateTime date, bool extended)
    {
        HoldItem hold = (HoldItem)Common.StateDataItem.ItemOnDate(date, this.Profile, typeof(HoldItem), extended);
        return hold != null && hold.State == 1 ? hold.Date : null;
    }

    public string ProgramName()
    {
        return ProgramName(DateTime.Now.Date);
    }
    /// <summary>
    /// Short name of the lock-in provider in force on the date, or an empty string.
    /// </summary>
    public string ProgramName(DateTime date)
    {
        KDC.DomainModel.ClientLockInProvider provider = ProviderOnDate(date);
        return LockInProviderFacade.Get(provider?.LockInProviderId)?.ShortName ?? "";
    }

    /// <summary>
    /// Latest provider whose Date is on or before the date, or null. A null Providers list is
    /// treated as empty.
    /// </summary>
    public KDC.DomainModel.ClientLockInProvider ProviderOnDate(DateTime date)
    {
        return (Providers ?? new List<KDC.DomainModel.ClientLockInProvider>())
            .Where(x => x.Date <= date)
            .OrderBy(d => d.Date)
            .LastOrDefault();
    }

    /// <summary>
    /// Unit length used to turn schedule units into time. With no Medicaid provider for the
    /// client's program, it defaults to 15-minute steps. Hourly providers always use hours.
    /// Otherwise the billing facade decides from the Medicaid number, date and provider type.
    /// </summary>
    public Common.StepType.Type DefaultUnit(DateTime date)
    {
        uint program = Program(date);
        Billing.MedicaidProvider provider = Billing.MedicaidProvider.FindByDBId(program);
        if (provider == null)
            return Common.StepType.Type.Min15;
        if (provider.ProviderType == KDC.DomainModel.Billing.MedicaidProviderType.Hourly)
            return Common.StepType.Type.Hour;
        PCSUnitType unitType = KDC.Persistence.Facade.Cloud.Common.ClientBillingInfoFacade.GetUnitType(Medicaid, date, provider.ProviderType);
        return unitType == PCSUnitType.Hour ? Common.StepType.Type.Hour : Common.StepType.Type.Min15;
    }

    public uint Program()
    {
        return Program(DateTime.Now.Date);
    }
    /// <summary>
    /// Database id of the lock-in provider in force on the date. A missing provider or DbId gives
    /// 0.
    /// </summary>
    public uint Program(DateTime date)
    {
        int? dbId = LockInProviderFacade.Get(ProviderOnDate(date)?.LockInProviderId)?.DbId;
        return (uint)dbId.GetValueOrDefault();
    }

    public DTime DischargeDate()
    {
        return DischargeDate(DateTime.Now.Date, false);
    }
    /// <summary>
    /// Returns the discharge date only when the enrollment in force on the date does not come after
    /// that discharge. Example: enrolled day 5, discharged day 20 → day 20. After a re-enrollment
    /// on day 25, asking on day 30 gives null.
    /// </summary>
    public DTime DischargeDate(DateTime date, bool extended)
    {
        Common.StateDataItem enroll = Common.StateDataItem.ItemOnDate(1, date, this.Profile, typeof(EnrollItem), extended);
        Common.StateDataItem discharge = Common.StateDataItem.ItemOnDate(0, date, this.Profile, typeof(EnrollItem), extended);
        return discharge != null && enroll != null && enroll.Date.Date <= discharge.Date.Date ? discharge.Date : null;
    }

    /// <summary>
    /// Pairs of (PointCode, Name) for the diagnosis codes in force on the date.
    /// </summary>
    public List<KeyValuePair<string, string>> ICDCodes(DateTime dt, bool extended)
    {
        return ICD10Codes(dt, extended).Select(s => new KeyValuePair<string, string>(s.PointCode, s.Name)).ToList();
    }

    /// <summary>
    /// Takes the diagnosis set with the latest StartDate on or before the date. If there is none
    /// and extended is set, it takes the earliest one that starts later. Otherwise it returns null.
    /// </summary>
    public KDC.DomainModel.ClientICD ICDOnDate(DateTime date, bool extended)
    {
        KDC.DomainModel.ClientICD icd = Diagnosis.Where(x => x.StartDate <= date).OrderBy(x => x.StartDate).LastOrDefault();
        if (extended && icd == null && Diagnosis.Any(x => x.StartDate > date))
            icd = Diagnosis.Where(x => x.StartDate > date).OrderBy(x => x.StartDate).FirstOrDefault();
        return icd;
    }

    /// <summary>
    /// Parses the ICD string of the diagnosis in force on the date. An empty array is returned when
    /// there is none.
    /// </summary>
    public KDC.DomainModel.Common.ClientICD10[] ICD10Codes(DateTime date, bool extended)
    {
        KDC.DomainModel.ClientICD icd = ICDOnDate(date, extended);
        return icd == null ? new KDC.DomainModel.Common.ClientICD10[0] : KDC.Persistence.Common.ClientICD10Service.FromString(icd.ICD, true);
    }

    /// <summary>
    /// FullName of the first parsed code, or an empty string when parsing yields nothing. A missing
    /// diagnosis passes a null string to the parser.
    /// </summary>
    public string PrimaryICD10(DateTime date, bool extended)
    {
        KDC.DomainModel.ClientICD icd = ICDOnDate(date, extended);
        KDC.DomainModel.Common.ClientICD10[] codes = KDC.Persistence.Common.ClientICD10Service.FromString(icd?.ICD, true);
        return codes == null || codes.Length == 0 ? "" : codes[0].FullName;
    }

    /// <summary>
    /// Clears the results list and fills it from the cache with clients active at any point in the
    /// range (see IsActive). It always returns true.
    /// </summary>
    public static bool LoadActiveClients(DateTime from, DateTime to, IDbConnection conn, List_t results)
    {
        results.Clear();
        foreach (Client c in AllClients())
        {
            if (c.IsActive(from, to))
            {
                results.Add(c);
            }
        }
        return true;
    }

    /// <summary>
    /// Clears the results list and fills it with clients enrolled on that single day. It always
    /// returns true.
    /// </summary>
    public static bool LoadActiveClients(DateTime day, IDbConnection conn, List_t results)
    {
        results.Clear();
        results.AddRange(ActiveClients(day));
        return true;
    }

    public override bool AddUserRec()
    {
        return true;
    }

    /// <summary>
    /// Loads clients, all of them or only the listed ids, and then their related data. Each loaded
    /// client goes into the cache first, because the enroll, hold, schedule, CCP and TB-test
    /// loaders find owners through Client.Get. Remote data is matched by RemoteId. Each step after
    /// the client query runs only if all earlier steps succeeded, and any failure returns null even
    /// though the cache has already been updated.
    /// </summary>
    public static List<Client> LoadClients(IDbConnection conn, List<int> clientIds = null)
    {
        List_t ls = new List_t();
        string query = KDC.Persistence.Facade.LocalCloud.BCS.SelectClientsQuery;
        if (clientIds != null) query += " where id in (" + Str.Join(clientIds, ",") + ")";
        query += " order by lastname,firstname";
        bool ok = LoadList(SqlMacros.QueryCommand(query, conn), ls);
        if (ok)
        {
            foreach (Client c in ls)
                Set(c);
        }

        // The cloud facades key their records by remote client id, so related rows are fetched
        // once for all distinct RemoteIds.
        List<int> remoteIds = ls.Where(x => x.RemoteId.HasValue).Select(x => x.RemoteId.Value).Distinct().ToList();
        if (ok)
        {
            Dictionary<int, List<KDC.DomainModel.ClientICD>> diagnoses = KDC.Persistence.Facade.Cloud.Common.ClientICDFacade.Load(conn, remoteIds)
                .GroupBy(x => x.ClientId)
                .ToDictionary(x => x.Key, x => x.ToList());
            Dictionary<int, List<KDC.DomainModel.ClientLockInProvider>> providers = KDC.Persistence.Facade.Cloud.Common.ClientLockInProviderFacade.Load(conn, remoteIds)
                .GroupBy(x => x.ClientId)
                .ToDictionary(x => x.Key, x => x.ToList());
            foreach (Client c in ls)
            {
                if (c.RemoteId.HasValue && diagnoses.ContainsKey(c.RemoteId.Value))
                    c.Diagnosis = diagnoses[c.RemoteId.Value].OrderBy(x => x.StartDate).ToList();
                if (c.RemoteId.HasValue && providers.ContainsKey(c.RemoteId.Value))
                    c.Providers = providers[c.RemoteId.Value].OrderBy(x => x.Date).ToList();
            }
        }

        // The && chain stops further loading after the first failure.
        ok = ok && EnrollItem.Load(conn, clientIds);
        ok = ok && HoldItem.Load(conn, clientIds);
        ok = ok && Schedule.Load(conn, clientIds);

        if (ok)
        {
            Dictionary<int, List<KDC.DomainModel.ClientMedication>> medications = KDC.Persistence.Facade.Cloud.Common.ClientMedicationFacade.Load(conn, remoteIds)
                .GroupBy(x => x.ClientId)
                .ToDictionary(x => x.Key, x => x.ToList());
            foreach (Client c in ls)
            {
                if (c.RemoteId.HasValue && medications.ContainsKey(c.RemoteId.Value))
                    c.Medications = medications[c.RemoteId.Value].OrderBy(x => x.Date).ToList();
            }
        }

        ok = ok && CCP.Load(conn, clientIds);

        // TB tests are collected as IClientItem and attached to each owner's Storage. Items whose
        // client is not cached are dropped.
        if (ok)
        {
            List<IClientItem> items = new List<IClientItem>();
            ok = TBTest.Load(conn, items, clientIds);
            foreach (IClientItem item in items)
            {
                Client c = Get(item.ClientId);
                if (c != null) c.Storage.AddItem(item);
            }
        }
        return ok ? ls : null;
    }

    protected override string DBTable()
    {
        return "clients";
    }

    /// <summary>
    /// Only runs for unsaved clients (Id 0). Each member in DbValues is renamed to its column
    /// through FieldName before the insert. On success the new id is stored and, when the history
    /// type is non-zero, a history record is written.
    /// </summary>
    public override bool DBCreate(IDbConnection conn, IDbTransaction tran, ref string err)
    {
        bool ok = false;
        if (this.Id == 0)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kv in DbValues)
                values[FieldName(kv.Key)] = kv.Value;
            IDbCommand cmd = CMN.DB.InsertCommand(conn, tran, "clients", values, "id", null, null);
            long newId = 0;
            ok = CMN.DB.InsertRow(cmd, ref newId, ref err);
            if (ok)
            {
                id_ = (uint)newId;
                if (GetHistoryType() != 0)
                    ok = Common.HistoryRecord.UpdateItem(this, conn, tran, ref err);
            }
        }
        return ok;
    }

    /// <summary>
    /// Only runs for saved clients. It writes all DbValues under their column names and logs
    /// history only if the row update succeeded.
    /// </summary>
    public override bool DBUpdate(IDbConnection conn, IDbTransaction tran, ref string err)
    {
        bool ok = false;
        if (this.Id != 0)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kv in DbValues)
                values[FieldName(kv.Key)] = kv.Value;
            IDbCommand cmd = CMN.DB.UpdateCommand(conn, tran, "clients", values, "id", "id");
            cmd = CMN.DB.AddParam(cmd, "id", this.Id);
            ok = Sql.ExecuteOnRow(cmd, ref err);
            ok = ok && Common.HistoryRecord.UpdateItem(this, conn, tran, ref err);
        }
        return ok;
    }

    /// <summary>
    /// Same as LoadClient, but it opens its own connection through CMN.Adapt.Open.
    /// </summary>
    public static Client Load(int clientId)
    {
        List<Client> ls = LoadClients(CMN.Adapt.Open, new List<int>() { clientId });
        return ls == null ? null : ls.FirstOrDefault();
    }

    public static Client LoadClient(IDbConnection conn, int clientId)
    {
        List<Client> ls = LoadClients(conn, new List<int>() { clientId });
        return ls == null ? null : ls.FirstOrDefault();
    }

    /// <summary>
    /// The cache is dropped and rebuilt on the first call or whenever force is set. loaded_ stays
    /// false when loading fails, so the next call tries again.
    /// </summary>
    public static void LoadAll(bool force = false)
    {
        if (!loaded_ | force)
        {
            loaded_ = false;
            clients_ = new Dictionary<uint, Client>();
            List<Client> ls = LoadClients(CMN.Adapt.Open, null);
            loaded_ = ls != null;
        }
    }

    /// <summary>
    /// Criteria for picking clients. An empty culture list or an EnrollInMonth of 0 turns the
    /// matching test off.
    /// </summary>
    public class SearchFilter
    {
        private List<uint> cultures_ = new List<uint>();
        public uint EnrollInMonth = 0;
        public SearchFilter()
        {
        }
        public bool Check(Client c)
        {
            if (cultures_.Count > 0 && !cultures_.Contains(c.getUInt("culture")))
            {
                return false;
            }

            // Matches enrollment months by quarter position: EnrollInMonth 4 (4 % 3 = 1) accepts
            // enrollment in months 1, 4, 7 or 10. Clients with no enroll date pass.
            if (EnrollInMonth != 0)
            {
                DTime enrollDate = c.EnrollDate(DateTime.Now.Date, true);
                if (enrollDate != null && enrollDate.Date.Month % 3 != EnrollInMonth % 3)
                    return false;
            }

            return true;
        }
        public List<uint> Cultures { get { return cultures_; } }
    }

    /// <summary>
    /// A TB test or chest X-ray result for a client, stored in the table named by the static
    /// DBTable set in Client.Init.
    /// </summary>
    public class TBTest : CMN.DBItem<TBTest>, IClientItem, Profile.IDateItem
    {
        /// <summary>
        /// Walks the dates in ascending order. X-rays are appended and other tests are inserted at
        /// the front, so other tests come first, newest first, followed by X-rays, oldest first.
        /// Example: test day 1, X-ray day 2, test day 3 gives [test day 3, test day 1, X-ray day
        /// 2].
        /// </summary>
        public static CMN.DBItem<TBTest>.List_t GetSorted(Profile.ItemTypedStorage storage)
        {
            CMN.DBItem<TBTest>.List_t ret = new CMN.DBItem<TBTest>.List_t();
            if (storage != null)
            {
                Profile.DateItemStorage ds = storage.Get(typeof(TBTest)).DateItems;
                var dates = ds.Items.Keys.ToList();
                dates.Sort();
                foreach (DateTime d in dates)
                {
                    foreach (TBTest t in ds.Items[d])
                    {
                        if (t.IsChestXRay)
                            ret.Add(t);
                        else
                            ret.Insert(0, t);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Summarizes only the newest date, for example a date followed by "X-RAY[+], TB-TEST[-]".
        /// Result 1 shows [+] and any other value [-]. It returns an empty string when there are no
        /// tests.
        /// </summary>
        public static string LastInfo(Profile.ItemTypedStorage storage)
        {
            string res = "";
            if (storage != null)
            {
                Profile.DateItemStorage ds = storage.Get(typeof(TBTest)).DateItems;
                var dates = ds.Items.Keys.ToList();
                if (dates.Count > 0)
                {
                    dates.Sort();
                    dates.Reverse();
                    List<string> parts = new List<string>();
                    foreach (TBTest t in ds.Items[dates[0]])
                    {
                        string part = t.IsChestXRay ? "X-RAY" : "TB-TEST";
                        part += t.Result == 1 ? "[+]" : "[-]";
                        parts.Add(part);
                    }
                    if (parts.Count > 0)
                    {
                        res = DTime.ToMMddyyyy(dates[0], "/") + " " + string.Join(", ", parts.ToArray());
                    }
                }
            }
            return res;
        }
        public TBTest()
        {
        }
        public TBTest(uint client, DateTime date, bool xray, bool positive)
        {
            this.ClientId = client;
            this.Date = date;
            set("xray", xray ? 1 : 0);
            set("result", positive ? 1 : 0);
        }
        public DateTime Date
        {
            get { return getDate("date").Date; }
            set { set("date", new DTime(value)); }
        }
        public uint ClientId
        {
            get { return getUInt("client"); }
            set { set("client", value); }
        }
        public uint Result
        {
            get { return getUInt("result"); }
        }
        public bool IsChestXRay
        {
            get { return getBool("xray"); }
        }

        /// <summary>
        /// Appends the loaded tests to the caller's list. A null clientIds loads every row.
        /// </summary>
        public static bool Load(IDbConnection conn, List<IClientItem> items, List<int> clientIds)
        {
            List_t ls = new List_t();

            string query = "select * from " + DBTable;
            if (clientIds != null) query += " where client in (" + Str.Join(clientIds, ",") + ")";
            bool ok = LoadList(SqlMacros.QueryCommand(query, conn), ls);
            if (ok)
            {
                foreach (TBTest t in ls)
                    items.Add(t);
            }
            return ok;
        }
    }

    /// <summary>
    /// An enrollment state change for a client: value 1 is enrolled and 0 is discharged. It is
    /// stored in client_enroll, with the owner in column "client" and the state in column "value".
    /// </summary>
    public class EnrollItem : Common.StateDataItem
    {
        private static Dictionary<uint, string> titles_ = null;

        public override uint GetHistoryType()
        {
            return (uint)(Common.HistoryRecord.HistoryType.ClientEnroll);
        }
        public override int GetHistoryRefValue()
        {
            return (int)this.Owner;
        }
        protected override string DBTable()
        {
            return "client_enroll";
        }
        /// <summary>
        /// Built on first access and shared by all instances.
        /// </summary>
        public static Dictionary<uint, string> Titles
        {
            get
            {
                if (titles_ == null)
                {
                    titles_ = new Dictionary<uint, string>();
                    titles_.Add(1, "Enrolled");
                    titles_.Add(0, "Discharged");
                }
                return titles_;
            }
        }
        public EnrollItem()
        {
        }
        protected override string f_owner { get { return "client"; } }
        protected override string f_state { get { return "value"; } }

        /// <summary>
        /// Replaces the enroll items of each client that has rows in the result. Clients with no
        /// rows keep what they already had. Owners are looked up through Client.Get, which loads
        /// from the database if the client is not cached.
        /// </summary>
        public static bool Load(IDbConnection conn, List<int> clientIds = null)
        {
            Common.DataItem.List_t ls = new Common.DataItem.List_t();
            string query = "select * from client_enroll";
            if (clientIds != null) query += " where client in (" + Str.Join(clientIds, ",") + ")";
            bool ok = Sql.LoadList<Common.DataItem>(SqlMacros.QueryCommand(query, conn), ls, new Factory());
            if (ok)
            {
                foreach (var owner in ls.GroupBy(x => x.Owner))
                {
                    Client c = Client.Get(owner.Key);
                    c.Profile.ClearItems(typeof(EnrollItem));
                    c.Profile.AddItems(owner.ToList());
                }
            }
            return ok;
        }
        /// <summary>
        /// Builds EnrollItem instances for Sql.LoadList. A row that fails to read becomes null.
        /// </summary>
        public class Factory : Sql.Factory<Common.DataItem>
        {
            public override Common.DataItem Create(System.Data.IDataReader r)
            {
                EnrollItem ret = new EnrollItem();
                return ret.Read(r) ? ret : null;
            }
            public override Common.DataItem Create()
            {
                return new EnrollItem();
            }
        }
    }

    /// <summary>
    /// A hold state change for a client: value 1 is "Hold On" and 0 is "Hold Off". It is stored in
    /// client_hold with the same owner and state columns as EnrollItem.
    /// </summary>
    public class HoldItem : Common.StateDataItem
    {
        private static Dictionary<uint, string> titles_ = null;

        public override uint GetHistoryType()
        {
            return (uint)(Common.HistoryRecord.HistoryType.ClientHold);
        }
        public override int GetHistoryRefValue()
        {
            return (int)this.Owner;
        }
        protected override string DBTable()
        {
            return "client_hold";
        }
        public static Dictionary<uint, string> Titles
        {
            get
            {
                if (titles_ == null)
                {
                    titles_ = new Dictionary<uint, string>();
                    titles_.Add(1, "Hold On");
                    titles_.Add(0, "Hold Off");
                }
                return titles_;
            }
        }
        public HoldItem()
        {
        }

        protected override string f_owner
        { get { return "client"; } }
        protected override string f_state { get { return "value"; } }

        /// <summary>
        /// Same replace-per-owner loading as EnrollItem.Load, for hold records.
        /// </summary>
        public static bool Load(IDbConnection conn, List<int> clientIds = null)
        {
            Common.DataItem.List_t ls = new Common.DataItem.List_t();
            string query = "select * from client_hold";
            if (clientIds != null) query += " where client in (" + Str.Join(clientIds, ",") + ")";
            bool ok = Sql.LoadList<Common.DataItem>(SqlMacros.QueryCommand(query, conn), ls, new Factory());
            if (ok)
            {
                foreach (var owner in ls.GroupBy(x => x.Owner))
                {
                    Client c = Client.Get(owner.Key);
                    c.Profile.ClearItems(typeof(HoldItem));
                    c.Profile.AddItems(owner.ToList());
                }
            }
            return ok;
        }
        public class Factory : Sql.Factory<Common.DataItem>
        {
            public override Common.DataItem Create(System.Data.IDataReader r)
            {
                HoldItem ret = new HoldItem();
                return ret.Read(r) ? ret : null;
            }
            /// <summary>
            /// New blank items are stamped with the current remote user's name in UserUpdate.
            /// </summary>
            public override Common.DataItem Create()
            {
                return new HoldItem() { UserUpdate = KDC.Persistence.Facade.Common.CommonUserService.Current.RemoteUser.Name };
            }
        }
    }

    /// <summary>
    /// A client care plan stored in client_ccp, with its form answers kept as DataRecords keyed by
    /// code and loaded lazily.
    /// </summary>
    public class CCP : Common.DataItem
    {
        private DateTime newFormDate = new DateTime(2017, 2, 1);
        /// <summary>
        /// Form version by the plan's date: before the newFormDate cutoff it is 1, from then on 2.
        /// An undated plan is judged by today.
        /// </summary>
        public int Version
        {
            get
            {
                DateTime dt = this.Date?.Date ?? DateTime.Today;
                return dt < newFormDate ? 1 : 2;
            }
        }

        public override uint GetHistoryType()
        {
            return (uint)(Common.HistoryRecord.HistoryType.ClientCCP);
        }
        public override int GetHistoryRefValue()
        {
            return (int)this.Owner;
        }
        /// <summary>
        /// Maps care-plan form field codes to values. Most client-derived fields use the schedule
        /// in force on the plan's start date (extended) and the owner found through Client.Get.
        /// Codes starting with "cmnt_s" always give an empty string. Unlisted codes come from the
        /// stored records, or null when no record exists.
        /// </summary>
        public object getValue(string member)
        {
            object val = null;
            switch (member)
            {
                case "pcp":
                    val = this.get("pcp");
                    break;
                case "smi":
                    val = this.get("smi");
                    break;
                case "symp":
                    val = this.get("symp");
                    break;
                case "l1":
                    val = Client.Get(this.Owner).FullName;
                    break;
                case "l2":
                    val = Client.Get(this.Owner).Medicaid;
                    break;
                case "l5":
                    Schedule s1 = Schedule.ItemOnDate(this.Date.Date, Client.Get(this.Owner).Profile, true);
                    val = s1 == null ? "" : s1.TimesPerDay(Client.Get(this.Owner));
                    break;
                case "l6":
                    Schedule s2 = Schedule.ItemOnDate(this.Date.Date, Client.Get(this.Owner).Profile, true);
                    val = s2 == null ? "" : s2.DaysPerWeek;
                    break;
                case "l7":
                    Schedule s3 = Schedule.ItemOnDate(this.Date.Date, Client.Get(this.Owner).Profile, true);
                    val = s3 == null ? "" : s3.DurationsPerDay(Client.Get(this.Owner));
                    break;
                // Weekly time is units × the client's default unit length. Example: 20 units at a
                // 15-minute unit is a 5-hour span, shown through DTime.ToTime followed by "hr
                // (20U)".
                case "l8":
                    Schedule s = Schedule.ItemOnDate(this.Date.Date, Client.Get(this.Owner).Profile, true);
                    uint units = s == null ? 0 : s.UnitsPerWeek;
                    TimeSpan unit = Common.StepType.Steps[Client.Get(this.Owner).DefaultUnit(this.Date.Date)].Time;
                    TimeSpan hours = new TimeSpan(unit.Ticks * units);
                    val = units == 0 ? "" : (DTime.ToTime(hours) + "hr (" + units.ToString() + "U)");
                    break;
                case "l9_1":
                    val = DTime.ToMMddyyyy(this.Date, "/");
                    break;
                case "l9_2":
                    val = DTime.ToMMddyyyy(this.DateTo, "/");
                    break;
                case "l10":
                    val = DTime.ToMMddyyyy(Client.Get(this.Owner).EnrollDate(this.Date.Date, true), "/");
                    break;
                case "l11":
                    break;
                // One "code - name" string per diagnosis code in force on the plan date, without
                // the extended fallback.
                case "lst12":
                    List<string> lst = new List<string>();
                    var codes = Client.Get(this.Owner).ICDCodes(this.Date.Date, false);
                    foreach (var p in codes)
                        lst.Add(string.Format("{0} - {1}", p.Key, p.Value));
                    val = lst.ToArray();
                    break;
                case "l13":
                    val = "see Medication Profile";
                    break;
                case "l14":
                    break;
                default:
                    if (member.StartsWith("cmnt_s"))
                    {
                        return "";
                    }
                    else
                    {
                        DataRecord rec = Record(member);
                        val = rec == null ? null : rec.AsObject;
                    }
                    break;
            }
            return val;
        }

        /// <summary>
        /// Without ids, the plan's "id" value is not copied and every record's Id and Owner are
        /// reset to 0, so saving the copy creates new rows.
        /// </summary>
        public CCP Copy(bool withID)
        {
            CCP p = new CCP();
            p.CopyFrom(this, withID ? null : "id");
            if (!withID)
            {
                foreach (DataRecord r in p.Records.Values)
                {
                    r.Id = 0;
                    r.Owner = 0;
                }
            }
            return p;
        }
        #region Static

        public CCP()
        {
        }
        /// <summary>
        /// Only the owner is set; the plan's date and records stay empty.
        /// </summary>
        public CCP(Client c)
            : base()
        {
            this.Owner = c.Id;
        }

        #region Records

        /// <summary>
        /// Null until InitRecords first runs.
        /// </summary>
        private DataRecord.CodeDict_t records_ = null;

        /// <summary>
        /// records_ must already exist, so callers go through InitRecords, which creates it before
        /// the first load.
        /// </summary>
        public bool LoadRecords(IDbConnection conn, IDbTransaction tran)
        {
            records_.Clear();
            return CCPRecordManager.Manager.Load(this.Id, conn, records_);
        }

        #endregion Records

        /// <summary>
        /// Replaces this one client's care plans with the rows found for its id.
        /// </summary>
        public static bool Load(Client cl, IDbConnection conn)
        {
            cl.Profile.ClearItems(typeof(CCP));
            Common.DataItem.List_t ls = new Common.DataItem.List_t();
            bool ok = Sql.LoadList<Common.DataItem>(CMN.DB.Select("select * from client_ccp where client = " + cl.Id.ToString(), conn), ls, new Factory());
            if (ok)
            {
                foreach (CCP plan in ls)
                {
                    cl.Profile.AddItem(plan);
                }
            }
            return ok;
        }

        /// <summary>
        /// Replaces the plans of each client that has rows in the result. An empty result changes
        /// nothing.
        /// </summary>
        public static bool Load(IDbConnection conn, List<int> clientIds = null)
        {
            Common.DataItem.List_t ls = new Common.DataItem.List_t();
            string query = "select * from client_ccp";
            if (clientIds != null) query += " where client in (" + Str.Join(clientIds, ",") + ")";
            bool ok = Sql.LoadList<Common.DataItem>(SqlMacros.QueryCommand(query, conn), ls, new Factory());
            if (ok && ls.Any())
            {
                foreach (var owner in ls.GroupBy(x => x.Owner))
                {
                    Client c = Client.Get(owner.Key);
                    c.Profile.ClearItems(typeof(CCP));
                    c.Profile.AddItems(owner.ToList());
                }
            }
            return ok;
        }

        /// <summary>
        /// Picks the plan with the latest start on or before the date; on equal dates the later one
        /// in the list wins because of &lt;=. With extended, when none qualifies and the first
        /// stored plan starts after the date, that first plan is returned.
        /// </summary>
        public static CCP ItemOnDate(DateTime date, Common.DataItemMultiStorage storage, bool extended)
        {
            CCP res = null;
            List<Common.DataItem> ls = storage.GetItems(typeof(CCP));
            foreach (CCP ccp in ls)
            {
                if (ccp.Date.Date > date) { continue; }
                else if (res == null || res.Date.Date <= ccp.Date.Date)
                {
                    res = ccp;
                }
            }
            if (extended && res == null && ls.Count > 0 && ls[0].Date.Date > date)
            {
                res = ls[0] as CCP;
            }
            return res;
        }

        /// <summary>
        /// On first access it creates the record dictionary and loads this plan's records on a
        /// fresh DBUtils connection. Every record accessor calls it first.
        /// </summary>
        private void InitRecords()
        {
            if (records_ == null)
            {
                records_ = new DataRecord.CodeDict_t();
                this.LoadRecords(DBUtils.OpenConnection, null);
            }
        }
        public void AddRecord(DataRecord rec)
        {
            InitRecords();
            if (rec != null)
            {
                records_[rec.Code] = rec;
            }
        }
        /// <summary>
        /// Creates an empty record for an unknown code before assigning the value.
        /// </summary>
        public void SetRecord(string code, object value)
        {
            InitRecords();
            if (!records_.ContainsKey(code))
            {
                records_[code] = new DataRecord("", code);  // options not needed here
            }
            records_[code].AsObject = value;
        }
        public DataRecord Record(string code)
        {
            InitRecords();
            return records_.ContainsKey(code) ? records_[code] : null;
        }
        /// <summary>
        /// The record's string value, or an empty string when the code is absent.
        /// </summary>
        public string RecordValue(string code)
        {
            DataRecord rec = Record(code);
            return rec == null ? "" : rec.Value;
        }
        public DataRecord.CodeDict_t Records
        {
            get
            {
                InitRecords();
                return records_;
            }
        }
        public class Factory : Sql.Factory<Common.DataItem>
        {
            public override Common.DataItem Create(System.Data.IDataReader r)
            {
                CCP ret = new CCP();
                return ret.Read(r) ? ret : null;
            }
            public override Common.DataItem Create()
            {
                return new CCP();
            }
        }

        /// <summary>
        /// Copies the column values, with the optional excluded name, and then a copy of every
        /// record. Records are added over any already loaded for this plan.
        /// </summary>
        public void CopyFrom(CCP plan, string exclude = null)
        {
            Sql.copy(plan.DbValues, this.DbValues, exclude);
            foreach (DataRecord r in plan.Records.Values)
            {
                this.AddRecord(r.Copy());
            }
        }
        protected override string DBTable()
        {
            return "client_ccp";
        }

        protected override string f_owner { get { return "client"; } }

        #endregion Static
    }

    /// <summary>
    /// A client's weekly service plan, stored in client_schedule. It runs from Date to DateTo (set
    /// by AdjustSchedule) and holds the Lines that describe which weekdays and how many units.
    /// </summary>
    public class Schedule : Common.DataItem
    {
        /// <summary>
        /// Serializes as &lt;tag id='…'&gt; with a &lt;root&gt; element holding the base64 packed
        /// column values, followed by one "record" element per line.
        /// </summary>
        public override string ToXML(string tag, string fields = null)
        {
            string xml = "<" + tag + " id='" + Id.ToString() + "'>"
                    + "<root>" + System.Convert.ToBase64String(CMN.Utils.PackRecord(DbValues)) + "</root>";
            foreach (Schedule.Line line in Lines)
            {
                xml += "\n" + line.ToXML("record");
            }
            xml += "</" + tag + ">";

            return xml;
        }

        /// <summary>
        /// Reads elements until the closing tag of the element it started on. A "root" element
        /// restores the column values and each "record" element becomes a Line. Reading stops once
        /// a line or the root fails, and exceptions set err and return false.
        /// </summary>
        public override bool FromXML(XmlTextReader reader, ref string err)
        {
            try
            {
                id_ = System.Convert.ToUInt32(reader.GetAttribute("id"));
                string tag = reader.Name;
                bool ok = true;
                while (reader.Read() & ok)
                {
                    if (reader.Name == tag && reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                    else if (reader.Name == "record")
                    {
                        Schedule.Line line = new Schedule.Line();
                        ok = line.FromXML(reader, ref err);
                        if (ok) Lines.Add(line);
                    }
                    else if (reader.Name == "root")
                    {
                        ok = CMN.Utils.UnpackRecord(DbValues, System.Convert.FromBase64String(reader.ReadString()));
                    }
                }
                return ok;
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            return false;
        }

        /// <summary>
        /// The first of the seven days starting at Date on which any line has units, or null when
        /// no day in that week has any.
        /// </summary>
        public DTime FirstDay
        {
            get
            {
                DTime d = null;
                for (int j = 0; j < 7; j++)
                {
                    DateTime dt = this.Date.Date.AddDays(j);
                    if (TotalUnits(dt) != 0)
                    {
                        d = new DTime(dt);
                        break;
                    }
                }
                return d;
            }
        }

        public override uint GetHistoryType()
        {
            return (uint)(Common.HistoryRecord.HistoryType.ClientSchedule);
        }
        public override int GetHistoryRefValue()
        {
            return (int)this.Owner;
        }

        /// <summary>
        /// For each weekday with active lines, lists the lines' time intervals joined by " + ".
        /// Days are joined with " ; ". Lines with zero length are skipped.
        /// </summary>
        public string TimesPerDay(Client c)
        {
            Dictionary<int, List<string>> dict = new Dictionary<int, List<string>>();
            foreach (Schedule.Line line in lines_)
            {
                if (line.TotalLength != 0)
                {
                    for (int j = 0; j < 7; j++)
                    {
                        if (line.WeekPlan(j) == 'H')
                        {
                            if (!dict.ContainsKey(j))
                                dict[j] = new List<string>();
                            string interval = line.Interval;
                            if (interval.Length > 0)
                            {
                                dict[j].Add(interval);
                            }
                        }
                    }
                }
            }
            List<string> ls = new List<string>();
            foreach (int d in dict.Keys)
            {
                ls.Add(DTime.WeekDayNames3[d] + " - " + string.Join(" + ", dict[d].ToArray()));
            }
            return string.Join(" ; ", ls.ToArray());
        }

        /// <summary>
        /// Like TimesPerDay, but each entry is the line's duration and unit count, for example
        /// "02:00hr (8U)" shape from DTime.ToTime plus units.
        /// </summary>
        public string DurationsPerDay(Client c)
        {
            Dictionary<int, List<string>> dict = new Dictionary<int, List<string>>();
            foreach (Schedule.Line line in lines_)
            {
                if (line.TotalLength != 0)
                {
                    for (int j = 0; j < 7; j++)
                    {
                        if (line.WeekPlan(j) == 'H')
                        {
                            string hours = DTime.ToTime(new TimeSpan((long)line.TotalLength * Common.StepType.Steps[c.DefaultUnit(this.Date.Date)].Time.Ticks)) + "hr";
                            string units = line.TotalLength.ToString() + "U";
                            if (!dict.ContainsKey(j))
                            {
                                dict[j] = new List<string>();
                            }
                            dict[j].Add(hours + " (" + units + ")");
                        }
                    }
                }
            }
            List<string> ls = new List<string>();
            foreach (int d in dict.Keys)
            {
                ls.Add(DTime.WeekDayNames3[d] + " - " + string.Join(" + ", dict[d].ToArray()));
            }
            return string.Join(" ; ", ls.ToArray());
        }

        /// <summary>
        /// One entry per non-empty line: its active weekdays in parentheses, " X ", and the per-day
        /// duration. Entries are joined by " | ".
        /// </summary>
        public string DurationsPerWeek(Client c)
        {
            List<string> lines = new List<string>();
            foreach (Schedule.Line scheduleLine in lines_)
            {
                if (scheduleLine.TotalLength != 0)
                {
                    List<string> dets = new List<string>();
                    for (int j = 0; j < 7; j++)
                    {
                        if (scheduleLine.WeekPlan(j) == 'H')
                        {
                            dets.Add(DTime.WeekDayNames3[j]);
                        }
                    }
                    if (dets.Count > 0)
                    {
                        lines.Add("(" + string.Join(", ", dets.ToArray()) + ") X " + DTime.ToTime(new TimeSpan((long)scheduleLine.TotalLength * Common.StepType.Steps[c.DefaultUnit(this.Date.Date)].Time.Ticks)));
                    }
                }
            }
            return string.Join(" | ", lines.ToArray());
        }

        /// <summary>
        /// Total weekly time: for each line and each active day, units × the client's default unit
        /// length.
        /// </summary>
        public string HoursPerWeek(Client c)
        {
            TimeSpan total = TimeSpan.Zero;
            foreach (Schedule.Line scheduleLine in lines_)
            {
                if (scheduleLine.TotalLength != 0)
                {
                    for (int j = 0; j < 7; j++)
                    {
                        if (scheduleLine.WeekPlan(j) == 'H')
                        {
                            total += new TimeSpan((long)scheduleLine.TotalLength * Common.StepType.Steps[c.DefaultUnit(this.Date.Date)].Time.Ticks);
                        }
                    }
                }
            }
            return DTime.ToTime(total);
        }

        /// <summary>
        /// Counts distinct active weekdays across all lines. Example: one line on days 1 and 3 and
        /// another on days 3 and 5 gives "3 day(s) per week (…)". The day index j is cast to
        /// DayOfWeek, so 0 is Sunday.
        /// </summary>
        public string DaysPerWeek
        {
            get
            {
                List<DayOfWeek> days = new List<DayOfWeek>();
                List<string> dayNames = new List<string>();
                foreach (Schedule.Line scheduleLine in lines_)
                {
                    if (scheduleLine.TotalLength != 0)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            if (scheduleLine.WeekPlan(j) == 'H' && !days.Contains((DayOfWeek)j))
                            {
                                days.Add((DayOfWeek)j);
                                dayNames.Add(DTime.WeekDayNames3[j]);
                            }
                        }
                    }
                }
                return days.Count.ToString() + " day(s) per week (" + string.Join(",", dayNames.ToArray()) + ")";
            }
        }

        /// <summary>
        /// Sum of each line's units for every weekday it marks with 'H'. Example: a line of 8 units
        /// on three days adds 24.
        /// </summary>
        public uint UnitsPerWeek
        {
            get
            {
                uint units = 0;
                foreach (Schedule.Line line in lines_)
                {
                    if (line.TotalLength != 0)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            if (line.WeekPlan(j) == 'H')
                            {
                                units += line.TotalLength;
                            }
                        }
                    }
                }
                return units;
            }
        }

        /// <summary>
        /// Units on one calendar date: the sum over lines active on that date's weekday.
        /// </summary>
        public uint TotalUnits(DateTime date)
        {
            uint units = 0;
            foreach (Schedule.Line line in lines_)
            {
                if (line.TotalLength != 0)
                {
                    units += line.TotalUnits(date);
                }
            }
            return units;
        }

        /// <summary>
        /// Copies the column values and line copies; the copied lines still point at this schedule
        /// until Lines is read on the copy.
        /// </summary>
        public Schedule Copy()
        {
            Schedule sc = new Schedule();
            Sql.copy(DbValues, sc.DbValues, null);
            foreach (Schedule.Line line in Lines)
            {
                sc.Lines.Add(line.Copy());
            }
            return sc;
        }

        protected override string DBTable()
        {
            return "client_schedule";
        }

        protected override string f_owner { get { return "client"; } }

        private Schedule.Line.List_t lines_ = new Schedule.Line.List_t();

        public Schedule()
        {
        }

        /// <summary>
        /// Loads schedules with their lines attached but does not touch any client's Profile. It
        /// returns null if either query fails.
        /// </summary>
        public static List<Schedule> LoadSchedules(IDbConnection conn, List<int> clientIds = null)
        {
            Common.DataItem.List_t ls = new Common.DataItem.List_t();
            string query = "select * from client_schedule";
            if (clientIds != null) query += " where client in (" + string.Join(",", clientIds.Select(c => c.ToString())) + ")";
            bool ok = Sql.LoadList<Common.DataItem>(SqlMacros.QueryCommand(query, conn), ls, new Factory());
            if (ok)
            {
                Dictionary<uint, Schedule.Line.List_t> dict = new Dictionary<uint, Line.List_t>();
                ok = Schedule.Line.Load(conn, dict, ls.Select(t => t.Id).ToList());
                List<Schedule> result = new List<Schedule>();

                foreach (Common.DataItem t in ls)
                {
                    Schedule sched = (Schedule)t;
                    result.Add(sched);
                    if (dict.ContainsKey(t.Id))
                    {
                        dict[t.Id].ForEach(l => l.Schedule = sched);
                        sched.Lines.AddRange(dict[t.Id]);
                    }
                }
                return ok ? result : null;
            }
            return null;
        }

        /// <summary>
        /// Loads schedules and lines, replaces each owner's schedules in its Profile, and then
        /// chains their end dates with AdjustSchedule. A failed line load still attaches the
        /// schedules and makes the result false.
        /// </summary>
        public static bool Load(IDbConnection conn, List<int> clientIds = null)
        {
            Common.DataItem.List_t ls = new Common.DataItem.List_t();
            string query = "select * from client_schedule";
            if (clientIds != null) query += " where client in (" + string.Join(",", clientIds.Select(c => c.ToString())) + ")";
            bool ok = Sql.LoadList<Common.DataItem>(SqlMacros.QueryCommand(query, conn), ls, new Factory());
            if (ok && ls.Any())
            {
                Dictionary<uint, Schedule.Line.List_t> dict = new Dictionary<uint, Line.List_t>();
                ok = Schedule.Line.Load(conn, dict, ls.Select(t => t.Id).ToList());

                foreach (var owner in ls.GroupBy(x => x.Owner))
                {
                    Client c = Client.Get(owner.Key);
                    c.Profile.ClearItems(typeof(Schedule));
                    foreach (Common.DataItem t in owner.ToList())
                    {
                        Schedule sched = (Schedule)t;
                        if (dict.ContainsKey(t.Id))
                        {
                            foreach (Schedule.Line l in dict[t.Id])
                                l.Schedule = sched;
                            sched.Lines.AddRange(dict[t.Id]);
                        }
                        c.Profile.AddItem(t);
                    }
                    c.AdjustSchedule();
                }
            }
            return ok;
        }

        /// <summary>
        /// Schedules whose active span overlaps the range, according to ActiveOnDate.
        /// </summary>
        public static Common.DataItem.List_t ItemsOnDate(DateTime from, DateTime to, Common.DataItemMultiStorage storage)
        {
            Common.DataItem.List_t ls = new Common.DataItem.List_t();
            List<Common.DataItem> items = storage.GetItems(typeof(Schedule));
            if (items != null)
            {
                foreach (Schedule s in items)
                {
                    if (s.ActiveOnDate(from, to))
                    {
                        ls.Add(s);
                    }
                }
            }
            return ls;
        }

        public static Schedule ItemOnDate(DateTime date, Common.DataItemMultiStorage storage)
        {
            return ItemOnDate(date, storage, false);
        }
        /// <summary>
        /// Among schedules active on the date, takes the one with the latest start. With extended
        /// and none active, it falls back to the first stored schedule.
        /// </summary>
        public static Schedule ItemOnDate(DateTime date, Common.DataItemMultiStorage storage, bool extended)
        {
            Schedule res = null;
            List<Common.DataItem> items = storage.ActiveOnDate(date, typeof(Schedule));
            if (items != null)
            {
                foreach (Schedule schedule in items)
                {
                    if (res == null || res.Date.Date <= schedule.Date.Date)
                    {
                        res = schedule;
                    }
                }
            }
            if (extended && res == null)
            {
                items = storage.GetItems(typeof(Schedule));
                if (items != null && items.Count > 0)
                    res = items[0] as Schedule;
            }
            return res;
        }

        /// <summary>
        /// Re-links every line to this schedule on each read, so Line.Interval can reach the owner
        /// after lines are added or copied.
        /// </summary>
        public Schedule.Line.List_t Lines
        {
            get
            {
                foreach (Schedule.Line l in lines_)
                    l.Schedule = this;
                return lines_;
            }
        }

        /// <summary>
        /// One row of a weekly plan: units per active day (totallen), a 7-character week plan with
        /// 'H' on active days, a start time, a code and a month limit.
        /// </summary>
        public class Line : Sql.IdObject<Line>
        {
            static CMN.DBItem<DataModel.DictItem>.Dict_t mltInfo_;
            /// <summary>
            /// Labels for month limits are built once. MonthLimit looks them up by enum value.
            /// </summary>
            static void init_mlt()
            {
                if (mltInfo_ == null)
                {
                    mltInfo_ = new CMN.DBItem<DataModel.DictItem>.Dict_t();
                    mltInfo_.Add((uint)MonthLimitType.All, DataModel.DictItem.Special((uint)MonthLimitType.All, ""));
                    mltInfo_.Add((uint)MonthLimitType.One, DataModel.DictItem.Special((uint)MonthLimitType.One, "One"));
                    mltInfo_.Add((uint)MonthLimitType.OneFirst, DataModel.DictItem.Special((uint)MonthLimitType.OneFirst, "First"));
                    mltInfo_.Add((uint)MonthLimitType.OneLast, DataModel.DictItem.Special((uint)MonthLimitType.OneLast, "Last"));
                    mltInfo_.Add((uint)MonthLimitType.Two, DataModel.DictItem.Special((uint)MonthLimitType.Two, "Two"));
                    mltInfo_.Add((uint)MonthLimitType.Two13, DataModel.DictItem.Special((uint)MonthLimitType.Two13, "First, Third"));
                    mltInfo_.Add((uint)MonthLimitType.Two24, DataModel.DictItem.Special((uint)MonthLimitType.Two24, "Second, Fourth"));
                }
            }
            public static DataModel.DictItem MonthLimit(MonthLimitType type)
            {
                init_mlt();
                return mltInfo_[(uint)type];
            }

            // members
            public enum MonthLimitType
            {
                All = 0,
                One = 1,
                OneFirst = 2,
                OneLast = 3,
                Two = 4,
                Two13 = 5,
                Two24 = 6,
            }
            public MonthLimitType MLT
            {
                get
                {
                    return (MonthLimitType)getUInt("monthlimit", 0);
                }
            }
            public override uint GetHistoryType() { return (uint)(Common.HistoryRecord.HistoryType.ClientScheduleLine); }

            /// <summary>
            /// Owner 0 is treated as nothing to delete and succeeds. Otherwise every line of that
            /// schedule is removed.
            /// </summary>
            public static bool DeleteLines(uint owner, IDbConnection conn, IDbTransaction tran, ref string err)
            {
                if (owner == 0)
                    return true;
                string query = "delete from client_schedule_lines where owner = " + owner.ToString();
                return Sql.DeleteRows(SqlMacros.QueryCommand(query, conn, tran), ref err) >= 0;
            }

            /// <summary>
            /// totallen when the date's weekday is marked 'H', otherwise 0. Index 0 is Sunday, from
            /// DayOfWeek.
            /// </summary>
            public uint TotalUnits(DateTime date)
            {
                int day = (int)date.DayOfWeek;
                if (WeekPlan(day) == 'H')
                {
                    return TotalLength;
                }
                return 0;
            }

            protected override string DBTable()
            {
                return "client_schedule_lines";
            }

            /// <summary>
            /// The copy shares the same parent schedule reference.
            /// </summary>
            public Schedule.Line Copy()
            {
                Schedule.Line ln = new Schedule.Line();
                Sql.copy(DbValues, ln.DbValues, null);
                ln.schedule_ = schedule_;
                return ln;
            }

            /// <summary>
            /// Fixed-width text: code and colon padded to 5 characters, days and month label padded
            /// to 35, nine spaces, then the duration for the client's default unit on the date.
            /// Example: code "A" becomes "A:" plus three spaces.
            /// </summary>
            public string ShortText(Client c, DateTime date)
            {
                string res = Code + ":";
                if (res.Length < 5)
                {
                    res = res + new string(' ', 5 - res.Length);
                }

                List<string> days = new List<string>();
                for (int j = 0; j < 7; j++)
                {
                    if (WeekPlan(j) == 'H')
                    {
                        days.Add(DTime.WeekDayNames3[j]);
                    }
                }
                string wd = string.Join(",", days.ToArray());

                string monthLabel = MonthLimit(MLT).Name;
                if (monthLabel.Length > 0)
                {
                    wd += " (" + monthLabel + ")";
                }
                if (wd.Length < 35)
                {
                    wd += new string(' ', 35 - wd.Length);
                }
                res += wd;

                res += "         ";

                res += DTime.ToTime(new TimeSpan((long)TotalLength * Common.StepType.Steps[c.DefaultUnit(date)].Time.Ticks));
                return res;
            }
            public string WeekDays
            {
                get
                {
                    List<string> days = new List<string>();
                    for (int j = 0; j < 7; j++)
                    {
                        if (WeekPlan(j) == 'H')
                        {
                            days.Add(DTime.WeekDayNames3[j]);
                        }
                    }
                    return string.Join(",", days.ToArray());
                }
            }

            /// <summary>
            /// Same layout as ShortText, but it shows units ("8U") instead of a duration and adds
            /// the time interval when one can be built.
            /// </summary>
            public string Text
            {
                get
                {
                    string res = (Code + ":").Trim();
                    if (res.Length < 5) res += new string(' ', 5 - res.Length);
                    List<string> days = new List<string>();
                    for (int j = 0; j < 7; j++)
                    {
                        if (WeekPlan(j) == 'H')
                        {
                            days.Add(DTime.WeekDayNames3[j]);
                        }
                    }
                    string wd = string.Join(",", days.ToArray());

                    string monthLabel = MonthLimit(MLT).Name;
                    if (monthLabel.Length > 0)
                    {
                        wd += " (" + monthLabel + ")";
                    }
                    if (wd.Length < 35) wd += new string(' ', 35 - wd.Length);
                    res += wd;

                    res += "         " + TotalLength.ToString() + "U";

                    string interval = Interval;
                    if (interval.Length > 0)
                    {
                        res += "         " + interval;
                    }

                    return res;
                }
            }

            /// <summary>
            /// Start time alone unless the line knows its schedule and that schedule's owner is
            /// cached. In that case the end time is start + totallen × unit length, for example a
            /// start plus 8 units of 15 minutes ends two hours later.
            /// </summary>
            public string Interval
            {
                get
                {
                    string res = DTime.ToPM_AM_Time(Start);
                    if (schedule_ != null)
                    {
                        Client c = Client.Get(schedule_.Owner);
                        if (c != null)
                        {
                            TimeSpan t = new TimeSpan(Common.StepType.Steps[c.DefaultUnit(schedule_.Date.Date)].Time.Ticks * TotalLength);
                            res += " - " + DTime.ToPM_AM_Time(Start + t);
                        }
                    }
                    return res;
                }
            }

            public uint TotalLength
            {
                get { return getUInt("totallen", 0); }
            }
            public string Code
            {
                get { return getString("code"); }
            }

            /// <summary>
            /// A stored plan shorter than 7 characters is treated as all blanks, so no day is
            /// active. Longer plans use their first seven characters.
            /// </summary>
            public char WeekPlan(int day)
            {
                string plan = getString("weekplan");
                if (plan.Length < 7) plan = new string(' ', 7);
                return plan[day];
            }

            /// <summary>
            /// Counts every non-space character in the plan, not only 'H'.
            /// </summary>
            public int DaysCount
            {
                get
                {
                    string plan = getString("weekplan");
                    plan = plan.Replace(" ", "");
                    return plan.Length;
                }
            }

            public Client.Schedule Schedule
            {
                get { return schedule_; }
                set { schedule_ = value; }
            }

            #region Data

            private Client.Schedule schedule_ = null;

            #endregion Data

            /// <summary>
            /// The employee value is always written as 0 here.
            /// </summary>
            public Line(string weekplan, uint totallen, string code, DateTime d, Client.Schedule schedule, MonthLimitType mlt)
                : base()
            {
                schedule_ = schedule;
                set("totallen", totallen);
                set("monthlimit", (uint)mlt);
                set("start", new DTime(d));
                set("weekplan", weekplan);
                set("employee", 0);
                set("code", code);
            }

            /// <summary>
            /// Only the time-of-day part of "start" is used. A missing value gives midnight.
            /// </summary>
            public TimeSpan Start
            {
                get
                {
                    DTime start = getDate("start");
                    return start == null ? TimeSpan.Zero : start.Value.TimeOfDay;
                }
            }

            public Line()
                : base()
            {
            }

            /// <summary>
            /// Clears the target dictionary and groups lines by their owner schedule id, keeping
            /// the query's per-owner "sort" order.
            /// </summary>
            public static bool Load(IDbConnection conn, Dictionary<uint, Schedule.Line.List_t> lines, List<uint> scheduleIds = null)
            {
                lines.Clear();
                Schedule.Line.List_t ls = new Schedule.Line.List_t();
                string query = "select * from client_schedule_lines";
                if (scheduleIds != null) query += " where owner in (" + string.Join(",", scheduleIds.Select(x => x.ToString())) + ")";
                query += " order by owner, sort";
                bool ok = Schedule.Line.LoadList(SqlMacros.QueryCommand(query, conn), ls);
                if (ok)
                {
                    foreach (Schedule.Line line in ls)
                    {
                        uint schedId = line.getUInt("owner");
                        if (!lines.ContainsKey(schedId)) lines[schedId] = new Line.List_t();
                        lines[schedId].Add(line);
                    }
                }
                return ok;
            }

        }

        /// <summary>
        /// Builds Schedule instances for Sql.LoadList. A row that fails to read becomes null.
        /// </summary>
        public class Factory : Sql.Factory<Common.DataItem>
        {
            public override Common.DataItem Create(System.Data.IDataReader r)
            {
                Schedule ret = new Schedule();
                return ret.Read(r) ? ret : null;
            }
            public override Common.DataItem Create()
            {
                return new Schedule();
            }
        }
    }

    /// <summary>
    /// Anything that belongs to a client by id. LoadClients uses it to route TB tests into each
    /// client's Storage.
    /// </summary>
    public interface IClientItem
    {
        uint ClientId { get; }
    }
}
