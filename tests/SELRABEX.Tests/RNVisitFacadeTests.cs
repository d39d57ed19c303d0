/*
 * Exercises the round trip of RN visits between the local database and the cloud nurse_visits
 * table. Fill resets the local SV form tables and the cloud visits, then seeds clients, a nurse,
 * RN visits and one earlier SV form. Each test calls the facade and reads the cloud rows back
 * through Rows. The first test covers which visits go up and what context travels with them; the
 * second covers pulling completed forms back into the local SV forms.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SELRABEX;
using Xunit;

public class RNVisitFacadeTests
{
    /// <summary>
    /// Only RN visits 2 and 3 are status 1 and dated in March. Visit 4 is in March but has status
    /// 2, and visit 5 is in April. Visit 1 is Ann's earlier visit on the date of the SV form.
    /// </summary>
    const string People = @"insert into clients (id, firstName, lastName, midName, medicaid, d_birth, r_address, r_city, r_state, r_zip, allergies, remoteId) values
            (1, 'Ann', 'Adams', 'B', 'M1', '1940-05-06', '1 Elm', 'Tulsa', 'OK', '74101', 'Penicillin', 501), (2, 'Bob', 'Brown', '', 'M2', null, '2 Oak', 'Tulsa', 'OK', '74102', '', null);
        insert into client_enroll (client, date, value) values (1, '2025-01-01', 1), (2, '2025-01-01', 1);
        insert into personal.employees (id, firstname, lastname, email) values (1, 'Nina', 'Nurse', 'nina@x.org');
        insert into rn_visits (id, client, employee, date, status, step, start, len) values (1, 1, 1, '2026-01-15', 2, 4, '09:00', 4),
            (2, 1, 1, '2026-03-10', 1, 4, '09:00', 4), (3, 2, 0, '2026-03-12', 1, 4, '10:00', 4), (4, 2, 1, '2026-03-13', 2, 4, '10:00', 4), (5, 1, 1, '2026-04-10', 1, 4, '09:00', 4);
        insert into sv_visits (id, client, date) values (1, 1, '2026-01-15');
        insert into sv_visits_d (visit, name, value) values (1, 'Next', '2026-03-15');
        insert into sv_visits_s (visit, name, value) values (1, 'BP', '120/80')";

    /// <summary>
    /// Any extra sql is appended to People, so it must begin with a semicolon. The second argument
    /// to Db.Clients seeds the cloud side.
    /// </summary>
    static void Fill(string sql = "")
    {
        foreach (string t in new[] { "sv_visits", "sv_visits_d", "sv_visits_s" })
            Db.Exec("delete from " + t);
        // The SV tables and the cloud visits are emptied here, so each test sees only the forms it
        // seeds.
        Db.CloudExec("delete from nurse_visits");
        Db.Clients(People + sql, "insert into icd10_codes (code, name) values ('I10', 'Hypertension'), ('E11.9', 'Diabetes')");
    }

    [Fact]
    public void SendsEachPlannedVisitOfTheIntervalWithItsContext()
    {
        // These rows are keyed by Ann's remoteId 501, not by her client id. Each list has an older
        // entry, a middle one and one dated after March.
        Fill(@";insert into client_medications (id, client, date) values (1, 501, '2025-01-01'), (2, 501, '2025-06-01'), (3, 501, '2026-05-01');
            insert into client_medication_lines (medication, name, dose, route, comment) values (1, 'Old', '', '', ''), (2, 'Aspirin', '81 mg', 'PO', 'daily'), (3, 'Later', '', '', '');
            insert into client_icd (client, startdate, icd) values (501, '2024-01-01', 'Z00'), (501, '2025-09-01', 'E11.9, I10'), (501, '2026-06-01', 'Z99')");
        RNVisitFacade.SendToCloud(RNVisitFacade.FindPlannedInInterval(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), Db.Conn), Db.Conn, "admin");

        var rows = Rows("select * from nurse_visits order by visitid");
        // Bob's visit 3 is still sent, although it has no employee (0).
        Assert.Equal(new[] { 2, 3 }, rows.Select(r => (int)r["visitid"]));
        var ann = rows[0];
        // The address is built as "street, city state zip". The username comes from the argument
        // to SendToCloud.
        Assert.Equal("M1|Ann|Adams|B|1 Elm, Tulsa OK 74101|nina@x.org|1|admin", string.Join("|", new[] { "medicaid", "firstname", "lastname", "middlename", "address", "email", "status", "username" }.Select(c => ann[c])));
        Assert.Equal(new DateTime(1940, 5, 6), ann["dob"]);
        // The previous visit is Ann's January visit with status 2. The form sent is the SV form of
        // that date, as JSON with "dates" and "texts".
        Assert.Equal(new DateTime(2026, 1, 15), ann["previousvisitdate"]);
        Assert.Equal(new DateTime(2026, 3, 15), (DateTime)JObject.Parse((string)ann["previoussvform"])["dates"]["Next"]);
        Assert.Equal("120/80", (string)JObject.Parse((string)ann["previoussvform"])["texts"]["BP"]);
        JArray ctx = JArray.Parse((string)ann["context"]);
        // Only the 2025-06-01 medication list and the 2025-09-01 diagnoses are sent. The older
        // entries and those after March are left out. "E11.9, I10" becomes one row per code, named
        // from the cloud icd10_codes table.
        Assert.Equal(new[] { "clientinfo", "medprofile:06/01/2025", "icd:09/01/2025" }, ctx.Select(d => (string)d["key"]));
        Assert.Equal("Penicillin", (string)ctx[0]["rows"][0]["Allergies"]);
        Assert.Equal("81 mg", (string)ctx[1]["rows"][0]["Dose"]);
        Assert.Equal("Hypertension", (string)ctx[2]["rows"][1]["I10"]);

        // Bob's date of birth is not on file.
        var bob = rows[1];
        Assert.Equal(DBNull.Value, bob["dob"]);
        Assert.Equal(DBNull.Value, bob["previousvisitdate"]);
        Assert.Equal(DBNull.Value, bob["previoussvform"]);
        Assert.Equal(DBNull.Value, bob["email"]);
        // Bob has no remoteId, so only his client info goes up.
        Assert.Single(JArray.Parse((string)bob["context"]));

        // Sending the same interval again adds no rows.
        RNVisitFacade.SendToCloud(RNVisitFacade.FindPlannedInInterval(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), Db.Conn), Db.Conn, "admin");
        Assert.Equal(2, Rows("select id from nurse_visits").Count);
    }

    [Fact]
    public void DownloadReplacesTheDaysFormAndClosesOnlyMatchedVisits()
    {
        Fill(@";insert into sv_visits (id, client, date) values (2, 1, '2026-03-10');
            insert into sv_visits_s (visit, name, value) values (2, 'Old', 'form')");
        // Row 1 matches Ann by medicaid, date and birth date. Row 2 has medicaid M9, which no
        // client has. Row 3 has status 1, so it is not completed.
        Db.CloudExec(@"insert into nurse_visits (id, visitid, medicaid, visitdate, dob, status, svform) values
            (1, 2, 'M1', '2026-03-10', '1940-05-06', 2, '{""dates"":{""Next"":""2026-06-01T00:00:00""},""texts"":{""BP"":""130/85""}}'),
            (2, 3, 'M9', '2026-03-12', '1950-07-08', 2, '{""texts"":{""BP"":""1""}}'),
            (3, 5, 'M1', '2026-04-10', '1940-05-06', 1, null)");
        RNVisitFacade.DownloadCompleted(Db.Conn);

        // Only the matched, completed row moves from 2 to 3. The other two keep their status.
        Assert.Equal(new[] { 3, 2, 1 }, Rows("select status from nurse_visits order by id").Select(r => (int)r["status"]));
        SVVisit form = SVVisit.Find(1, new DateTime(2026, 3, 10));
        // The day's form is replaced by a new record, and the old form's texts are deleted.
        Assert.NotEqual(2u, form.Id);
        Assert.Equal(1u, form.UserRecord);
        form.LoadFields(Db.Conn, true);
        Assert.Equal("{\"dates\":{\"Next\":\"2026-06-01T00:00:00\"},\"texts\":{\"BP\":\"130/85\"}}", form.ToJSON());
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("select count(*) from sv_visits_s where visit = 2")));
        Assert.Null(SVVisit.Find(2, new DateTime(2026, 3, 12)));

        // A form that fails to save leaves the day's form in place and the cloud visit open.
        string longName = new string('n', 200);
        // A 200-character field name makes the save fail.
        Db.CloudExec("update nurse_visits set status = 2, svform = '{\"texts\":{\"" + longName + "\":\"x\"}}' where id = 1");
        RNVisitFacade.DownloadCompleted(Db.Conn);
        Assert.Equal(2, (int)Rows("select status from nurse_visits where id = 1")[0]["status"]);
        Assert.Equal(form.Id, SVVisit.Find(1, new DateTime(2026, 3, 10)).Id);
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("select count(*) from sv_visits_s where visit = " + form.Id)));
    }

    static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> Rows(string sql)
    {
        // Reads cloud rows into dictionaries keyed by column name. Null columns come back as
        // DBNull.Value.
        return KDC.Persistence.Rows.Read(Db.Cloud, sql, r => Enumerable.Range(0, r.FieldCount).ToDictionary(r.GetName, r.GetValue));
    }
}
