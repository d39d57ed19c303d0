/*
 * Builds a landscape weekly attendance grid, with one block of rows per employee and one column
 * per weekday, printed over as many pages as needed. PreloadData must run first. It fixes the
 * seven-day range, loads that week's SELRABEX and RN visits into per-person lookups, and collects
 * each employee who has a visit, sorted by name. PrintPage is then called once per page and keeps
 * its place through currentEmployee. For each day it lists the visit times with each client's name
 * and phones, and it defers a block that no longer fits to the next page unless that block is the
 * page's first.
 */
using KDC.Admin;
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
    /// Weekly PCS Attendance by employee
    /// </summary>
    public class WeekEmployeesReport : PrintReport
    {
        /// <summary>
        /// Employees to print, one for each distinct nonzero employee id found in the week's
        /// visits; the list stays empty when a load fails.
        /// </summary>
        private BaseObject<Employee>.List_t employees_ = new BaseObject<Employee>.List_t();
        /// <summary>
        /// The week's SELRABEX visits, which PrintPage looks up by employee id and date.
        /// </summary>
        private SELRABEXVisit.PersonDict_t pssvisits_ = new SELRABEXVisit.PersonDict_t();
        private RNVisit.PersonDict_t rnvisits_ = new RNVisit.PersonDict_t();

        private string styleTitle = "fontFamily:Arial;fontSize:12;fontStyle:bold;align:center";
        private string style = "fontFamily:Arial;fontSize:10";
        private string styleSmall = "fontFamily:Arial;fontSize:8;align:center";
        private string styleSmaller = "fontFamily:Arial;fontSize:7;align:center";
        private string styleBold = "fontFamily:Arial;fontSize:9;fontStyle:bold";
        private string styleData = "fontFamily:Arial;fontSize:10;fontStyle:bold";
        private string styleCheck = "fontFamily:Arial;fontSize:9;fontStyle:bold;align:right";

        private Pen pen = new Pen(Brushes.Black, 0.01f); // Line Width: 1/100 of an inch

        /// <summary>
        /// Index in employees_ of the next employee to print. It is kept between PrintPage calls
        /// and reset whenever page 1 is printed.
        /// </summary>
        private int currentEmployee = 0;
        /// <summary>
        /// Height of one grid line, in the same units as the pen width above; the day-heading row
        /// is twice this.
        /// </summary>
        private float rowHeight = 0.2f;

        /// <summary>
        /// First and last day of the reported week, set by PreloadData and used for the header and
        /// every per-day loop.
        /// </summary>
        private DateTime from_;
        private DateTime to_;
        #region PreloadData 
        /// <summary>
        /// Preload Data for Specified week
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="dt">day of the week</param>
        /// <returns></returns>
        public bool PreloadData(IDbConnection conn, DateTime dt)
        {
            pssvisits_.Clear();
            rnvisits_.Clear();
            // Ids already added, so an employee with many visits is fetched and listed only once.
            List<uint> ids = new List<uint>(); 
            employees_.Clear();

            from_ = dt;
            // Seven calendar days starting at dt itself: a Friday gives Friday through the
            // following Thursday.
            to_ = dt.AddDays(6);
            var pssvisits = new BaseObject<SELRABEXVisit>.List_t();
            var rnvisits = new BaseObject<RNVisit>.List_t();
            var res = SELRABEXVisit.LoadList(DBUtils.OpenConnection, 
                new DTime(from_), new DTime(to_), pssvisits);
            res = res && RNVisit.LoadList(DBUtils.OpenConnection, new DTime(from_), new DTime(to_), rnvisits);
            

            // On failure neither the lookups nor employees_ are filled, so if printing goes ahead
            // only the headings appear.
            if (res)
            {
                foreach (var visit in pssvisits)
                {
                    pssvisits_.Add(visit);
                    // A visit with EmployeeId 0 still goes into the lookup but creates no employee
                    // row.
                    if (visit.EmployeeId > 0 && !ids.Contains(visit.EmployeeId))
                    {
                        ids.Add(visit.EmployeeId);
                        employees_.Add(Employee.Get(visit.EmployeeId));
                    }
                }

                foreach (var visit in rnvisits)
                {
                    rnvisits_.Add(visit);
                    if (visit.EmployeeId > 0 && !ids.Contains(visit.EmployeeId))
                    {
                        ids.Add(visit.EmployeeId);
                        employees_.Add(Employee.Get(visit.EmployeeId));
                    }
                }

                // Sorting happens only after both visit sets are merged, so SELRABEX and RN staff are
                // mixed together in name order.
                employees_ = Employee.NameOrdered(employees_);
            }

            return res;
        }

        public override bool PreloadData(IDbConnection conn)
        {
            // Uses the filter's day, without its time part, as the first day of the week.
            return PreloadData(conn, Filter.Day.Date);
        }
        #endregion

        #region Constructor
        public WeekEmployeesReport() :
            base("Weekly Employees Attendance")
        {
            doc_.DefaultPageSettings.Landscape = true;
        }
        #endregion


        #region PrintPage 
        public override void PrintPage(PrintPageEventArgs e)
        {
            PrintPage(e, e.Graphics);
        }

        public override void PrintPage(PrintPageEventArgs e, Graphics g)
        {
            // Whenever page 1 is printed the position goes back to the first employee, so each run
            // over the pages starts from the top of employees_.
            if (currentPage_ == 1)
            {
                currentEmployee = 0;
            }

            Table report = new Table();
            report.Location = new PointF(page.Left, page.Top);
            report.Width = page.Width;
            report.margin = 0;

            // y is the height still free on the page. Each header row and each accepted employee
            // block is subtracted from it.
            float y = page.Height;
            RectangleF boundRect;
            boundRect = new RectangleF();

            // Print header
            Table pageNumber = report.AddObjectRow(0, report.Rows.Count, new object[] { "Page " + currentPage_.ToString(), style + ";align:right" }, e.Graphics);
            pageNumber.AdjustRows(e.Graphics);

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

            // Print Employees' PCS Attendance line
            Table table = report.AddTable(0, report.Rows.Count, 8, 1);
            table.Width = report.Width;
            for (DateTime dt = from_; dt <= to_; dt = dt.AddDays(1) )
            {
                // Columns follow DayOfWeek, Sunday in column 1 through Saturday in column 7; a
                // week starting on Friday puts its first date in column 6.
                table.Add(1 + (int)dt.DayOfWeek, 0, DTime.WeekDayNames3[(int)dt.DayOfWeek] + "\n" + DTime.ToMMddyyyy(dt, "/"), styleSmaller);
                table.GetCell((int)dt.DayOfWeek + 1, 0).outerBorderWidth = 0.01f;
            };
            table.Rows[0].Height = 2.0f * rowHeight;
            y -= 2.0f * rowHeight;

            table.outerBorderWidth = 0.01f;

            // Each pass either accepts one employee, ends the page at a null entry, or ends it
            // because the block does not fit.
            while (y > 0 && currentEmployee < employees_.Count)
            {
                Employee emp = employees_[currentEmployee];

                // A null entry is skipped and ends the page early, the same way the clients report
                // treats its group separator.
                if (emp == null)
                {
                    currentEmployee++;
                    e.HasMorePages = true;
                    break;
                }

                // rows counts the name cell's lines, one for the name plus one for each phone kept
                // below, and later grows to the longest day list.
                int rows = 1;
                int beginRow = table.Rows.Count;
                
                string employeeNameAndPhone = emp.FullName;

                // Phone fields are cut of spaces and dashes at both ends, and a value that still
                // ends in ')' is treated as blank.
                string phone1 = emp.getString("phone1").Trim(new char[] { ' ', '-' });
                if (phone1.EndsWith(")")) phone1 = "";

                string phone2 = emp.getString("phone2").Trim(new char[] { ' ', '-' });
                if (phone2.EndsWith(")")) phone2 = "";
                
                if (phone1.Length > 0)
                {
                    employeeNameAndPhone += "\n" + phone1;
                    rows++;
                }
                if (phone2.Length > 0)
                {
                    employeeNameAndPhone += "\n" + phone2;
                    rows++;
                }

                table.Add(0, beginRow, employeeNameAndPhone, style + ";align:center");
                table.GetCell(0, beginRow).topBorderWidth = 0.01f; 
                // Adjust width to longest name 
                table.Columns[0].AdjustWidthByCell(beginRow, e.Graphics);
                table.Rows[beginRow].Height = rowHeight;

                // Per-day text lines for this employee, keyed by DayOfWeek 0 to 6 to match columns
                // 1 to 7.
                var dictClients = new Dictionary<int, List<string>>();

                for (int key = 0; key <= 6; key++)
                {
                    dictClients[key] = new List<string>();
                }

                // Add Visits
                for (DateTime dt = from_; dt <= to_; dt = dt.AddDays(1))
                {
                    int dayIndex = (int)dt.DayOfWeek;

                    // Each visit adds its shift interval and, when it has a client, that client's
                    // name and up to two phones. Lookups here pass false, where the clients report
                    // passes true with a client id.
                    foreach (var v in pssvisits_.Get(emp.Id, dt, false))
                    {
                        dictClients[dayIndex].Add(v.Shift.IntervalInfo);
                        if (v.ClientId != 0)
                        {
                            var clientName = Client.Get(v.ClientId, false).FullName;
                            // Names over 20 characters go on two lines, split at the first comma
                            // with the comma dropped: "Abcdefghijkl, Mnopqrstu" (23 characters)
                            // becomes "Abcdefghijkl" and " Mnopqrstu", keeping the space.
                            if (clientName.Length > 20)
                            {
                                dictClients[dayIndex].Add(clientName.Substring(0, clientName.IndexOf(",")));
                                dictClients[dayIndex].Add(clientName.Substring(1 + clientName.IndexOf(",")));
                            } else
                            {
                                dictClients[dayIndex].Add(clientName);
                            }

                            // The client is fetched again for its phones, which are cleaned the
                            // same way as the employee's.
                            ClientPhones p = ClientAddressService.GetPhones(Client.Get(v.ClientId, false));

                            var phone1_ = (p.Phone1 ?? "").Trim(new char[] { ' ', '-' });
                            if (phone1_.EndsWith(")")) phone1_ = "";

                            var phone2_ = (p.Phone2 ?? "").Trim(new char[] { ' ', '-' });
                            if (phone2_.EndsWith(")")) phone2_ = "";

                            if (phone1_.Length > 0)
                            {
                                dictClients[dayIndex].Add(phone1_);
                            }
                            if (phone2_.Length > 0)
                            {
                                dictClients[dayIndex].Add(phone2_);
                            }
                        }
                    }
                    // Add RNVisits
                    foreach (var v in rnvisits_.Get(emp.Id, dt, false))
                    {
                        // RN client names are never split, unlike SELRABEX names.
                        dictClients[dayIndex].Add(v.Shift.IntervalInfo);
                        if (v.ClientId != 0)
                        {
                            var clientName = Client.Get(v.ClientId, false).FullName;
                            dictClients[dayIndex].Add(clientName);

                            ClientPhones p = ClientAddressService.GetPhones(Client.Get(v.ClientId, false));

                            var phone1_ = (p.Phone1 ?? "").Trim(new char[] { ' ', '-' });
                            if (phone1_.EndsWith(")")) phone1_ = "";

                            var phone2_ = (p.Phone2 ?? "").Trim(new char[] { ' ', '-' });
                            if (phone2_.EndsWith(")")) phone2_ = "";

                            if (phone1_.Length > 0)
                            {
                                dictClients[dayIndex].Add(phone1_);
                            }
                            if (phone2_.Length > 0)
                            {
                                dictClients[dayIndex].Add(phone2_);
                            }
                        }
                    }
                }

                // Add rows
                for (int key = 0; key <= 6; key++)
                {
                    // Each day's lines fill the block from its first row down, one line per row.
                    for (int i = 0; i < dictClients[key].Count; i++)
                    {
                        table.Add(1 + key, beginRow + i, dictClients[key][i], styleSmall + ";align:center");
                        table.Rows[beginRow + i].Height = rowHeight;
                        table.GetCell(1 + key, beginRow + i).leftBorderWidth = 0.01f;
                        table.GetCell(1 + key, beginRow + i).rightBorderWidth = 0.01f;
                    }
                    // rows ends as the larger of the name-cell lines and the longest day list. An
                    // employee with no phones and a day holding 6 lines gets 6.
                    if (rows < dictClients[key].Count) rows = dictClients[key].Count;
                }


                // The rows no day list filled are added, so the name and phone lines have theirs.
                while (table.Rows.Count < beginRow + rows) table.AddRowSpace(rowHeight);
                // The name cell spans the whole block so its phone lines sit beside the day
                // entries.
                table.GetCell(0, beginRow).RowSpan = rows;

                // A day with no entries gets one blank cell spanning the block so its side borders
                // run full height, and every day's first cell gets a top border that separates
                // employees.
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
                // A blank row after each employee keeps blocks apart and counts toward the block
                // height below.
                table.AddRowSpace(rowHeight);

                // Calculate the height of the employee's block
                float employeeBlockHeight = 0;
                // The sum starts at beginRow, so the heading row and earlier employees are not
                // counted.
                for (int i = beginRow; i < table.Rows.Count; i++)
                {
                    employeeBlockHeight += table.Rows[i].Height;
                }

                // Only print employee's record if there is enough space rest on the page; a record
                // taller than a whole page prints alone, cut off at the bottom, so printing ends
                if (y - employeeBlockHeight <= 0.2f && beginRow > 1)
                {
                    while (table.Rows.Count > beginRow) table.RemoveRow(table.Rows.Count - 1);
                    // The block's rows were taken off before printing and currentEmployee stays
                    // put, so the next page rebuilds this employee first. The first block on a
                    // page starts at row 1, just after the heading row, so it never comes here.
                    e.HasMorePages = true;
                    break;
                }
                else
                {
                    // Accepted: the block's height comes off the free space and the position moves
                    // to the next employee.
                    y -= employeeBlockHeight;
                    currentEmployee++;
                }
            }

            // Lays out the whole table, with the header rows and all accepted blocks, on the
            // graphics passed in.
            report.Print(g, ref boundRect);

            // try to print more pages
            if ( currentEmployee < employees_.Count )
            {
                // This also covers the loop ending because y ran out before another block was
                // tried.
                e.HasMorePages = true;
            }
        }
        #endregion

    }
}
