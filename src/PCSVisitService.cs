using System.Data;
using KDC.Persistence;

/// <summary>
/// The PCS visits already paid to their employee (table paid_visits).
/// </summary>
public static class PCSVisitService
{
    public static bool IsPaid(uint visitId, IDbConnection conn)
    {
        return Rows.Read(conn, "select visit from paid_visits where visit = @p0", r => true, visitId).Count > 0;
    }
}
