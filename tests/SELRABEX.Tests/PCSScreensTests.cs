/*
 * Runs the program's command-line entry points, drives the dialogs they open, and then checks what
 * the database holds. Data empties the extra tables and reseeds People and Cloud through
 * Db.Clients. Steps runs a blocking action while a timer records and closes message boxes and
 * hands each other dialog to the next step. Start runs Main with the given arguments under Steps
 * and requires exit code 0. The tests cover editing, refusing and deleting a visit, protecting
 * paid visits, the attendance review and planning missing RN visits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SELRABEX;
using Xunit;
using static Forms;

public class PCSScreensTests
{
    // Ann and Bob are in program 4, Cy in 5; Bob is billed in 30 minutes. Eve and Gil take PCS
    // visits, Fay does not. Visit 1: Bob with Eve 9-10; 2: Ann with Eve 13-14; 3: Cy cancelled,
    // 03/10 13-14.
    const string People = @"insert into providers (id, alias, name, city, providerid, type) values (4, 'PCS', 'Personal Care', 'Tulsa', 'P1', 0), (5, 'PCS2', 'Home Aides', 'Tulsa', 'P2', 0);
        insert into clients (id, firstName, lastName, medicaid, remoteId) values (1, 'Ann', 'Adams', 'M1', 501), (2, 'Bob', 'Brown', 'M2', 502), (3, 'Cy', 'Clark', 'M3', 503);
        insert into client_enroll (client, date, value) values (1, '2026-01-01', 1), (2, '2026-01-01', 1), (3, '2026-01-01', 1);
        insert into client_lockin_providers (client, date, lockinprovider) values (501, '2025-01-01', 80), (502, '2025-01-01', 80), (503, '2025-01-01', 81);
        insert into personal.employees (id, firstname, lastname, selrabex_visit) values (1, 'Eve', 'Earl', 1), (2, 'Fay', 'Ford', 0), (3, 'Gil', 'Gray', 1);
        insert into personal.dep_enroll (date, employee, department) values ('2025-01-01', 1, 3), ('2025-01-01', 2, 3), ('2025-01-01', 3, 3);
        insert into cancel_reasons (id, code, name) values (1, 'CH', 'Client in hospital');
        insert into selrabex_visits (id, client, employee, date, status, step, start, len, creason, letter) values
            (1, 2, 1, '2026-03-09', 1, 4, '09:00', 4, null, null), (2, 1, 1, '2026-03-09', 2, 4, '13:00', 4, null, null), (3, 3, 3, '2026-03-10', 4, 4, '13:00', 4, 1, 1);
        insert into letters (id, client, date, text) values (1, 3, '2026-03-12', 'MIF: in hospital');";
    /// <summary>
    /// Lock-in providers 80 and 81 map the clients' remote ids to provider ids 4 and 5. Bob's
    /// billing row with unittype 1 is what the note above calls billed in 30 minutes.
    /// </summary>
    const string Cloud = @"insert into lockin_providers (id, shortname, dbid) values (80, 'PCS', 4), (81, 'PCS2', 5);
        insert into billing_info (medicaid, date, providertype, unittype) values ('M2', '2026-01-01', 0, 1)";

    static void Data(string sql = "")
    {
        // Db.Clients does not empty these tables, so each test clears them here.
        foreach (string t in new[] { "letters", "report_notes", "locked_dates", "paid_visits", "company" })
            Db.Exec("delete from " + t);
        Db.Clients(People + sql, Cloud);
    }

    /// <summary>
    /// Runs action; on each tick a message box's text is noted and the box closed, or else the
    /// next step runs, after the tick, on the newest shown form (a dialog the last step opened).
    /// A failed step cancels the dialogs and is thrown after action.
    /// </summary>
    static List<string> Steps(Action action, params Action<Form>[] steps)
    {
        List<string> messages = new List<string>();
        int next = 0;
        Exception failed = null;
        using (Timer timer = new Timer { Interval = 250 })
        {
            timer.Tick += (s, e) =>
            {
                // The newest visible form is taken as the one waiting for an answer; hidden forms
                // are skipped.
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null) return;
                // A form with a private msgbox_text field is the program's message box: its text
                // is noted and it is closed with OK, without using up a step.
                FieldInfo text = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    messages.Add((string)text.GetValue(top));
                    top.DialogResult = DialogResult.OK;
                }
                else if (failed != null)
                    top.DialogResult = DialogResult.Cancel;
                else if (next < steps.Length)
                {
                    Action<Form> step = steps[next++];
                    // BeginInvoke runs the step after the tick returns, so a step that opens its
                    // own dialog does not block the timer. The step's exception is kept rather
                    // than thrown into the message loop, and later ticks then cancel each
                    // remaining dialog so that action can return.
                    top.BeginInvoke((Action)(() => { try { step(top); } catch (Exception ex) { failed = ex; } }));
                }
            };
            timer.Start();
            action();
        }
        // The failure is rethrown only after action has returned. Every step must have run; fewer
        // means an expected dialog never showed.
        if (failed != null) throw failed;
        Assert.Equal(steps.Length, next);
        return messages;
    }

    /// <summary>
    /// The program's start with the command.
    /// </summary>
    static List<string> Start(string[] args, params Action<Form>[] steps)
    {
        // Main is a non-public static method of SELRABEX.Program, reached through the assembly
        // that holds SELRABEXVisitForm; Invoke returns its int exit code.
        MethodInfo main = typeof(SELRABEXVisitForm).Assembly.GetType("SELRABEX.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        return Steps(() => Assert.Equal(0, main.Invoke(null, new object[] { args })), steps);
    }

    static object Scalar(string sql)
    {
        // Convert.ToString turns DBNull into an empty string and numbers into text, so the results
        // compare as strings.
        return Convert.ToString(Db.Scalar(sql));
    }

    [Fact]
    public void VisitDialogShowsTheVisitAndOkSavesIt()
    {
        Data();
        // The arguments "visit 1" open the visit dialog for Bob's 9:00 visit with Eve.
        List<string> messages = Start(new[] { "visit", "1" }, f =>
        {
            Assert.Equal("03/09/2026", Field<Button>(f, "btnDate").Text);
            Assert.Equal("9:00 AM - 10:00 AM", Field<Button>(f, "btnShift").Text);
            Assert.Equal("Brown, Bob", Field<Button>(f, "btnClient").Text);
            ComboBox employees = Field<ComboBox>(f, "cobEmployees");
            // Fay does not take PCS visits, so she is not offered.
            Assert.Equal(new[] { "Earl, Eve", "Gray, Gil" }, employees.Items.Cast<Employee>().Select(x => x.FullName));
            Assert.Equal(1u, (employees.SelectedItem as Employee).Id);
            Assert.Equal(SELRABEXVisit.Statuses.Planned, Field<ComboBox>(f, "cobStatuses").SelectedItem);
            Assert.False(Field<ComboBox>(f, "cobCancel").Visible);
            Assert.False(Field<Button>(f, "btnLetter").Visible);
            // Bob is billed in 30 minutes: the 15-minute visit shows red until the unit flips.
            Button unit = Field<Button>(f, "btnUnitType");
            Assert.Equal("15 min", unit.Text);
            Assert.Equal(Color.Red, unit.BackColor);
            unit.PerformClick();
            Assert.Equal("30 min", unit.Text);
            Assert.NotEqual(Color.Red, unit.BackColor);
            Button priv = Field<Button>(f, "btnPrivate");
            // Each click toggles the private mark, so three clicks read JF, empty, JF.
            Assert.Equal(new[] { "JF", "", "JF" }, Enumerable.Range(0, 3).Select(i => { priv.PerformClick(); return priv.Text; }));
            // Choosing Cancelled shows the cancel reason list and the letter button.
            Field<ComboBox>(f, "cobStatuses").SelectedItem = SELRABEXVisit.Statuses.Cancelled;
            Assert.True(Field<ComboBox>(f, "cobCancel").Visible);
            Assert.True(Field<Button>(f, "btnLetter").Visible);
            Field<ComboBox>(f, "cobCancel").SelectedIndex = 0;
            Field<TextBox>(f, "teComment").Text = "Called off";
            Field<Button>(f, "btnDate").PerformClick();
        }, f => { ((Utils.Dialog.AskDate)f).Date = new DTime(new DateTime(2026, 3, 11)); f.DialogResult = DialogResult.OK; },
        // A new date keeps the edits.
        f => Field<Button>(f, "btnOk").PerformClick());
        Assert.Empty(messages);
        // 4 units of 15 minutes are saved as 2 of 30.
        Assert.Equal("2026-03-11|4|1|JF|3|2|Called off", Scalar("select concat_ws('|', date, status, creason, code, step, len, comment) from selrabex_visits where id = 1"));
    }

    [Fact]
    public void VisitDialogRefusesLockedDatesAndConflictsCancelKeepsItAndDeleteDeletes()
    {
        // 03/02 is locked, so picking it below leaves the date at 03/09.
        Data("insert into locked_dates (date) values ('2026-03-02');");
        // These build steps: date answers an AskDate, client picks from the client list, and
        // shift13 sets a 13:00 start.
        Func<DateTime, Action<Form>> date = d => f => { ((Utils.Dialog.AskDate)f).Date = new DTime(d); f.DialogResult = DialogResult.OK; };
        Func<uint, Action<Form>> client = id => f => { Field<ListBox>(f, "list_").SelectedItem = Client.Get(id); f.DialogResult = DialogResult.OK; };
        Action<Form> shift13 = f => { Field<DateTimePicker>(f, "start_").Value = DateTime.Today.AddHours(13); f.DialogResult = DialogResult.OK; };
        List<string> messages = Start(new[] { "visit", "1" },
            f => Field<Button>(f, "btnDate").PerformClick(), date(new DateTime(2026, 3, 2)),
            f => Assert.Equal("03/09/2026", Field<Button>(f, "btnDate").Text),
            // Eve is busy with Ann at 13:00: the shift is refused with the week's message.
            f => Field<Button>(f, "btnShift").PerformClick(), shift13,
            f => Assert.Equal("9:00 AM - 10:00 AM", Field<Button>(f, "btnShift").Text),
            // Ann, free at 9:00, takes the visit; on 03/10 at 13:00 Cy is busy and Ann stays.
            f => Field<Button>(f, "btnClient").PerformClick(), client(1),
            f => Assert.Equal("Adams, Ann", Field<Button>(f, "btnClient").Text),
            f => Field<Button>(f, "btnDate").PerformClick(), date(new DateTime(2026, 3, 10)),
            f => Field<Button>(f, "btnShift").PerformClick(), shift13,
            f => Field<Button>(f, "btnClient").PerformClick(), client(3),
            f => { Assert.Equal("03/10/2026", Field<Button>(f, "btnDate").Text); Assert.Equal("1:00 PM - 2:00 PM", Field<Button>(f, "btnShift").Text); },
            f => Assert.Equal("Adams, Ann", Field<Button>(f, "btnClient").Text),
            f => Field<Button>(f, "btnDate").PerformClick(), date(new DateTime(2026, 3, 9)),
            // Ok with the conflict shows the message and the dialog stays.
            f => Field<Button>(f, "btnOk").PerformClick(),
            f => { Assert.True(f.Visible); Field<Button>(f, "button2").PerformClick(); });
        // Only two message boxes are recorded, because the locked date and Cy's conflict on 03/10
        // are refused without one. The first comes from the shift change, and the second from Ok
        // with Ann at 13:00 on 03/09, where her visit 2 already is.
        Assert.Equal(new[] { "Employee Earl, Eve already busy in interval 1:00 PM - 2:00 PM on 03/09/2026",
            "Client Adams, Ann already busy in interval 1:00 PM - 2:00 PM on 03/09/2026" }, messages);
        // button2 closes without saving, so the seeded client, date and start are unchanged.
        Assert.Equal("2|2026-03-09|09:00:00", Scalar("select concat_ws('|', client, date, start) from selrabex_visits where id = 1"));

        // A single step is enough: Delete closes the dialog and the row is gone.
        Start(new[] { "visit", "1" }, f => Field<Button>(f, "btnDelete").PerformClick());
        Assert.Equal("0", Scalar("select count(*) from selrabex_visits where id = 1"));
    }

    [Fact]
    public void APaidVisitWithACriticalChangeIsNeitherSavedNorDeleted()
    {
        Data("insert into paid_visits (visit) values (2);");
        const string paid = "This visit is already paid to employee. You can't modify or delete it";
        Func<string, Action<Form>> click = name => f => Field<Button>(f, name).PerformClick();
        // Delete is refused, and a status change to Billable is refused on Ok. Delete is refused
        // again. Then the status goes back to Visited, the seeded status, with the employee
        // changed, and that is refused on Ok; button2 leaves.
        List<string> messages = Start(new[] { "visit", "2" },
            click("btnDelete"), f => Field<ComboBox>(f, "cobStatuses").SelectedItem = SELRABEXVisit.Statuses.Billable, click("btnOk"), click("btnDelete"),
            f => { Field<ComboBox>(f, "cobStatuses").SelectedItem = SELRABEXVisit.Statuses.Visited; Field<ComboBox>(f, "cobEmployees").SelectedIndex = 1; },
            click("btnOk"), click("button2"));
        Assert.Equal(new[] { paid, paid, paid, paid }, messages);
        // Status 2 and employee 1 are still the seeded ones.
        Assert.Equal("2|1", Scalar("select concat_ws('|', status, employee) from selrabex_visits where id = 2"));

        // Edits that are not critical are saved.
        messages = Start(new[] { "visit", "2" }, f => { Field<TextBox>(f, "teComment").Text = "Late"; Field<Button>(f, "btnOk").PerformClick(); });
        Assert.Empty(messages);
        Assert.Equal("Late", Scalar("select comment from selrabex_visits where id = 2"));
    }

    [Fact]
    public void AttendanceReviewListsVisitsNotesAndLettersAndEditsNotes()
    {
        // Ann's notes: the whole month, the day of her visit, one from 03/12 and one from 03/20.
        Data(@"insert into report_notes (client, date, dateto, text) values (1, '2026-03-01', '2026-03-31', 'Month'), (1, '2026-03-09', '2026-03-09', 'Day'),
            (1, '2026-03-12', '2026-04-02', 'Later'), (1, '2026-03-20', '2026-03-25', 'Apart'), (2, '2026-03-01', '2026-03-31', 'Bob');");
        // A date of 03/17 opens March: the visits of 03/09 and 03/10 are listed.
        MonthlyReport form = new MonthlyReport(new DateTime(2026, 3, 17));
        form.Show();
        DataGridView gv = Field<DataGridView>(form, "gvTable");
        Func<string, string[]> column = name => gv.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => Convert.ToString(r.Cells[name].Value)).ToArray();
        // Each client has a heading row with the name, followed by a row for each visit.
        Assert.Equal(new[] { "Adams, Ann", "03/09/2026", "Brown, Bob", "03/09/2026", "Clark, Cy", "03/10/2026" }, column("cDate"));
        // A length of 4 units shows as 4U (1:00).
        Assert.Equal(new[] { "", "4U (1:00)", "", "4U (1:00)", "", "4U (1:00)" }, column("cLen"));
        Assert.Equal(new[] { "", "Visited", "", "Planned", "", "Cancelled" }, column("cStatus"));
        // CH is the code of cancel reason 1, which is given to Cy's cancelled visit.
        Assert.Equal(new[] { "", "", "", "", "", "CH" }, column("cReasonLetter"));
        Assert.Equal(new[] { "", "", "", "", "", "MIF: in hospital" }, column("cLetter"));
        // Cy's note comes from the letter; Bob's began before the visit and is painted yellow.
        Assert.Equal(new[] { "", "Day", "", "", "", "MIF: in hospital" }, column("cReport"));
        // Row 3 is Bob's visit row.
        Assert.Equal(Color.Yellow, gv.Rows[3].Cells["cReport"].Style.BackColor);
        Color back = Color.White, fore = Color.Black;
        (gv.Rows[5].Tag as SELRABEXVisit).GetDrawColors(ref back, ref fore);
        // The cancelled visit's row takes the background that its own GetDrawColors gives.
        Assert.Equal(back, gv.Rows[5].DefaultCellStyle.BackColor);

        // A double-click on a column header (row -1) or a row header (column -1), as .NET raises
        // it, does nothing.
        MethodInfo dbl = typeof(MonthlyReport).GetMethod("gvTable_CellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
        // The arguments are column then row, so these hit a column header and a row header.
        dbl.Invoke(form, new object[] { gv, new DataGridViewCellEventArgs(2, -1) });
        dbl.Invoke(form, new object[] { gv, new DataGridViewCellEventArgs(-1, 1) });
        typeof(MonthlyReport).GetMethod("gvTable_CellMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form, new object[] { gv, new DataGridViewCellMouseEventArgs(6, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)) });

        // button1 saves, and the note made from Cy's letter is stored under the visit's date,
        // 03/10, not the letter's 03/12.
        Field<Button>(form, "button1").PerformClick();
        Assert.Equal("3|2026-03-10", Scalar("select concat_ws('|', client, date) from report_notes where text = 'MIF: in hospital'"));

        // The edited day note replaces the notes that start, end or lie around 03/09..03/12; Delete removes it.
        Action<int> edit = row => typeof(DataGridView).GetMethod("OnCellMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(gv, new object[] { new DataGridViewCellMouseEventArgs(gv.Columns["cReport"].Index, row, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)) });
        List<DateTime[]> others = null;
        Steps(() => edit(1), f =>
        {
            ReportNoteForm n = (ReportNoteForm)f;
            Assert.Equal("Day", n.Text);
            others = n.Intervals;
            n.Text = "Day off";
            n.To = new DateTime(2026, 3, 12);
            n.DialogResult = DialogResult.OK;
        });
        // Three other note intervals were offered to the dialog.
        Assert.Equal(3, others.Count);
        // Month and Later are gone. Apart, 03/20 to 03/25, lies outside 03/09 to 03/12, and Bob's
        // note belongs to another client.
        Assert.Equal("Apart,Bob,Day off,MIF: in hospital", Scalar("select group_concat(text order by text) from report_notes"));
        Assert.Equal("03/09/2026 - 03/12/2026", gv.Rows[1].Cells["cReportDate"].Value);
        // Abort is the answer that the note dialog treats as Delete.
        Steps(() => edit(1), f => f.DialogResult = DialogResult.Abort);
        Assert.Equal("Apart,Bob,MIF: in hospital", Scalar("select group_concat(text order by text) from report_notes"));

        // PRINT previews, and the preview's print button prints to the default printer, whose
        // PDF lands in ~/PDF; another program reloads the list.
        gv.Rows[0].Cells["cPrint"].Value = true;
        // The count of files in HOME/PDF shows whether a new PDF appeared.
        string pdfs = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
        Func<int> printed = () => Directory.Exists(pdfs) ? Directory.GetFiles(pdfs).Length : 0;
        int before = printed();
        Steps(() => Field<Button>(form, "button2").PerformClick(), f =>
        {
            ToolBar bar = Assert.IsType<PrintPreviewDialog>(f).Controls.OfType<ToolBar>().Single();
            // The preview's first toolbar button prints; ToolBar.OnButtonClick is called by
            // reflection to press it.
            typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(bar.Buttons[0]) });
            f.DialogResult = DialogResult.Cancel;
        });
        // The file may appear later, so this waits up to 60 polls of 500 ms, 30 seconds in all.
        for (int i = 0; i < 60 && printed() == before; i++) System.Threading.Thread.Sleep(500);
        Assert.Equal(before + 1, printed());
        // Index 2 of the providers list shows only Cy's rows.
        Field<ComboBox>(form, "cobProviders").SelectedIndex = 2;
        Assert.Equal(new[] { "Clark, Cy", "03/10/2026" }, column("cDate"));
        form.Close();

        // Closing saves the notes made from letters too; the weekly review shows its week.
        Db.Exec("delete from report_notes where client = 3");
        form = new MonthlyReport(new DateTime(2026, 3, 10), true);
        form.Show();
        gv = Field<DataGridView>(form, "gvTable");
        Assert.Equal(new[] { "Clark, Cy", "03/10/2026" }, column("cDate"));
        form.Close();
        // Cy's note was deleted above, so the one row here was written again when the weekly
        // review closed.
        Assert.Equal("1", Scalar("select count(*) from report_notes where client = 3"));
    }

    [Fact]
    public void MissingRNVisitsArePlannedAllOrNone()
    {
        // Without schedules the interval is 90 days: Ann is due 04/10, Bob 04/20, Cy in March.
        Data(@"insert into rn_visits (client, employee, date, status, step, start, len) values
            (1, 1, '2026-01-10', 2, 4, '09:00', 4), (2, 1, '2026-01-20', 2, 4, '10:00', 4), (3, 3, '2025-12-01', 2, 4, '11:00', 4);");
        // rnmissing with 2026-04 opens the planning form for April.
        List<string> messages = Start(new[] { "rnmissing", "2026-04" }, f =>
        {
            DataGridView gv = Field<DataGridView>(f, "gv");
            Assert.Equal("Plan visits on 2026, April", f.Text);
            Assert.Equal(new[] { "Adams, Ann|04/10/2026", "Brown, Bob|04/20/2026" },
                gv.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["colClient"].Value + "|" + r.Cells["colDate"].Value));
            // Unchecking, checking and unchecking all leaves every row clear before Bob's is
            // ticked.
            Field<Button>(f, "btnUncheckAll").PerformClick();
            Field<Button>(f, "btnCheckAll").PerformClick();
            Field<Button>(f, "btnUncheckAll").PerformClick();
            gv.Rows[1].Cells["colCheck"].Value = true;
            Field<Button>(f, "btnOK").PerformClick();
        });
        // The message heads the list of planned clients, here only Bob.
        Assert.Equal(new[] { "RN visits planned for:\nBrown, Bob" }, messages);
        // The new planned visit, status 1, has Bob's due date and the 10:00 start of his last
        // visit.
        Assert.Equal("2|2026-04-20|10:00:00", Scalar("select concat_ws('|', client, date, start) from rn_visits where status = 1"));

        // Nothing ticked: nothing saved and no message.
        messages = Start(new[] { "rnmissing", "2026-04" }, f => { Field<Button>(f, "btnUncheckAll").PerformClick(); Field<Button>(f, "btnOK").PerformClick(); });
        Assert.Empty(messages);
        // The three seeded visits plus Bob's planned one make 4.
        Assert.Equal("4", Scalar("select count(*) from rn_visits"));

        // A failed save rolls back the ones before it.
        RNVisit bad = new RNVisit(new DateTime(2026, 4, 2), 3, 3, RNVisit.SubTypes.None);
        // A null date makes saving this second visit fail.
        bad.set("date", null);
        bool saved = true;
        // Steps with no steps only records the message boxes; the count staying at 4 shows that
        // the first visit was not kept either.
        messages = Steps(() => saved = RNMissingVisitsForm.DBSaveMessage(new List<RNVisit> { new RNVisit(new DateTime(2026, 4, 1), 1, 1, RNVisit.SubTypes.None), bad }, Db.Conn));
        Assert.False(saved);
        Assert.Single(messages);
        Assert.Equal("4", Scalar("select count(*) from rn_visits"));
    }
}
