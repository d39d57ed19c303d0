using System;
using System.Data;
using System.Windows.Forms;

namespace SELRABEX
{
    static class Program
    {
        const string Usage = @"SELRABEX COMMAND ARGS
Commands:
  comments          the comments dictionary
  rnsend FROM TO    send the planned RN visits dated FROM to TO to the cloud
  rndownload        take the completed SV forms from the cloud
  employee ID...    the employee form on the first id, the ids as its prior/next list";

        /// <summary>
        /// Opens the local database, loads the caches the screens read and runs one command.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            IDbConnection conn = DBUtils.OpenConnection;
            Client.Init();
            Culture.LoadList(conn, null);
            MemberVersion.Load(conn);
            Billing.MedicaidProvider.Load(conn);
            Client.LoadAll();
            Employee.LoadAll(conn);
            CancelReason.Load(conn);

            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "rnsend":
                    {
                        Utils.ProgressForm progress = new Utils.ProgressForm();
                        progress.Show();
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
                        for (int i = 1; i < args.Length; i++)
                            form.AddEmployee(uint.Parse(args[i]));
                        // The form builds its fields as it loads, so the employee is loaded then.
                        form.Load += (s, e) => form.LoadEmployee(uint.Parse(args[1]));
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
