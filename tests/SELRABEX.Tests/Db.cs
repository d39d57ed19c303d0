using System.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program's own connection, through App.config, to the database db/schema.sql makes.
/// </summary>
public static class Db
{
    public static IDbConnection Conn { get { return DBUtils.OpenConnection; } }

    public static void Exec(string sql)
    {
        SqlMacros.QueryCommand(sql, Conn).ExecuteNonQuery();
    }
}
