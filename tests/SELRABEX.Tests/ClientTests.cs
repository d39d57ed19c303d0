/*
 * Checks Client's loading, its date-based state, its editing and the values its screens read,
 * against rows placed through Db.Clients. When Db.Clients gets a second script, that script fills
 * the cloud tables the client reads through its remote id. Each test reads clients back through
 * Client.Get, so the loaded clients must reflect the rows just inserted. Rows in client_enroll,
 * client_hold, client_schedule, client_ccp and client_tbtest attach by local id. Diagnoses,
 * lock-in providers and medications attach by remote id.
 */
using System;
using System.Linq;
using System.Xml;
using Xunit;

public class ClientTests
{
    static readonly DateTime Mar1 = new DateTime(2026, 3, 1);

    [Fact]
    public void LoadAllAttachesItemsAndCloudDataByRemoteId()
    {
        // Client 1's items sit under local id 1 or remote id 501. Client 2 has no remote id, so
        // its rows keyed by 2 in the remote-keyed tables must not attach.
        Db.Clients(@"insert into clients (id, firstName, lastName, remoteId) values (1, 'Ann', 'Adams', 501), (2, 'Bob', 'Brown', null);
            insert into client_enroll (client, date, value) values (1, '2026-01-01', 1);
            insert into client_hold (client, date, value) values (1, '2026-02-01', 1);
            insert into client_schedule (id, client, date) values (10, 1, '2026-01-01');
            insert into client_schedule_lines (owner, sort, totallen, weekplan, start) values (10, 2, 4, 'H      ', '2026-01-01 13:00'), (10, 1, 8, ' H H H ', '2026-01-01 09:00');
            insert into client_ccp (client, date) values (1, '2026-01-01');
            insert into client_tbtest (client, date, xray, result) values (1, '2026-01-10', 0, 1);
            insert into client_icd (client, startdate, icd) values (501, '2026-01-01', 'F20.9'), (2, '2026-01-01', 'I10');
            insert into client_lockin_providers (client, date, lockinprovider) values (501, '2026-01-01', 7), (2, '2026-01-01', 7);
            insert into client_medications (id, client, date) values (30, 501, '2026-01-05'), (31, 2, '2026-01-05');
            insert into client_medication_lines (medication, name) values (30, 'Aspirin')");
        Client ann = Client.Get(1), bob = Client.Get(2);
        Assert.True(ann.Active(new DateTime(2026, 1, 15)));
        Assert.Equal(new DateTime(2026, 2, 1), ann.HoldDate(new DateTime(2026, 2, 10), false).Date);
        Client.Schedule s = Client.Schedule.ItemOnDate(new DateTime(2026, 1, 15), ann.Profile);
        // Lines come back in sort order, not insert order: sort 1 holds 8 units and sort 2 holds
        // 4.
        Assert.Equal(new uint[] { 8, 4 }, s.Lines.Select(l => l.TotalLength));
        Assert.NotNull(Client.CCP.ItemOnDate(new DateTime(2026, 1, 15), ann.Profile, false));
        // The latest TB test shows with its date, and result 1 shows as [+].
        Assert.Equal("01/10/2026 TB-TEST[+]", Client.TBTest.LastInfo(ann.Storage));
        Assert.Equal("F20.9", ann.Diagnosis.Single().ICD);
        Assert.Equal(7, ann.Providers.Single().LockInProviderId);
        Assert.Equal("Aspirin", ann.Medications.Single().Lines.Single().Name);
        Assert.Empty(bob.Diagnosis);
        Assert.Empty(bob.Providers);
        Assert.Empty(bob.Medications);
    }

    [Fact]
    public void EnrollmentAcrossDischargeAndNavigationInNameOrder()
    {
        // Enrolling ten days ago keeps clients 1 to 3 active today, whatever day the test runs.
        string today = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd");
        Db.Clients($@"insert into clients (id, firstName, lastName) values (1, 'Cy', 'Clark'), (2, 'Ann', 'Adams'), (3, 'Bob', 'Brown'), (4, 'Dan', 'Dow'), (5, 'Eve', 'Ely');
            insert into client_enroll (client, date, value) values (1, '{today}', 1), (2, '{today}', 1), (3, '{today}', 1),
                (4, '2026-01-01', 1), (4, '2026-03-01', 0), (5, '2026-03-20', 1), (5, '2026-04-01', 0);
            insert into client_hold (client, date, value) values (4, '2026-02-01', 1), (4, '2026-02-10', 0)");
        Client dow = Client.Get(4);
        // Client 4 was enrolled, held, released and then discharged. It is active up to the
        // discharge date but not on that date.
        Assert.True(dow.Active(new DateTime(2026, 2, 28)));
        Assert.False(dow.Active(Mar1));
        // A range that overlaps the enrolled span counts as active, while a range wholly after the
        // discharge does not.
        Assert.True(dow.IsActive(new DateTime(2026, 2, 15), new DateTime(2026, 3, 10)));
        Assert.False(dow.IsActive(new DateTime(2026, 3, 5), new DateTime(2026, 3, 10)));
        Assert.Equal(new DateTime(2026, 1, 1), dow.EnrollDate(new DateTime(2026, 3, 10), false).Date);
        Assert.Equal(Mar1, dow.DischargeDate(new DateTime(2026, 3, 10), false).Date);
        Assert.Equal(new DateTime(2026, 2, 1), dow.HoldDate(new DateTime(2026, 2, 5), false).Date);
        // The hold was released, so no hold date is returned after the release.
        Assert.Null(dow.HoldDate(new DateTime(2026, 2, 15), false));
        // Ely enrolls between the two dates and counts; Dow was discharged before the first.
        var active = Client.ActiveClients(new DateTime(2026, 3, 10), new DateTime(2026, 3, 25)).Select(c => c.Id).ToList();
        Assert.Contains(5u, active);
        Assert.DoesNotContain(4u, active);

        // Navigation walks the clients active today in name order, ids 2, 3 and then 1. Clients 4
        // and 5 are not active today, and 0 means there is no further client.
        Assert.Equal(2u, Client.FirstActive());
        Assert.Equal(1u, Client.LastActive());
        Assert.Equal(3u, Client.NextActive(2));
        Assert.Equal(2u, Client.PriorActive(3));
        Assert.Equal(0u, Client.NextActive(1));
        Assert.Equal(0u, Client.PriorActive(2));
    }

    [Fact]
    public void EditingWritesColumnsAndHistory()
    {
        Db.Clients("insert into clients (id, firstName, lastName, d_birth, r_address, r_city, r_state, r_zip) values (1, 'Ann', 'Adams', '1950-05-01', ' 12 Main St, ', 'Tulsa.', 'OK', '74101')");
        Client ann = Client.Get(1);
        // Each part is trimmed of spaces and of trailing commas and periods before the parts are
        // joined.
        Assert.Equal("12 Main St, Tulsa, OK 74101", ann.MapAddress);

        string err = "";
        // UpdateMember writes the column and logs a type-1 history row in the form
        // Member<=>'value'.
        Assert.True(ann.UpdateMember(Db.Conn, null, "City", "Tulsa", ref err));
        Assert.Equal("Tulsa", Db.Scalar("select city from clients where id = 1"));
        Assert.Equal("City<=>'Tulsa'", Db.Scalar("select text from history where record = 1 and type = 1"));
        // An unparsable date is refused, and the loaded value stays.
        Assert.False(ann.UpdateMember(Db.Conn, null, "DBirth", "not a date", ref err));
        Assert.Equal(new DateTime(1950, 5, 1), ann.DOB);

        Client lee = new Client("Lee", "Kim", "123456789");
        lee.RealDOB = new DateTime(1940, 2, 3);
        // RealDOB is stored in real_birthday, apart from d_birth.
        Assert.True(lee.DBCreate(Db.Conn, null, ref err), err);
        Assert.Equal("123456789", Db.Scalar("select ssn from clients where id = " + lee.Id));
        Assert.Equal(new DateTime(1940, 2, 3), Db.Scalar("select real_birthday from clients where id = " + lee.Id));
        lee.FirstName = "Kay";
        Assert.True(lee.DBUpdate(Db.Conn, null, ref err), err);
        Assert.Equal("Kay", Db.Scalar("select firstName from clients where id = " + lee.Id));
        // Creating and then updating the client leaves two type-1 history rows for it.
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("select count(*) from history where type = 1 and record = " + lee.Id)));

        Client max = new Client("Moe", "Max", "987654321");
        Assert.True(max.Create(Db.Conn, null, ref err));
        Assert.Equal("987654321", Db.Scalar("select ssn from clients where id = " + max.Id));
        // LoadAll(true) reloads from the database, so the values read next come from the stored
        // rows, not from the objects above.
        Client.LoadAll(true);
        Assert.Equal(new DateTime(1940, 2, 3), Client.Get(lee.Id).RealDOB);
        Assert.Equal("Max", Client.Get(max.Id).FirstName);
    }

