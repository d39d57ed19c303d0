/*
 * Prints a two-page client emergency form, one page per call to PrintPage, with the page chosen by
 * currentPage_. Each call builds a new RepTable.Table from scratch: a company header, then the
 * rows for the current page, which are printed in one Print call at the end. Page 1 covers
 * address, identifiers, physician, pharmacy, nurses, hospitals, allergies, directives and two
 * emergency contacts, and then asks for another page. Page 2 covers diagnoses and CCP text. Both
 * pages use the client and date given to the constructor.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

using KDC.DomainModel.Cloud.Common;
using KDC.Persistence.Facade.Common.Services;

namespace Reports
{
    public class ClientEmergencyInformation : PrintReport
    {
        /// <summary>
        /// Reference date used on page 2 to pick which ICD codes and which CCP profile item are
        /// shown.
        /// </summary>
        private DateTime dt_;
        private Client client_ = null;

        /// <summary>
        /// Cell styles are semicolon-separated key:value pairs passed straight to the table cells;
        /// some calls append ";align:center" to the same format.
        /// </summary>
        private string styleTitle = "fontName:Arial;fontSize:12;fontStyle:bold,italic";
        private string styleTitle1 = "fontName:Arial;fontSize:14;fontStyle:bold";
        private string styleAddress = "fontName:Arial;fontSize:10;fontStyle:bold,italic";
        private string styleSimple = "fontName:Arial;fontSize:11";
        private string styleData = "fontName:Arial;fontSize:12;fontStyle:bold,italic";

        /// <summary>
        /// Top edge for the rectangles built by Rec; nothing in this class changes it, so they
        /// always start at 0.
        /// </summary>
        private float y = 0;
        private Pen pen = new Pen(Brushes.Black, 0.01f);
        private float dy = 0.1f;

        public ClientEmergencyInformation(Client c, DateTime date)
        {
            dt_ = date;
            client_ = c;
            // Simplex keeps the two pages on separate sheets instead of printing them back to
            // back.
            doc_.PrinterSettings.Duplex = Duplex.Simplex;
        }

        /// <summary>
        /// Offsets x from the page's left edge and uses the full page height, e.g. x=0.5, width=2
        /// gives a 2-wide box starting at page.Left+0.5.
        /// </summary>
        private RectangleF Rec(float x, float width)
        {
            return new RectangleF(page.Left + x, y, width, page.Height);
        }

        /// <summary>
        /// Width defaults to the whole page width, so for x&gt;0 the box extends past the right
        /// page edge by x.
        /// </summary>
        private RectangleF Rec(float x)
        {
            return Rec(x, page.Width);
        }

        /// <summary>
        /// Builds every table during the call itself, so no layout state carries over from one page
        /// to the next.
        /// </summary>
        public override void PrintPage(PrintPageEventArgs e)
        {
            // Root table anchored at the page's top-left corner; every later section is added to
            // its column 0 as a new row.
            RepTable.Table table = new RepTable.Table();
            table.Location = new PointF(page.Left, page.Top);
            table.Width = page.Width;
            table.margin = 0;

            RectangleF rect = new RectangleF();

            RepTable.Table t;

            // Header grid with two columns and four rows: the upper-cased company name in column 0
            // and the address lines in column 1.
            t = table.AddTable(0, 2, 4);
            t.Width = table.Width;
            t.Add(0, 0, Company.Name.ToUpper(), styleTitle);
            t.Add(1, 0, Company.Address, styleAddress);
            t.Add(1, 1, Company.City + ", " + Company.State + " " + Company.Zip, styleAddress);
            t.Add(1, 2, "Phone: " + Company.Phone, styleAddress);
            t.Add(1, 3, "Fax: " + Company.Fax, styleAddress);
            // Fits column 1 to the widest address line and fixes every header row at 0.25 page
            // units, so the header's height does not depend on font metrics.
            for (int i = 0; i < t.Rows.Count; i++)
            {
                t.Columns[1].AdjustWidthByCell(i, e.Graphics);
                t.Rows[i].Height = 0.25f;
            }
            // Lets the name cell cover all four address rows so it sits beside the whole address
            // block.
            t.GetCell(0, 0).RowSpan = 4;

            if (currentPage_ == 1)
            {
                table.Add(0, "CLIENT EMERGENCY INFORMATION", styleTitle1);
                table.Add(0, " ", "");
                table.Add(0, " ", "");

                // AddObjectRow reads the array as value/style pairs, one cell per pair; the
                // trailing " " with an empty style is a blank spacer cell.
                t = table.AddObjectRow(0, table.Rows.Count, new object[] { "CLIENT'S NAME:", styleSimple, client_.FullName, styleData, " ", "" }, e.Graphics);
                // A blank row whose only purpose is its bottom border, which draws a separator
                // line under the section above.
                t = table.AddObjectRow(0, table.Rows.Count, new object[] { " ", "" }, e.Graphics);
                t.bottomBorderWidth = 0.01f;

                var ca = ClientAddressService.GetReal(client_);
                var cp = ClientAddressService.GetPhones(client_);
                t = table.AddObjectRow(0, table.Rows.Count, new object[] { "CLIENT'S ADDRESS:", styleSimple, ca.Address, styleData, " ", "", "Room#", styleSimple, ca.Room, styleData }, e.Graphics);
                // Cell 2 is the spacer between the address and "Room#"; all other cells are sized
                // to their own text.
                for (int i = 0; i < t.Columns.Count; i++)
                    if (i != 2)
                        t.Columns[i].AdjustWidthByCell(0, e.Graphics);

                t = table.AddObjectRow(0, table.Rows.Count, new object[] { "CITY:", styleSimple, ca.City, styleData, " ", "", "STATE:", styleSimple, ca.State, styleData, "  ZIP:", styleSimple, ca.Zip, styleData, " ", "", "COUNTY:", styleSimple, ca.CountyName, styleData, " ", "" }, e.Graphics);
                // Skipping 2, 6 and 9 leaves the first spacer, the ZIP value and the county name
                // out of width fitting; all other cells shrink to their text.
                for (int i = 0; i < t.Columns.Count; i++)
                    if (i != 2 && i != 6 && i != 9)
                        t.Columns[i].AdjustWidthByCell(0, e.Graphics);

                // Missing phones become empty strings, so a client with no phone still gets a
                // labelled row.
                t = table.AddObjectRow(0, table.Rows.Count, new object[] { "PHONE#:", styleSimple, cp.Phone1 ?? "", styleData, " ", "", cp.Phone2 ?? "", styleData, " ", "" }, e.Graphics);
                
                var cIns = ClientInsuranceService.Get(client_);
                string[] fields = new string[] {
                        "DATE OF BIRTH:",
                        DTime.ToMMddyyyy(client_.getDate("DBirth"), "/"),
                        " ",
                        "SSN:",
                        client_.SSNReport,
                        "MEDICAID #",
                        client_.Medicaid,
                        " ",
                        "MEDICARE #",
                        cIns?.Medicare ?? ""
                    };

                // Five-column grid filled row by row: k is the column and j the row, so the ten
                // fields fill exactly two rows. For example, i=6 (the Medicaid value) gives k=1,
                // j=1 and the data style.
                t = table.AddTable(0, 5, 2);
                t.Width = table.Width;
                for (int i = 0; i < fields.Length; i++)
                {
                    int k = i % t.Columns.Count;
                    int j = i / t.Columns.Count;
                    t.Add(k, j, fields[i], (k == 1 || k == 4 || k == 7) ? styleData : styleSimple);
                    t.Columns[k].AdjustWidthByCell(j, e.Graphics);
                }
                // Squeezes column 2, which holds only blank fields, into a narrow gap between the
                // two label/value groups.
                t.Columns[2].Width = 1;

                t = table.AddObjectRow(0, table.Rows.Count, new object[] { " ", "" }, e.Graphics);
                t.bottomBorderWidth = 0.01f;

                var d = DoctorService.Get(client_);
                var phy = d?.Name ?? "";
                // When no doctor is found, each null part interpolates as empty, so dp and df
                // become a single space instead of throwing.
                var dp = $"{d?.Phone} {d?.PhoneExt}";
                var df = $"{d?.Fax} {d?.FaxExt}";

                t = table.AddObjectRow(0, table.Rows.Count,
                    new object[] { 
                        "PHYSICIAN'S  NAME:", styleSimple, 
                        phy, styleData, " ", "",
                        "UPIN #", styleSimple, d?.UPIN ?? "", styleData, " ", "" }, e.Graphics);
                // Cells 2 and 5 are the spacers after the name and after the UPIN; only labels and
                // values are fitted.
                for (int i = 0; i < t.Columns.Count; i++)
                    if (i != 2 && i != 5)
                        t.Columns[i].AdjustWidthByCell(0, e.Graphics);

                t = table.AddObjectRow(0, table.Rows.Count, new object[] { "ADDRESS:", styleSimple, d?.Address ?? "", styleData, " ", "" }, e.Graphics);
                t.Columns[0].AdjustWidthByCell(0, e.Graphics);
                t.Columns[1].AdjustWidthByCell(0, e.Graphics);

                t = table.AddObjectRow(0, table.Rows.Count,
                    new object[] { "PHONE:", styleSimple,
                        dp, styleData, " ", "",
                        "FAX:", styleSimple,
                        df, styleData, " ", "" }, e.Graphics);
                for (int i = 0; i < t.Columns.Count; i++)
                    if (i != 2 && i != 5)
                        t.Columns[i].AdjustWidthByCell(0, e.Graphics);

                t = table.AddObjectRow(0, table.Rows.Count, new object[] { " ", "" }, e.Graphics);
                t.bottomBorderWidth = 0.01f;

                // Unlike the doctor strings, these fall back to "" when no pharmacy is found,
                // because of the explicit null check.
                var p = PharmacyService.Get(client_);
                var pharmacy = p?.Name ?? "";
                var pp = p == null ? "" : p.Phone + " " + p.PhoneExt;
                var pF = p == null ? "" : p.Fax + " " + p.FaxExt;

                t = table.AddObjectRow(0, table.Rows.Count,
                    new object[] { "PHARMACY'S NAME:", styleSimple,
                        pharmacy, styleData, " ", "" }, e.Graphics);
                t.Columns[0].AdjustWidthByCell(0, e.Graphics);
                t.Columns[1].AdjustWidthByCell(0, e.Graphics);

                t = table.AddObjectRow(0, table.Rows.Count,
                    new object[] { "PHONE:", styleSimple,
                        pp, styleData, " ", "",
                        "FAX:", styleSimple,
                        pF, styleData, " ", "" }, e.Graphics);
                for (int i = 0; i < t.Columns.Count; i++)
                    if (i != 2 && i != 5)
                        t.Columns[i].AdjustWidthByCell(0, e.Graphics);

                List<string> rn = new List<string>();
                var rn1 = NurseService.GetName(client_, 1);
                var rn2 = NurseService.GetName(client_, 2);
                // Empty names are dropped before joining, so one nurse prints alone without a
                // dangling ", ".
                if (rn1 != "") rn.Add(rn1);
                if (rn2 != "") rn.Add(rn2);
                t = table.AddObjectRow(0, table.Rows.Count,
                    new object[] { "SUPERVISING RN'S NAME:", styleSimple,
                        String.Join(", ", rn.ToArray()), styleData, " ", "" }, e.Graphics);
                t.Columns[0].AdjustWidthByCell(0, e.Graphics);
                t.Columns[1].AdjustWidthByCell(0, e.Graphics);

                var h = HospitalService.GetName(client_, 1) + ", " + HospitalService.GetName(client_, 2);
                // Trimming commas and spaces from both ends removes the separator when a name is
                // missing, e.g. "" and "B" give ", B", which becomes "B"; both missing give "".
                h = h.Trim(new char[] { ',', ' ' });
                t = table.AddObjectRow(0, table.Rows.Count,
                    new object[] { "HOSPITAL PREFERENCE:", styleSimple,
                        h, styleData, " ", "" }, e.Graphics);
                t.Columns[0].AdjustWidthByCell(0, e.Graphics);
                t.Columns[1].AdjustWidthByCell(0, e.Graphics);

                table.Add(0, " ", "");
                t = table.AddObjectRow(0, table.Rows.Count,
                    new object[] { "ALLERGIES:", styleSimple,
                        AllergyService.Get(client_), styleData, " ", ""}, e.Graphics);
                t.Columns[0].AdjustWidthByCell(0, e.Graphics);
                t.Columns[1].AdjustWidthByCell(0, e.Graphics);

                table.Add(0, " ", "");
                // Passes booleans as cell values in place of text. Each Yes/No pair is false on
                // both sides when no insurance record exists or the stored value is neither Yes
                // nor No.
                t = table.AddObjectRow(0, table.Rows.Count,
                    new object[]
                    { 
                        "ADVANCE DIRECTIVES:     ", styleSimple,
                        "     ", "",
                        (cIns != null && cIns.AdvanceDirectives == LookupYesNo.Yes), styleSimple, "  Yes    ", 
                        styleSimple, (cIns != null && cIns.AdvanceDirectives == LookupYesNo.No), styleSimple, "  No    ", styleSimple, 
                        " ", "",
                        "LIVING WILL:       ", styleSimple,
                        "     ", "", 
                        (cIns != null && cIns.LivingWill == LookupYesNo.Yes), styleSimple, "  Yes   ", 
                        styleSimple, (cIns != null && cIns.LivingWill == LookupYesNo.No), styleSimple, "  No   ", styleSimple, 
                        " ", "" }, e.Graphics);
                // Cells 6 and 13 are the spacers after each Yes/No group and are left out of
                // fitting.
                for (int i = 0; i < t.Columns.Count; i++)
                    if (i != 6 && i != 13)
                        t.Columns[i].AdjustWidthByCell(0, e.Graphics);
                
                table.Add(0, " ", "");
                table.Add(0, " ", "");
                table.Add(0, "CLIENT EMERGENCY CONTACTS", styleTitle1);
                table.Add(0, " ", "");
                
                // An empty ClientContact stands in for a missing contact, so the field reads below
                // never hit null.
                var c1 = ClientContactService.Get(client_, 1) ?? new ClientContact();
                var c2 = ClientContactService.Get(client_, 2) ?? new ClientContact();

                // Fifteen entries per contact fill three rows of the five-column grid: name and
                // relationship, phones, then address. The two extra entries start a seventh row,
                // so there are 32 cells over rows 0 to 6.
                fields = new[] {
                        "NAME:", c1.Name, " ",
                        "RELATIONSHIP:", c1.Relation,
                        "PHONE# (H)    ", c1.HomePhone, " ", "(W)", c1.WorkPhone,
                        "ADDRESS:", c1.FullAddress, "", "", "",

                        "NAME:", c2.Name, " ",
                        "RELATIONSHIP:", c2.Relation,
                        "PHONE# (H)    ", c2.HomePhone, " ", "(W)", c2.WorkPhone,
                        "ADDRESS:", c2.FullAddress, "", "", "",
                        " ", "" };

                t = table.AddTable(0, 5, 4);
                t.Width = table.Width;
                for (int i = 0; i < fields.Length; i++)
                {
                    int k = i % t.Columns.Count;
                    int j = i / t.Columns.Count;

                    string style = (k == 1 || k == 4 || k == 7) ? styleData : styleSimple;
                    // On odd rows, column 3 is centred, which hits "(W)" for contact one (i=8) and
                    // "RELATIONSHIP:" for contact two (i=18).
                    if (k == 3 && j % 2 == 1) style += ";align:center";

                    // Пустые ячейки между
                    if (k > 1 && (j == 2 || j == 5)) continue;

                    t.Add(k, j, fields[i], style);
                    // The address value spans columns 1 to 4 so a full address has the whole row,
                    // which is why the filler cells after it are skipped.
                    if (k == 1 && (j == 2 || j == 5)) t.GetCell(k, j).ColSpan = 4;
                    t.Columns[k].AdjustWidthByCell(j, e.Graphics);
                }
                // Narrow spacer column, as in the identifier grid above.
                t.Columns[2].Width = 1;

                table.Add(0, " ", "");
                table.AddObjectRow(0, table.Rows.Count, new object[] { "INFORMATION UPDATES/REVIEWS:", styleData + ";align:center" }, e.Graphics);
                // Four underlined blanks for hand-written update or review entries.
                table.AddObjectRow(0, table.Rows.Count, new object[] { "_______________", styleData, "_______________", styleData, "_______________", styleData, "_______________", styleData }, e.Graphics);
                table.Print(e.Graphics, ref rect);
                // Requests another PrintPage call, which renders page 2.
                e.HasMorePages = true;
            }
            else if (currentPage_ == 2)
            {
                // Repeats the client's name so page 2 identifies the client on its own.
                t = table.AddObjectRow(0, table.Rows.Count, new object[] { "CLIENT'S NAME:", styleSimple, client_.FullName, styleData, " ", "" }, e.Graphics);

                table.Add(0, "CLIENT'S DIAGNOSES", styleTitle1);
                table.Add(0, " ", "");
                table.Add(0, " ", "");

                // One row per diagnosis from ICDCodes for dt_: the code in the data style and its
                // description upper-cased.
                foreach (var de in client_.ICDCodes(dt_, true))
                {
                    table.AddObjectRow(0, table.Rows.Count, new object[] { de.Key, styleData, de.Value.ToUpper(), styleSimple }, e.Graphics, true);
                }
                
                // Prefers the CCP item active on dt_; otherwise takes the last CCP item in the
                // profile; with none at all, both text blocks print empty.
                var ccp = client_.Profile.FirstActiveOnDate(dt_, typeof(Client.CCP)) as Client.CCP;
                if (ccp == null)
                {
                    var items = client_.Profile.GetItems(typeof(Client.CCP));
                    ccp = items.Count == 0 ? null : items.Last() as Client.CCP;
                }
                var smi = ccp == null ? "" : ccp.getString("smi");
                var symp = ccp == null ? "" : ccp.getString("symp");

                table.Add(0, " ", "");
                table.Add(0, " ", "");

                t = table.AddObjectRow(0, table.Rows.Count, new object[] { "SPECIFIC MEDICAL INFORMATION:", styleTitle1 }, e.Graphics);
                table.Add(0, " ", "");
                // A single full-width column lets the free text wrap; the height adjustment grows
                // the row to fit it, and the bottom border underlines it.
                t = table.AddObjectRow(0, table.Rows.Count, new object[] { smi, styleSimple }, e.Graphics);
                t.Width = table.Width;
                t.Columns[0].Width = table.Width;
                t.Rows[0].AdjustHeightByCell(0, e.Graphics);
                t.GetCell(0, 0).bottomBorderWidth = 0.01f;
                table.Add(0, " ", "");
                t = table.AddObjectRow(0, table.Rows.Count, new object[] { "SYMPTOMS from SOURCE/CCSP assessment:", styleTitle1 }, e.Graphics);
                table.Add(0, " ", "");
                t = table.AddObjectRow(0, table.Rows.Count, new object[] { symp, styleSimple }, e.Graphics);
                t.Width = table.Width;
                t.Columns[0].Width = table.Width;
                t.Rows[0].AdjustHeightByCell(0, e.Graphics);
                t.GetCell(0, 0).bottomBorderWidth = 0.01f;

                // Seven blank rows push the review footer further down the page.
                table.Add(0, " ", "");
                table.Add(0, " ", "");
                table.Add(0, " ", "");
                table.Add(0, " ", "");
                table.Add(0, " ", "");
                table.Add(0, " ", "");
                table.Add(0, " ", "");
                var t1 = table.AddObjectRow(0, table.Rows.Count, new object[] { "INFORMATION UPDATES/REVIEWS:", styleData + ";align:center" }, e.Graphics);
                var t2 = table.AddObjectRow(0, table.Rows.Count, new object[] { "_______________", styleData, "_______________", styleData, "_______________", styleData, "_______________", styleData }, e.Graphics);
                // Recomputes the footer rows' sizes before printing; the page-1 footer is printed
                // without this step.
                t1.AdjustRows(e.Graphics);
                t2.AdjustRows(e.Graphics);

                // HasMorePages is not set here as it is on page 1, so this call does not ask for a
                // further page.
                table.Print(e.Graphics, ref rect);
            }
        }
    }
}
