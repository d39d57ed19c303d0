/*
 * Prints one employee's schedule for a week range on a single landscape page. Visits for the
 * employee come from three sources in the WeekAttendance object: SELRABEX, RN and office. For each
 * day, they are merged by start time and stacked in a nested table whose row heights are
 * proportional to gaps and shift durations, so the shifts line up with the time labels in the left
 * column. Below the grid come the worked time per day and the total, an empty row, the optional
 * note and personal note, and a signature line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepTable;
using System.Drawing;
using System.Drawing.Printing;
using static Sql;
using Common;

namespace Reports
{
    public class WeekEmployeeReport : PrintReport
    {
        /// <summary>
        /// Supplies the date range, the employee, the visit lists, the time slots and both notes.
        /// The print step may add default slots to its Times list.
        /// </summary>
        WeekAttendance week_ = null;
        string styleTitle = "fontFamily:Arial;fontSize:12;fontStyle:bold;align:center";
        string style = "fontFamily:Arial;fontSize:10";
        string styleSmall = "fontFamily:Arial;fontSize:8;align:center";
        string styleSmaller = "fontFamily:Arial;fontSize:7;align:center";
        string styleBold = "fontFamily:Arial;fontSize:9;fontStyle:bold";
        string styleData = "fontFamily:Arial;fontSize:10;fontStyle:bold";
        string styleCheck = "fontFamily:Arial;fontSize:9;fontStyle:bold;align:right";

        Pen pen = new Pen(Brushes.Black, 0.01f);

        public WeekEmployeeReport(WeekAttendance week)
            : base()
        {
            week_ = week;
            doc_.DefaultPageSettings.Landscape = true;
        }

        public override void PrintPage(PrintPageEventArgs e)
        { PrintPage(e, e.Graphics); }

        public override void PrintPage(PrintPageEventArgs e, Graphics g)
        {
            Table t = new Table();
            t.Location = new PointF(page.Left, page.Top);
            t.Width = page.Width;
            t.margin = 0f;
            RectangleF contentRect = new RectangleF();
            // print header
            
            t.AddObjectRow(0, t.Rows.Count, new object[]
                {
                    Company.Name, "fontFamily:Arial;fontSize:14;fontStyle:bold",
                    " ", "-", "Personal Support Services", "fontFamily:Arial;fontSize:14;fontStyle:bold"
                }, e.Graphics, true
            );
            t.Add(0, t.Rows.Count, "Schedule on period "+DTime.ToMMddyyyy(week_.DateFrom, "/")+" - "+DTime.ToMMddyyyy(week_.DateTo, "/")+"  for "+Employee.Get(week_.EmployeeId).FullName, "fontFamily:Arial;fontSize:14;fontStyle:bold;align:center");

            // Eight columns: column 0 holds the time labels and columns 1–7 hold the days by day
            // of week, so Sunday is always column 1, whatever day the range starts on.
            Table n = t.AddTable(0, t.Rows.Count, 8, 1);
            n.Width = t.Width;
            // construct table interface
            float gridHeight = 4.5f;
            n.Columns[0].Width = 0.5f;
            List<TimeSpan[]> times = week_.Times;
            // With no time slots, hourly slots from 8:00 to 23:00 are used. This changes
            // week_.Times itself, so the default stays for later prints.
            if (times.Count == 0) for (int hour = 8; hour < 23; hour++) times.Add(new TimeSpan[] { new TimeSpan(hour, 0, 0), new TimeSpan(hour + 1, 0, 0) });
            // Height of each time slot row. The default of 15 slots over 4.5 gives 0.3.
            float heightPerHour = gridHeight / times.Count;

            int row = 1;
            List<TimeSpan> len = new List<TimeSpan>();

            // One entry is added to len per day, and the entries are then indexed by day of week.
            for (var date = week_.DateFrom; date <= week_.DateTo; date = date.AddDays(1))
            {
                len.Add(TimeSpan.Zero);
                // Each day column gets an equal seventh of the width left after the time column.
                n.Columns[1 + (int)date.DayOfWeek].Width = (n.Width - n.Columns[0].Width) / 7;
                n.Add(1 + (int)date.DayOfWeek, 0, DTime.WeekDayNames3[(int)date.DayOfWeek] + ", " + DTime.ToMMddyyyy(date, "/"), styleBold + ";align:center");
                n.GetCell(1 + (int)date.DayOfWeek, 0).outerBorderWidth = 0.01f;

                // Nested one-column table for the day's shifts, placed in row 1, which is later
                // spanned across all time rows.
                Table h = n.AddTable(1 + (int)date.DayOfWeek, 1, 1, 1);
                h.Width = n.Columns[1 + (int)date.DayOfWeek].Width;
                h.outerBorderWidth = 0.01f;
                Dictionary<TimeSpan, object> visitByStart = new Dictionary<TimeSpan, object>();
                Dictionary<TimeSpan, TimeSpan> endByStart = new Dictionary<TimeSpan, TimeSpan>();

                foreach (SELRABEXVisit pv in week_.SELRABEX.Get(week_.EmployeeId, date, false))
                {
                    // Keys are shift start times shared across SELRABEX, RN and office visits. Of two
                    // visits starting at the same time on one day, the later one listed is drawn.
                    visitByStart[pv.Shift.StartTime] = pv;
                    endByStart[pv.Shift.StartTime] = pv.Shift.EndTime;
                    len[(int)date.DayOfWeek] += pv.Shift.EndTime - pv.Shift.StartTime;
                }

                foreach (RNVisit pv in week_.RN.Get(week_.EmployeeId, date, false))
                {
                    visitByStart[pv.Shift.StartTime] = pv;
                    endByStart[pv.Shift.StartTime] = pv.Shift.EndTime;
                    len[(int)date.DayOfWeek] += pv.Shift.EndTime - pv.Shift.StartTime;
                }

                foreach (EmpVisit pv in week_.EMP.Get(week_.EmployeeId, date))
                {
                    visitByStart[pv.Shift.StartTime] = pv;
                    endByStart[pv.Shift.StartTime] = pv.Shift.EndTime;
                    len[(int)date.DayOfWeek] += pv.Shift.EndTime - pv.Shift.StartTime;
                }

                // Sorted start times so that the shifts stack from top to bottom.
                List<TimeSpan> keys = visitByStart.Keys.ToList();
                keys.Sort();

                // Grid bounds are the start of the first slot and the end of the last slot, 8:00
                // to 23:00 by default.
                TimeSpan start = times[0][0];
                TimeSpan end = times[times.Count - 1][1];

                int hRow = 0;
                float usedHeight = 0;
                for (int i = 0; i < keys.Count; i++)
                {
                    // A gap row fills the time between the previous shift's end and this shift's
                    // start. For example, with 15 slots over 4.5 units (0.3 per hour), a shift at
                    // 10:00 after a grid start of 8:00 needs 0.6 of height. Overlapping shifts
                    // give a negative gap, which adds no row and no height.
                    float row_heigth = (float)(keys[i] - start).TotalHours * heightPerHour - usedHeight;
                    if (row_heigth > 0)
                    {
                        h.Add(0, hRow, "", "");
                        h.Rows[hRow].Height = row_heigth;
                        hRow++;
                    }

                    usedHeight += Math.Max(row_heigth, 0);

                    // Shift height is its duration times heightPerHour. For example, 9:00–11:30 at
                    // 0.3 gives 0.75.
                    float current_heigth = (float)(endByStart[keys[i]] - keys[i]).TotalHours * heightPerHour;
                    usedHeight += current_heigth;

                    object shift = visitByStart[keys[i]];
                    string t_start_end = "";
                    // The cell shows the client's full name and the interval, or "Office" for
                    // office visits.
                    if (shift is SELRABEXVisit) t_start_end = Client.Get((shift as SELRABEXVisit).ClientId).FullName + "\n" + (shift as SELRABEXVisit).Shift.IntervalInfo;
                    if (shift is RNVisit) t_start_end = Client.Get((shift as RNVisit).ClientId).FullName + "\n" + (shift as RNVisit).Shift.IntervalInfo;
                    if (shift is EmpVisit) t_start_end = "Office" + "\n" + (shift as EmpVisit).Shift.IntervalInfo;

                    h.Add(0, hRow, t_start_end, styleSmall + ";align:center");

                    h.Rows[hRow].Height = current_heigth;
                    // Thicker left and top borders set each shift apart from the gap rows.
                    h.GetCell(0, hRow).leftBorderWidth = 0.03f;
                    h.GetCell(0, hRow).topBorderWidth = 0.03f;
                    hRow++;
                }

                // A filler row takes the rest of the grid height. For example, with 4.5 in total
                // and 1.35 used, it gets 3.15.
                h.Add(0, hRow, "", "");
                h.Rows[hRow].Height = (float)(end - start).TotalHours * heightPerHour - usedHeight;
                hRow++;
            }
            // add left-side time rows
            foreach (TimeSpan[] ts in times)
            {
                n.Add(0, row, DTime.ToPM_AM_Time(ts[0]), style);
                n.GetCell(0, row).outerBorderWidth = 0.01f;
                n.Columns[0].AdjustWidthByCell(row, e.Graphics);
                n.Rows[row].Height = heightPerHour;
                row++;
            }
            // add length of work
            int lr = n.Rows.Count;
            TimeSpan totalLen = TimeSpan.Zero;
            for (var date = week_.DateFrom; date <= week_.DateTo; date = date.AddDays(1))
            {
                // Makes each day's nested table span every time row.
                n.GetCell(1 + (int)date.DayOfWeek, 1).RowSpan = times.Count;
                n.Add(1 + (int)date.DayOfWeek, lr, DTime.ToTime(len[(int)date.DayOfWeek]), style + ";align:center");
                n.GetCell(1 + (int)date.DayOfWeek, lr).outerBorderWidth = 0.01f;
                totalLen += len[(int)date.DayOfWeek];
            }

            n.Add(0, lr, DTime.ToTime(totalLen), styleData);

            lr = n.Rows.Count;
            // add additional cells
            for (var date = week_.DateFrom; date <= week_.DateTo; date = date.AddDays(1))
            {
                n.GetCell(1 + (int)date.DayOfWeek, 1).RowSpan = times.Count;
                n.Add(1 + (int)date.DayOfWeek, lr, " ", style + ";align:center");
                n.GetCell(1 + (int)date.DayOfWeek, lr).outerBorderWidth = 0.01f;
            }
            // Empty row of height 1 under each day column.
            n.Rows[lr].Height = 1;
            n.outerBorderWidth = 0.01f;
            t.Add(0, " ", "");
            // Notes
            string note = week_.Note;
            string personalNote = week_.PersonalNote;

            // Each note row is added only for non-empty text, with a label column of width 1 and
            // the text taking the rest.
            if (note.Length > 0)
            {
                Table rTable = t.AddObjectRow(0, t.Rows.Count, new object[]
                    {
                        "Note:", styleBold, note, style
                    }, e.Graphics);
                rTable.GetCell(1, 0).outerBorderWidth = 0.02f;
                rTable.Columns[0].Width = 1;
                rTable.Columns[1].Width = t.Width - rTable.Columns[0].Width;
                rTable.Rows[0].AdjustHeightByCell(1, e.Graphics);
            }
            t.Add(0, " ", "");
            if (personalNote.Length > 0)
            {
                Table rTable = t.AddObjectRow(0, t.Rows.Count, new object[]
                    {
                        "Personal Note:", styleBold, personalNote, style
                    }, e.Graphics);
                rTable.GetCell(1, 0).outerBorderWidth = 0.02f;
                rTable.Columns[0].Width = 1;
                rTable.Columns[1].Width = t.Width - rTable.Columns[0].Width;
                rTable.Rows[0].AdjustHeightByCell(1, e.Graphics);
            }

            t.Add(0, " ", "");
            t.AddObjectRow(0, t.Rows.Count, new object[]
                    {
                        "Signature of employee:", style, "__________________________", style
                    }, e.Graphics, true);

            // The page is printed once and no further pages are requested.
            t.Print(g, ref contentRect);
        }
    }
}