    [Fact]
    public void SchedulesInTheClientsDefaultUnit()
    {
        Db.Clients(@"insert into clients (id, firstName, lastName, medicaid, remoteId) values (1, 'Ann', 'Adams', 'M1', 501);
            insert into client_enroll (client, date, value) values (1, '2026-01-01', 1);
            insert into client_schedule (id, client, date) values (10, 1, '2026-03-15'), (11, 1, '2026-03-01');
            insert into client_schedule_lines (owner, sort, totallen, weekplan, start, code) values
                (10, 1, 8, ' H H H ', '2026-03-15 09:00', 'A'), (10, 2, 4, 'H      ', '2026-03-15 13:00', 'B');
            insert into providers (id, alias, type) values (3, 'HR', 2), (4, 'PCS', 0);
            insert into client_lockin_providers (client, date, lockinprovider) values (501, '2026-04-01', 70), (501, '2026-05-01', 80)",
            @"insert into lockin_providers (id, shortname, dbid) values (70, 'HR', 3), (80, 'PCS', 4);
            insert into billing_info (medicaid, date, providertype, unittype) values ('M1', '2026-05-01', 0, 2)");
        Client ann = Client.Get(1);
        // Two schedules exist, and each is found by a date inside its span. The earlier one ends
        // the day before the later one starts, and the latest has no end.
        var first = Client.Schedule.ItemOnDate(new DateTime(2026, 3, 5), ann.Profile);
        var second = Client.Schedule.ItemOnDate(new DateTime(2026, 3, 20), ann.Profile);
        Assert.Equal(new DateTime(2026, 3, 14), first.DateTo.Date);
        Assert.Null(second.DateTo);

        // 28 units: three days of 8 units plus one day of 4.
        Assert.Equal(28u, second.UnitsPerWeek);
        Assert.Equal("4 day(s) per week (Mon,Wed,Fri,Sun)", second.DaysPerWeek);
        // Here a unit is a quarter hour, so 8 units run two hours from 9:00 AM.
        Assert.Equal("Mon - 9:00 AM - 11:00 AM ; Wed - 9:00 AM - 11:00 AM ; Fri - 9:00 AM - 11:00 AM ; Sun - 1:00 PM - 2:00 PM", second.TimesPerDay(ann));
        Assert.Equal("Mon - 2:00hr (8U) ; Wed - 2:00hr (8U) ; Fri - 2:00hr (8U) ; Sun - 1:00hr (4U)", second.DurationsPerDay(ann));
        // The day list is padded to 35 characters before the units and the interval.
        Assert.Equal("A:   " + "Mon,Wed,Fri".PadRight(35) + "         8U         9:00 AM - 11:00 AM", second.Lines[0].Text);

        // Moving the schedule's date into the spans of lock-in providers 70 and 80 makes 8 units
        // read as hours, so the line runs 9:00 AM - 5:00 PM.
        Client.Schedule hourly = Client.Schedule.ItemOnDate(new DateTime(2026, 4, 5), ann.Profile);
        hourly.Date = new DTime(new DateTime(2026, 4, 5));
        Assert.Equal("9:00 AM - 5:00 PM", hourly.Lines[0].Interval);
        hourly.Date = new DTime(new DateTime(2026, 5, 5));
        Assert.Equal("9:00 AM - 5:00 PM", hourly.Lines[0].Interval);
        // This puts the schedule's own start date back, since the object belongs to the loaded
        // client's profile.
        hourly.Date = new DTime(new DateTime(2026, 3, 15));

        string err = "";
        // Round-trips through XML. reader.Read moves to the root element before FromXML, and the
        // copy keeps the id, the date and the lines in order.
        XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(second.ToXML("schedule")));
        reader.Read();
        Client.Schedule copy = new Client.Schedule();
        Assert.True(copy.FromXML(reader, ref err), err);
        Assert.Equal(10u, copy.Id);
        Assert.Equal(second.Date.Date, copy.Date.Date);
        Assert.Equal(new[] { " H H H ", "H      " }, copy.Lines.Select(l => l.getString("weekplan")));
        Assert.Equal(new[] { 9, 13 }, copy.Lines.Select(l => l.Start.Hours));
    }

