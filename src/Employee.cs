using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

/// <summary>
/// An employee of the agency (table personal.employees), with the enrollment in this program's
/// department kept in Profile. The employees load once at the start into a cache.
/// </summary>
public class Employee : Sql.IdObject<Employee>
{
    /// <summary>
    /// The agency's department this program serves in personal.dep_enroll and dep_application.
    /// </summary>
    public const int Department = 3;

    private static Dictionary<uint, Employee> employees_ = new Dictionary<uint, Employee>();

    public Common.DataItemMultiStorage Profile = new Common.DataItemMultiStorage();
    public ExpiredValueList ExpiredValues = new ExpiredValueList();

    protected override string DBTable()
    {
        return "personal.employees";
    }

    public static bool LoadAll(IDbConnection conn)
    {
        List_t ls = new List_t();
        bool ok = LoadList(SqlMacros.QueryCommand("select * from personal.employees", conn), ls);
        if (ok)
        {
            employees_ = ls.ToDictionary(x => x.Id);
            ok = EnrollItem.Load(conn, null) && LoadApplications(conn) && ExpiredInfo.Load(conn) && ExpiredValue.Load(conn) && Language.Load(conn);
        }
        return ok;
    }

    /// <summary>
    /// Sets the member application to the date of each employee's application to the department.
    /// </summary>
    static bool LoadApplications(IDbConnection conn)
    {
        foreach (Employee e in employees_.Values)
            e.set("application", null);
        foreach (var a in KDC.Persistence.Rows.Read(conn, "select employee, date from personal.dep_application where department = @p0",
            r => new { Employee = Convert.ToUInt32(r["employee"]), Date = (DateTime)r["date"] }, Department))
        {
            Employee e = Get(a.Employee);
            if (e != null) e.set("application", a.Date);
        }
        return true;
    }

    /// <summary>
    /// The cached employee; null for 0 or an unknown id.
    /// </summary>
    public static Employee Get(uint id)
    {
        Employee e;
        return employees_.TryGetValue(id, out e) ? e : null;
    }

    /// <summary>
    /// The employees enrolled in the department on date, in name order.
    /// </summary>
    public static List_t ActiveEmployees(DateTime date)
    {
        return NameOrdered(employees_.Values.Where(x => x.Active(date)));
    }

    public static List_t NameOrdered(IEnumerable<Employee> list)
    {
        List_t res = new List_t();
        res.AddRange(list.OrderBy(x => x.FullName));
        return res;
    }

    public bool Active(DateTime date)
    {
        Common.StateDataItem enroll = Common.StateDataItem.ItemOnDate(date, Profile, typeof(EnrollItem));
        return enroll != null && enroll.State == 1;
    }

    /// <summary>
    /// The employee's id in personal.employees: the same id.
    /// </summary>
    public uint PersonalId { get { return Id; } }

    /// <summary>
    /// The date of the employee's application to the department while an applicant; else null.
    /// </summary>
    public DTime ApplicationDate { get { return getDate("application"); } }

    /// <summary>
    /// The date of the latest enrollment by date (with extended and none by then, the first
    /// later one); null when there is none.
    /// </summary>
    public DTime EnrollDate(DateTime date, bool extended)
    {
        Common.StateDataItem enroll = Common.StateDataItem.ItemOnDate(1, date, Profile, typeof(EnrollItem), extended);
        return enroll == null ? null : enroll.Date;
    }

    /// <summary>
    /// The date of the discharge in force on date when it ends the latest enrollment; else null.
    /// </summary>
    public DTime DischargeDate(DateTime date, bool extended)
    {
        Common.StateDataItem discharge = Common.StateDataItem.ItemOnDate(date, Profile, typeof(EnrollItem), extended);
        return discharge != null && discharge.State == 0 ? discharge.Date : null;
    }

    /// <summary>
    /// A member as the employee form shows it: EnrollDate and DischargeDate today, else the
    /// stored value.
    /// </summary>
    public object getValue(string member)
    {
        if (member == "EnrollDate")
            return EnrollDate(DateTime.Now.Date, true);
        if (member == "DischargeDate")
            return DischargeDate(DateTime.Now.Date, false);
        return get(member);
    }

