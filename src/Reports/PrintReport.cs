using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Reports
{
    /// <summary>
    /// The base of the printed reports. A report lays each page out in inches: before each page
    /// the Graphics is set to inches and page holds the margin area in inches; currentPage_ is 1
    /// on the first page of every print run, so a preview and a print from it both start over.
    /// </summary>
    public abstract class PrintReport
    {
        protected PrintDocument doc_ = new PrintDocument();
        protected int currentPage_ = 0;
        protected RectangleF page;

        /// <summary>
        /// The choices a report reads in PreloadData; without a picker set, a choice is empty.
        /// </summary>
        public ReportFilter Filter = new ReportFilter();

        public PrintReport()
            : this("")
        {
        }

        public PrintReport(string title)
        {
            doc_.DocumentName = title;
            doc_.BeginPrint += (s, e) => currentPage_ = 0;
            doc_.PrintPage += (s, e) =>
            {
                currentPage_++;
                e.Graphics.PageUnit = GraphicsUnit.Inch;
                Rectangle m = e.MarginBounds;
                page = new RectangleF(m.Left / 100f, m.Top / 100f, m.Width / 100f, m.Height / 100f);
                // Mono's print preview draws a landscape page on a portrait bitmap (96 dpi, unlike
                // a printer's): the page is scaled down to the bitmap's width.
                if (Type.GetType("Mono.Runtime") != null && e.PageSettings.Landscape && e.PageBounds.Width < e.PageBounds.Height && e.Graphics.DpiX == 96)
                    e.Graphics.PageScale = (float)e.PageBounds.Width / e.PageBounds.Height;
                PrintPage(e);
            };
        }

        /// <summary>
        /// Loads what the report prints, as Filter chooses.
        /// </summary>
        public virtual bool PreloadData(IDbConnection conn)
        {
            return true;
        }

        /// <summary>
        /// Prints the page currentPage_ and sets e.HasMorePages when another follows.
        /// </summary>
        public abstract void PrintPage(PrintPageEventArgs e);

        /// <summary>
        /// Prints the page onto g, measuring with e.Graphics.
        /// </summary>
        public virtual void PrintPage(PrintPageEventArgs e, Graphics g)
        {
        }

        /// <summary>
        /// Shows the report in a print preview window, from which it can be printed.
        /// </summary>
        public void Preview()
        {
            using (PrintPreviewDialog dlg = new PrintPreviewDialog())
            {
                dlg.Document = doc_;
                dlg.Text = doc_.DocumentName;
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Bounds = Screen.PrimaryScreen.WorkingArea;
                // Mono's print button (the toolbar's first) only writes a line: it prints the
                // document to the default printer here, through a plain controller, as the
                // preview's own reaches no printer.
                if (Type.GetType("Mono.Runtime") != null && dlg.Controls[0] is ToolBar bar)
                    bar.ButtonClick += (s, e) => { if (e.Button == bar.Buttons[0]) { doc_.PrintController = new StandardPrintController(); doc_.Print(); } };
                dlg.ShowDialog();
            }
        }
    }
}
