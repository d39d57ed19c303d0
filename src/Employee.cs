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
            ok = EnrollItem.Load(conn, null);
        }
        return ok;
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
}
