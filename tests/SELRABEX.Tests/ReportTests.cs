using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Common;
using RepTable;
using Xunit;

public class ReportTests
{
    const string Programs = "insert into providers (id, alias, name, type) values (4, 'PCS', 'Personal Care', 0), (5, 'RN', 'Nurse Care', 1);";
    const string CloudPrograms = "insert into lockin_providers (id, shortname, dbid) values (80, 'PCS', 4), (81, 'RN', 5);";
    const string Staff = @"insert into personal.employees (id, firstname, lastname, phone1, phone2) values (1, 'Eve', 'Earl', '', ''), (2, 'Fay', 'Ford', '', ''), (3, 'Gil', 'Gray', '', '');
        insert into personal.dep_enroll (date, employee, department) values ('2025-01-01', 1, 3), ('2025-01-01', 2, 3), ('2025-01-01', 3, 3);";

    /// <summary>
    /// Empties the reports' own tables, then fills the clients' and these as Db.Clients does.
    /// </summary>
    static void Data(string sql, string cloudSql = "")
    {
        foreach (string t in new[] { "report_notes", "emp_visits", "week_notes", "company" })
            Db.Exec("delete from " + t);
        foreach (string t in new[] { "doctors", "pharmacies", "client_contacts" })
            Db.CloudExec("delete from " + t);
        Db.Clients(sql, CloudPrograms + cloudSql);
        Company.Load(Db.Conn);
    }

