using System;
using System.Data;
using System.Windows.Forms;

namespace SELRABEX
{
    static class Program
    {
        const string Usage = @"SELRABEX COMMAND ARGS
Commands:
  comments                the comments dictionary";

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

            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "comments":
                    Application.Run(new UI.CommentsForm(DataModel.Comment.Format));
                    return 0;
                default:
                    Console.WriteLine(Usage);
                    return 0;
            }
        }
    }
}
