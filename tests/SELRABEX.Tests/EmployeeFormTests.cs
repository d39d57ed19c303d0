/*
 * Tests the employee form, the employee's enrollment history and the layout-driven DateFieldTable.
 * Form tests reseed through Db.Clients(People), open the form with Open and change fields with
 * Edit, which raises Validated, where the form saves. Answering closes the modal dialogs an action
 * opens, so actions that ask questions still return. The last test needs no database: it builds
 * controls from inline XML and checks filling, saving and undoing through DateFieldTable's events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using SELRABEX.UI;
using Xunit;
using static Forms;

public class EmployeeFormTests
{
    /// <summary>
    /// Eve (1) is enrolled in department 3, discharged, then enrolled again, and is also enrolled
    /// in department 4. Gil (2) only has an application to department 3, while Eve's application is
    /// to department 4. The expired kinds sort TB test before CPR certificate even though their ids
    /// run the other way.
    /// </summary>
    const string People = @"insert into personal.employees (id, firstname, lastname, state, selrabex_visit) values (1, 'Eve', 'Earl', 'OK', 1), (2, 'Gil', 'Gray', '', 0);
        insert into personal.dep_enroll (date, employee, department, value) values ('2025-01-10', 1, 3, 1), ('2025-06-01', 1, 3, 0), ('2025-09-01', 1, 3, 1), ('2025-02-01', 1, 4, 1);
        insert into personal.dep_application (department, employee, date) values (3, 2, '2026-01-15'), (4, 1, '2026-01-15');
        delete from personal.expired_kinds; delete from personal.expired_values; delete from personal.emp_pictures;
        insert into personal.expired_kinds (id, name, sort) values (1, 'CPR certificate', 2), (2, 'TB test', 1);
        insert into personal.expired_values (employee, kind, date, onfile) values (1, 1, '2026-12-31', 1)";

    /// <summary>
    /// The employee form as the start opens it, from the layout file beside the program.
    /// </summary>
    static EmployeeForm Open(params uint[] ids)
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        EmployeeForm form = new EmployeeForm();
        foreach (uint id in ids) form.AddEmployee(id);
        form.Show();
        Assert.True(form.LoadEmployee(ids[0]));
        return form;
    }

    /// <summary>
    /// Runs the action, answering each dialog it opens: an AskDate with date, others with answer.
    /// </summary>
    static int Answering(Action action, DialogResult answer, DateTime date = default(DateTime))
    {
        int dialogs = 0;
        // A Forms timer ticks on the UI thread, and ShowDialog keeps pumping messages, so the
        // handler runs while the action waits inside a dialog.
        using (Timer timer = new Timer { Interval = 300 })
        {
            timer.Tick += (s, e) =>
            {
                // ToList takes a snapshot because setting DialogResult closes forms and changes
                // OpenForms. Only modal forms are answered, so the employee form itself, opened
                // with Show, is left alone.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                {
                    dialogs++;
                    Utils.Dialog.AskDate ask = f as Utils.Dialog.AskDate;
                    if (ask != null) ask.Date = new DTime(date);
                    // An AskDate always gets OK so that the date set above is taken; every other
                    // dialog gets the caller's answer.
                    f.DialogResult = ask != null ? DialogResult.OK : answer;
                }
            };
            timer.Start();
            action();
        }
        return dialogs;
    }

    [Fact]
    public void FieldsPriorNextAndSavesWithUndoOnFailure()
    {
        Db.Clients(People);
        using (EmployeeForm form = Open(1, 2))
        {
            Assert.Equal("Earl", Find<TextBox>(form, "lastname").Text);
            // The date shown is the latest enrollment in department 3, 2025-09-01, not the
            // department 4 one. Eve's application field is empty because hers is to department 4.
            Assert.Equal("09/01/2025", Find<TextBox>(form, "EnrollDate").Text);
            Assert.Equal("", Find<TextBox>(form, "application").Text);
            Assert.True(Find<CheckBox>(form, "chkSELRABEXVisit").Checked);
            Assert.IsType<PictureBox>(Find<TableLayoutPanel>(form, "tblPhoto").GetControlFromPosition(0, 0));

            Edit(Find<TextBox>(form, "phone2"), "555-0199");
            // The value reaches the table as soon as Validated is raised, without any save button.
            Assert.Equal("555-0199", Db.Scalar("select phone2 from personal.employees where id = 1"));
            TextBox state = Find<TextBox>(form, "state");
            // An over-long state raises exactly one dialog, and both the box and the table keep
            // the old value.
            Assert.Equal(1, Answering(() => Edit(state, "a state name far too long for its column"), DialogResult.OK));
            Assert.Equal("OK", state.Text);
            Assert.Equal("OK", Db.Scalar("select state from personal.employees where id = 1"));

            Button next = Find<Button>(form, "btnNextEmployee");
            next.PerformClick();
            Assert.Equal("Gray", Find<TextBox>(form, "lastname").Text);
            Assert.False(next.Enabled);
            Assert.False(Find<CheckBox>(form, "chkAdminVisit").Enabled);
            Find<Button>(form, "btnPriorEmployee").PerformClick();
            Assert.Equal("Earl", Find<TextBox>(form, "lastname").Text);
        }
    }

    [Fact]
    public void ExpiredValuesByMemberName()
    {
        Db.Clients(People);
        using (EmployeeForm form = Open(1))
        {
            // The kinds come in their sort order, after the header row.
            TableLayoutPanel table = (TableLayoutPanel)Find<GroupBox>(form, "ExpiredValues").Controls[0];
            // Row 0 is the header. The kinds follow by their sort column, so TB test (sort 1)
            // comes before CPR certificate (sort 2).
            Assert.Equal(new[] { "Document", "TB test", "CPR certificate" }, Enumerable.Range(0, 3).Select(r => table.GetControlFromPosition(0, r).Text));
            // Controls are named exval_<kind id>_date and exval_<kind id>_onfile; kind 1 is CPR
            // certificate.
            Assert.Equal("12/31/2026", Find<TextBox>(form, "exval_1_date").Text);
            Assert.True(Find<CheckBox>(form, "exval_1_onfile").Checked);

            Edit(Find<TextBox>(form, "exval_2_date"), "3/15/2027");
            Find<CheckBox>(form, "exval_2_onfile").Checked = true;
            Assert.Equal(new DateTime(2027, 3, 15), Db.Scalar("select date from personal.expired_values where employee = 1 and kind = 2 and onfile = 1"));
            Assert.Equal(new DateTime(2027, 3, 15), ((DTime)Employee.Get(1).ExpiredValues.getValue("exval_2_date")).Date);
            // A name that matches no control, here one with an extra underscore, yields null.
            Assert.Null(Employee.Get(1).ExpiredValues.getValue("exval_2_on_file"));

            // Clearing the date deletes the kind 1 row, unticks its on-file box and drops the
            // cached item.
            Edit(Find<TextBox>(form, "exval_1_date"), "");
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("select count(*) from personal.expired_values where kind = 1")));
            Assert.False(Find<CheckBox>(form, "exval_1_onfile").Checked);
            Assert.Null(Employee.Get(1).ExpiredValues.getItem(1));
        }
    }

    [Fact]
    public void ApplicantEnrollment()
    {
        Db.Clients(People);
        using (EmployeeForm form = Open(2))
        {
            Assert.Equal("01/15/2026", Find<TextBox>(form, "application").Text);
            // The supervisory visit box is off while Gil is only an applicant, and it comes on
            // after he is enrolled.
            Assert.False(Find<CheckBox>(form, "chkSupervisoryVisit").Enabled);
            // Two dialogs are expected: the question, answered Yes, and the AskDate, given
            // 2026-02-01.
            Assert.Equal(2, Answering(() => Find<Button>(form, "applicationButton").PerformClick(), DialogResult.Yes, new DateTime(2026, 2, 1)));

            // Enrolling moves Gil from application to enrollment. The application row is gone, an
            // enroll row carries the chosen date, app_changed is stamped and ApplicationDate is
            // cleared.
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("select count(*) from personal.dep_application where employee = 2 and department = 3")));
            Assert.Equal(new DateTime(2026, 2, 1), Db.Scalar("select date from personal.dep_enroll where employee = 2 and department = 3 and value = 1"));
            Assert.NotEqual(DBNull.Value, Db.Scalar("select app_changed from personal.employees where id = 2"));
            Assert.Null(Employee.Get(2).ApplicationDate);
            Assert.Equal("02/01/2026", Find<TextBox>(form, "EnrollDate").Text);
            Assert.True(Find<CheckBox>(form, "chkSupervisoryVisit").Enabled);
        }
    }

    [Fact]
    public void EnrollItemsOfTheDepartment()
    {
        Db.Clients(People);
        Employee eve = Employee.Get(1);
        // Only department 3's three rows are returned, in date order, with states on, off, on; the
        // department 4 row is left out.
        Assert.Equal(new[] { 1u, 0u, 1u }, eve.Profile.GetItems(typeof(Employee.EnrollItem)).Cast<Common.StateDataItem>().Select(x => x.State));
        // On 2025-03-01 the enrollment of 2025-01-10 applies, and on 2025-07-01 the discharge of
        // 2025-06-01 does. By 2025-10-01 she had been enrolled again on 09-01, so there is no
        // discharge.
        Assert.Equal(new DateTime(2025, 1, 10), eve.EnrollDate(new DateTime(2025, 3, 1), false).Date);
        Assert.Equal(new DateTime(2025, 6, 1), eve.DischargeDate(new DateTime(2025, 7, 1), false).Date);
        Assert.Null(eve.DischargeDate(new DateTime(2025, 10, 1), false));
        Assert.Null(eve.ApplicationDate);
        Assert.Equal(new DateTime(2026, 1, 15), Employee.Get(2).ApplicationDate.Date);
    }

    [Fact]
    public void LayoutBuildsControlsFillsSilentlyAndUndoesCancelledEdits()
    {
        TableLayoutFormat format = new TableLayoutFormat();
        // The layout has three columns: tblPhoto spans two rows, the group holds a nested table,
        // and a value cell has a button.
        XmlTextReader reader = new XmlTextReader(@"<layout><TABLE columns='3'>
            <row><label text='Name' /><text member='name' /><table name='tblPhoto' rowspan='2' /></row>
            <row><date member='born' /><lookup member='sex' lookup='sex' /></row>
            <row><check member='flag' name='chk' /><idlist member='langs' lookup='sex' /><button name='btn' text='Go' /></row>
            <row><group name='box' text='Address'><table name='addr'><row><value member='info' button='...' /></row></table></group></row>
            </TABLE></layout>", XmlNodeType.Document, null);
        // The reader is moved onto the TABLE element before LoadXml. The name is compared in upper
        // case, so any case matches.
        while (reader.Read() && reader.Name.ToUpper() != "TABLE") { }
        Assert.True(format.LoadXml(reader));
        format.GetCell("box").Table.Rows.Add(new RowLayoutFormat(new CellLayoutFormat(CellLayoutFormat.Kinds.Text, "added")));

        DateFieldTable tbl = new DateFieldTable();
        // Both the lookup and the idlist use "sex": ids 1 and 2 become Male and Female, at indexes
        // 0 and 1.
        tbl.GetLookupValues = name => name == "sex" ? new List<DataModel.DictItem> { DataModel.DictItem.Special(1, "Male"), DataModel.DictItem.Special(2, "Female") } : null;
        TableLayoutPanel panel = new TableLayoutPanel();
        Assert.True(tbl.Make(format, panel, null));
        Assert.IsType<TextBox>(tbl.get("name"));
        Assert.IsType<TableLayoutPanel>(tbl.get("tblPhoto"));
        Assert.IsType<ComboBox>(tbl.get("sex"));
        Assert.IsType<CheckedListBox>(tbl.get("langs"));
        Assert.IsType<Button>(tbl.get("btn"));
        Assert.IsType<GroupBox>(tbl.get("addr").Parent);
        // The value cell, which has a button, is read-only, and its list value is shown one item
        // per line.
        Assert.True(((TextBox)tbl.get("info")).ReadOnly);
        Assert.NotNull(tbl.get("added"));
        Assert.Null(tbl.get("nothing"));
        Assert.Equal(tbl.get("born"), panel.GetControlFromPosition(0, 1));

        Dictionary<string, object> values = new Dictionary<string, object> { { "name", "Ann" }, { "added", "" }, { "born", new DTime(new DateTime(1950, 5, 1)) }, { "sex", 2 }, { "flag", 1 }, { "langs", new List<uint> { 1 } }, { "info", new List<string> { "a", "b" } } };
        List<string> sets = new List<string>();
        bool accept = false;
        tbl.GetTextMember += (s, e) => e.Text = (string)values[e.Member];
        tbl.GetDateMember += (s, e) => e.date = (DTime)values[e.Member];
        tbl.GetValueMember += (s, e) => e.Value = values.ContainsKey(e.Member) ? values[e.Member] : null;
        tbl.GetIdListMember += (s, e) => e.Value = (List<uint>)values[e.Member];
        // Set events arrive with Cancel already true. A handler must clear it to accept, and while
        // accept is false the cancel is kept.
        tbl.SetValueMember += (s, e) => { sets.Add(e.Member + "=" + e.NewValue); Assert.True(e.Cancel); e.Cancel = !accept; };
        tbl.SetDateMember += (s, e) => { sets.Add(e.Member + "=" + e.NewValue); e.Cancel = !accept; };
        tbl.SetIdListMember += (s, e) => { sets.Add(e.Member + "=" + string.Join(",", e.NewValue)); e.Cancel = !accept; };
        tbl.FillMembers();
        tbl.FillMembers("n");
        Assert.Empty(sets);
        Assert.Equal("05/01/1950", tbl.get("born").Text);
        Assert.Equal("Female", tbl.get("sex").Text);
        Assert.True(((CheckBox)tbl.get("chk")).Checked);
        Assert.Equal(new[] { 0 }, ((CheckedListBox)tbl.get("langs")).CheckedIndices.Cast<int>());
        Assert.Equal("a" + Environment.NewLine + "b", tbl.get("info").Text);

        ((CheckBox)tbl.get("chk")).Checked = false;
        Edit(tbl.get("name"), "Bea");
        Edit(tbl.get("born"), "");
        ((CheckedListBox)tbl.get("langs")).SetItemChecked(1, true);
        // Each user change raises one set event, in order: the box as False, the cleared date as
        // empty, and the id list as 1,2 after Female is ticked.
        Assert.Equal(new[] { "flag=False", "name=Bea", "born=", "langs=1,2" }, sets);
        // With every change cancelled, each control shows its earlier value again.
        Assert.True(((CheckBox)tbl.get("chk")).Checked);
        Assert.Equal("Ann", tbl.get("name").Text);
        Assert.Equal("05/01/1950", tbl.get("born").Text);
        Assert.Equal(new[] { 0 }, ((CheckedListBox)tbl.get("langs")).CheckedIndices.Cast<int>());

        accept = true;
        // Text that is not a date raises no set event, so the count stays at 4.
        Edit(tbl.get("born"), "not a date");
        Assert.Equal(4, sets.Count);
        Edit(tbl.get("born"), "2/3/1951");
        Edit(tbl.get("name"), "Bea");
        // An accepted date is shown in MM/dd/yyyy form: 2/3/1951 becomes 02/03/1951.
        Assert.Equal(new[] { "born=02/03/1951", "name=Bea" }, sets.Skip(4));
        Assert.Equal("02/03/1951", tbl.get("born").Text);
        Assert.Equal("Bea", tbl.get("name").Text);
    }
}
