using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SELRABEX.UI
{
    /// <summary>
    /// The layout of a data form, read from its XML file: a TABLE of ROWs, each child element of a
    /// row one cell with one control. Element and attribute names, compared without case:
    /// - TABLE columns name: a table; inside a row, a nested table (an empty one holds a picture).
    /// - ROW: a row of cells, left to right.
    /// - LABEL text; TEXT member; DATE member (MM/dd/yyyy); VALUE member (shown, not edited);
    ///   LOOKUP member lookup (a list of GetLookupValues(lookup)); IDLIST member lookup (ticks in
    ///   that list); CHECK member text; BUTTON text [member]; GROUP text (a frame around one TABLE).
    /// Any cell may have name (what DateFieldTable.get finds it by; the member when omitted),
    /// colspan, rowspan, width (pixels), lines (a field's height in lines) and button (the text of
    /// a button beside the field that raises ClickButtonMember for its member).
    /// </summary>
    public class TableLayoutFormat
    {
        public string Name = "";
        /// <summary>
        /// At least this many columns; more when a row needs them.
        /// </summary>
        public int Columns = 0;
        public List<RowLayoutFormat> Rows = new List<RowLayoutFormat>();

        /// <summary>
        /// Reads the TABLE element the reader is on, up to its end element.
        /// </summary>
        public bool LoadXml(XmlTextReader reader)
        {
            Name = reader.GetAttribute("name") ?? "";
            Columns = CellLayoutFormat.IntAttribute(reader, "columns", 0);
            if (reader.IsEmptyElement) return true;
            RowLayoutFormat row = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (Is(reader, "TABLE")) return true;
                    if (Is(reader, "ROW")) row = null;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    if (Is(reader, "ROW"))
                    {
                        row = new RowLayoutFormat();
                        Rows.Add(row);
                        if (reader.IsEmptyElement) row = null;
                    }
                    else
                    {
                        // A cell outside a row, or an unknown element, fails the table.
                        CellLayoutFormat cell = row == null ? null : CellLayoutFormat.Load(reader);
                        if (cell == null) return false;
                        row.Cells.Add(cell);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The cell of that name in this table or a table inside it; null when there is none.
        /// </summary>
        public CellLayoutFormat GetCell(string name)
        {
            foreach (CellLayoutFormat cell in Rows.SelectMany(r => r.Cells))
            {
                if (string.Equals(cell.Name, name, StringComparison.OrdinalIgnoreCase)) return cell;
                CellLayoutFormat inner = cell.Table == null ? null : cell.Table.GetCell(name);
                if (inner != null) return inner;
            }
            return null;
        }

        internal static bool Is(XmlReader reader, string name)
        {
            return reader.Name.ToUpper() == name;
        }
    }

    public class RowLayoutFormat
    {
        public List<CellLayoutFormat> Cells = new List<CellLayoutFormat>();

        public RowLayoutFormat(params CellLayoutFormat[] cells)
        {
            Cells.AddRange(cells);
        }
    }

    public class CellLayoutFormat
    {
        public enum Kinds { Label, Text, Date, Value, Lookup, IdList, Check, Button, Group, Table }

        public Kinds Kind;
        public string Name = "";
        public string Member = "";
        public string Text = "";
        public string Lookup = "";
        public string Button = "";
        public int ColSpan = 1;
        public int RowSpan = 1;
        public int Width = 0;
        public int Lines = 1;

        /// <summary>
        /// The nested table of a TABLE or GROUP cell; null for the others.
        /// </summary>
        public TableLayoutFormat Table { get; set; }

        public CellLayoutFormat(Kinds kind, string member = "", string text = "")
        {
            Kind = kind;
            Member = member;
            Name = member;
            Text = text;
        }

        /// <summary>
        /// Reads the cell element the reader is on, with the table it holds; null for an unknown
        /// element or a table that fails.
        /// </summary>
        internal static CellLayoutFormat Load(XmlTextReader reader)
        {
            Kinds kind;
            if (!Enum.TryParse(reader.Name, true, out kind)) return null;
            CellLayoutFormat cell = new CellLayoutFormat(kind, reader.GetAttribute("member") ?? "", reader.GetAttribute("text") ?? "");
            cell.Name = reader.GetAttribute("name") ?? cell.Member;
            cell.Lookup = reader.GetAttribute("lookup") ?? "";
            cell.Button = reader.GetAttribute("button") ?? "";
            cell.ColSpan = IntAttribute(reader, "colspan", 1);
            cell.RowSpan = IntAttribute(reader, "rowspan", 1);
            cell.Width = IntAttribute(reader, "width", 0);
            cell.Lines = IntAttribute(reader, "lines", 1);
            if (kind == Kinds.Table)
            {
                cell.Table = new TableLayoutFormat();
                return cell.Table.LoadXml(reader) ? cell : null;
            }
            if (reader.IsEmptyElement) return cell;
            int depth = reader.Depth;
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (kind == Kinds.Group && reader.NodeType == XmlNodeType.Element && TableLayoutFormat.Is(reader, "TABLE"))
                {
                    cell.Table = new TableLayoutFormat();
                    if (!cell.Table.LoadXml(reader)) return null;
                }
            }
            return cell;
        }

        internal static int IntAttribute(XmlReader reader, string name, int def)
        {
            int v;
            return int.TryParse(reader.GetAttribute(name), out v) && v > 0 ? v : def;
        }
    }
}
