/*
 * Tests for the visit classes and the report filter. Each test first seeds data through
 * Db.Clients, using the People rows plus its own extra SQL, then calls the code under test through
 * Db.Conn. The PCS visits come from Pcs and the RN visits from Rn. The tests cover generating a
 * month of PCS visits from a weekly template, saving and loading visits, the texts and colours the
 * screens draw, RN due-date planning, conflict checks, and how ReportFilter reads values from
 * WinForms controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;
using Xunit;

public class VisitTests
{
    /// <summary>
    /// Shared seed rows: three clients, and only Ann has an address, which the long visit text
    /// needs. Cy's enrollment value drops to 0 on 2026-02-01. Employees Eve and Fay are both in
    /// department 3. The single cancel reason, id 1, is what the tests show as "CH - Client in
    /// hospital".
    /// </summary>
    const string People = @"insert into clients (id, firstName, lastName, medicaid, address, city, state, zip) values
            (1, 'Ann', 'Adams', 'M1', '1 Elm', 'Tulsa', 'OK', '74101'), (2, 'Bob', 'Brown', 'M2', '', '', '', ''), (3, 'Cy', 'Clark', 'M3', '', '', '', '');
        insert into client_enroll (client, date, value) values (1, '2026-01-01', 1), (2, '2026-01-01', 1), (3, '2026-01-01', 1), (3, '2026-02-01', 0);
        insert into personal.employees (id, firstname, lastname, selrabex_visit) values (1, 'Eve', 'Earl', 1), (2, 'Fay', 'Ford', 0);
        insert into personal.dep_enroll (date, employee, department) values ('2026-01-01', 1, 3), ('2026-01-01', 2, 3);
        insert into cancel_reasons (id, code, name) values (1, 'CH', 'Client in hospital')";

    /// <summary>
    /// Builds a PCS visit whose shift starts at hour:minute and lasts len steps of the given step
    /// type. For example, Min15 with len 4 from 9:00 shows as 9:00 AM - 10:00 AM.
    /// </summary>
    static SELRABEXVisit Pcs(string date, uint client, uint employee, SELRABEXVisit.Statuses status, StepType.Type step, int hour, uint len, int minute = 0)
    {
        SELRABEXVisit v = new SELRABEXVisit(DateTime.Parse(date), client, employee) { Status = status };
        v.Shift = new Shift(step, new TimeSpan(hour, minute, 0), len);
        return v;
    }

    /// <summary>
    /// Same as Pcs for RN visits: the step is always Min15, the start is on the hour and there is
    /// no subtype.
    /// </summary>
    static RNVisit Rn(string date, uint client, uint employee, RNVisit.Statuses status, int hour, uint len)
    {
        RNVisit v = new RNVisit(DateTime.Parse(date), client, employee, RNVisit.SubTypes.None) { Status = status };
        v.Shift = new Shift(StepType.Type.Min15, new TimeSpan(hour, 0, 0), len);
        return v;
    }

    [Fact]
    public void GenerateFromTheWeeklyTemplate()
    {
        // The second Db.Clients argument adds billing_info for Bob's medicaid M2. Ann gets a
        // visits_custom row on 2026-03-30, the last Monday of the range.
        Db.Clients(People + "; insert into visits_custom (client, date) values (1, '2026-03-30')",
            "insert into billing_info (medicaid, date, providertype, unittype) values ('M2', '2026-01-01', 0, 1)");
        // The template week starts on Monday 2026-03-02. The existing visits are all Ann's, on the
        // following Mondays, and they differ from her template shift.
        SELRABEXVisit.PersonDict_t template = new SELRABEXVisit.PersonDict_t(), visits = new SELRABEXVisit.PersonDict_t();
        template.Add(Pcs("2026-03-02", 1, 1, SELRABEXVisit.Statuses.Planned, StepType.Type.Min30, 9, 2));
        template.Add(Pcs("2026-03-02", 2, 1, SELRABEXVisit.Statuses.Planned, StepType.Type.Min30, 13, 2));
        template.Add(Pcs("2026-03-02", 3, 1, SELRABEXVisit.Statuses.Planned, StepType.Type.Min30, 15, 2));
        visits.Add(Pcs("2026-03-09", 1, 1, SELRABEXVisit.Statuses.Planned, StepType.Type.Min15, 9, 4));
        visits.Add(Pcs("2026-03-16", 1, 1, SELRABEXVisit.Statuses.Planned, StepType.Type.Min15, 9, 2, 30));
        visits.Add(Pcs("2026-03-23", 1, 1, SELRABEXVisit.Statuses.Visited, StepType.Type.Min15, 9, 4));

        Dictionary<int, SELRABEXVisit.PersonDict_t> result = new Dictionary<int, SELRABEXVisit.PersonDict_t>();
        // The range runs from Sunday 3/8 to 3/31, which covers the Mondays 9, 16, 23 and 30.
        Assert.True(SELRABEXVisit.GenerateFrom(new DateTime(2026, 3, 8), new DateTime(2026, 3, 31), template, visits, result));

        // Key 0 holds Bob's visits copied from the template, one per Monday, each carrying the
        // template's start 13:00:00 and length 2.
        Assert.Equal(new[] { 9, 16, 23, 30 }, result[0].GetVisits(2, true).Select(v => v.Date.Day).OrderBy(d => d));
        Assert.All(result[0].GetVisits(2, true), v => Assert.Equal("3:13:00:00:2", v.Shift.Info));
        // Ann has nothing under key 0. Cy, whose enrollment ended in February, appears under no
        // key at all.
        Assert.Empty(result[0].GetVisits(1, true));
        Assert.DoesNotContain(result.Values, d => d.Contains(3, true));
        // Ann's three existing visits land one each under keys 1, 2 and 3.
        Assert.Equal(new DateTime(2026, 3, 9), result[1].GetVisits(1, true).Single().Date);
        Assert.Equal(new DateTime(2026, 3, 16), result[2].GetVisits(1, true).Single().Date);
        SELRABEXVisit changed = result[3].GetVisits(1, true).Single();
        Assert.Equal(new DateTime(2026, 3, 23), changed.Date);
        // The Visited visit of 3/23 comes back as Planned and keeps its own Min15 shift instead of
        // the template's.
        Assert.Equal("4:09:00:00:4", changed.Shift.Info);
        Assert.Equal(SELRABEXVisit.Statuses.Planned, changed.Status);
    }

    [Fact]
    public void VisitListsAndSavedVisits()
    {
        Db.Clients(People);
        string err = "";
        // A visit saved with employee 0 is stored with a NULL employee.
        SELRABEXVisit saved = Pcs("2026-03-02", 1, 0, SELRABEXVisit.Statuses.Cancelled, StepType.Type.Min30, 9, 3);
        Assert.True(saved.DBSave(Db.Conn, null, ref err), err);
        Assert.Equal(DBNull.Value, Db.Scalar("select employee from selrabex_visits where id = " + saved.Id));
        Assert.True(Pcs("2026-03-05", 1, 1, SELRABEXVisit.Statuses.Planned, StepType.Type.Min15, 10, 4).DBSave(Db.Conn, null, ref err));
        Assert.True(Pcs("2026-03-06", 2, 1, SELRABEXVisit.Statuses.Planned, StepType.Type.Min15, 10, 4).DBSave(Db.Conn, null, ref err));
        // A raw row with letter 7 is added, so that CancelledWithoutLetter has a case it must
        // skip.
        Db.Exec("insert into selrabex_visits (client, date, status, letter) values (1, '2026-03-03', 4, 7)");

        SELRABEXVisit.List_t ls = new SELRABEXVisit.List_t();
        // Both range ends are inclusive: the visits of 3/2, 3/3 and 3/5 come back, but not 3/6.
        // The NULL employee reads back as 0.
        Assert.True(SELRABEXVisit.LoadList(Db.Conn, new DTime(new DateTime(2026, 3, 2)), new DTime(new DateTime(2026, 3, 5)), ls));
        Assert.Equal(3, ls.Count);
        SELRABEXVisit back = ls.Single(v => v.Id == saved.Id);
        Assert.Equal(saved.Shift, back.Shift);
        Assert.Equal(0u, back.EmployeeId);
        ls.Clear();
        // This overload returns exactly the two visits saved with employee 1, on 3/5 and 3/6.
        Assert.True(SELRABEXVisit.LoadList(Db.Conn, 0, 1, new DTime(new DateTime(2026, 3, 1)), new DTime(new DateTime(2026, 3, 31)), ls));
        Assert.Equal(new[] { 5, 6 }, ls.Select(v => v.Date.Day).OrderBy(d => d));
        ls.Clear();
        Assert.True(SELRABEXVisit.CancelledWithoutLetter(Db.Conn, 1, ls));
        Assert.Equal(saved.Id, ls.Single().Id);

        // Calling Update twice for the same date and client leaves a single visits_custom row.
        Assert.True(SELRABEXVisit.CustomVisit.Update(new DateTime(2026, 3, 9), 2, Db.Conn, null, ref err), err);
        Assert.True(SELRABEXVisit.CustomVisit.Update(new DateTime(2026, 3, 9), 2, Db.Conn, null, ref err), err);
        SELRABEXVisit.CustomVisit.Dict_t custom = new SELRABEXVisit.CustomVisit.Dict_t();
        Assert.True(SELRABEXVisit.CustomVisit.LoadList(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), Db.Conn, null, custom));
        Assert.Equal(new DateTime(2026, 3, 9), custom[2].Single());
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("select count(*) from visits_custom")));

        RNVisit first = Rn("2026-01-10", 1, 1, RNVisit.Statuses.Visited, 9, 4);
        RNVisit minutes = new RNVisit(new DateTime(2026, 3, 10), 1, 0, RNVisit.SubTypes.Admission) { Status = RNVisit.Statuses.Cancelled };
        // With the Unlisted step, len is counted in minutes: 90 is stored as is, and 9:00 plus 90
        // minutes ends at 10:30 AM.
        minutes.Shift = new Shift(StepType.Type.Unlisted, new TimeSpan(9, 0, 0), 90);
        Assert.True(first.DBSave(Db.Conn, null, ref err) && minutes.DBSave(Db.Conn, null, ref err), err);
        Assert.True(Rn("2026-03-12", 2, 1, RNVisit.Statuses.Planned, 9, 4).DBSave(Db.Conn, null, ref err));
        Assert.Equal(90L, Convert.ToInt64(Db.Scalar("select len from rn_visits where id = " + minutes.Id)));
        Assert.Equal(DBNull.Value, Db.Scalar("select employee from rn_visits where id = " + minutes.Id));

        Sql.BaseObject<RNVisit>.List_t rl = new Sql.BaseObject<RNVisit>.List_t();
        // An open end date and client list {1} match only the March visit of client 1.
        Assert.True(RNVisit.LoadList(Db.Conn, new DTime(new DateTime(2026, 3, 1)), null, rl, new List<int> { 1 }));
        Assert.Equal("10:30 AM", DTime.ToPM_AM_Time(rl.Single().Shift.EndTime));
        // rl still holds the previous result, so the empty assertion also shows that an empty
        // client list leaves nothing in the list.
        Assert.True(RNVisit.LoadList(Db.Conn, null, null, rl, new List<int>()));
        Assert.Empty(rl);
        // The months come back in date order, 1 then 3, without sorting. Client 2's March visit is
        // not among them.
        Assert.True(RNVisit.LoadList(Db.Conn, 0, 1, null, null, rl));
        Assert.Equal(new[] { 1, 3 }, rl.Select(v => v.Date.Month));
        Assert.True(RNVisit.CancelledWithoutLetter(Db.Conn, 1, rl));
        Assert.Equal(minutes.Id, rl.Last().Id);
        RNVisit prev;
        // FindPrevious finds the January visit as the one before the March visit. For the earliest
        // visit it still returns true, with prev null.
        Assert.True(RNVisit.FindPrevious(Db.Conn, minutes, out prev));
        Assert.Equal(first.Id, prev.Id);
        Assert.True(RNVisit.FindPrevious(Db.Conn, first, out prev));
        Assert.Null(prev);
    }

    [Fact]
    public void TextsAndColoursTheScreensShow()
    {
        Db.Clients(People);
        SELRABEXVisit v = Pcs("2026-03-02", 1, 1, SELRABEXVisit.Statuses.Planned, StepType.Type.Min15, 9, 4);
        // The texts grow step by step: units, then the employee, then the time range, then the
        // client's address. With false, the client's name is used in place of the employee's.
        Assert.Equal(new[] { "4U", "4U - Earl, Eve", "4U - Earl, Eve<9:00 AM - 10:00 AM>", "4U - Earl, Eve<9:00 AM - 10:00 AM>, 1 Elm, Tulsa OK 74101" }, v.Texts(true));
        Assert.Equal("4U - Adams, Ann", v.Texts(false)[1]);
        using (Bitmap b = new Bitmap(10, 10))
        using (Graphics g = Graphics.FromImage(b))
        using (Font f = new Font(FontFamily.GenericSansSerif, 8))
        {
            float w = g.MeasureString("4U - Earl, Eve", f).Width;
            // Text picks the longest variant that fits the width. At width 1 it falls back to "4U"
            // even though that does not fit either.
            Assert.Equal("4U - Earl, Eve", v.Text(w + 1, f, g, true));
            Assert.Equal("4U", v.Text(1, f, g, true));
        }
        Color back = Color.Empty, fore = Color.Empty;
        // While Id is still 0 the colour is white. Once the visit has an Id, its status decides
        // the colour.
        v.GetDrawColors(ref back, ref fore);
        Assert.Equal(Color.White, back);
        v.Id = 5;
        v.GetDrawColors(ref back, ref fore);
        Assert.Equal(Global.Config.PlannedBGColor, back);
        v.Status = SELRABEXVisit.Statuses.Cancelled;
        v.Reason = 1;
        v.GetDrawColors(ref back, ref fore);
        Assert.Equal(Global.Config.CanceledBGColor, back);
        Assert.Equal("CH - Client in hospital", v.Texts(true)[1]);
        Assert.Equal("PCS (CH)", v.ClientText(3)[0]);
        Assert.Equal("Earl, Eve", v.ClientText(3)[2]);
        Assert.Equal("Adams, Ann", v.EmployeeText(3)[2]);
        Assert.Equal("PCS VISIT [Earl, Eve]->[Adams, Ann]", v.Description);
        // A null Shift makes the visit invalid, and invalid wins over the Cancelled status when
        // the colour is chosen.
        v.Shift = null;
        Assert.True(v.IsInvalid);
        v.GetDrawColors(ref back, ref fore);
        Assert.Equal(Global.Config.InvalidBGColor, back);

        RNVisit r = Rn("2026-03-02", 1, 1, RNVisit.Statuses.Visited, 9, 4);
        r.Id = 6;
        r.SubType = RNVisit.SubTypes.PostHospital;
        r.GetDrawColors(ref back, ref fore);
        Assert.Equal(Global.Config.VisitedBGColor, back);
        Assert.Equal("PH", r.SubTypeTitle);
        Assert.Equal(new[] { "PH", "9:00 AM - 10:00 AM", "Earl, Eve" }, r.ClientText(3));
        Assert.Equal("Adams, Ann", r.EmployeeText(3)[2]);
        Assert.Equal("RN VISIT [Earl, Eve]->[Adams, Ann]", r.Description);
        // For an RN visit, employee 0 gives the invalid colour just as a null Shift does.
        r.EmployeeId = 0;
        r.GetDrawColors(ref back, ref fore);
        Assert.Equal(Global.Config.InvalidBGColor, back);
        r.EmployeeId = 1;
        r.Shift = null;
        r.GetDrawColors(ref back, ref fore);
        Assert.Equal(Global.Config.InvalidBGColor, back);
    }

    [Fact]
    public void RNPlanningFindsMissingVisits()
    {
        // Ann: 8 weekly hours (60 days); Bob: 4 (90 days); Cy is discharged before his due date.
        Db.Clients(People + @";
            insert into client_schedule (id, client, date) values (10, 1, '2025-01-01'), (11, 2, '2025-01-01');
            insert into client_schedule_lines (owner, totallen, weekplan, start) values (10, 32, 'H      ', '2025-01-01 09:00'), (11, 16, 'H      ', '2025-01-01 09:00');
            insert into rn_visits (client, employee, date, status, step, start, len) values
                (1, 1, '2026-01-05', 2, 4, '09:00', 4), (1, 1, '2026-03-06', 2, 4, '09:00', 4), (1, 1, '2026-05-08', 1, 4, '09:00', 4),
                (2, 1, '2026-01-05', 2, 4, '09:00', 4), (3, 1, '2026-01-05', 2, 4, '09:00', 4)");
        // The intervals count days between visits. 2026-01-05 to 03-06 is 26+28+6 = 60, and 03-06
        // to 05-08 is 25+30+8 = 63. The first visit has no earlier one, so its previous interval
        // is -1.
        RNVisit.RNPlanInfo.Dict_t dict = new RNVisit.RNPlanInfo.Dict_t();
        Assert.True(RNVisit.RNPlanInfo.Load(Db.Conn, 1, dict));
        Assert.Equal(new[] { 60, 60, 60 }, dict.All(1).Select(p => p.Interval));
        Assert.Equal(new[] { -1, 60, 63 }, dict.All(1).Select(p => p.PreviousInterval));

        // Ann's due dates are 60 days after each visit. The first is met on time. The second is
        // due 5/5 but was done on 5/8, three days late. The third's next visit, due 7/7, does not
        // exist.
        List<RNVisit.RNPlanInfo> plan = RNVisit.RNPlanInfo.LoadPlanInfoList(Db.Conn, new List<int> { 1, 2, 3 });
        Assert.Equal(new DateTime?[] { null, new DateTime(2026, 5, 5), new DateTime(2026, 7, 7) },
            plan.Where(p => p.Visit.ClientId == 1).Select(p => p.Missing));
        // Bob's due date is 90 days after 2026-01-05: 26+28+31+5 days, which gives 2026-04-05. The
        // proposed visit is unsaved, has no status, and copies the last visit's shift.
        RNVisit.RNPlanInfo bob = plan.Single(p => p.Visit.ClientId == 2);
        Assert.Equal(90, bob.Interval);
        Assert.Equal(new DateTime(2026, 4, 5), bob.MissingVisit.Date);
        Assert.Equal(0u, bob.MissingVisit.Id);
        Assert.Equal(RNVisit.Statuses.None, bob.MissingVisit.Status);
        Assert.Equal(bob.Visit.Shift, bob.MissingVisit.Shift);
        Assert.Null(plan.Single(p => p.Visit.ClientId == 3).Missing);
    }

    [Fact]
    public void ConflictsInTheRNPlanner()
    {
        Db.Clients(People);
        RNVisit.PersonDict_t dict = new RNVisit.PersonDict_t();
        RNVisit a = Rn("2026-03-02", 1, 1, RNVisit.Statuses.Planned, 9, 4);
        a.Id = 1;
        // An entry with status None sits in the dictionary but does not block anything. A new
        // visit over the same 12:00 hour, for the same client and employee, still passes.
        RNVisit placeholder = Rn("2026-03-02", 2, 2, RNVisit.Statuses.None, 12, 4);
        dict.Add(a);
        dict.Add(placeholder);
        string err = "";
        // Checking a visit that is already in the dictionary does not count as a clash with
        // itself.
        Assert.True(dict.CheckVisit(a, ref err));
        Assert.True(dict.CheckVisit(Rn("2026-03-02", 2, 2, RNVisit.Statuses.Planned, 12, 4), ref err));
        Assert.True(dict.CheckVisit(Rn("2026-03-02", 2, 2, RNVisit.Statuses.Planned, 10, 4), ref err));
        // The message names the busy client and the new visit's own interval, 9:00 to 9:30 for len
        // 2.
        Assert.False(dict.CheckVisit(Rn("2026-03-02", 1, 2, RNVisit.Statuses.Planned, 9, 2), ref err));
        Assert.Equal("Client Adams, Ann already busy in interval 9:00 AM - 9:30 AM on 03/02/2026", err);
        Assert.False(dict.CheckVisit(Rn("2026-03-02", 2, 1, RNVisit.Statuses.Planned, 9, 8), ref err));
        Assert.StartsWith("Employee Earl, Eve already busy", err);

        // FindLike gives 0 for a later hour with no overlap, 1 for an exact match, 2 for an
        // overlapping shift, and 3 for the same time with another employee.
        Assert.Equal(0, dict.FindLike(Rn("2026-03-02", 1, 1, RNVisit.Statuses.Planned, 11, 4)));
        Assert.Equal(1, dict.FindLike(Rn("2026-03-02", 1, 1, RNVisit.Statuses.Planned, 9, 4)));
        Assert.Equal(2, dict.FindLike(Rn("2026-03-02", 1, 1, RNVisit.Statuses.Planned, 8, 8)));
        Assert.Equal(3, dict.FindLike(Rn("2026-03-02", 1, 2, RNVisit.Statuses.Planned, 9, 4)));
    }

    [Fact]
    public void ReportFilterReadsItsControls()
    {
        Db.Clients(People + "; insert into providers (id, alias) values (4, 'A'), (5, 'B'), (6, 'C')");
        ReportFilter f = new ReportFilter();
        // The Month mode moves the date to the first of its month. The Day mode drops the time of
        // day.
        f.SetTimeDepend(ReportFilter.TimeDepend.Month, new DateTimePicker { Value = new DateTime(2026, 3, 17) });
        Assert.Equal(new DateTime(2026, 3, 1), f.Month.Date);
        f.SetTimeDepend(ReportFilter.TimeDepend.Day, new DateTimePicker { Value = new DateTime(2026, 3, 17, 15, 0, 0) });
        Assert.Equal(new DateTime(2026, 3, 17), f.Day.Value);
        Assert.Equal(ReportFilter.TimeDepend.Day, f.GetTimeDepend);
        // Passing two pickers switches the mode to Interval.
        f.SetTimeDepend(new DateTimePicker { Value = new DateTime(2026, 3, 1) }, new DateTimePicker { Value = new DateTime(2026, 3, 9) });
        Assert.Equal(new DateTime(2026, 3, 9), f.DateTo.Date);
        Assert.Equal(ReportFilter.TimeDepend.Interval, f.GetTimeDepend);

        ListBox lb = new ListBox();
        // The selected clients keep the list box order, not the id order.
        lb.Items.Add(Client.Get(2));
        lb.Items.Add(Client.Get(1));
        f.SetClientDepend(lb);
        Assert.Equal(new uint[] { 2, 1 }, f.SelectedClients.Select(c => c.Id));
        ComboBox loc = new ComboBox();
        loc.Items.Add(DataModel.DictItem.Special(9, "North"));
        loc.SelectedIndex = 0;
        // One combo serves both setters: Location reads the item's number and DoctorText reads its
        // text.
        f.SetLocationDepend(loc);
        f.SetDoctorDepend(loc);
        Assert.Equal(9u, f.Location);
        Assert.Equal("North", f.DoctorText);

        // The providers seeded with ids 4, 5 and 6 are used as items in the order All yields them.
        // Index 1 gives 5, and checking items 0 and 2 gives 4 and 6.
        List<Billing.MedicaidProvider> ps = Billing.MedicaidProvider.All.ToList();
        ComboBox single = new ComboBox();
        single.Items.AddRange(ps.ToArray());
        single.SelectedIndex = 1;
        f.SetProgramsDepend(single);
        Assert.Equal(5, f.SingleProgram);
        CheckedListBox several = new CheckedListBox();
        several.Items.AddRange(ps.ToArray());
        several.SetItemChecked(0, true);
        several.SetItemChecked(2, true);
        f.SetProgramsDepend(several);
        Assert.Equal(ReportFilter.ProgramDepend.Several, f.GetProgramDepend);
        Assert.Equal(new uint[] { 4, 6 }, f.SeveralPrograms);
    }
}
