using System;
using System.Data;

namespace SELRABEX
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            IDbConnection conn = DBUtils.OpenConnection;
            Culture.LoadList(conn, null);
            MemberVersion.Load(conn);
            return 0;
        }
    }
}
