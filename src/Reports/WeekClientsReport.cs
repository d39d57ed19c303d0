/*
 * Builds a landscape weekly attendance grid, with one block of rows per client and one column per
 * weekday, printed over as many pages as needed. PreloadData must run first. It fixes the
 * seven-day range, orders the active clients with SELRABEX-provider clients before RN-provider
 * clients, and copies that week's visits into per-person lookups. PrintPage is then called once
 * per page and keeps its place in clients_ through currentClient. For every day it lays out each
 * client's scheduled units and the visit times, staff names and phones, and it stops at the first
 * client whose block no longer fits, leaving that client for the next page.
 */
using Billing;
using KDC.Admin;
using KDC.DomainModel.Billing;
using KDC.DomainModel.Cloud.Common;
using KDC.Persistence.Facade.Common.Services;
using RepTable;
using static Sql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace Reports
{
    /// <summary>
    /// PCS Attendance by Week Report
    /// </summary>
    public class WeekClientsReport : PrintReport
    {
        /// <summary>
        /// Clients in print order, filled by PreloadData. A null entry marks the break between the
        /// SELRABEX and RN groups and makes PrintPage start a new page.
        /// </summary>
        private BaseObject<Client>.List_t clients_ = new BaseObject<Client>.List_t();
        /// <summary>
        /// The week's SELRABEX visits, looked up by client and date in PrintPage; they are copied
        /// in only when both visit loads succeed.
        /// </summary>
        private SELRABEXVisit.PersonDict_t pssvisits_ = new SELRABEXVisit.PersonDict_t();
        /// <summary>
        /// The week's RN visits, filled and read the same way as pssvisits_.
        /// </summary>
        private RNVisit.PersonDict_t rnvisits_   = new RNVisit.PersonDict_t();

        private string styleTitle = "fontFamily:Arial;fontSize:12;fontStyle:bold;align:center";
        private string style = "fontFamily:Arial;fontSize:10";
        private string styleSmall = "fontFamily:Arial;fontSize:8;align:center";
        private string styleSmaller = "fontFamily:Arial;fontSize:7;align:center";
        private string styleBold = "fontFamily:Arial;fontSize:9;fontStyle:bold";
        private string styleData = "fontFamily:Arial;fontSize:10;fontStyle:bold";
        private string styleCheck = "fontFamily:Arial;fontSize:9;fontStyle:bold;align:right";

        private Pen pen = new Pen(Brushes.Black, 0.01f); // Line Width: 1/100 of an inch

        /// <summary>
        /// Index in clients_ of the next client to print. It carries over from one PrintPage call
        /// to the next and is reset whenever page 1 is printed.
        /// </summary>
        private int currentClient = 0;
        /// <summary>
        /// Height of one text line in the grid, in the same units as the pen width above, so 0.2 is
        /// a fifth of an inch; the day-heading row is twice this.
        /// </summary>
        private float rowHeight = 0.2f;

        #region PreloadData 

        /// <summary>
        /// First and last day of the report week, set by PreloadData and used by the header text
        /// and every per-day loop in PrintPage.
        /// </summary>
        private DateTime from_;
        private DateTime to_;
    
        /// <summary>
        /// Preload Data for Specified week
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="dt">day of the week</param>
        /// <returns></returns>
        public bool PreloadData(IDbConnection conn, DateTime dt)
        {
            // Old visits are dropped first so that a second call for another week does not mix
            // weeks; clients_ is cleared further down.
            pssvisits_.Clear();
            rnvisits_.Clear();

            from_ = dt;
            // The range is seven calendar days counted from dt itself, not from a fixed weekday: a
            // Wednesday gives Wednesday through the following Tuesday.
            to_ = dt.AddDays(6);

            var clients = Client.ActiveClients(from_, to_);
            // Name order is set before the split, so each provider group keeps that order.
            clients = Client.NameOrdered(clients.ToArray());
            var rn_clients = new BaseObject<Client>.List_t();
            var selrabex_clients  = new BaseObject<Client>.List_t();

            clients_.Clear();
            foreach (var client in clients)
            {
                // The program is read at the start of the week, and if that is 0, at the end of
                // the week, so a client whose program is set only later in the week still lands in
                // a group.
                var program = client.Program(from_);
                if (program == 0) program = client.Program(to_);

                var ps = MedicaidProvider.FindByDBId(program);
                // Clients whose provider is not found, or whose type is neither, are left out of the
                // report.
                if (ps?.ProviderType == MedicaidProviderType.ProviderTypeRN)
                {
                    rn_clients.Add(client);
                }
                else if (ps?.ProviderType == MedicaidProviderType.ProviderTypeSELRABEX)
                {
                    selrabex_clients.Add(client);
                }
            }

            // SELRABEX Providers first
            clients_.AddRange(selrabex_clients);
            // separator, when both groups have clients
            if (selrabex_clients.Count > 0 && rn_clients.Count > 0) clients_.Add(null);
            // RN Providers last 
            clients_.AddRange(rn_clients);


            // Temporary lists for the two loads; their contents reach the lookups only when both
            // loads return true.
            var pssvisits = new BaseObject<SELRABEXVisit>.List_t();
            var rnvisits = new BaseObject<RNVisit>.List_t();
            // Both visit lists are read over the same seven-day range; the RN load runs only if
            // the SELRABEX load succeeded.
            var res = SELRABEXVisit.LoadList(DBUtils.OpenConnection, 
                new DTime(from_), new DTime(to_), pssvisits);
            res = res && RNVisit.LoadList(DBUtils.OpenConnection, new DTime(from_), new DTime(to_), rnvisits);

            // On failure the lookups stay empty while clients_ is still filled, so the false
            // return is the only sign that visits are missing.
            if (res)
            {
                foreach (var visit in pssvisits) {pssvisits_.Add(visit); }
                foreach (var visit in rnvisits) rnvisits_.Add(visit);
            }

            return res;
        }

        /// <summary>
        /// Uses the filter's day, without its time part, as the first day of the week.
        /// </summary>
        public override bool PreloadData(IDbConnection conn)
        {
            return PreloadData(conn, Filter.Day.Date);
        }
        #endregion

        #region Constructor
        public WeekClientsReport() :
            base("Weekly Client Attendance")
        {
            // Every page of this report prints in landscape orientation.
            doc_.DefaultPageSettings.Landscape = true;
        }
        #endregion


        #region PrintPage 
        public override void PrintPage(PrintPageEventArgs e)
        {
            // Draws on the event's own Graphics; the two-argument overload does all the work.
            PrintPage(e, e.Graphics);
        }

        public override void PrintPage(PrintPageEventArgs e, Graphics g)
        {
            // Whenever page 1 is printed the position goes back to the first client, so each run
            // over the pages starts from the top of clients_.
            if (currentPage_ == 1)
            {
                currentClient = 0;
            }

            Table report = new Table();
            report.Location = new PointF(page.Left, page.Top);
            report.Width = page.Width;
            report.margin = 0;

            // y is the height still free on the page. Each header row and each accepted client
            // block is subtracted from it.
            float y = page.Height;
            RectangleF boundRect;
            boundRect = new RectangleF();

            // Print header
            Table pageNumber = report.AddObjectRow(0, report.Rows.Count, new object[] { "Page " + currentPage_.ToString(), style + ";align:right" }, e.Graphics);
            pageNumber.AdjustRows(e.Graphics);

            // The header row holds the company name, a blank cell, the title and the week range,
            // each given as its text followed by its style string.
            Table headerTable = report.AddObjectRow(0, report.Rows.Count,
                new object[] { Company.Name, "fontFamily:Arial;fontSize:14;fontStyle:bold",
                " ", "",
                "PCS ATTENDANCE","fontFamily:Arial;fontSize:14;fontStyle:bold",
                DTime.ToMMddyyyy(from_, "/") + " - " + DTime.ToMMddyyyy(to_, "/"), 
                          "fontFamily:Arial;fontSize:14;fontStyle:bold;align:right"
                }, e.Graphics, true);
            headerTable.Columns[0].AdjustWidthByCell(0, e.Graphics);
            headerTable.AdjustRows(e.Graphics);
            y -= pageNumber.Rows[0].Height;
            y -= headerTable.Rows[0].Height;

            // Print Clients' PCS Attendance line
            Table table = report.AddTable(0, report.Rows.Count, 8, 1);
            table.Width = report.Width;
            for (DateTime dt = from_; dt <= to_; dt = dt.AddDays(1) )
            {
                // Columns follow DayOfWeek, Sunday in column 1 through Saturday in column 7,
                // whatever the first day of the range. Because the range has seven consecutive
                // days, each column gets exactly one heading; a week from Wednesday puts its first
                // date in column 4.
                table.Add(1 + (int)dt.DayOfWeek, 0, DTime.WeekDayNames3[(int)dt.DayOfWeek] + "\n" + DTime.ToMMddyyyy(dt, "/"), styleSmaller);
                table.GetCell((int)dt.DayOfWeek + 1, 0).outerBorderWidth = 0.01f;
            };
            // Day headings have two lines, the name and the date, so this row is twice a line
            // high.
            table.Rows[0].Height = 2.0f * rowHeight;
            y -= 2.0f * rowHeight;

            table.outerBorderWidth = 0.01f;

            // Runs until the page is used up or no clients remain. Each pass either accepts one
            // client, ends the page at the group separator, or ends it because the block does not
            // fit.
            while (y > 0 && currentClient < clients_.Count)
            {
                Client c = clients_[currentClient];

                // This is the separator between provider groups. It is consumed here so that the
                // next page starts with the first RN client.
                if (c == null)
                {
                    currentClient++;
                    e.HasMorePages = true;
                    break;
                }

                // The phone lookup runs each time a block is built, including a block that is then
                // rejected for lack of space and rebuilt on the next page.
                ClientPhones p = ClientAddressService.GetPhones(c);

                // rows counts the lines the name cell needs: 1 for the name plus one for each
                // phone kept below. It later grows to the tallest day column.
                int rows = 1;
                int beginRow = table.Rows.Count;
                
                string clientNameAndPhone = c.FullName;
                // Spaces and dashes are cut from both ends. A value that still ends in ')' after
                // that, such as one holding only a bracketed part, is treated as blank and left
                // out.
                string phone1 = (p.Phone1 ?? "").Trim(new char[] { ' ', '-' });
                if (phone1.EndsWith(")")) phone1 = "";

                string phone2 = (p.Phone2 ?? "").Trim(new char[] { ' ', '-' });
                if (phone2.EndsWith(")")) phone2 = "";
                
                if (phone1.Length > 0)
                {
                    clientNameAndPhone += "\n" + phone1;
                    rows++;
                }
                if (phone2.Length > 0)
                {
                    clientNameAndPhone += "\n" + phone2;
                    rows++;
                }

                // The name and phones share one cell at column 0 of the block's first row; that
                // cell is made to span the block's rows further down.
                table.Add(0, beginRow, clientNameAndPhone, style + ";align:center");
                table.GetCell(0, beginRow).topBorderWidth = 0.01f; 
                // Adjust width to longest name 
                table.Columns[0].AdjustWidthByCell(beginRow, e.Graphics);
                table.Rows[beginRow].Height = rowHeight;

                // Per-day text lines for this client, keyed by DayOfWeek 0 to 6 like the columns:
                // scheduled units go first, then visit details.
                var dictScheduled = new Dictionary<int, List<string>>();
                var dictStaff = new Dictionary<int, List<string>>();

                for (int key = 0; key <= 6; key++)
                {
                    dictScheduled[key] = new List<string>();
                    dictStaff[key] = new List<string>();
                }

                // Add Schedule and SELRABEXVisits
                for (DateTime dt = from_; dt <= to_; dt = dt.AddDays(1))
                {
                    int weekDayIndex = (int)dt.DayOfWeek;
                    // Add schedule
                    Client.Schedule scheduleOnDate = c.Active(dt) ? Client.Schedule.ItemOnDate(dt, c.Profile) : null;
                    // A date with no schedule, or when the client is inactive, gets no scheduled
                    // units; its actual visits are still shown.
                    if (scheduleOnDate != null)
                    foreach (Client.Schedule.Line line in scheduleOnDate.Lines)
                    {
                        if (line.TotalLength > 0 && line.WeekPlan(weekDayIndex) == 'H')
                        {
                            dictScheduled[weekDayIndex].Add(line.TotalLength.ToString() + "U");
                        }
                    }

                    // Add Actual SELRABEX Visits and Staff
                    foreach (var v in pssvisits_.Get(c.Id, dt, true))
                    {
                        dictStaff[weekDayIndex].Add(v.Shift.IntervalInfo);
                        
                        if (v.EmployeeId != 0)
                        {
                            dictStaff[weekDayIndex].Add(Employee.Get(v.EmployeeId).FullName);
                            
                            var phone1_ = Employee.Get(v.EmployeeId).getString("phone1").Trim(new char[] { ' ', '-' });
                            if (phone1_.EndsWith(")")) phone1_ = "";

                            var phone2_ = Employee.Get(v.EmployeeId).getString("phone2").Trim(new char[] { ' ', '-' });
                            if (phone2_.EndsWith(")")) phone2_ = "";
                            
                            if (phone1_.Length > 0)
                            {
                                dictStaff[weekDayIndex].Add(phone1_);
                            }

                            if (phone2_.Length > 0)
                            {
                                dictStaff[weekDayIndex].Add(phone2_);
                            }
                        }
                    }

                    // Add Actual RN Visits and Staff
                    foreach (var v in rnvisits_.Get(c.Id, dt, true))
                    {
                        dictStaff[weekDayIndex].Add(v.Shift.IntervalInfo);
                        
                        if (v.EmployeeId != 0)
                        {
                            dictStaff[weekDayIndex].Add(Employee.Get(v.EmployeeId).FullName);
                            
                            var phone1_ = Employee.Get(v.EmployeeId).getString("phone1").Trim(new char[] { ' ', '-' });
                            if (phone1_.EndsWith(")")) phone1_ = "";

                            var phone2_ = Employee.Get(v.EmployeeId).getString("phone2").Trim(new char[] { ' ', '-' });
                            if (phone2_.EndsWith(")")) phone2_ = "";
                            
                            if (phone1_.Length > 0)
                            {
                                dictStaff[weekDayIndex].Add(phone1_);
                            }

                            if (phone2_.Length > 0)
                            {
                                dictStaff[weekDayIndex].Add(phone2_);
                            }
                        }
                    }
                }

                // Create rows in table visit and staff time
                for (int key = 0; key <= 6; key++)
                {
                    // Scheduled units
                    for (int i = 0; i < dictScheduled[key].Count; i++)
                    {
                        // Scheduled labels take a day column's first rows and staff lines continue
                        // right below them; for example, 1 label and 4 staff lines fill rows
                        // beginRow to beginRow+4.
                        table.Add(1 + key, beginRow + i, dictScheduled[key][i], styleBold + ";align:center");
                        table.Rows[beginRow + i].Height = rowHeight;
                        table.GetCell(1 + key, beginRow + i).leftBorderWidth = 0.01f;
                        table.GetCell(1 + key, beginRow + i).rightBorderWidth = 0.01f;
                    }
                    
                    // Staff
                    for (int i = 0; i < dictStaff[key].Count; i++)
                    {
                        table.Add(1 + key, beginRow + i + dictScheduled[key].Count, dictStaff[key][i], styleSmall + ";align:center");
                        table.Rows[beginRow + i + dictScheduled[key].Count].Height = rowHeight;
                        table.GetCell(1 + key, beginRow + i + dictScheduled[key].Count).leftBorderWidth = 0.01f;
                        table.GetCell(1 + key, beginRow + i + dictScheduled[key].Count).rightBorderWidth = 0.01f;
                    }

                    // rows ends as the larger of the name-cell lines and the longest day list. A
                    // client with one phone and a day holding 1 label and 4 staff lines gets 5.
                    if (rows < dictScheduled[key].Count + dictStaff[key].Count) rows = dictScheduled[key].Count + dictStaff[key].Count;
                }

                // The rows no day list filled are added, so the name and phone lines have theirs.
                while (table.Rows.Count < beginRow + rows) table.AddRowSpace(rowHeight);
                // The name cell spans the whole block so its phone lines sit beside the day
                // entries.
                table.GetCell(0, beginRow).RowSpan = rows;

                // A day with no entries gets one blank cell spanning the block so its side borders
                // still run the full height, and every day's first cell gets a top border that
                // separates clients.
                for (DateTime dt = from_; dt <= to_; dt = dt.AddDays(1))
                {
                    int weekDayIndex = (int)dt.DayOfWeek;
                    Table.Cell cell = table.GetCell(weekDayIndex + 1, beginRow); 
                    if (cell == null)
                    {
                        table.Add(weekDayIndex + 1, beginRow, " ", "");
                        table.GetCell(weekDayIndex + 1, beginRow).RowSpan = rows;
                        cell = table.GetCell(weekDayIndex + 1, beginRow);
                        cell.leftBorderWidth = 0.01f;
                        cell.rightBorderWidth = 0.01f;
                    }
                    cell.topBorderWidth = 0.01f;
                }
                // A blank row after each client keeps blocks apart and counts toward the block
                // height below.
                table.AddRowSpace(rowHeight);

                // Calculate the height of the client's block 
                float clientBlockHeight = 0;
                // The sum starts at beginRow, so the heading row and earlier clients are not
                // counted.
                for (int i = beginRow; i < table.Rows.Count; i++)
                {
                    clientBlockHeight += table.Rows[i].Height;
                }

                // Only print client's record if there is enough space rest on the page
                if (y - clientBlockHeight <= 0.2f)
                {
                    while (table.Rows.Count > beginRow) table.RemoveRow(table.Rows.Count - 1);
                    // The block's rows were removed before the page is printed. currentClient is
                    // left unchanged, so the same client is rebuilt at the top of the next page.
                    e.HasMorePages = true;
                    break;
                }
                else
                {
                    // Accepted: the block's height comes off the free space and the position moves
                    // to the next client.
                    y -= clientBlockHeight;
                    currentClient++;
                }
            }

            // Lays out the whole table, with the header rows and all accepted blocks, on the
            // graphics passed in.
            report.Print(g, ref boundRect);

            // try to print more pages
            if ( currentClient < clients_.Count )
            {
                // This also covers the loop ending because y ran out before another block was
                // tried.
                e.HasMorePages = true;
            }
        }
        #endregion

    }
}
