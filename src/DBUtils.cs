using System.Configuration;
using System.Data;
using MySqlConnector;

/// <summary>
/// The program's one connection to its local database, opened on first use and again when it
/// has closed.
/// </summary>
public static class DBUtils
{
    private static MySqlConnection conn_ = null;

    public static IDbConnection OpenConnection
    {
        get
        {
            return conn_ = Opened(conn_, "Local");
        }
    }

    /// <summary>
    /// The connection, made from App.config's connection string of that name when null, opened
    /// again when it has closed.
    /// </summary>
    public static MySqlConnection Opened(MySqlConnection conn, string name)
    {
        if (conn == null)
            conn = new MySqlConnection(ConfigurationManager.ConnectionStrings[name].ConnectionString);
        if (conn.State != ConnectionState.Open)
        {
            conn.Close();
            conn.Open();
        }
        return conn;
    }

    public static IDbTransaction BeginTransaction(IDbConnection conn)
    {
        return conn.BeginTransaction();
    }
}
