using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;
using KDC.Persistence;

/// <summary>
/// One employee's week, Sunday to Saturday: the week's PCS and RN visits (of every client and
/// employee, so a visit can be checked against its client's too), the office visits, the
/// hourly time slots from 8:00 AM to 6:00 PM widened to the employee's visits, and the week's
/// notes of table week_notes.
/// </summary>
public class WeekAttendance
{
    public uint EmployeeId { get; private set; }
    public DateTime DateFrom { get; private set; }
    public DateTime DateTo { get; private set; }

    public SELRABEXVisit.PersonDict_t SELRABEX = new SELRABEXVisit.PersonDict_t();
    public RNVisit.PersonDict_t RN = new RNVisit.PersonDict_t();
    public EmpVisit.PersonDict_t EMP = new EmpVisit.PersonDict_t();
    /// <summary>
    /// The time slots of the week's grid, each {start, end}.
    /// </summary>
    public List<TimeSpan[]> Times = new List<TimeSpan[]>();
    public string Note = "";
    public string PersonalNote = "";

    /// <summary>
    /// The week of date for the employee; Load reads it.
    /// </summary>
    public WeekAttendance(uint employeeId, DateTime date)
    {
        EmployeeId = employeeId;
        DateFrom = date.Date.AddDays(-(int)date.DayOfWeek);
        DateTo = DateFrom.AddDays(6);
    }

    public bool Load(IDbConnection conn)
    {
        SELRABEXVisit.List_t pv = new SELRABEXVisit.List_t();
        RNVisit.List_t rv = new RNVisit.List_t();
        EmpVisit.List_t ev = new EmpVisit.List_t();
        bool ok = SELRABEXVisit.LoadList(conn, new DTime(DateFrom), new DTime(DateTo), pv)
            && RNVisit.LoadList(conn, new DTime(DateFrom), new DTime(DateTo), rv)
            && EmpVisit.LoadList(conn, DateFrom, DateTo, ev);
        if (!ok) return false;
        SELRABEX.Clear();
        RN.Clear();
        EMP.Clear();
        pv.ForEach(SELRABEX.Add);
        rv.ForEach(RN.Add);
        ev.ForEach(EMP.Add);

        Note = PersonalNote = "";
        Rows.Read(conn, "select * from week_notes where employee = @p0 and date = @p1", r =>
        {
            Note = Rows.Str(r, "note");
            PersonalNote = Rows.Str(r, "personalnote");
            return true;
        }, EmployeeId, DateFrom);

        List<Shift> shifts = pv.Where(x => x.EmployeeId == EmployeeId).Select(x => x.Shift)
            .Concat(rv.Where(x => x.EmployeeId == EmployeeId).Select(x => x.Shift))
            .Concat(ev.Where(x => x.EmployeeId == EmployeeId).Select(x => x.Shift)).Where(x => x != null).ToList();
        int first = Math.Min(8, shifts.Select(x => x.StartTime.Hours).DefaultIfEmpty(8).Min());
        int last = Math.Max(18, shifts.Select(x => (int)Math.Ceiling(x.EndTime.TotalHours)).DefaultIfEmpty(18).Max());
        Times.Clear();
        for (int h = first; h < last; h++)
            Times.Add(new TimeSpan[] { new TimeSpan(h, 0, 0), new TimeSpan(h + 1, 0, 0) });
        return true;
    }

    /// <summary>
    /// Refuses a visit whose shift overlaps another PCS visit of its client that day, or another
    /// visit of its employee that day (PCS, RN or office), and puts the first conflict in err.
    /// The visit itself, and unsaved visits, are skipped.
    /// </summary>
    public bool CheckVisit(SELRABEXVisit visit, ref string err)
    {
        if (visit.ClientId != 0)
        {
            foreach (SELRABEXVisit tk in SELRABEX.Get(visit.ClientId, visit.Date, true))
            {
                if (tk.Id == visit.Id || tk.Id == 0 || tk.Shift == null) continue;
                if (Shift.Conflicted(tk.Shift, visit.Shift))
                {
                    err = string.Format("Client {0} already busy in interval {1} on {2}", Client.Get(visit.ClientId, false).FullName,
                        tk.Shift.IntervalInfo, DTime.ToMMddyyyy(visit.Date, "/"));
                    return false;
                }
            }
        }
        if (visit.EmployeeId != 0)
        {
            IEnumerable<Shift> busy = SELRABEX.Get(visit.EmployeeId, visit.Date, false).Where(x => x.Id != visit.Id && x.Id != 0).Select(x => x.Shift)
                .Concat(RN.Get(visit.EmployeeId, visit.Date, false).Select(x => x.Shift))
                .Concat(EMP.Get(visit.EmployeeId, visit.Date).Select(x => x.Shift));
            foreach (Shift s in busy)
            {
                if (s != null && Shift.Conflicted(s, visit.Shift))
                {
                    err = string.Format("Employee {0} already busy in interval {1} on {2}", Employee.Get(visit.EmployeeId).FullName,
                        s.IntervalInfo, DTime.ToMMddyyyy(visit.Date, "/"));
                    return false;
                }
            }
        }
        return true;
    }
}