    /// <summary>
    /// Clients first.. with no phones, enrolled on enrolled in the cloud program (80 PCS, 81 RN),
    /// each with a schedule of 8 units on Mon, Wed and Fri.
    /// </summary>
    static string Clients(int first, int n, int program, string enrolled = "2025-06-01")
    {
        StringBuilder sb = new StringBuilder();
        for (int i = first; i < first + n; i++)
            sb.AppendFormat(@"insert into clients (id, firstName, lastName, remoteId) values ({0}, 'Ann', 'L{0:00}', {1});
                insert into client_enroll (client, date, value) values ({0}, '{3}', 1);
                insert into client_lockin_providers (client, date, lockinprovider) values ({1}, '2025-01-01', {2});
                insert into client_schedule (id, client, date) values ({0}, {0}, '{3}');
                insert into client_schedule_lines (owner, totallen, weekplan, start, code) values ({0}, 8, ' H H H ', '2025-01-01 09:00', 'SELRABEX');
                ", i, 500 + i, program, enrolled);
        return sb.ToString();
    }

    /// <summary>
    /// A visit of 2 hours (8 units of 15 minutes) for each client on each date.
    /// </summary>
    static string Visits(int first, int n, uint employee, int hour, int status, params string[] dates)
    {
        return "insert into selrabex_visits (client, employee, date, status, step, start, len) values "
            + string.Join(", ", dates.SelectMany(d => Enumerable.Range(first, n).Select(c => string.Format("({0}, {1}, '{2}', {3}, 4, '{4:00}:00', 8)", c, employee, d, status, hour))))
            + ";";
    }

    static ReportFilter Filter(ReportFilter.TimeDepend time, string date, bool allPrograms)
    {
        ReportFilter f = new ReportFilter();
        f.SetTimeDepend(time, new DateTimePicker { Value = DateTime.Parse(date) });
        CheckedListBox programs = new CheckedListBox();
        foreach (Billing.MedicaidProvider p in Billing.MedicaidProvider.All)
            programs.Items.Add(p, allPrograms || p.ProviderType == KDC.DomainModel.Billing.MedicaidProviderType.ProviderTypeSELRABEX);
        f.SetProgramsDepend(programs);
        return f;
    }

    static int Pages(Reports.PrintReport r)
    {
        return Render(r).Length;
    }

    /// <summary>
    /// Renders every page as the print preview does.
    /// </summary>
    static PreviewPageInfo[] Render(Reports.PrintReport r)
    {
        PrintDocument doc = (PrintDocument)typeof(Reports.PrintReport).GetField("doc_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r);
        PreviewPrintController pc = new PreviewPrintController();
        doc.PrintController = pc;
        doc.Print();
        return pc.GetPreviewPageInfo();
    }

    [Fact]
    public void AttendancePrintsAPagePerProgram()
    {
        Data(Programs + Clients(1, 2, 80) + Clients(3, 1, 81) + Clients(4, 1, 80, "2026-03-11") + Visits(1, 2, 0, 9, 2, "2026-03-02", "2026-03-04")
            + Visits(4, 1, 0, 9, 2, "2026-03-11") + Visits(3, 1, 0, 9, 4, "2026-03-06") + @"
            update selrabex_visits set creason = 1 where status = 4;
            insert into cancel_reasons (id, code, name) values (1, 'CH', 'Client in hospital');
            insert into report_notes (client, date, dateto, text) values (1, '2026-02-20', '2026-03-03', 'Family visit')");
        Reports.AttendanceReport r = new Reports.AttendanceReport(null);
        r.Filter = Filter(ReportFilter.TimeDepend.Month, "2026-03-17", true);
        Assert.True(r.PreloadData(Db.Conn));
        Assert.Equal(2, Pages(r));
        // Printed again, as from the preview, it starts over.
        Assert.Equal(2, Pages(r));

        r = new Reports.AttendanceReport(null);
        r.Filter = Filter(ReportFilter.TimeDepend.Month, "2026-03-01", false);
        Assert.True(r.PreloadData(Db.Conn));
        Assert.Equal(1, Pages(r));

        // Four or five clients of the same length fit a page, six need two.
        Data(Programs + Clients(1, 6, 80));
        r = new Reports.AttendanceReport(null);
        r.Filter = Filter(ReportFilter.TimeDepend.Month, "2026-03-01", true);
        Assert.True(r.PreloadData(Db.Conn));
        Assert.Equal(2, Pages(r));
    }

    [Fact]
    public void WeekClientsPrintMoreClientsThanAPageHolds()
    {
        // A client's block is 3 rows (units, time, aide) and a spacer: six fit a landscape page.
        // The client admitted on Wednesday shows Wednesday and Friday; no RN client, no blank page.
        Data(Programs + Staff + Clients(1, 12, 80) + Clients(13, 1, 80, "2026-03-11")
            + Visits(1, 13, 1, 9, 2, "2026-03-11", "2026-03-13") + Visits(1, 12, 2, 13, 2, "2026-03-09"));
        Reports.WeekClientsReport r = new Reports.WeekClientsReport();
        r.Filter = Filter(ReportFilter.TimeDepend.Day, "2026-03-08", true);
        Assert.True(r.PreloadData(Db.Conn));
        Assert.Equal(3, Pages(r));

        // The RN clients follow on a page of their own.
        Data(Programs + Staff + Clients(1, 12, 80) + Clients(13, 1, 81) + Visits(1, 12, 1, 9, 2, "2026-03-09"));
        r = new Reports.WeekClientsReport();
        r.Filter = Filter(ReportFilter.TimeDepend.Day, "2026-03-08", true);
        Assert.True(r.PreloadData(Db.Conn));
        Assert.Equal(3, Pages(r));
    }

    [Fact]
    public void WeekEmployeesPrintEachEmployeeWhole()
    {
        // Eve has one visit (2 rows), Fay four on one day (8 rows), Gil none: both fit a page.
        Data(Programs + Staff + Clients(1, 5, 80) + Visits(1, 1, 1, 9, 2, "2026-03-09") + Visits(2, 1, 2, 8, 2, "2026-03-10")
            + Visits(3, 1, 2, 10, 2, "2026-03-10") + Visits(4, 1, 2, 12, 2, "2026-03-10") + Visits(5, 1, 2, 14, 2, "2026-03-10"));
        Reports.WeekEmployeesReport r = new Reports.WeekEmployeesReport();
        r.Filter = Filter(ReportFilter.TimeDepend.Day, "2026-03-08", true);
        Assert.True(r.PreloadData(Db.Conn));
        Assert.Equal(1, Pages(r));

        // Fay's 40 visits on one day are taller than a page: her block prints alone on the second
        // page, cut off, and printing ends.
        Data(Programs + Staff + Clients(1, 40, 80) + Visits(1, 1, 1, 9, 2, "2026-03-09") + Visits(1, 40, 2, 8, 2, "2026-03-10"));
        r = new Reports.WeekEmployeesReport();
        r.Filter = Filter(ReportFilter.TimeDepend.Day, "2026-03-08", true);
        Assert.True(r.PreloadData(Db.Conn));
        Assert.Equal(2, Pages(r));
    }

    [Fact]
    public void WeekEmployeePrintsOnePage()
    {
        // On Monday an RN visit starts with the PCS visit, at 9:00.
        Data(Programs + Staff + Clients(1, 2, 80) + Visits(1, 1, 1, 9, 2, "2026-03-09", "2026-03-11") + @"
            insert into rn_visits (client, employee, date, status, step, start, len) values (2, 1, '2026-03-10', 2, 4, '13:00', 4), (2, 1, '2026-03-09', 2, 4, '09:00', 4);
            insert into emp_visits (employee, date, step, start, len) values (1, '2026-03-12', 4, '07:00', 4);
            insert into week_notes (employee, date, note, personalnote) values (1, '2026-03-08', 'Timesheets on Friday', '')");
        WeekAttendance week = new WeekAttendance(1, new DateTime(2026, 3, 12));
        Assert.True(week.Load(Db.Conn));
        Assert.Equal(1, Pages(new Reports.WeekEmployeeReport(week)));
    }

    [Fact]
    public void EmergencyAndClientInformation()
    {
        Data(Programs + Clients(1, 2, 80) + @"
            update clients set doctor = 1, pharmacy = 1, nurse = 1, hospital1 = 1, medicare = 'MC1', advDir = 1, livWill = 0, allergies = 'Peanuts' where id = 1;
            insert into personal.employees (id, firstname, lastname) values (1, 'Ned', 'Nurse');
            insert into client_icd (client, startdate, icd) values (501, '2025-06-01', 'I10,E11.9');
            insert into client_ccp (client, date, smi, symp) values (1, '2025-06-01', 'Hypertension', 'Weakness');
            insert into company (name, address, city, state, zip, phone, fax) values ('Sunrise Care', '1 Main St', 'Atlanta', 'GA', '30301', '555-0100', '555-0101')",
            @"insert into doctors (id, name, upin) values (1, 'Dr. Smith', 'A1');
            insert into pharmacies (id, name, phone) values (1, 'Corner Drugs', '555-8000');
            insert into hospitals (id, name) values (1, 'Grady');
            insert into client_contacts (client, slot, name, relation, address, city) values (501, 1, 'Mary', 'Daughter', '7 Pine Rd', 'Atlanta');
            insert into icd10_codes (code, name) values ('I10', 'Hypertension')");
        Assert.Equal("Sunrise Care", Company.Name);
        // Client 2 has no doctor, pharmacy, nurse, contacts, diagnoses or care plan.
        foreach (uint id in new uint[] { 1, 2 })
        {
            Assert.Equal(2, Pages(new Reports.ClientEmergencyInformation(Client.Get(id), new DateTime(2026, 3, 10))));
            Assert.Equal(1, Pages(new Reports.ClientInformation(Client.Get(id), new DateTime(2026, 3, 10))));
        }

        // The LANGUAGE line names the stored ids: 1,2 prints as the one language named
        // "English,Russian" does; no language prints as an id no language has.
        Db.Exec("delete from languages; insert into languages (id, name) values (1, 'English'), (2, 'Russian'), (3, 'English,Russian')");
        Employee.Language.Load(Db.Conn);
        Func<string, string> page = language =>
        {
            Client.Get(1).set("Language", language);
            using (MemoryStream png = new MemoryStream())
            {
                Render(new Reports.ClientInformation(Client.Get(1), new DateTime(2026, 3, 10)))[0].Image.Save(png, ImageFormat.Png);
                return Convert.ToBase64String(png.ToArray());
            }
        };
        Assert.Equal(page("3"), page("1,2"));
        Assert.Equal(page("9"), page(""));
    }

    [Fact]
    public void TableSizingSpansAndStyles()
    {
        Style s = Style.Parse("fontName:Courier New;fontSize:8;align:center;fontStyle:bold,italic;align:right;cellBackColor:pink;-");
        Assert.Equal("Courier New", s.FontFamily);
        Assert.Equal(8f, s.FontSize);
        Assert.Equal(FontStyle.Bold | FontStyle.Italic, s.FontStyle);
        Assert.Equal(StringAlignment.Far, s.Align);
        Assert.Equal(Color.Pink.ToArgb(), s.CellBackColor.ToArgb());
        Assert.Equal("Arial", Style.Parse("fontFamily:Arial").FontFamily);
        Assert.Equal(10f, Style.Parse("-").FontSize);

        using (Bitmap b = new Bitmap(850, 1100))
        using (Graphics g = Graphics.FromImage(b))
        {
            g.PageUnit = GraphicsUnit.Inch;
            Table t = new Table();
            t.Width = 6;
            t.margin = 0;
            // Adding past the end adds the rows and columns up to the cell; an empty text still
            // makes a cell; nothing starts where no cell was added.
            t.Add(2, 1, "", "");
            Assert.Equal(3, t.Columns.Count);
            Assert.Equal(2, t.Rows.Count);
            Assert.NotNull(t.GetCell(2, 1));
            Assert.Null(t.GetCell(0, 0));

            // A column sized to a cell grows to the widest cell it is sized to, never shrinks;
            // a bigger font measures wider.
            t.Add(0, 0, "WWWWWWWW", "fontSize:10");
            t.Add(0, 1, "W", "fontSize:10");
            t.Columns[0].AdjustWidthByCell(0, g);
            float wide = t.Columns[0].Width;
            t.Columns[0].AdjustWidthByCell(1, g);
            Assert.Equal(wide, t.Columns[0].Width);
            t.Add(1, 0, "WWWWWWWW", "fontSize:20");
            t.Columns[1].AdjustWidthByCell(0, g);
            Assert.True(t.Columns[1].Width > 1.5f * wide);

            // A row sized to a cell grows to its lines; wrapped in a narrow column it needs more.
            t.Rows[1].Height = 0.01f;
            t.Add(0, 1, "one\ntwo\nthree", "fontSize:10");
            t.Rows[1].AdjustHeightByCell(0, g);
            float three = t.Rows[1].Height;
            t.Rows[0].AdjustHeightByCell(0, g);
            Assert.True(three > 2.5f * t.Rows[0].Height);
            t.Add(2, 0, "words that wrap in a narrow column", "fontSize:10");
            t.Rows[0].AdjustHeightByCell(2, g);
            Assert.True(t.Rows[0].Height < three);
            t.Columns[2].Width = 0.5f;
            t.Rows[0].AdjustHeightByCell(2, g);
            Assert.True(t.Rows[0].Height > three);

            // Columns never sized share what the sized ones leave of the table's width; rows
            // never sized get their cells' height at print.
            Table n = new Table();
            n.Location = new PointF(1, 1);
            n.Width = 6;
            n.margin = 0;
            n.Add(0, 0, "a", "");
            n.Columns[0].Width = 2;
            n.Add(2, 0, "b", "");
            n.Add(0, 1, "one\ntwo", "");
            n.AddRowSpace(0.5f);
            RectangleF bounds = new RectangleF();
            n.Print(g, ref bounds);
            Assert.Equal(new PointF(1, 1), bounds.Location);
            Assert.Equal(6f, bounds.Width, 3);
            Assert.Equal(n.Rows.Sum(r => r.Height), bounds.Height, 3);
            Assert.True(n.Rows[1].Height > 1.5f * n.Rows[0].Height);

            // A cell spanning rows that needs more than they give grows the last row never sized;
            // a span past the last row ends there, and removing rows keeps the rest in place.
            Table sp = new Table();
            sp.Width = 4;
            sp.Add(0, 0, "1\n2\n3\n4\n5\n6", "").RowSpan = 9;
            sp.Add(1, 0, "x", "");
            sp.Add(1, 1, "y", "");
            sp.Rows[0].Height = 0.2f;
            sp.Print(g, ref bounds);
            Assert.Equal(0.2f, sp.Rows[0].Height);
            Assert.True(sp.Rows[1].Height > 0.5f);
            sp.RemoveRow(0);
            Assert.Equal("y", (sp.GetCell(1, 0).Element as Text).Value);

            // A cell spanning columns needs only what the other sized columns of its span leave.
            Table cs = new Table();
            cs.margin = 0;
            cs.Add(1, 0, "WWW", "");
            cs.Columns[1].AdjustWidthByCell(0, g);
            cs.Add(0, 1, "WWWWWWWW", "").ColSpan = 2;
            cs.Columns[0].AdjustWidthByCell(1, g);
            Assert.Equal(wide, cs.Columns[0].Width + cs.Columns[1].Width, 3);

            // An object row: text and check boxes by their pairs, all but the last sized with fit.
            Table row = t.AddObjectRow(0, t.Rows.Count, new object[] { "Yes", "fontSize:10", true, "", "a long last column", "" }, g, true);
            Assert.Equal(3, row.Columns.Count);
            Assert.True((row.GetCell(1, 0).Element as Check).Value);
            Assert.True(row.Columns[0].Width > 0 && row.Columns[1].Width > 0);
            Assert.Equal(0f, row.Columns[2].Width);
            Assert.Same(row, t.GetCell(0, t.Rows.Count - 1).Element);
        }
    }

    [Fact]
    public void ReportNotesCoverTheirDateRange()
    {
        Data("");
        string err = "";
        ReportNote a = new ReportNote(1, new DateTime(2026, 2, 25));
        a.set("dateto", new DateTime(2026, 3, 6));
        a.set("text", "From February");
        Assert.True(a.DBSave(Db.Conn, null, ref err), err);
        ReportNote b = new ReportNote(1, new DateTime(2026, 3, 5));
        b.set("text", "One day");
        Assert.True(b.DBSave(Db.Conn, null, ref err), err);
        Assert.True(new ReportNote(2, new DateTime(2026, 4, 1)).DBSave(Db.Conn, null, ref err));
        ReportNote c = new ReportNote(2, new DateTime(2026, 3, 31));
        Assert.True(c.DBSave(Db.Conn, null, ref err));
        Assert.True(c.DBDelete(Db.Conn, null, ref err));

        ReportNote.List_t ls = new ReportNote.List_t();
        Assert.True(ReportNote.Load(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), 0, Db.Conn, ls));
        Assert.Equal(new[] { "From February", "One day" }, ls.Select(n => n.Text));
        ReportNote.ClientDict_t notes = new ReportNote.ClientDict_t();
        notes[1] = new System.Collections.Generic.SortedList<DateTime, ReportNote.List_t>();
        foreach (ReportNote n in ls)
            notes[1][n.Date] = new ReportNote.List_t { n };

        Assert.Equal("From February", ReportNote.Get(1, new DateTime(2026, 3, 1), notes).Text);
        Assert.Equal("One day", ReportNote.Get(1, new DateTime(2026, 3, 5), notes).Text);
        Assert.Equal("From February", ReportNote.Get(1, new DateTime(2026, 3, 6), notes).Text);
        Assert.Null(ReportNote.Get(1, new DateTime(2026, 3, 7), notes));
        Assert.Null(ReportNote.Get(1, new DateTime(2026, 2, 24), notes));
        Assert.Null(ReportNote.Get(2, new DateTime(2026, 3, 5), notes));
    }

    [Fact]
    public void WeekAttendanceRefusesOverlappingVisits()
    {
        // Eve: Ann Mon 9-11, an RN visit Tue 9-10, the office Wed 7-8; Fay: Bob Mon 13-15.
        Data(Programs + Staff + Clients(1, 3, 80) + Visits(1, 1, 1, 9, 2, "2026-03-09") + Visits(2, 1, 2, 13, 2, "2026-03-09") + @"
            insert into rn_visits (client, employee, date, status, step, start, len) values (3, 1, '2026-03-10', 2, 4, '09:00', 4);
            insert into emp_visits (employee, date, step, start, len) values (1, '2026-03-11', 4, '07:00', 4);
            insert into week_notes (employee, date, note, personalnote) values (1, '2026-03-08', 'Week note', 'Own note')");
        WeekAttendance week = new WeekAttendance(1, new DateTime(2026, 3, 11));
        Assert.True(week.Load(Db.Conn));
        Assert.Equal(new DateTime(2026, 3, 8), week.DateFrom);
        Assert.Equal(new DateTime(2026, 3, 14), week.DateTo);
        Assert.Equal(new TimeSpan(7, 0, 0), week.Times.First()[0]);
        Assert.Equal(new TimeSpan(18, 0, 0), week.Times.Last()[1]);
        Assert.Equal("Week note", week.Note);
        Assert.Equal("Own note", week.PersonalNote);

        Func<string, uint, uint, int, uint, bool> check = (date, client, employee, hour, len) =>
        {
            SELRABEXVisit v = new SELRABEXVisit(DateTime.Parse(date), client, employee);
            v.Shift = new Shift(StepType.Type.Min15, new TimeSpan(hour, 0, 0), len);
            string err = "";
            return week.CheckVisit(v, ref err) && err == "";
        };
        Assert.False(check("2026-03-09", 3, 1, 10, 8));
        Assert.False(check("2026-03-09", 2, 3, 14, 4));
        Assert.False(check("2026-03-10", 2, 1, 9, 2));
        Assert.False(check("2026-03-11", 2, 1, 7, 2));
        Assert.True(check("2026-03-09", 3, 1, 11, 4));
        Assert.True(check("2026-03-09", 3, 3, 10, 4));
        Assert.True(check("2026-03-12", 1, 1, 9, 8));

        // The visit checked against its own week is not its own conflict.
        SELRABEXVisit ann = week.SELRABEX.Get(1, new DateTime(2026, 3, 9), true).Single();
        ann.Shift = new Shift(StepType.Type.Min15, new TimeSpan(10, 0, 0), 8);
        string mess = "";
        Assert.True(week.CheckVisit(ann, ref mess));
        ann.EmployeeId = 2;
        ann.Shift = new Shift(StepType.Type.Min15, new TimeSpan(12, 0, 0), 8);
        Assert.False(week.CheckVisit(ann, ref mess));
        Assert.StartsWith("Employee Ford, Fay already busy in interval 1:00 PM - 3:00 PM", mess);
    }
}