    [Fact]
    public void ValuesTheScreensRead()
    {
        Db.Clients(@"insert into clients (id, firstName, lastName, midName, medicaid, ssn, remoteId, sex, hospital1, culture) values (1, 'Ann', 'Adams', 'B', 'M1', '123456789', 501, 2, 5, 3);
            insert into client_enroll (client, date, value) values (1, '2026-02-10', 1);
            insert into client_hold (client, date, value) values (1, '2026-01-01', 1);
            insert into client_schedule (id, client, date) values (10, 1, '2020-01-01');
            insert into client_schedule_lines (owner, sort, totallen, weekplan, start) values (10, 1, 8, ' H H H ', '2020-01-01 09:00');
            insert into client_ccp (id, client, date, dateto) values (20, 1, '2026-03-01', '2026-08-31');
            insert into client_tbtest (client, date, xray, result) values (1, '2026-01-10', 0, 1), (1, '2026-02-10', 1, 0), (1, '2026-03-10', 0, 0);
            insert into client_icd (client, startdate, icd) values (501, '2020-01-01', 'F20.9,I10');
            insert into providers (id, alias, type) values (4, 'PCS', 0);
            insert into client_lockin_providers (client, date, lockinprovider) values (501, '2020-01-01', 80)",
            @"insert into lockin_providers (id, shortname, dbid) values (80, 'PCS-A', 4);
            insert into icd10_codes values ('F20.9', 'Schizophrenia'), ('I10', 'Hypertension');
            insert into lookup_values (id, header, value) values (2, 2, 'Female');
            insert into hospitals (id, name) values (5, 'St. John')");
        Client ann = Client.Get(1);
        // The care plan's screen fields are read by key. l8 shows the active schedule's three
        // 8-unit days as 24 units, which is 6 hours at a quarter hour each.
        Client.CCP ccp = Client.CCP.ItemOnDate(new DateTime(2026, 4, 1), ann.Profile, false);
        Assert.Equal("Adams, Ann B", ccp.getValue("l1"));
        Assert.Equal("M1", ccp.getValue("l2"));
        Assert.Equal("6:00hr (24U)", ccp.getValue("l8"));
        Assert.Equal("08/31/2026", ccp.getValue("l9_2"));
        Assert.Equal("02/10/2026", ccp.getValue("l10"));
        // lst12 lists each code of the diagnosis together with its description.
        Assert.Equal(new[] { "F20.9 - Schizophrenia", "I10 - Hypertension" }, (string[])ccp.getValue("lst12"));

        // The latest test by date is shown, and result 0 shows as [-].
        Assert.Equal("03/10/2026 TB-TEST[-]", ann.getValue("tbtestinfo"));
        // GetSorted orders the tests newest first.
        Assert.Equal(new[] { 3, 1, 2 }, Client.TBTest.GetSorted(ann.Storage).Select(t => t.Date.Month));
        // Only the last four SSN digits are shown.
        Assert.Equal("***-**-6789", ann.SSNReport);
        Assert.Equal("F20.9 - Schizophrenia", ann.PrimaryICD10(DateTime.Today, false));
        Assert.Equal("F20.9 - Schizophrenia", ann.getValue("ICD10"));
        Assert.Equal(2, ann.ICD10Codes(DateTime.Today, false).Length);
        // Program resolves lock-in provider 80 to its dbid, 4.
        Assert.Equal(4u, ann.Program());
        Assert.Equal("PCS-A", ann.ProgramName());
        Assert.Equal("PCS-A", ann.getValue("Program"));
        Assert.Equal("24 units per week", ann.getValue("UPW"));
        Assert.Equal("Female", ann.getValue("SexInfo"));
        Assert.Equal("St. John", ann.getValue("HospitalInfo1"));
        Assert.Equal(new DateTime(2026, 1, 1), ((DTime)ann.getValue("HoldDate")).Date);
        Assert.Equal("M1", ann.getValue("medicaid"));

        Client.SearchFilter f = new Client.SearchFilter { EnrollInMonth = 5 };
        Assert.True(f.Check(ann));
        // The client's culture is 3, so a filter that requires culture 4 refuses the client.
        f.Cultures.Add(4);
        Assert.False(f.Check(ann));
        Assert.False(new Client.SearchFilter { EnrollInMonth = 3 }.Check(ann));
        // The current user is built from the App.config settings, so the expected groups follow
        // from those settings.
        Assert.Equal(new uint[] { 1 }, Client.UserGroups(KDC.Persistence.Facade.Common.CommonUserService.Current));
    }
}
