using System;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// An employee's time in the office (table emp_visits): a shift on a day, with no client.
/// </summary>
public class EmpVisit : Sql.IdObject<EmpVisit>
{
    /// <summary>
    /// Office visits by employee, then by day.
    /// </summary>
    public class PersonDict_t : Dictionary<uint, Dictionary<DateTime, List_t>>
    {
        public void Add(EmpVisit v)
        {
            if (!ContainsKey(v.EmployeeId)) this[v.EmployeeId] = new Dictionary<DateTime, List_t>();
            if (!this[v.EmployeeId].ContainsKey(v.Date)) this[v.EmployeeId][v.Date] = new List_t();
            this[v.EmployeeId][v.Date].Add(v);
        }

        /// <summary>
        /// The employee's office visits on date; empty for none.
        /// </summary>
        public List_t Get(uint employee, DateTime date)
        {
            return ContainsKey(employee) && this[employee].ContainsKey(date.Date) ? this[employee][date.Date] : new List_t();
        }
    }

    protected override string DBTable()
    {
        return "emp_visits";
    }

    public uint EmployeeId { get { return getUInt("employee"); } }
    public DateTime Date { get { return getDate("date").Date; } }

    /// <summary>
    /// Null when the step or the length is 0.
    /// </summary>
    public Common.Shift Shift
    {
        get
        {
            uint step = getUInt("step"), len = getUInt("len");
            if (step == 0 || len == 0) return null;
            return new Common.Shift((Common.StepType.Type)step, getDate("start").Value.TimeOfDay, len);
        }
    }

    /// <summary>
    /// Adds the office visits of every employee from from to to.
    /// </summary>
    public static bool LoadList(IDbConnection conn, DateTime from, DateTime to, List_t list)
    {
        IDbCommand cmd = SqlMacros.QueryCommand("select * from emp_visits where date >= @from and date <= @to order by date, start", conn);
        CMN.DB.AddParam(cmd, "from", from.Date);
        CMN.DB.AddParam(cmd, "to", to.Date);
        return LoadList(cmd, list);
    }
}
