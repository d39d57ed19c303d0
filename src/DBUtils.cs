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
            if (conn_ == null)
                conn_ = new MySqlConnection(ConfigurationManager.ConnectionStrings["Local"].ConnectionString);
            if (conn_.State != ConnectionState.Open)
            {
                conn_.Close();
                conn_.Open();
            }
            return conn_;
        }
    }

    public static IDbTransaction BeginTransaction(IDbConnection conn)
    {
        return conn.BeginTransaction();
    }
}
