using System;
using System.Globalization;

/// <summary>
/// A date or date and time read from or written to the database; null stands for no date.
/// </summary>
public class DTime
{
    private DateTime value_;

    public DTime(DateTime value)
    {
        value_ = value;
    }

    /// <summary>
    /// The day, without the time of day.
    /// </summary>
    public DateTime Date { get { return value_.Date; } }
    public DateTime Value { get { return value_; } }

    public static DTime Now { get { return new DTime(DateTime.Now); } }
    public static DTime Today { get { return new DTime(DateTime.Today); } }

    public static readonly string[] Months = CultureInfo.InvariantCulture.DateTimeFormat.MonthNames;
    public static readonly string[] WeekDayNames3 = CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames;

    public override string ToString()
    {
        return ToMMddyyyy(this, "/");
    }

    public static string ToMMddyyyy(DateTime d, string sep)
    {
        return d.ToString("MM" + sep + "dd" + sep + "yyyy", CultureInfo.InvariantCulture);
    }

    public static string ToMMddyyyy(DTime d, string sep)
    {
        return d == null ? "" : ToMMddyyyy(d.Value, sep);
    }

    /// <summary>
    /// A length of time in hours and minutes, as 5:00 or 26:15.
    /// </summary>
    public static string ToTime(TimeSpan t)
    {
        return ((int)t.TotalHours).ToString() + ":" + Math.Abs(t.Minutes).ToString("00");
    }

    /// <summary>
    /// A time of day as 9:00 AM.
    /// </summary>
    public static string ToPM_AM_Time(TimeSpan t)
    {
        return DateTime.Today.Add(t).ToString("h:mm tt", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Whole years from birth to on; 0 without a birth date.
    /// </summary>
    public static int AgeOn(DateTime on, DTime birth)
    {
        if (birth == null) return 0;
        int age = on.Year - birth.Date.Year;
        return birth.Date.AddYears(age) > on.Date ? age - 1 : age;
    }

    public static string IntervalTextEx(DateTime from, DateTime to)
    {
        return from.Date == to.Date ? ToMMddyyyy(from, "/") : ToMMddyyyy(from, "/") + " - " + ToMMddyyyy(to, "/");
    }

    /// <summary>
    /// Days only, both ends included.
    /// </summary>
    public static bool IsBetween(DateTime d, DateTime from, DateTime to)
    {
        return d.Date >= from.Date && d.Date <= to.Date;
    }
}
