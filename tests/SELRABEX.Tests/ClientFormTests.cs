/*
 * Drives the client form through its buttons and dialogs against a test database and checks what
 * each action writes to the client tables, the history table and the form's own boxes. Each test
 * loads the People and Cloud scripts through Db.Clients, then opens the form on one or more client
 * ids with Open. Dialog runs a click while a timer watches for the modal window it opens, hands
 * that window to a step that fills it in, and answers message boxes with OK. It counts those
 * message boxes, so a test can assert whether an error was shown. Find, Field and Edit are not
 * defined here and come through the static import of Forms.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SELRABEX.UI;
using Xunit;
using static Forms;

public class ClientFormTests
{
    /// <summary>
    /// Three local clients: client 1 has a remote id, an enrollment and a language id, client 2 has
    /// no remote id, and client 3 has no Medicaid number. The lookup tables are emptied and
    /// refilled so their ids are fixed. The two type-4 history rows give the history window a
    /// second entry, where only the row naming client 1 is expected.
    /// </summary>
    const string People = @"insert into clients (id, firstName, lastName, midName, d_birth, ssn, medicaid, state, zip, address, room, city, county, language, remoteId)
            values (1, 'Ann', 'Adams', 'B', '1940-03-05', '123456789', 'MA100', 'OK', '74104', '12 Oak St', '4B', 'Tulsa', 1, '1', 7),
            (2, 'Bob', 'Brown', '', '1945-07-09', '987654321', 'MB200', 'OK', '74012', '9 Elm Ave', '', 'Broken Arrow', 2, '', null),
            (3, 'Cy', 'Cole', '', null, '111223333', '', '', '', '', '', '', null, '', null);
        insert into client_enroll (client, date, value) values (1, '2025-01-10', 1);
        delete from languages; delete from refferals; delete from screenings; delete from progress_notes;
        insert into languages (id, name) values (1, 'English'), (2, 'Spanish'), (3, 'Vietnamese');
        insert into refferals (id, name) values (1, 'Hospital'), (2, 'Family');
        insert into history (record, type, text, refvalue, user, date) values (10, 4, 'client<=>1<;>len<=>8', 0, 1, now()), (11, 4, 'client<=>11', 0, 1, now())";
    /// <summary>
    /// Cloud clients 7 and 8 carry the Medicaid numbers of local clients 1 and 2, so linking client
    /// 2 finds id 8. The lookup values give the county names, the lockin_providers rows give the
    /// program choices, and icd10_codes gives one code with its description.
    /// </summary>
    const string Cloud = @"delete from clients; delete from reg_packages;
        insert into clients (id, medicaid, lastname, firstname) values (7, 'MA100', 'Adams', 'Ann'), (8, 'MB200', 'Brown', 'Bob');
        insert into lookup_values (id, header, value, sort) values (1, 1, 'Tulsa', 1), (2, 1, 'Wagoner', 2);
        insert into lockin_providers (id, shortname) values (1, 'ADvantage'), (2, 'SPW');
        insert into icd10_codes values ('J44.9', 'COPD')";

    /// <summary>
    /// Setting the working directory makes relative paths resolve against the test output folder.
    /// The ids go into the form's list in the given order, which the prior and next buttons walk.
    /// ids must not be empty, since ids[0] is read.
    /// </summary>
    static ClientForm Open(params uint[] ids)
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        ClientForm form = new ClientForm();
        foreach (uint id in ids) form.AddClient(id);
        form.Show();
        Assert.True(form.LoadClient(ids[0]));
        return form;
    }

    /// <summary>
    /// Invokes a private parameterless instance method by name; an unknown or public name makes
    /// GetMethod return null, and the call then throws.
    /// </summary>
    static void Call(object o, string method)
    {
        o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[0]);
    }

    /// <summary>
    /// Converting to long lets assertions compare against literals such as 0L, whatever numeric
    /// type the driver returns for count(*).
    /// </summary>
    static long Count(string sql)
    {
        return Convert.ToInt64(Db.Scalar(sql));
    }

    /// <summary>
    /// Runs the action; the program's dialog it opens is handed to step, then closed; message
    /// boxes are answered OK. Gives the number of message boxes.
    /// </summary>
    static int Dialog(Action action, Action<Form> step = null)
    {
        int messages = 0;
        // With no step, done starts true, so the first non-message modal form is simply closed.
        // busy keeps ticks from closing a form while its step is still running.
        bool done = step == null, busy = false;
        // This timer ticks on the UI thread's message loop, which a modal form's own loop keeps
        // pumping, so ticks still arrive while action is blocked showing the dialog.
        using (Timer timer = new Timer { Interval = 300 })
        {
            timer.Tick += (s, e) =>
            {
                // The last modal form in OpenForms is taken as the topmost, so a message opened
                // over a dialog is answered before the dialog itself.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
                if (f == null) return;
                // Any modal form whose type lives in the System.Windows.Forms namespace counts as
                // a message and is dismissed with OK.
                if (f.GetType().Namespace == "System.Windows.Forms") { messages++; f.DialogResult = DialogResult.OK; }
                else if (!done)
                {
                    // Later, so that ticks go on for the message boxes the step opens.
                    done = busy = true;
                    // After step returns, the form is closed only if it is still visible and step
                    // set no DialogResult. Setting DialogResult on a modal form already ends it.
                    f.BeginInvoke((Action)(() => { step(f); busy = false; if (f.Visible && f.DialogResult == DialogResult.None) f.Close(); }));
                }
                else if (!busy) f.Close();
            };
            timer.Start();
            // action returns once every dialog it opened has been closed, and disposing the timer
            // then stops further ticks.
            action();
        }
        return messages;
    }

    static void Click(Form f, string text)
    {
        // Matches by caption; First throws if no descendant button has that text.
        Descendants(f).OfType<Button>().First(b => b.Text == text).PerformClick();
    }

    /// <summary>
    /// Goes depth-first, each parent before its children, because Controls holds only direct
    /// children.
    /// </summary>
    static System.Collections.Generic.IEnumerable<Control> Descendants(Control c)
    {
        foreach (Control child in c.Controls)
        {
            yield return child;
            foreach (Control d in Descendants(child)) yield return d;
        }
    }

    [Fact]
    public void FieldsSaveWithHistoryUndoFailedEditPriorNextReadOnlyHistory()
    {
        Db.Clients(People, Cloud);
        using (ClientForm form = Open(1, 2))
        {
            Assert.Equal("Adams", Find<TextBox>(form, "LastName").Text);
            Assert.Equal("English", Find<TextBox>(form, "Language").Text);
            Assert.Equal("01/10/2025", Find<TextBox>(form, "EnrollDate").Text);
            Assert.Equal("Adams, Ann", Find<TextBox>(form, "General.Name").Text);
            Assert.IsType<PictureBox>(Find<TableLayoutPanel>(form, "tblPhoto").GetControlFromPosition(0, 0));
            // Client 1 has a remote id and client 2 has none, and only client 1's SSN box is
            // read-only. RemoteClientLink sees client 2's box turn read-only once it is linked.
            Assert.True(Find<TextBox>(form, "SSN").ReadOnly);
            Assert.False(Find<TextBox>(form, "Phone2").ReadOnly);

            Edit(Find<TextBox>(form, "Phone2"), "555-0199");
            Assert.Equal("555-0199", Db.Scalar("select phone2 from clients where id = 1"));
            Assert.Equal("Phone2<=>'555-0199'", Db.Scalar("select text from history where type = 1 and record = 1"));
            TextBox state = Find<TextBox>(form, "State");
            // The over-long state is refused: exactly one message box appears, and both the box
            // and the column keep the old value.
            Assert.Equal(1, Dialog(() => Edit(state, "a state name far too long for its column")));
            Assert.Equal("OK", state.Text);
            Assert.Equal("OK", Db.Scalar("select state from clients where id = 1"));

            Find<Button>(form, "btnHistory").PerformClick();
            // Single fails the test unless exactly one history window is open.
            DataGridView rows = Descendants(Application.OpenForms.OfType<HistoryForm>().Single()).OfType<DataGridView>().Single();
            ComboBox decoders = Descendants(Application.OpenForms.OfType<HistoryForm>().Single()).OfType<ComboBox>().Single();
            Assert.Equal("Adams, Ann B: General", decoders.Text);
            Assert.Equal("Phone2 = '555-0199'", rows.Rows[0].Cells["text"].Value);
            // The second entry shows only the type-4 row naming client 1, with <=> shown as ' = '
            // and <;> as '; '.
            decoders.SelectedIndex = 1;
            Assert.Equal("client = 1; len = 8", rows.Rows.Cast<DataGridViewRow>().Single().Cells["text"].Value);
            HistoryForm.CloseHistory();

            Button next = Find<Button>(form, "btnNextClient");
            next.PerformClick();
            Assert.Equal("Brown", Find<TextBox>(form, "LastName").Text);
            // Client 2 is the last id given to Open, so the next button is disabled on it.
            Assert.False(next.Enabled);
            Assert.False(Find<TextBox>(form, "SSN").ReadOnly);
            Find<Button>(form, "btnPriorClient").PerformClick();
            Assert.Equal("Adams", Find<TextBox>(form, "LastName").Text);
        }
    }

    [Fact]
    public void CopyLegalAddressSavesAllSixOrNone()
    {
        Db.Clients(People, Cloud);
        using (ClientForm form = Open(1))
        {
            Find<Button>(form, "btnRealAddress").PerformClick();
            Assert.False(Find<TableLayoutPanel>(form, "legalAddress").Parent.Visible);
            Assert.True(Find<TableLayoutPanel>(form, "realAddress").Parent.Visible);
            // The trigger rejects any update that sets a non-empty r_zip, so the copy's write
            // fails. The count below then requires that no copied address or city column stayed
            // written.
            Db.Exec("create trigger refuse_zip before update on clients for each row begin if NEW.r_zip <> '' then signal sqlstate '45000' set message_text = 'no zip'; end if; end");
            try
            {
                Assert.Equal(1, Dialog(() => Find<Button>(form, "btnCopyAddress").PerformClick()));
            }
            finally
            {
                // Dropping the trigger in finally keeps it from outliving this block even when the
                // assertion fails.
                Db.Exec("drop trigger refuse_zip");
            }
            Assert.Equal(0L, Count("select count(*) from clients where r_address <> '' or r_city <> ''"));
            Assert.Equal("", Find<TextBox>(form, "r_address").Text);

            Find<Button>(form, "btnCopyAddress").PerformClick();
            // Without the trigger, all six legal-address values land in the r_ columns, and county
            // 1 shows under its cloud lookup name.
            Assert.Equal("12 Oak St|4B|Tulsa|OK|74104|1", Db.Scalar("select concat_ws('|', r_address, r_room, r_city, r_state, r_zip, r_county) from clients where id = 1"));
            Assert.Equal("12 Oak St", Find<TextBox>(form, "r_address").Text);
            Assert.Equal("Tulsa", Find<ComboBox>(form, "r_county").Text);
        }
    }

    [Fact]
    public void RemoteClientLink()
    {
        Db.Clients(People, Cloud);
        using (ClientForm form = Open(2, 3))
        {
            // Not yet in the cloud: no programs to edit.
            Assert.Equal(0, Dialog(() => Find<Button>(form, "ProgramButton").PerformClick()));
            // Client 2's Medicaid number matches cloud client 8. That id is stored as remoteId and
            // logged as a type-1 history row.
            Find<Button>(form, "btnRemoteClient").PerformClick();
            Assert.Equal(8, Convert.ToInt32(Db.Scalar("select remoteId from clients where id = 2")));
            Assert.Equal("remoteId<=>8", Db.Scalar("select text from history where record = 2 and type = 1"));
            Assert.True(Find<TextBox>(form, "SSN").ReadOnly);
            Assert.Equal("Brown, Bob", Find<TextBox>(form, "General.Name").Text);

            // No Medicaid number to find the client by: the error, and no link.
            form.LoadClient(3);
            Assert.Equal(1, Dialog(() => Find<Button>(form, "btnRemoteClient").PerformClick()));
            Assert.Equal(DBNull.Value, Db.Scalar("select remoteId from clients where id = 3"));

            // A Medicaid number the cloud doesn't know: a new cloud client.
            Db.Exec("update clients set medicaid = 'MC300' where id = 3");
            form.LoadClient(3);
            Find<Button>(form, "btnRemoteClient").PerformClick();
            int remote = Convert.ToInt32(Db.Scalar("select remoteId from clients where id = 3"));
            // The new cloud row is read over the cloud connection, and it carries the local
            // Medicaid number and names.
            Assert.Equal("MC300|Cole|Cy", SqlMacros.QueryCommand("select concat_ws('|', medicaid, lastname, firstname) from clients where id = " + remote, Db.Cloud).ExecuteScalar());
        }
    }

    [Fact]
    public void LanguageReferralAndStateItems()
    {
        Db.Clients(People, Cloud);
        using (ClientForm form = Open(1))
        {
            Dialog(() => Find<Button>(form, "LanguageButton").PerformClick(), f =>
            {
                CheckedListBox list = Descendants(f).OfType<CheckedListBox>().Single();
                // Checking index 2 adds the third language to English, so the column becomes '1,3'
                // and the box lists both names.
                list.SetItemChecked(2, true);
                f.DialogResult = DialogResult.OK;
            });
            Assert.Equal("1,3", Db.Scalar("select language from clients where id = 1"));
            Assert.Equal("English,Vietnamese", Find<TextBox>(form, "Language").Text);

            Dialog(() => Find<Button>(form, "refferalButton").PerformClick(), f =>
            {
                // Index 0 saves referral id 2, so a list position and its id are not the same.
                Descendants(f).OfType<ComboBox>().Single().SelectedIndex = 0;
                f.DialogResult = DialogResult.OK;
            });
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("select refferal from screenings")));
            Assert.Equal("Family", Find<TextBox>(form, "refferal").Text);

            Dialog(() => Find<Button>(form, "HoldDateButton").PerformClick(), f =>
            {
                Field<DateTimePicker>(f, "date_").Value = new DateTime(2025, 6, 1);
                Field<TextBox>(f, "comment_").Text = "hospital";
                // Add writes a client_hold row with value 1, the comment and the signed-in user's
                // name, and logs one type-3 history row.
                Click(f, "Add");
            });
            Assert.Equal("hospital|admin", Db.Scalar("select concat_ws('|', comment, userupdate) from client_hold where client = 1 and value = 1 and date = '2025-06-01'"));
            Assert.Equal(1L, Count("select count(*) from history where type = 3 and refvalue = 1"));
            Assert.Equal("06/01/2025", Find<TextBox>(form, "HoldDate").Text);

            Dialog(() => Find<Button>(form, "DischargeDateButton").PerformClick(), f =>
            {
                Field<DateTimePicker>(f, "date_").Value = new DateTime(2025, 7, 1);
                // State index 1 records a discharge, a client_enroll row with value 0, which then
                // shows as the discharge date.
                Field<ComboBox>(f, "state_").SelectedIndex = 1;
                Click(f, "Add");
            });
            Assert.Equal(1L, Count("select count(*) from client_enroll where client = 1 and value = 0 and date = '2025-07-01'"));
            Assert.Equal("07/01/2025", Find<TextBox>(form, "DischargeDate").Text);
        }
    }

    [Fact]
    public void ScheduleWithLinesReplacesItsLines()
    {
        Db.Clients(People, Cloud);
        using (ClientForm form = Open(2))
        {
            // save opens the schedule dialog, creates a schedule only when the list is empty,
            // replaces the grid with two lines and saves. It returns the number of message boxes
            // shown.
            Func<string, string, int> save = (start, units) => Dialog(() => Find<Button>(form, "ScheduleLinesButton").PerformClick(), f =>
            {
                if (Field<ListBox>(f, "schedules_").Items.Count == 0)
                {
                    Field<DateTimePicker>(f, "date_").Value = new DateTime(2025, 3, 1);
                    Click(f, "New schedule");
                }
                DataGridView lines = Field<DataGridView>(f, "lines_");
                lines.Rows.Clear();
                // The columns are the code, seven day flags, the start time, the units and a
                // limit. Here flags 1 and 3 are set, which read back as Mon,Wed.
                lines.Rows.Add("S5125", false, true, false, true, false, false, false, start, units, "All");
                lines.Rows.Add("T1019", false, false, false, false, false, true, false, "1:00 PM", "4", "First");
                Click(f, "Save");
            });
            save("9:00 AM", "8");
            Assert.Equal(1L, Count("select count(*) from client_schedule where client = 2 and date = '2025-03-01'"));
            // weekplan holds one character per day flag, H where set. The limit text 'All' saves
            // as 0 and 'First' as 2.
            Assert.Equal("S5125| H H   |8|09:00:00|0;T1019|     H |4|13:00:00|2", Db.Scalar(
                "select group_concat(concat_ws('|', code, weekplan, totallen, time(start), monthlimit) order by sort separator ';') from client_schedule_lines"));
            // The first save logs three history rows of types 7 or 8 for client 2.
            Assert.Equal(3L, Count("select count(*) from history where type in (7, 8) and refvalue = 2"));
            Assert.StartsWith("S5125:Mon,Wed", Find<TextBox>(form, "ScheduleLines").Text);

            // Lines that can't be read save nothing; saving again replaces the lines.
            Assert.Equal(1, save("noon", "8"));
            save("10:00 AM", "6");
            // Only two lines remain after the last save, and S5125 now holds 6 units.
            Assert.Equal(2L, Count("select count(*) from client_schedule_lines"));
            Assert.Equal(6L, Count("select totallen from client_schedule_lines where code = 'S5125'"));
        }
    }

    [Fact]
    public void DiagnosisSetProgramAndCarePlanWithRecords()
    {
        Db.Clients(People, Cloud);
        using (ClientForm form = Open(1))
        {
            // Diagnoses are stored under cloud id 7, not local id 1. The ICD10 box shows only the
            // first code, with its description.
            Dialog(() => Find<Button>(form, "ICD10Button").PerformClick(), f =>
            {
                Field<DateTimePicker>(f, "date_").Value = new DateTime(2025, 2, 1);
                Field<TextBox>(f, "codes_").Text = "J44.9,I10";
                Click(f, "Add");
            });
            Assert.Equal("7|2025-02-01|J44.9,I10", Db.Scalar("select concat_ws('|', client, startdate, icd) from client_icd"));
            Assert.Equal("J44.9 - COPD", Find<TextBox>(form, "ICD10").Text);

            Dialog(() => Find<Button>(form, "ProgramButton").PerformClick(), f =>
            {
                Field<DateTimePicker>(f, "date_").Value = new DateTime(2025, 4, 1);
                // Program index 1 saves lock-in provider id 2, which shows as that provider's
                // short name.
                Field<ComboBox>(f, "program_").SelectedIndex = 1;
                Click(f, "Add");
            });
            Assert.Equal("7|2025-04-01|2", Db.Scalar("select concat_ws('|', client, date, lockinprovider) from client_lockin_providers"));
            Assert.Equal("SPW", Find<TextBox>(form, "Program").Text);
            Assert.Equal("04/01/2025", Find<TextBox>(form, "ProgramDate").Text);

            // plan starts a new care plan with a from date, a checked to date, a PCP and one
            // record, saves it, and returns the number of message boxes shown.
            Func<string, int> plan = pcp => Dialog(() => Find<Button>(form, "CCPToButton").PerformClick(), f =>
            {
                Click(f, "New plan");
                Field<DateTimePicker>(f, "from_").Value = new DateTime(2025, 5, 1);
                Field<DateTimePicker>(f, "to_").Value = new DateTime(2026, 4, 30);
                Field<DateTimePicker>(f, "to_").Checked = true;
                Field<TextBox>(f, "pcp_").Text = pcp;
                Field<DataGridView>(f, "records_").Rows.Add("goal", "walking");
                Click(f, "Save");
            });
            // A plan that can't be saved leaves neither the plan nor its records.
            Assert.Equal(1, plan(new string('x', 300)));
            Assert.Equal(0L, Count("select count(*) from client_ccp") + Count("select count(*) from client_ccp_records"));
            plan("Dr. Lee");
            Assert.Equal("2025-05-01|2026-04-30|Dr. Lee|goal|walking", Db.Scalar(
                "select concat_ws('|', p.date, p.dateto, p.pcp, r.code, r.value) from client_ccp p join client_ccp_records r on r.owner = p.id where p.client = 1"));
            // The save that succeeds logs one type-9 history row for client 1.
            Assert.Equal(1L, Count("select count(*) from history where type = 9 and refvalue = 1"));
            Assert.Equal("05/01/2025", Find<TextBox>(form, "CCPFrom").Text);
            Assert.Equal("04/30/2026", Find<TextBox>(form, "CCPTo").Text);
        }
    }
}
