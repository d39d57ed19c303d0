/*
 * Lays out a single printed page of one client's details as of a date, built as one RepTable tree
 * and printed once. PrintPage builds a company header table, a title row, then sections, each
 * opened by Section and filled with rows from Pairs, and finally prints the whole table from the
 * page's top left. The base class has already set the Graphics to inches and set page before
 * PrintPage runs, and the same Graphics measures cell widths as rows are added. HasMorePages is
 * never set, so the report is one page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

using KDC.DomainModel.Cloud.Common;
using KDC.Persistence.Facade.Common.Services;

namespace Reports
{
    /// <summary>
    /// One page of a client's information on a date: identifying data, addresses and phones,
    /// program, enrollment, the schedule in force and the diagnoses.
    /// </summary>
    public class ClientInformation : PrintReport
    {
        /// <summary>
        /// The date every dated lookup on the page uses: program, status, enrollment, schedule and
        /// diagnoses.
        /// </summary>
        private DateTime dt_;
        private Client client_ = null;

        /// <summary>
        /// Each style is a string of name:value settings separated by semicolons and is passed
        /// right after its text; the "as of" cell extends one by appending ";align:right".
        /// </summary>
        private string styleTitle = "fontName:Arial;fontSize:12;fontStyle:bold,italic";
        private string styleTitle1 = "fontName:Arial;fontSize:14;fontStyle:bold";
        private string styleAddress = "fontName:Arial;fontSize:10;fontStyle:bold,italic";
        private string styleSection = "fontName:Arial;fontSize:11;fontStyle:bold";
        private string styleSimple = "fontName:Arial;fontSize:10";
        private string styleData = "fontName:Arial;fontSize:10;fontStyle:bold";

        public ClientInformation(Client c, DateTime date)
            : base("Client's Information")
        {
            dt_ = date;
            client_ = c;
        }

        /// <summary>
        /// A row of label and value pairs, each sized to its text, with a filler between pairs.
        /// </summary>
        private void Pairs(RepTable.Table table, Graphics g, params string[] pairs)
        {
            // Each pair becomes a label, a value and a blank filler, each text followed by its
            // style; an odd last item has no partner and is dropped. Two pairs give twelve
            // objects, which are six texts.
            List<object> items = new List<object>();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                items.AddRange(new object[] { pairs[i], styleSimple, pairs[i + 1], styleData, "   ", "" });
            RepTable.Table t = table.AddObjectRow(0, table.Rows.Count, items.ToArray(), g);
            // Every column except the last, the final filler, is sized to its cell in row 0, so
            // each label sits close to its value.
            for (int i = 0; i < t.Columns.Count - 1; i++)
                t.Columns[i].AdjustWidthByCell(0, g);
        }

        private void Section(RepTable.Table table, Graphics g, string title)
        {
            // A blank row spaces the sections apart, and the title row beneath it gets a thin
            // bottom border as its rule.
            table.Add(0, " ", "");
            RepTable.Table t = table.AddObjectRow(0, table.Rows.Count, new object[] { title, styleSection }, g);
            t.bottomBorderWidth = 0.01f;
        }

        public override void PrintPage(PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            RepTable.Table table = new RepTable.Table();
            table.Location = new PointF(page.Left, page.Top);
            table.Width = page.Width;
            table.margin = 0;

            // Header: the company name in cell (0,0), which is later made to span the four rows,
            // and the address, city line, phone and fax in cells (1,0) to (1,3).
            RepTable.Table t = table.AddTable(0, 2, 4);
            t.Width = table.Width;
            t.Add(0, 0, Company.Name.ToUpper(), styleTitle);
            t.Add(1, 0, Company.Address, styleAddress);
            t.Add(1, 1, Company.City + ", " + Company.State + " " + Company.Zip, styleAddress);
            t.Add(1, 2, "Phone: " + Company.Phone, styleAddress);
            t.Add(1, 3, "Fax: " + Company.Fax, styleAddress);
            // Each row is fixed at a quarter inch, and column 1 is sized from each of its four
            // cells in turn.
            for (int i = 0; i < t.Rows.Count; i++)
            {
                t.Columns[1].AdjustWidthByCell(i, g);
                t.Rows[i].Height = 0.25f;
            }
            t.GetCell(0, 0).RowSpan = 4;

            table.Add(0, " ", "");
            table.AddObjectRow(0, table.Rows.Count, new object[] { "CLIENT INFORMATION", styleTitle1, "as of " + DTime.ToMMddyyyy(dt_, "/"), styleSimple + ";align:right" }, g, true);

            Section(table, g, "CLIENT");
            Pairs(table, g, "NAME:", client_.FullName, "DATE OF BIRTH:", DTime.ToMMddyyyy(client_.getDate("DBirth"), "/"));
            // The Medicare number comes from the client's insurance record, not from the client.
            Pairs(table, g, "SSN:", client_.SSNReport, "MEDICAID #", client_.Medicaid, "MEDICARE #", ClientInsuranceService.Get(client_).Medicare);
            Pairs(table, g, "SEX:", SexService.GetName(client_), "RACE:", RaceService.GetName(client_), "MARITAL STATUS:", MaritalService.GetName(client_));
            // Language holds a list of ids, which is turned into names joined by commas.
            Pairs(table, g, "LANGUAGE:", string.Join(",", Employee.Language.FromIdListNames(client_.getString("Language"))), "CULTURE:", client_.CultureName);

            var ca = ClientAddressService.GetReal(client_);
            var cp = ClientAddressService.GetPhones(client_);
            Section(table, g, "ADDRESSES");
            Pairs(table, g, "LEGAL ADDRESS:", client_.FullAddress);
            Pairs(table, g, "RESIDENCE:", client_.FullRealAddress, "COUNTY:", ca.CountyName);
            // A missing phone prints as empty text; the second phone has an empty label.
            Pairs(table, g, "PHONE#:", cp.Phone1 ?? "", "", cp.Phone2 ?? "");

            Section(table, g, "PROGRAM AND ENROLLMENT");
            DTime enroll = client_.EnrollDate(dt_, true), discharge = client_.DischargeDate(dt_, true);
            Pairs(table, g, "PROGRAM:", ProgramManager.ProgramFullName(client_.Program(dt_)));
            // The status and both dates are all taken for dt_.
            Pairs(table, g, "STATUS:", client_.Active(dt_) ? "Active" : "Inactive", "ENROLLED:", DTime.ToMMddyyyy(enroll, "/"), "DISCHARGED:", DTime.ToMMddyyyy(discharge, "/"));

            Section(table, g, "SCHEDULE");
            // The schedule in force on dt_ in the client's profile; when there is none, a single
            // "No schedule" line replaces its rows.
            Client.Schedule schedule = Client.Schedule.ItemOnDate(dt_, client_.Profile, true);
            if (schedule == null)
                table.Add(0, "No schedule", styleSimple);
            else
            {
                Pairs(table, g, "FROM:", DTime.ToMMddyyyy(schedule.Date, "/"), "TO:", DTime.ToMMddyyyy(schedule.DateTo, "/"));
                // Each line shows its code, the week days and total length in units, and then its
                // time interval.
                foreach (Client.Schedule.Line line in schedule.Lines)
                    Pairs(table, g, line.Code + ":", line.WeekDays + " x " + line.TotalLength + "U", "TIME:", line.Interval);
            }

            Section(table, g, "DIAGNOSES");
            // Each diagnosis row has the code in the bold data style, followed by its upper-cased
            // text.
            foreach (var de in client_.ICDCodes(dt_, true))
                table.AddObjectRow(0, table.Rows.Count, new object[] { de.Key, styleData, de.Value.ToUpper(), styleSimple }, g, true);

            // The table prints from its own Location; the empty rectangle is only passed by ref to
            // Print.
            RectangleF rect = new RectangleF();
            table.Print(g, ref rect);
        }
    }
}
