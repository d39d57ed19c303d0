/*
 * Lays out a monthly attendance report for one or more programs as landscape pages, one row block
 * per client, with a column for each calendar week of the month. PreloadData fills the shared
 * state for the month: the ordered client list with program headers and page-break markers, the
 * SELRABEX visits, the RN visits and the notes. The printing framework then calls PrintPage once
 * per page. PrintPage rebuilds the week ranges on page 1 and keeps its place in the client list in
 * currentClient between calls. For each client, it compares the scheduled SELRABEX units ("Allow")
 * with the visited or billable units ("Total") and lists cancellations with their reason codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepTable;
using System.Drawing;
using System.Drawing.Printing;
using static Sql;
using Common;
using System.Data;

namespace Reports
{ 
    /// <summary>
    /// Место для запуска вывода отчета.
    /// Используется  Client.ActiveClients, Client.NameOrdered, SELRABEXVisit.LoadList, DBUtils.OpenConnection, Client.Schedule.ItemsOnDate
    /// </summary>
    public class AttendanceReport : PrintReport
    {
        /// <summary>
        /// Loads data for the month of dt. Notes are loaded only when none were given to the
        /// constructor. The client filter applies only when clientIdList is non-empty. The method
        /// returns false and adds no visits when either visit load fails. The date range runs from
        /// dt through the day before the same day of the next month, while PrintPage always uses
        /// the first day of dt's month.
        /// </summary>
        public bool PreloadData(IDbConnection conn, DateTime dt, List<uint> plist, List<uint> clientIdList)
        {
            pssvisits_.Clear();
            month_ = dt.Month;
            year_ = dt.Year;
            if (notes_ == null)
            {
                notes_ = new ReportNote.ClientDict_t();
                Sql.BaseObject<ReportNote>.List_t loaded = new Sql.BaseObject<ReportNote>.List_t();
                ReportNote.Load(dt, dt.AddMonths(1).AddDays(-1), 0u, DBUtils.OpenConnection, loaded);
                foreach (ReportNote note in loaded)
                {
                    if (!notes_.ContainsKey(note.ClientId)) notes_[note.ClientId] = new SortedList<DateTime, Sql.BaseObject<ReportNote>.List_t>();
                    if (!notes_[note.ClientId].ContainsKey(note.Date)) notes_[note.ClientId][note.Date] = new Sql.BaseObject<ReportNote>.List_t();
                    notes_[note.ClientId][note.Date].Add(note);
                }
            }
            // Copies plist so that membership checks below run against a local list.
            List<uint> list = new List<uint>();
            foreach (uint progId in plist) list.Add(progId);
            Dictionary<uint, Client.List_t > cl = new Dictionary<uint, Client.List_t >();
            Client.List_t c = Client.ActiveClients(dt, dt.AddMonths(1).AddDays(-1));
            if(clientIdList != null && clientIdList.Any()) c.RemoveAll(x=>!clientIdList.Contains(x.Id));
            c = Client.NameOrdered(c.ToArray());
            clients_.Clear();
            // Each client goes under the first program, scanning day by day, that the client is in
            // on an active day and that appears in plist, and then the scan stops. For example, a
            // client in program 5 for days 1–10 and then in program 7 is listed only under 5 when
            // both are requested.
            foreach (Client cli in c)
                for (var date = dt; date <= dt.AddMonths(1).AddDays(-1); date = date.AddDays(1))
                {
                    if (!cli.Active(date)) continue;
                    uint prog = cli.Program(date);
                    if (list.Contains(prog))
                    {
                        if (!cl.ContainsKey(prog)) cl[prog] = new Client.List_t();
                        cl[prog].Add(cli);
                        break;
                    }
                }
            // clients_ is laid out as a flat sequence per program: a header Client whose Id is
            // presumably 0, carrying the program name in LastName, then the members, then a null
            // before the next program. PrintPage reads the header to retitle the page and the null
            // as a page break.
            foreach (uint u in cl.Keys)
            {
                clients_.Add(new Client(ProgramManager.ProgramFullName(u), "", ""));
                clients_.AddRange(cl[u]);
                clients_.Add(null);
            }
            // Drops the trailing null so that the last program does not ask for an extra page.
            if (clients_.Count > 0) clients_.RemoveAt(clients_.Count - 1);
            SELRABEXVisit.List_t pv = new SELRABEXVisit.List_t();
            RNVisit.List_t rv = new RNVisit.List_t();
            bool res = SELRABEXVisit.LoadList(DBUtils.OpenConnection, new DTime(dt), new DTime(dt.AddMonths(1).AddDays(-1)), pv);
            // RN visits load only when the SELRABEX load succeeded, so false from either load makes the
            // method return false with no visits added.
            res = res ? RNVisit.LoadList(DBUtils.OpenConnection, new DTime(dt), new DTime(dt.AddMonths(1).AddDays(-1)), rv) : res;
            if (res)
            {
                foreach (SELRABEXVisit v in pv)
                {
                    // A visit is kept only when the client's program on the visit's own date is
                    // one of the requested programs.
                    uint prog = Client.Get(v.ClientId).Program(v.Date);
                    if (!list.Contains(prog)) continue;
                    // SELRABEX visits that have a Code are excluded here, so only plain SELRABEX visits
                    // count as billed or cancelled in the report.
                    if (!string.IsNullOrEmpty(v.Code)) continue;
                    pssvisits_.Add(v);
                }
                // RN visits are added without the program filter that the SELRABEX visits go
                // through.
                foreach (RNVisit v in rv)
                    rnvisits_.Add(v);
            }
            return res;
        }

        public override bool PreloadData(IDbConnection conn)
        {
            // With no month in the filter, the report covers the current month starting on its
            // first day, and no client filter is applied.
            DateTime date = Filter.Month != null ? Filter.Month.Date : new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            return PreloadData(conn, date, Filter.SeveralPrograms, null);
        }
        /// <summary>
        /// Получает заметки
        /// </summary>
        ReportNote.ClientDict_t notes_ = null;

        /// <summary>
        /// Title suffix for the page header. It is set when PrintPage reaches a program header
        /// entry and carries over to the following pages.
        /// </summary>
        string programName="";
        /// <summary>
        /// Список клиентов, относящихся к данной программе
        /// </summary>
        Client.List_t clients_ = new Client.List_t();
        /// <summary>
        /// SELRABEX visits without a Code for the requested programs, looked up later by client id
        /// and date.
        /// </summary>
        SELRABEXVisit.PersonDict_t pssvisits_ = new SELRABEXVisit.PersonDict_t();
        RNVisit.PersonDict_t rnvisits_ = new RNVisit.PersonDict_t();

        /// <summary>
        /// Set by PreloadData or the year/month constructor. PrintPage builds the first day of the
        /// month from them, so both must hold a valid month and year before printing.
        /// </summary>
        int month_ = 0, year_ = 0;

        string styleTitle = "fontFamily:Arial;fontSize:12;fontStyle:bold;align:center";
        string style = "fontFamily:Arial;fontSize:10";
        string styleSmall = "fontFamily:Arial;fontSize:8;align:center";
        string styleSmaller = "fontFamily:Arial;fontSize:7;align:center";
        string styleBold = "fontFamily:Arial;fontSize:9;fontStyle:bold";
        string styleData = "fontFamily:Arial;fontSize:10;fontStyle:bold";
        string styleCheck = "fontFamily:Arial;fontSize:9;fontStyle:bold;align:right";

        Pen pen = new Pen(Brushes.Black, 0.01f);

        /// <summary>
        /// Index into clients_ that carries over between PrintPage calls. It is reset to 0 when
        /// page 1 is printed.
        /// </summary>
        int currentClient = 0;

        /// <summary>
        /// Height used for the week header row and for the blank spacer after each client.
        /// </summary>
        float rowHeight = 0.2f;

        /// <summary>
        /// Дни недели, где key - день недели (0-6), значение - сумма клиенто часов
        /// </summary>
        Dictionary<int, uint> WeekCounts = new Dictionary<int, uint>();

        /// <summary>
        /// Массив недель, каждая состоит из двух дат, начало и конец
        /// </summary>
        List<DateTime[]> weeks=new List<DateTime[]>();

        /// <summary>
        /// Конструктор
        /// </summary>
        public AttendanceReport(ReportNote.ClientDict_t notes)
            : base("Monthly Attendance")
        {
            // Non-null notes are kept and used as given, so PreloadData skips loading its own.
            notes_ = notes;
            doc_.DefaultPageSettings.Landscape = true;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public AttendanceReport(int year, int month)
            : base()
        {
            DateTime from = new DateTime(year, month, 1), to = from.AddMonths(1).AddDays(-1);
            month_ = month;
            year_ = year;
            // Fills clients_ with every active client of the month, without program headers or
            // null page breaks.
            clients_ = Client.ActiveClients(from, to);
            doc_.DefaultPageSettings.Landscape = true;
        }

        public override void PrintPage(PrintPageEventArgs e)
        { PrintPage(e, e.Graphics); }

        public override void PrintPage(PrintPageEventArgs e, Graphics g)
        {
            // The report always covers a whole calendar month, from the 1st to the last day.
            DateTime from = new DateTime(year_, month_, 1);
            DateTime to = from.AddMonths(1).AddDays(-1);

            // Week ranges run Sunday to Saturday, clipped to the month. For example, a 31-day
            // month starting on a Wednesday gives [1–4], [5–11], [12–18], [19–25] and [26–31]. A
            // month ending on a Sunday gets a one-day last week.
            if (currentPage_ == 1)
            {
                currentClient = 0;
                weeks = new List<DateTime[]>();
                for (DateTime date = from; date <= to; date = date.AddDays(1))
                {
                    if (date == from || date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        weeks.Add(new DateTime[] {date, date});
                    }
                    if (date == to || date.DayOfWeek == DayOfWeek.Saturday)
                    {
                        weeks[weeks.Count - 1][1] = date;
                    }
                }
            }
            
            Table t = new Table();
            // The table starts a quarter of the top margin down the page.
            t.Location = new PointF(page.Left, page.Top/4);
            t.Width = page.Width;
            t.margin = 0f;
            // The remaining height on the page. The page number row, the header row and the week
            // header row are taken from it first, and then each client block that fits.
            float heightLeft = page.Height;
            RectangleF contentRect=new RectangleF();

            // page number
            var pagenumRow = t.AddObjectRow(0, t.Rows.Count, new object[]
            {
                "Page "+currentPage_, style+ ";align:right"
            }, e.Graphics);

            pagenumRow.AdjustRows(e.Graphics);

            // header
            var headerRow = t.AddObjectRow(0, t.Rows.Count, new object[]
            {
                 Company.Name, "fontFamily:Arial;fontSize:14;fontStyle:bold" ,
                 " ",  "",   "PCS ATTENDANCE - "+programName, 
                 "fontFamily:Arial;fontSize:14;fontStyle:bold", DTime.Months[month_-1]+", "+year_.ToString() ,
                 "fontFamily:Arial;fontSize:14;fontStyle:bold;align:right"
            }, e.Graphics);
            headerRow.Columns[0].AdjustWidthByCell(0, e.Graphics);
            headerRow.Columns[2].AdjustWidthByCell(0, e.Graphics);
            headerRow.AdjustRows(e.Graphics);

            heightLeft-=pagenumRow.Rows[0].Height;
            heightLeft-=headerRow.Rows[0].Height;

            // Column layout of w: column 0 holds the name or schedule text, columns 1..weeks.Count
            // hold one week each, weekTableCol holds "Allow" and weekTableCol+1 holds "Total".
            int weekSingleCol = 0;
            int weekTableCol = weeks.Count+1;

            Table w = t.AddTable(0, t.Rows.Count, 1, 1);

            w.Width = t.Width;

            for(int i=0; i<weeks.Count; i++)
            {
                string text = DTime.ToMMddyyyy(weeks[i][0], "/");
                // The first week label is prefixed with its starting weekday and the last one is
                // suffixed with its ending weekday. A one-day week shows a single date.
                if (i == 0) text = DTime.WeekDayNames3[(int) weeks[i][0].DayOfWeek]+", "+text;
                if (weeks[i][0] != weeks[i][1])
                {
                    text += " - " + DTime.ToMMddyyyy(weeks[i][1], "/");
                    if (i == weeks.Count-1) text += ", "+DTime.WeekDayNames3[(int) weeks[i][1].DayOfWeek];
                }

                w.Add(i+1, 0, text, styleSmaller);
                w.GetCell(i+1, 0).outerBorderWidth = 0.01f;
                w.Rows[0].Height = rowHeight;
            }
            heightLeft-=rowHeight;

            w.Add(weekTableCol, 0, "Allow", styleSmall);
            w.GetCell(weekTableCol, 0).outerBorderWidth = 0.01f;
            w.Columns[weekTableCol].AdjustWidthByCell(0, e.Graphics);

            w.outerBorderWidth = 0.01f;

            w.Add(weekTableCol+1, 0, "Total", styleSmall);
            w.GetCell(weekTableCol+1, 0).outerBorderWidth = 0.01f;
            w.Columns[weekTableCol+1].AdjustWidthByCell(0, e.Graphics);

            // Adds client blocks until the page height runs out, the list ends or a page-break
            // marker is reached.
            while (heightLeft > 0 && currentClient < clients_.Count)
            {
                Client c = clients_[currentClient];
                        
                // A null marks the end of a program. It is consumed so that the next page starts
                // with the next program's header.
                if (c == null)
                {
                    currentClient++;
                    e.HasMorePages = true;
                    break;
                }
                else if (c.Id == 0)
                {
                    // A header entry updates the title cell of the current page and programName
                    // for the pages that follow, and adds no rows.
                    Text titleText = headerRow.GetCell(2, 0).Element as Text;
                    if (titleText != null) titleText.Value = "PCS ATTENDANCE - "+c.LastName;
                    programName = c.LastName;
                    headerRow.Columns[2].AdjustWidthByCell(0, e.Graphics);
                    currentClient++;
                }
                else
                {
                    DTime enrollDate=c.EnrollDate(to, true);

                    // First row of this client's block, used afterwards to measure its height and
                    // to remove it if it does not fit.
                    int tableRow = w.Rows.Count;

                    w.Add(0, tableRow, c.FullName, style+";align:center");
                    w.GetCell(0, tableRow).outerBorderWidth = 0.01f;
                    w.Columns[0].AdjustWidthByCell(tableRow, e.Graphics);

                    Sql.BaseObject<DataItem>.List_t schedule = Client.Schedule.ItemsOnDate(from, to, c.Profile);

                    // Without an enrollment date in the month, one blank cell spans all week
                    // columns plus Allow and Total.
                    if (enrollDate == null || !DTime.IsBetween(enrollDate.Date, from, to))
                    {
                        w.Add(weekSingleCol+1, tableRow, " ", "");
                        w.GetCell(weekSingleCol+1, tableRow).ColSpan = weeks.Count+2;
                        w.GetCell(weekSingleCol+1, tableRow).outerBorderWidth = 0.01f;
                    }
                    else
                    {
                        // The pink Admitted cell goes into the week that contains the enrollment
                        // date, with blank cells spanning the weeks before and after it. For
                        // example, with 5 weeks and enrollment in week index 2: a blank at column
                        // 1 spans 2, the pink cell is at column 3, and a blank at column 4 spans
                        // 2.
                        for (int id=0; id < weeks.Count; id++)
                        {
                            DateTime start = weeks[id][0];
                            DateTime end = weeks[id][1];

                            if (DTime.IsBetween(enrollDate.Date, start, end))
                            {
                                string ad = "Admitted: " + DTime.ToMMddyyyy(enrollDate, "/");
                                DTime firstServDate = null;
                                // Begin Services is the earliest schedule first day on or after
                                // the enrollment date. Schedules without a first day are ignored.
                                foreach (Client.Schedule day in schedule)
                                {
                                    DTime firstDayOfSchedule = day.FirstDay;
                                    if (firstDayOfSchedule == null || firstDayOfSchedule.Date < enrollDate.Date) continue;
                                    if (firstServDate == null || (firstDayOfSchedule != null && firstDayOfSchedule.Date < firstServDate.Date))
                                        firstServDate = firstDayOfSchedule;
                                }
                                
                                if (firstServDate != null) ad += "\nBegin Services:" + DTime.ToMMddyyyy(firstServDate, "/");

                                w.Add(id + 1, tableRow, ad, styleSmall + ";cellBackColor:pink");
                                w.Rows[tableRow].AdjustHeightByCell(id + 1, e.Graphics);
                                w.GetCell(id + 1, tableRow).outerBorderWidth = 0.01f;
                                if (id > 0)
                                {
                                    w.Add(weekSingleCol+1, tableRow, " ", "");
                                    w.GetCell(weekSingleCol+1, tableRow).ColSpan = id;
                                    w.GetCell(weekSingleCol+1, tableRow).outerBorderWidth = 0.01f;
                                }
                                if (id < weeks.Count - 1)
                                {
                                    w.Add(id+weekSingleCol+2, tableRow, " ", "");
                                    w.GetCell(id+weekSingleCol+2, tableRow).ColSpan = weeks.Count - id - 1;
                                    w.GetCell(id+weekSingleCol+2, tableRow).outerBorderWidth = 0.01f;
                                }
                                break;
                            }
                        }
                    }
                    w.Rows[tableRow].AdjustHeightByCell(0, e.Graphics);
                    
                    uint totalToBill = 0, totalBilled = 0, totalSchedule=0;
                    foreach (Client.Schedule day in schedule)
                    {
                        // Skips schedules dated before enrollment. When the client has no
                        // enrollment date, every schedule is skipped and the totals stay 0.
                        if (enrollDate == null || day.Date.Date < enrollDate.Date) continue;

                        uint rowToBill = 0, rowBilled = 0;
                        
                        int sRow = w.Rows.Count;
                        List<string> dowHours = new List<string>();
                        dowHours.Add(DTime.ToMMddyyyy(day.Date, "/"));
                        Dictionary<int, uint> totals = new Dictionary<int, uint>();
                        // Builds units per weekday (0 = Sunday) from SELRABEX lines whose week
                        // plan has 'H' on that day. For example, a Mon/Wed line of 4 units gives
                        // totals[1] = 4 and totals[3] = 4.
                        for (int i = 0; i < 7; i++) totals[i] = 0;
                        foreach (Client.Schedule.Line l in day.Lines)
                        {
                            if (l.TotalLength <= 0 || !l.Code.Equals("SELRABEX", StringComparison.InvariantCultureIgnoreCase)) continue;
                            dowHours.Add(l.WeekDays + " x " + l.TotalLength + "U");
                            for (int i = 0; i < 7; i++)
                            {
                                if (l.WeekPlan(i) == 'H')
                                {
                                    totals[i] += l.TotalLength;
                                }
                            }
                        }

                        // Schedules with no SELRABEX units on any weekday produce no row.
                        if (!totals.Any(x=>x.Value!=0))
                            continue;

                        // записываем данные о днях, часах
                        w.Add(0, sRow, string.Join("\n", dowHours.ToArray()), styleSmall);
                        w.Columns[0].AdjustWidthByCell(sRow, e.Graphics);
                        w.Rows[sRow].AdjustHeightByCell(0, e.Graphics);
                        w.GetCell(0, sRow).outerBorderWidth = 0.01f;

                        List<ReportNote> visitNotes = new List<ReportNote>();
                        // записываем данные о местах, когда что делали, сколько часов
                        for (int i=0; i<weeks.Count; i++)
                        {
                            Dictionary<uint, string> visitedDates = new Dictionary<uint, string>();
                            Dictionary<uint, string> cancelledDates = new Dictionary<uint, string>();
                            for (DateTime date = weeks[i][0]; date <= weeks[i][1]; date = date.AddDays(1))
                            {
                                // Only days within the schedule's range on which the client is
                                // active count toward Allow or look up visits.
                                if ((date < day.Date.Date) || (day.DateTo != null && date > day.DateTo.Date) || !c.Active(date)) continue;
                                // The scheduled units of that weekday are added to Allow whether
                                // or not a visit happened. In the Mon/Wed example, a full week
                                // adds 8.
                                uint count=totals[(int)date.DayOfWeek];
                                rowToBill+=count;
                                totalToBill+=count;
                                Sql.BaseObject<SELRABEXVisit>.List_t pvList = pssvisits_.Get(c.Id,date,true);

                                foreach(SELRABEXVisit pv in pvList)
                                {
                                    // Visited or billable shifts add to the billed and attended
                                    // counts and are grouped by length. For example, two 4-unit
                                    // visits on Monday and Wednesday print as "Mon, Wed x 4U".
                                    if (pv.Status == SELRABEXVisit.Statuses.Billable || pv.Status == SELRABEXVisit.Statuses.Visited)
                                    {
                                        uint length = pv.Shift.Length;
                                        rowBilled+=length;
                                        totalBilled+=length;
                                        totalSchedule+=length;
                                        
                                        if (!visitedDates.ContainsKey(length))
                                        {
                                            visitedDates.Add(length, DTime.WeekDayNames3[(int)pv.Date.DayOfWeek]);
                                        }
                                        else visitedDates[length]+=", "+DTime.WeekDayNames3[(int)pv.Date.DayOfWeek];
                                    }
                                    else if (pv.Status == SELRABEXVisit.Statuses.Cancelled)
                                    {
                                        // A cancelled shift adds its length only to totalSchedule
                                        // and is grouped by cancel reason. Reason 0 prints as "?".
                                        uint reason = pv.Reason;
                                        uint length = pv.Shift.Length;
                                        totalSchedule+=length;
                                        if (!cancelledDates.ContainsKey(reason))
                                        {
                                            cancelledDates.Add(reason, DTime.WeekDayNames3[(int)pv.Date.DayOfWeek]);
                                        }
                                        else cancelledDates[reason]+=", "+DTime.WeekDayNames3[(int)pv.Date.DayOfWeek];
                                    }

                                    // Collects each distinct note attached to a visit date, for
                                    // the notes row under this schedule.
                                    var note = ReportNote.Get(c.Id, pv.Date, notes_);
                                    if (note != null && !visitNotes.Contains(note)) visitNotes.Add(note);
                                }
                            }
                            List<string> texts = new List<string>();
                            foreach (uint length in visitedDates.Keys)
                            {
                                texts.Add(visitedDates[length]+" x "+length+"U");
                            }
                            foreach (uint reason in cancelledDates.Keys)
                            {
                                texts.Add(cancelledDates[reason]+"  - "+(reason==0?"?":CancelReason.Find(reason).Code));
                            }
                            // Visited groups are listed first in the week cell, then cancelled
                            // groups.
                            w.Add(weekSingleCol+1+i, sRow, string.Join("\n", texts.ToArray()), styleSmall);
                            w.Rows[sRow].AdjustHeightByCell(weekSingleCol+1+i, e.Graphics);
                            if (w.GetCell(weekSingleCol+1+i, sRow) == null) w.Add(weekSingleCol+1+i, sRow, " ", "");
                            w.GetCell(weekSingleCol+1+i, sRow).outerBorderWidth = 0.01f;
                        }

                        w.Add(weekTableCol, sRow, rowToBill.ToString(), styleSmall);
                        w.Add(weekTableCol+1, sRow, rowBilled.ToString(), styleSmall);
                        w.GetCell(weekTableCol, sRow).outerBorderWidth = 0.01f;
                        w.GetCell(weekTableCol+1, sRow).outerBorderWidth = 0.01f;
                        w.Columns[weekTableCol].AdjustWidthByCell(sRow, e.Graphics);
                        w.Columns[weekTableCol+1].AdjustWidthByCell(sRow, e.Graphics);

                        // Notes go in an extra row spanning the week columns, and the schedule,
                        // Allow and Total cells span both rows.
                        if (visitNotes.Count > 0)
                        {
                            List<string> strs = new List<string>();
                            foreach (var n in visitNotes)
                                strs.Add(n.Text);

                            w.Add(1, sRow + 1, string.Join("\n", strs.ToArray()), "fontFamily:Arial;fontSize:7");
                            w.GetCell(1, sRow + 1).ColSpan = weeks.Count;
                            w.GetCell(1, sRow + 1).outerBorderWidth = 0.01f;

                            w.GetCell(0, sRow).RowSpan = 2;
                            w.GetCell(weekTableCol, sRow).RowSpan = 2;
                            w.GetCell(weekTableCol+1, sRow).RowSpan = 2;

                            w.Rows[sRow + 1].AdjustHeightByCell(1, e.Graphics);
                        }
                    }

                    // Client totals row, with the summed Allow and the summed billed units.
                    int tr = w.Rows.Count;
                    w.Add(weekTableCol, tr, totalToBill.ToString(), styleSmall);
                    w.GetCell(weekTableCol, tr).outerBorderWidth = 0.01f;
                    w.Add(weekTableCol+1, tr, totalBilled.ToString(), styleSmall);
                    w.GetCell(weekTableCol+1, tr).outerBorderWidth = 0.01f;
                    w.Rows[tr].AdjustHeightByCell(weekTableCol, e.Graphics);

                    // посчитать процент от запланированного
                    if (totalToBill != 0)
                    { 
                        // The percentage counts billed plus cancelled units against Allow, capped
                        // at 100%. For example, 30 billed and 4 cancelled against 40 allowed gives
                        // 85%.
                        tr = w.Rows.Count;
                        w.Add(weekTableCol, tr, "100%", styleSmall);
                        w.GetCell(weekTableCol, tr).outerBorderWidth = 0.01f;
                        w.Add(weekTableCol+1, tr, totalSchedule>totalToBill ? "100%": (Math.Round(((float)totalSchedule/(float)totalToBill)*100)).ToString()+"%", styleSmall);
                        w.GetCell(weekTableCol+1, tr).outerBorderWidth = 0.01f;
                        w.Rows[tr].AdjustHeightByCell(weekTableCol, e.Graphics);
                        w.Columns[weekTableCol].AdjustWidthByCell(tr, e.Graphics);
                        w.Columns[weekTableCol+1].AdjustWidthByCell(tr, e.Graphics);
                    }

                    w.AddRowSpace(rowHeight);

                    //calculate what is left for the client
                    float height = 0;
                    // The week columns share what is left after the name and totals columns, in
                    // equal parts. This is recomputed after each client because those columns can
                    // widen.
                    float weeksWidth = w.Width - w.Columns[0].Width-w.Columns[weekTableCol].Width-w.Columns[weekTableCol+1].Width;
                    for (int i = 0; i < weeks.Count; i++)
                    {
                        w.Columns[i+1].Width = weeksWidth / weeks.Count;
                    }
                    for (int i = tableRow; i < w.Rows.Count; i++)
                    {
                        height += w.Rows[i].Height;
                    }

                    // clear last client printing
                    if ((heightLeft-height )<= 0)
                    {
                        // A block that does not fit is removed, and currentClient is left
                        // unchanged so that the same client starts the next page.
                        while (w.Rows.Count > tableRow)
                            w.RemoveRow(w.Rows.Count-1);
                        e.HasMorePages = true;
                        break;
                    }

                    heightLeft -= height;
                    currentClient++;
                }
            }

            // Prints whatever fitted, including the page number and header rows.
            t.Print(g, ref contentRect);
            
            // Asks for another page while any entries remain, including after a page-break marker.
            if (currentClient < clients_.Count)
            {
                e.HasMorePages = true;
            }
        }
    }
}
