using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RepTable
{
    /// <summary>
    /// A grid of cells laid out in the units of the Graphics it prints on (the reports use
    /// inches). Cells are addressed column first, then row; adding a cell past the last row or
    /// column adds the rows and columns up to it. A cell holds text, a check box or a nested
    /// table, and may span columns and rows.
    ///
    /// A column's width is unset until it is set or sized to a cell; at print time the unset
    /// columns share what the set ones leave of the table's width. A row's height is unset until
    /// it is set or sized to a cell; at print time an unset row is as tall as its cells. The
    /// sizing calls only grow what was sized before.
    /// </summary>
    public class Table : Report.BaseElement
    {
        /// <summary>
        /// One cell: its content, its spans and its border widths.
        /// </summary>
        public class Cell
        {
            public Report.BaseElement Element;
            public int ColSpan = 1;
            public int RowSpan = 1;
            public Color BackColor = Color.Empty;
            public float leftBorderWidth = 0;
            public float rightBorderWidth = 0;
            public float topBorderWidth = 0;
            public float bottomBorderWidth = 0;

            /// <summary>
            /// Sets all four borders.
            /// </summary>
            public float outerBorderWidth
            {
                get { return Math.Max(Math.Max(leftBorderWidth, rightBorderWidth), Math.Max(topBorderWidth, bottomBorderWidth)); }
                set { leftBorderWidth = rightBorderWidth = topBorderWidth = bottomBorderWidth = value; }
            }
        }

        public class Row
        {
            private Table table_;
            private float height_ = 0;
            private bool set_ = false;
            internal Dictionary<int, Cell> cells_ = new Dictionary<int, Cell>();

            internal Row(Table table)
            {
                table_ = table;
            }

            internal bool IsSet { get { return set_; } }

            /// <summary>
            /// The height set or sized; for a row never sized, the height it had at the last print.
            /// </summary>
            public float Height
            {
                get { return height_; }
                set { height_ = value; set_ = true; }
            }

            internal void SetLaidOut(float height)
            {
                height_ = height;
            }

            /// <summary>
            /// Grows the row to the height of the cell in column col, wrapped to the column's
            /// current width.
            /// </summary>
            public void AdjustHeightByCell(int col, Graphics g)
            {
                Cell c;
                if (!cells_.TryGetValue(col, out c)) return;
                float h = table_.CellHeight(g, c, table_.SpanWidth(table_.CurrentWidths(), col, c.ColSpan));
                if (!set_ || h > height_) Height = h;
            }
        }

        public class Column
        {
            private Table table_;
            private float width_ = 0;
            private bool set_ = false;

            internal Column(Table table)
            {
                table_ = table;
            }

            internal bool IsSet { get { return set_; } }

            /// <summary>
            /// The width set or sized; 0 for a column never sized.
            /// </summary>
            public float Width
            {
                get { return width_; }
                set { width_ = value; set_ = true; }
            }

            /// <summary>
            /// Grows the column to the unwrapped width of its cell in row; the first sizing
            /// replaces the unset width, however narrow the cell. A cell spanning columns needs
            /// only what the other sized columns of its span leave.
            /// </summary>
            public void AdjustWidthByCell(int row, Graphics g)
            {
                int col = table_.Columns.IndexOf(this);
                Cell c = table_.GetCell(col, row);
                if (c == null) return;
                float w = c.Element.HintSize(g, SizeF.Empty).Width + 2 * table_.margin;
                for (int i = col + 1; i < col + c.ColSpan && i < table_.Columns.Count; i++)
                    if (table_.Columns[i].IsSet) w -= table_.Columns[i].Width;
                if (!set_ || w > width_) Width = Math.Max(w, 0);
            }
        }

        public PointF Location = PointF.Empty;
        /// <summary>
        /// The space between a cell's edges and its content.
        /// </summary>
        public float margin = 0.02f;
        public float leftBorderWidth = 0;
        public float rightBorderWidth = 0;
        public float topBorderWidth = 0;
        public float bottomBorderWidth = 0;

        private float width_ = 0;
        private bool widthSet_ = false;

        public List<Row> Rows { get; } = new List<Row>();
        public List<Column> Columns { get; } = new List<Column>();

        public Table()
        {
        }

        public Table(int cols, int rows)
        {
            Ensure(cols - 1, rows - 1);
        }

        /// <summary>
        /// Sets the border around the whole table.
        /// </summary>
        public float outerBorderWidth
        {
            get { return Math.Max(Math.Max(leftBorderWidth, rightBorderWidth), Math.Max(topBorderWidth, bottomBorderWidth)); }
            set { leftBorderWidth = rightBorderWidth = topBorderWidth = bottomBorderWidth = value; }
        }

        /// <summary>
        /// The width set; a nested table never set takes its cell's width at print time.
        /// </summary>
        public float Width
        {
            get { return width_; }
            set { width_ = value; widthSet_ = true; }
        }

        private void Ensure(int col, int row)
        {
            while (Columns.Count <= col) Columns.Add(new Column(this));
            while (Rows.Count <= row) Rows.Add(new Row(this));
        }

        private Cell Put(int col, int row, Report.BaseElement element, Style style)
        {
            Ensure(col, row);
            Cell c = new Cell { Element = element, BackColor = style.CellBackColor };
            Rows[row].cells_[col] = c;
            return c;
        }

        /// <summary>
        /// Puts text in a cell, replacing what was there.
        /// </summary>
        public Cell Add(int col, int row, string text, string style)
        {
            Style s = Style.Parse(style);
            return Put(col, row, new Text(text, s), s);
        }

        /// <summary>
        /// Puts text in a new row at the end.
        /// </summary>
        public Cell Add(int col, string text, string style)
        {
            return Add(col, Rows.Count, text, style);
        }

        /// <summary>
        /// Puts a new table of cols columns and rows rows in a cell.
        /// </summary>
        public Table AddTable(int col, int row, int cols, int rows)
        {
            Table t = new Table(cols, rows);
            Put(col, row, t, new Style());
            return t;
        }

        public Table AddTable(int col, int cols, int rows)
        {
            return AddTable(col, Rows.Count, cols, rows);
        }

        public Table AddObjectRow(int col, int row, object[] items, Graphics g)
        {
            return AddObjectRow(col, row, items, g, false);
        }

        /// <summary>
        /// Puts a new one-row table in a cell, one column for each (value, style) pair of items:
        /// a bool makes a check box, ticked when true, anything else text. With fit, every column
        /// but the last is sized to its content and the last takes the rest.
        /// </summary>
        public Table AddObjectRow(int col, int row, object[] items, Graphics g, bool fit)
        {
            Table t = AddTable(col, row, 0, 1);
            for (int i = 0; i + 1 < items.Length; i += 2)
            {
                if (items[i] is bool)
                {
                    Style s = Style.Parse(items[i + 1] as string);
                    t.Put(i / 2, 0, new Check((bool)items[i], s), s);
                }
                else
                    t.Add(i / 2, 0, items[i] == null ? "" : items[i].ToString(), items[i + 1] as string);
            }
            if (fit)
                for (int c = 0; c < t.Columns.Count - 1; c++)
                    t.Columns[c].AdjustWidthByCell(0, g);
            return t;
        }

        /// <summary>
        /// Adds an empty row of that height at the end.
        /// </summary>
        public void AddRowSpace(float height)
        {
            Row r = new Row(this);
            r.Height = height;
            Rows.Add(r);
        }

        /// <summary>
        /// Removes a row with its cells; the rows below move up. A span reaching past the last
        /// row ends there.
        /// </summary>
        public void RemoveRow(int row)
        {
            Rows.RemoveAt(row);
        }

        /// <summary>
        /// The cell that starts at col and row; null when there is none.
        /// </summary>
        public Cell GetCell(int col, int row)
        {
            Cell c = null;
            if (row >= 0 && row < Rows.Count) Rows[row].cells_.TryGetValue(col, out c);
            return c;
        }

        /// <summary>
        /// Grows every row to fit its cells.
        /// </summary>
        public void AdjustRows(Graphics g)
        {
            foreach (Row r in Rows)
                foreach (int col in r.cells_.Keys.ToList())
                    r.AdjustHeightByCell(col, g);
        }

        /// <summary>
        /// Column widths for a table of the given width; with no width (0), the unset columns
        /// get 0, which measures their cells unwrapped.
        /// </summary>
        private float[] Widths(float width)
        {
            float[] w = Columns.Select(c => c.IsSet ? c.Width : 0).ToArray();
            int unset = Columns.Count(c => !c.IsSet);
            if (width > 0 && unset > 0)
            {
                float share = Math.Max(0, width - w.Sum()) / unset;
                for (int i = 0; i < w.Length; i++)
                    if (!Columns[i].IsSet) w[i] = share;
            }
            return w;
        }

        private float[] CurrentWidths()
        {
            return Widths(widthSet_ ? width_ : 0);
        }

        /// <summary>
        /// The width of span columns from col; 0 when one of them has no width, so the cell is
        /// measured unwrapped.
        /// </summary>
        private float SpanWidth(float[] widths, int col, int span)
        {
            float w = 0;
            for (int i = col; i < col + span && i < widths.Length; i++)
            {
                if (widths[i] <= 0) return 0;
                w += widths[i];
            }
            return w;
        }

        private float CellHeight(Graphics g, Cell c, float width)
        {
            float inner = width > 0 ? Math.Max(width - 2 * margin, 0.01f) : 0;
            return c.Element.HintSize(g, new SizeF(inner, 0)).Height + 2 * margin;
        }

        private int RowSpan(int row, Cell c)
        {
            return Math.Max(1, Math.Min(c.RowSpan, Rows.Count - row));
        }

        /// <summary>
        /// Lays the table out in the width and returns the row heights: the unset rows get the
        /// height of their one-row cells, and the last unset row of a span grows when a spanning
        /// cell needs more.
        /// </summary>
        private float[] Layout(Graphics g, float[] widths)
        {
            float[] h = new float[Rows.Count];
            for (int r = 0; r < Rows.Count; r++)
            {
                h[r] = Rows[r].IsSet ? Rows[r].Height : 0;
                if (Rows[r].IsSet) continue;
                foreach (KeyValuePair<int, Cell> kv in Rows[r].cells_)
                    if (RowSpan(r, kv.Value) == 1)
                        h[r] = Math.Max(h[r], CellHeight(g, kv.Value, SpanWidth(widths, kv.Key, kv.Value.ColSpan)));
            }
            for (int r = 0; r < Rows.Count; r++)
            {
                foreach (KeyValuePair<int, Cell> kv in Rows[r].cells_)
                {
                    int span = RowSpan(r, kv.Value);
                    if (span == 1) continue;
                    float need = CellHeight(g, kv.Value, SpanWidth(widths, kv.Key, kv.Value.ColSpan)) - h.Skip(r).Take(span).Sum();
                    int last = -1;
                    for (int i = r; i < r + span; i++)
                        if (!Rows[i].IsSet) last = i;
                    if (need > 0 && last >= 0) h[last] += need;
                }
            }
            for (int r = 0; r < Rows.Count; r++)
                if (!Rows[r].IsSet) Rows[r].SetLaidOut(h[r]);
            return h;
        }

        private float TableWidth(float available, float[] setWidths)
        {
            return widthSet_ ? width_ : available > 0 ? available : setWidths.Sum();
        }

        public override SizeF HintSize(Graphics g, SizeF area)
        {
            float width = TableWidth(area.Width, Widths(0));
            return new SizeF(width, Layout(g, Widths(width)).Sum());
        }

        /// <summary>
        /// Prints the table at Location; bounds gets the area printed.
        /// </summary>
        public void Print(Graphics g, ref RectangleF bounds)
        {
            Print(g, new RectangleF(Location, new SizeF(width_, 0)), ref bounds);
        }

        /// <summary>
        /// Prints the table at the corner of rec, as wide as set or else as rec; text is cut off
        /// at its cell's edges.
        /// </summary>
        public override void Print(Graphics g, RectangleF rec, ref RectangleF real)
        {
            float width = TableWidth(rec.Width, Widths(0));
            float[] w = Widths(width);
            float[] h = Layout(g, w);
            float[] x = new float[w.Length + 1], y = new float[h.Length + 1];
            x[0] = rec.X;
            y[0] = rec.Y;
            for (int i = 0; i < w.Length; i++) x[i + 1] = x[i] + w[i];
            for (int i = 0; i < h.Length; i++) y[i + 1] = y[i] + h[i];

            List<KeyValuePair<RectangleF, Cell>> cells = new List<KeyValuePair<RectangleF, Cell>>();
            for (int r = 0; r < Rows.Count; r++)
                foreach (KeyValuePair<int, Cell> kv in Rows[r].cells_)
                {
                    int c1 = Math.Min(kv.Key + Math.Max(1, kv.Value.ColSpan), w.Length);
                    cells.Add(new KeyValuePair<RectangleF, Cell>(RectangleF.FromLTRB(x[kv.Key], y[r], x[c1], y[r + RowSpan(r, kv.Value)]), kv.Value));
                }

            using (Device d = new Device(g))
                foreach (KeyValuePair<RectangleF, Cell> kv in cells)
                    if (!kv.Value.BackColor.IsEmpty)
                        d.Fill(kv.Value.BackColor, kv.Key);

            foreach (KeyValuePair<RectangleF, Cell> kv in cells)
            {
                RectangleF cr = kv.Key, used = new RectangleF();
                kv.Value.Element.Print(g, new RectangleF(cr.X + margin, cr.Y + margin, Math.Max(cr.Width - 2 * margin, 0.01f), Math.Max(cr.Height - 2 * margin, 0)), ref used);
            }

            real = RectangleF.FromLTRB(x[0], y[0], Math.Max(x[w.Length], x[0] + width), y[h.Length]);
            using (Device d = new Device(g))
            {
                foreach (KeyValuePair<RectangleF, Cell> kv in cells)
                    DrawBorders(d, kv.Key, kv.Value.leftBorderWidth, kv.Value.topBorderWidth, kv.Value.rightBorderWidth, kv.Value.bottomBorderWidth);
                DrawBorders(d, real, leftBorderWidth, topBorderWidth, rightBorderWidth, bottomBorderWidth);
            }
        }

        private static void DrawBorders(Device d, RectangleF r, float left, float top, float right, float bottom)
        {
            if (left > 0) d.Line(left, r.Left, r.Top, r.Left, r.Bottom);
            if (top > 0) d.Line(top, r.Left, r.Top, r.Right, r.Top);
            if (right > 0) d.Line(right, r.Right, r.Top, r.Right, r.Bottom);
            if (bottom > 0) d.Line(bottom, r.Left, r.Bottom, r.Right, r.Bottom);
        }
    }
}
