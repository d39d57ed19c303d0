using System;
using System.Data;
using KDC.Persistence;

/// <summary>
/// The dates closed for payroll or billing (table locked_dates).
/// </summary>
public static class VisitLock
{
    /// <summary>
    /// True when date is locked, so no visit may be moved onto it.
    /// </summary>
    public static bool CheckLock(DateTime date, IDbConnection conn)
    {
        return Rows.Read(conn, "select date from locked_dates where date = @p0", r => true, date.Date).Count > 0;
    }
}
