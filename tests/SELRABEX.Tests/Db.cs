/*
 * Runs SQL through the program's own SqlMacros on its local and cloud connections, and resets the
 * client data that every UI test starts from. The assembly attribute turns off parallel test runs,
 * because all test classes share these databases and the program's static lists.
 */
using System.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program's own connections, through App.config, to the databases db/schema.sql and
/// stubs/cloud.sql make.
/// </summary>
public static class Db
{
    public static IDbConnection Conn { get { return DBUtils.OpenConnection; } }
    public static IDbConnection Cloud { get { return KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection; } }

    public static void Exec(string sql)
    {
        SqlMacros.QueryCommand(sql, Conn).ExecuteNonQuery();
    }

    public static void CloudExec(string sql)
    {
        SqlMacros.QueryCommand(sql, Cloud).ExecuteNonQuery();
    }

    public static object Scalar(string sql)
    {
        return SqlMacros.QueryCommand(sql, Conn).ExecuteScalar();
    }

    /// <summary>
    /// Empties the client tables and the cloud's, then loads the clients as the program does.
    /// </summary>
    public static void Clients(string sql, string cloudSql = "")
    {
        // Tables are emptied before any seeding, so rows left by an earlier test cannot show up in
        // the next one.
        foreach (string t in new[] { "clients", "client_enroll", "client_hold", "client_ccp", "client_ccp_records", "client_schedule",
            "client_schedule_lines", "client_tbtest", "client_icd", "client_lockin_providers", "client_medications",
            "client_medication_lines", "history", "providers", "selrabex_visits", "rn_visits", "visits_custom", "cancel_reasons",
            "personal.employees", "personal.dep_enroll", "personal.dep_application" })
            Exec("delete from " + t);
        foreach (string t in new[] { "lookup_values", "hospitals", "lockin_providers", "billing_info", "icd10_codes", "client_emergency_rooms" })
            CloudExec("delete from " + t);
        if (sql != "") Exec(sql);
        if (cloudSql != "") CloudExec(cloudSql);
        // These calls run after the seeding, so the program's loaded lists, read later through
        // Client.Get and Employee.Get, are built from the new rows.
        Client.Init();
        Billing.MedicaidProvider.Load(Conn);
        Client.LoadAll(true);
        Employee.LoadAll(Conn);
        CancelReason.Load(Conn);
    }
}
