using System;
using System.Data;

namespace SELRABEX
{
    static class Program
    {
        const string Usage = @"SELRABEX COMMAND ARGS
Commands:";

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
                default:
                    Console.WriteLine(Usage);
                    return 0;
            }
        }
    }
}
