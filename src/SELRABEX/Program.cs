/*
 * Command-line entry that opens one screen, dialog, report preview or cloud transfer, chosen by
 * the first argument. Main opens one database connection and loads the shared caches, such as
 * clients, employees, cultures, providers, cancel reasons and the company, before any command
 * runs, so each branch can look records up by id. The other arguments are read by position. Exit
 * code 0 means the command ran, and 1 means a failed load, save, preload or an unknown report
 * kind. An unknown command prints the usage and returns 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX
{
    static class Program
    {
        /// <summary>
        /// Printed for an unknown command or report kind; it lists the same cases as the switch
        /// below.
        /// </summary>
        const string Usage = @"SELRABEX COMMAND ARGS
Commands:
  client ID...                       the client form on the first id, the ids as its prior/next list
  employee ID...                     the employee form on the first id, the ids as its prior/next list
  visit ID                           the PCS visit dialog; OK saves the visit, Delete deletes it
  monthly DATE                       the attendance review of the month of DATE (yyyy-MM-dd)
  weekly DATE                        the attendance review of the week from DATE
  rnmissing YYYY-MM                  the clients' missing RN visits due in the month, to plan
  comments                           the comments dictionary
  report attendance YYYY-MM          preview of the month's attendance of every program
  report weekemployees DATE          preview of the employees' week from DATE
  report weekclients DATE            preview of the clients' week from DATE
  report weekemployee EMPLOYEE DATE  preview of the employee's week (Sunday to Saturday) of DATE
  report emergency CLIENT            preview of the client's emergency information
  report clientinfo CLIENT           preview of the client's information
  rnsend FROM TO                     send the planned RN visits dated FROM to TO to the cloud
  rndownload                         take the completed SV forms from the cloud";

        /// <summary>
        /// Opens the local database, loads the caches the screens read and runs one command.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // This one connection is passed to every load and command that takes one.
            IDbConnection conn = DBUtils.OpenConnection;
            Client.Init();
            Culture.LoadList(conn, null);
            MemberVersion.Load(conn);
            Billing.MedicaidProvider.Load(conn);
            Client.LoadAll();
            Employee.LoadAll(conn);
            CancelReason.Load(conn);
            Company.Load(conn);

            // With no argument the command is empty, which reaches default and prints the usage.
            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "rnsend":
                    {
                        // The progress form stays shown while the planned visits from FROM to TO
                        // are found and sent. Both dates are parsed with the current culture,
                        // unlike monthly and report, which use the invariant culture.
                        Utils.ProgressForm progress = new Utils.ProgressForm();
                        progress.Show();
                        // The current common user's name is passed along with the visits being
                        // sent.
                        RNVisitFacade.SendToCloud(RNVisitFacade.FindPlannedInInterval(DateTime.Parse(args[1]), DateTime.Parse(args[2]), conn), conn,
                            KDC.Persistence.Facade.Common.CommonUserService.Current.Name, progress);
                        progress.Close();
                        return 0;
                    }
                case "rndownload":
                    RNVisitFacade.DownloadCompleted(conn);
                    return 0;
                case "comments":
                    Application.Run(new UI.CommentsForm(DataModel.Comment.Format));
                    return 0;
                case "employee":
                    {
                        UI.EmployeeForm form = new UI.EmployeeForm();
                        // Every id, the first included, goes into the form's prior/next list;
                        // args[1] is the one shown.
                        for (int i = 1; i < args.Length; i++)
                            form.AddEmployee(uint.Parse(args[i]));
                        // The form builds its fields as it loads, so the employee is loaded then.
                        form.Load += (s, e) => form.LoadEmployee(uint.Parse(args[1]));
                        Application.Run(form);
                        return 0;
                    }
                case "visit":
                    {
                        SELRABEXVisit visit = null;
                        IDbCommand cmd = SqlMacros.QueryCommand("select * from selrabex_visits where id = @id", conn);
                        CMN.DB.AddParam(cmd, "id", uint.Parse(args[1]));
                        // Exit 1 when no row has the id or the week fails to load. The dialog gets
                        // the week of the visit's employee and date.
                        if (!SELRABEXVisit.LoadOne(cmd, ref visit)) return 1;
                        WeekAttendance visitWeek = new WeekAttendance(visit.EmployeeId, visit.Date);
                        if (!visitWeek.Load(conn)) return 1;
                        // The dialog only edits the visit: OK saves it, Delete (Abort) deletes it.
                        DialogResult result = new SELRABEXVisitForm(visit, visitWeek).ShowDialog();
                        string err = "";
                        // && binds before ||, so this fails only for OK with a failed save or
                        // Abort with a failed delete. Cancel changes nothing and returns 0.
                        if (result == DialogResult.OK && !visit.DBSave(conn, null, ref err) || result == DialogResult.Abort && !visit.DBDelete(conn, null, ref err))
                        {
                            Console.WriteLine(err);
                            return 1;
                        }
                        return 0;
                    }
                case "monthly":
                case "weekly":
                    // Both commands open the same review form; the flag chooses the week from DATE
                    // over the month.
                    Application.Run(new MonthlyReport(DateTime.Parse(args[1], CultureInfo.InvariantCulture), command == "weekly"));
                    return 0;
                case "rnmissing":
                    {
                        DateTime month = DateTime.ParseExact(args[1], "yyyy-MM", CultureInfo.InvariantCulture);
                        // Clients that ActiveClients returns for the month's first to last day,
                        // ordered by name; for month 04 that is the 1st to the 30th. Their ids
                        // select the plan rows.
                        Client.List_t clients = Client.NameOrdered(Client.ActiveClients(month, month.AddMonths(1).AddDays(-1)).ToArray());
                        List<RNVisit.RNPlanInfo> plan = RNVisit.RNPlanInfo.LoadPlanInfoList(conn, clients.Select(c => (int)c.Id).ToList());
                        // A null plan means the plan load failed, so the command exits 1.
                        if (plan == null) return 1;
                        // Each client's first missing visit due in the month, keyed by the month's first day.
                        Dictionary<uint, Dictionary<DateTime, RNVisit>> missing = new Dictionary<uint, Dictionary<DateTime, RNVisit>>();
                        // Only a missing visit dated in this month counts, and only the first
                        // qualifying plan entry per client is kept; later ones for the same client
                        // are skipped.
                        foreach (RNVisit.RNPlanInfo p in plan)
                            if (p.MissingVisit != null && p.MissingVisit.Date.Year == month.Year && p.MissingVisit.Date.Month == month.Month && !missing.ContainsKey(p.MissingVisit.ClientId))
                                missing[p.MissingVisit.ClientId] = new Dictionary<DateTime, RNVisit> { { month, p.MissingVisit } };
                        RNMissingVisitsForm form = new RNMissingVisitsForm(month, missing, clients);
                        Application.Run(form);
                        // After the form closes, the clients it planned visits for are listed by
                        // full name.
                        if (form.AffectedClientIds.Count > 0)
                            MessageBox.Show("RN visits planned for:\n" + string.Join("\n", form.AffectedClientIds.Select(id => Client.Get(id).FullName)));
                        return 0;
                    }
                case "report":
                    Reports.PrintReport report = null;
                    // Each report kind gives the filter only the pickers it needs; any other
                    // choice stays empty.
                    ReportFilter filter = new ReportFilter();
                    switch (args.Length > 1 ? args[1] : "")
                    {
                        case "attendance":
                            report = new Reports.AttendanceReport(null);
                            // The picker holds the first day of the month from DATE, and every
                            // Medicaid provider is added checked, so all programs are chosen.
                            filter.SetTimeDepend(ReportFilter.TimeDepend.Month, new DateTimePicker { Value = DateTime.ParseExact(args[2], "yyyy-MM", CultureInfo.InvariantCulture) });
                            CheckedListBox programs = new CheckedListBox();
                            foreach (Billing.MedicaidProvider p in Billing.MedicaidProvider.All)
                                programs.Items.Add(p, true);
                            filter.SetProgramsDepend(programs);
                            break;
                        case "weekemployees":
                            report = new Reports.WeekEmployeesReport();
                            filter.SetTimeDepend(ReportFilter.TimeDepend.Day, new DateTimePicker { Value = DateTime.Parse(args[2], CultureInfo.InvariantCulture) });
                            break;
                        case "weekclients":
                            report = new Reports.WeekClientsReport();
                            filter.SetTimeDepend(ReportFilter.TimeDepend.Day, new DateTimePicker { Value = DateTime.Parse(args[2], CultureInfo.InvariantCulture) });
                            break;
                        case "weekemployee":
                            // The employee's week is loaded here and handed to the report, so a
                            // failed load exits 1 before any preview.
                            WeekAttendance week = new WeekAttendance(uint.Parse(args[2]), DateTime.Parse(args[3], CultureInfo.InvariantCulture));
                            if (!week.Load(conn)) return 1;
                            report = new Reports.WeekEmployeeReport(week);
                            break;
                        case "emergency":
                            // Both client reports use today's date.
                            report = new Reports.ClientEmergencyInformation(Client.Get(uint.Parse(args[2])), DateTime.Now.Date);
                            break;
                        case "clientinfo":
                            report = new Reports.ClientInformation(Client.Get(uint.Parse(args[2])), DateTime.Now.Date);
                            break;
                        default:
                            // An unknown report kind prints the usage and exits 1, while an
                            // unknown command exits 0.
                            Console.WriteLine(Usage);
                            return 1;
                    }
                    // The filter is set before PreloadData, which reads its choices; a failed
                    // preload exits 1 with no preview shown.
                    report.Filter = filter;
                    if (!report.PreloadData(conn)) return 1;
                    report.Preview();
                    return 0;
                case "client":
                    {
                        UI.ClientForm form = new UI.ClientForm();
                        for (int i = 1; i < args.Length; i++)
                            form.AddClient(uint.Parse(args[i]));
                        // Unlike employee, the client is loaded at once, before the form runs.
                        form.LoadClient(uint.Parse(args[1]));
                        Application.Run(form);
                        return 0;
                    }
                default:
                    Console.WriteLine(Usage);
                    return 0;
            }
        }
    }
}
