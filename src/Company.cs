using System.Data;
using KDC.Persistence;

/// <summary>
/// The agency itself, as its reports print it: the one row of table company, loaded at the
/// start. Empty until loaded.
/// </summary>
public static class Company
{
    public static string Name { get; private set; } = "";
    public static string Address { get; private set; } = "";
    public static string City { get; private set; } = "";
    public static string State { get; private set; } = "";
    public static string Zip { get; private set; } = "";
    public static string Phone { get; private set; } = "";
    public static string Fax { get; private set; } = "";

    public static void Load(IDbConnection conn)
    {
        Rows.Read(conn, "select * from company order by id limit 1", r =>
        {
            Name = Rows.Str(r, "name");
            Address = Rows.Str(r, "address");
            City = Rows.Str(r, "city");
            State = Rows.Str(r, "state");
            Zip = Rows.Str(r, "zip");
            Phone = Rows.Str(r, "phone");
            Fax = Rows.Str(r, "fax");
            return true;
        });
    }
}