    /// <summary>
    /// Writes one column of the employee's row (members are the column names) and then the
    /// cached value.
    /// </summary>
    public bool UpdateMember(IDbConnection conn, IDbTransaction tran, string member, object newValue, ref string err)
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        values[member] = newValue;
        IDbCommand cmd = CMN.DB.AddParam(CMN.DB.UpdateCommand(conn, tran, DBTable(), values, "id", "id"), "id", id_);
        if (!Sql.ExecuteOnRow(cmd, ref err))
            return false;
        set(member, newValue);
        return true;
    }

    public string FirstName { get { return getString("firstname"); } }
    public string LastName { get { return getString("lastname"); } }
    public string MidName { get { return getString("midname"); } }
    public string EMail { get { return getString("email"); } }

    public string FullName
    {
        get { return string.Format("{0}, {1} {2}", LastName, FirstName, MidName).Trim(); }
    }

    public override string ToString()
    {
        return FullName;
    }

    /// <summary>
    /// The employee's enrollment in the department: 1 Enrolled, 0 Discharged.
    /// </summary>
    public class EnrollItem : Common.StateDataItem
    {
        public static readonly Dictionary<uint, string> Titles = new Dictionary<uint, string> { { 1, "Enrolled" }, { 0, "Discharged" } };

        protected override string DBTable()
        {
            return "personal.dep_enroll";
        }
        protected override string f_owner { get { return "employee"; } }
        protected override string f_state { get { return "value"; } }

        /// <summary>
        /// Reloads the department's enrollments of the given employees, or of all when null.
        /// </summary>
        public static bool Load(IDbConnection conn, List<int> employeeIds)
        {
            Common.DataItem.List_t ls = new Common.DataItem.List_t();
            IDbCommand cmd = CMN.DB.AddParam(SqlMacros.QueryCommand("select * from personal.dep_enroll where department = @department"
                + (employeeIds == null ? "" : " and employee in (" + KDC.Persistence.Rows.IdList(employeeIds) + ")") + " order by date, id", conn), "department", Department);
            bool ok = Sql.LoadList<Common.DataItem>(cmd, ls, new Factory());
            if (ok)
            {
                foreach (Employee e in employees_.Values.Where(x => employeeIds == null || employeeIds.Contains((int)x.Id)))
                {
                    e.Profile.ClearItems(typeof(EnrollItem));
                    e.Profile.AddItems(ls.Where(x => x.Owner == e.Id));
                }
            }
            return ok;
        }

        public class Factory : Sql.Factory<Common.DataItem>
        {
            public override Common.DataItem Create(IDataReader r)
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
    /// A kind of document whose date expires (personal.expired_kinds), with the row the employee
    /// form shows for it: the name, the expiry date and whether a copy is on file, bound to the
    /// members exval_&lt;kind id&gt;_date and exval_&lt;kind id&gt;_onfile.
    /// </summary>
    public class ExpiredInfo
    {
        /// <summary>
        /// The kinds by id, in their sort order.
        /// </summary>
        public static Dictionary<uint, ExpiredInfo> Info = new Dictionary<uint, ExpiredInfo>();

        public static readonly SELRABEX.UI.RowLayoutFormat HeaderRowFormat = new SELRABEX.UI.RowLayoutFormat(
            new SELRABEX.UI.CellLayoutFormat(SELRABEX.UI.CellLayoutFormat.Kinds.Label, "", "Document"),
            new SELRABEX.UI.CellLayoutFormat(SELRABEX.UI.CellLayoutFormat.Kinds.Label, "", "Expires"),
            new SELRABEX.UI.CellLayoutFormat(SELRABEX.UI.CellLayoutFormat.Kinds.Label, "", "Copy on file"));

        public uint Id { get; private set; }
        public string Name { get; private set; }

        public SELRABEX.UI.RowLayoutFormat RowFormat
        {
            get
            {
                return new SELRABEX.UI.RowLayoutFormat(
                    new SELRABEX.UI.CellLayoutFormat(SELRABEX.UI.CellLayoutFormat.Kinds.Label, "", Name),
                    new SELRABEX.UI.CellLayoutFormat(SELRABEX.UI.CellLayoutFormat.Kinds.Date, ExpiredValueList.Member(Id, "date")),
                    new SELRABEX.UI.CellLayoutFormat(SELRABEX.UI.CellLayoutFormat.Kinds.Check, ExpiredValueList.Member(Id, "onfile")));
            }
        }

        public static bool Load(IDbConnection conn)
        {
            Info = KDC.Persistence.Rows.Read(conn, "select id, name from personal.expired_kinds order by sort, name",
                r => new ExpiredInfo { Id = Convert.ToUInt32(r["id"]), Name = KDC.Persistence.Rows.Str(r, "name") }).ToDictionary(x => x.Id);
            return true;
        }
    }

    /// <summary>
    /// An employee's document of one kind (personal.expired_values): its expiry date and onfile.
    /// </summary>
    public class ExpiredValue : Sql.IdObject<ExpiredValue>
    {
        protected override string DBTable()
        {
            return "personal.expired_values";
        }

        private ExpiredValue()
        {
        }

        public ExpiredValue(uint expiredInfoId, uint employeeId)
        {
            set("kind", expiredInfoId);
            set("employee", employeeId);
        }

        public uint Kind { get { return getUInt("kind"); } }

        /// <summary>
        /// Saves the value; shows the error when it fails.
        /// </summary>
        public bool DBSaveMessage(IDbConnection conn)
        {
            string err = "";
            bool ok = DBSave(conn, null, ref err);
            if (!ok) System.Windows.Forms.MessageBox.Show(err, "Save failed");
            return ok;
        }

        /// <summary>
        /// Deletes the value (nothing when it was never saved); shows the error when it fails.
        /// </summary>
        public bool DBDeleteMessage(IDbConnection conn)
        {
            string err = "";
            bool ok = DBDelete(conn, null, ref err);
            if (!ok) System.Windows.Forms.MessageBox.Show(err, "Delete failed");
            return ok;
        }

        /// <summary>
        /// Puts every stored value into its employee's ExpiredValues.
        /// </summary>
        public static bool Load(IDbConnection conn)
        {
            List_t ls = new List_t();
            bool ok = LoadList(SqlMacros.QueryCommand("select * from personal.expired_values", conn), ls);
            foreach (Employee e in employees_.Values)
                e.ExpiredValues = new ExpiredValueList();
            foreach (ExpiredValue v in ls)
            {
                Employee e = Get(v.getUInt("employee"));
                if (e != null) e.ExpiredValues[v.Kind] = v;
            }
            return ok;
        }
    }

    /// <summary>
    /// An employee's expired values by kind id, read by the members exval_&lt;kind id&gt;_&lt;field&gt;.
    /// </summary>
    public class ExpiredValueList
    {
        private Dictionary<uint, ExpiredValue> items_ = new Dictionary<uint, ExpiredValue>();

        public static string Member(uint kindId, string field)
        {
            return "exval_" + kindId.ToString() + "_" + field;
        }

        public ExpiredValue this[uint id]
        {
            set { items_[id] = value; }
        }

        public object getItem(uint id)
        {
            ExpiredValue v;
            return items_.TryGetValue(id, out v) ? v : null;
        }

        public bool Remove(uint id)
        {
            return items_.Remove(id);
        }

        /// <summary>
        /// The field of the kind's value that the member names; null when there is no value or
        /// the name is not exval_&lt;id&gt;_&lt;field&gt;.
        /// </summary>
        public object getValue(string member)
        {
            string[] parts = member.Split('_');
            uint id;
            ExpiredValue v = parts.Length == 3 && uint.TryParse(parts[1], out id) ? getItem(id) as ExpiredValue : null;
            return v == null ? null : v.get(parts[2]);
        }
    }

    /// <summary>
    /// A language spoken (table languages); an employee's or a client's languages are kept as
    /// a comma-separated list of ids.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// The languages by id, in name order.
        /// </summary>
        public static Dictionary<uint, Language> Items = new Dictionary<uint, Language>();

        public uint Id { get; set; }
        public string Name { get; set; }

        public static bool Load(IDbConnection conn)
        {
            Items = KDC.Persistence.Rows.Read(conn, "select id, name from languages order by name", r => new Language { Id = Convert.ToUInt32(r["id"]), Name = r["name"].ToString() })
                .ToDictionary(x => x.Id);
            return true;
        }

        /// <summary>
        /// The known languages of a list like "3,7", in its order.
        /// </summary>
        public static IEnumerable<Language> FromIdListItems(string ids)
        {
            foreach (string id in (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                uint n;
                if (uint.TryParse(id.Trim(), out n) && Items.ContainsKey(n))
                    yield return Items[n];
            }
        }

        public static IEnumerable<string> FromIdListNames(string ids)
        {
            return FromIdListItems(ids).Select(x => x.Name);
        }
    }
}
