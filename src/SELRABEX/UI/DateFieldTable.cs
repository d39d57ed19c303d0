using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    /// <summary>
    /// Builds a data form's controls from its TableLayoutFormat and binds each field to a member
    /// name: the form answers the Get events to fill the fields and the Set events to save an edit.
    /// A Set event starts with Cancel true, the form clears it once the edit is saved, and an edit
    /// left cancelled is undone. Filling never raises Set events.
    /// </summary>
    public class DateFieldTable
    {
        public delegate List<DataModel.DictItem> GetLookupValuesDelegate(string lookupName);

        /// <summary>
        /// The items of a lookup or id-list field, asked once a lookup name while Make builds.
        /// </summary>
        public GetLookupValuesDelegate GetLookupValues = null;

        public class GetDateArgs : EventArgs
        {
            public string Member;
            public DTime date = null;
        }

        public class SetDateArgs : EventArgs
        {
            public string Member;
            /// <summary>
            /// Null when the date was cleared.
            /// </summary>
            public DTime NewValue;
            public bool Cancel = true;
        }

        public class GetTextArgs : EventArgs
        {
            public string Member;
            public string Text = null;
        }

        public class SetValueArgs : EventArgs
        {
            public string Member;
            /// <summary>
            /// A text field's text, a lookup's id (null for none), a check box's bool, or what a
            /// button handler gave.
            /// </summary>
            public object NewValue;
            public bool Cancel = true;
        }

        public class GetValueArgs : EventArgs
        {
            public string Member;
            public object Value = null;
        }

        public class SetIdListArgs : EventArgs
        {
            public string Member;
            public List<uint> NewValue;
            public bool Cancel = true;
        }

        public class GetIdListArgs : EventArgs
        {
            public string Member;
            public List<uint> Value = null;
        }

        /// <summary>
        /// A button of a member was pressed. A handler that sets CancelFieldUpdate false has
        /// NewValue saved through SetValueMember; with RefreshValue the field is read again.
        /// </summary>
        public class ClickButtonArgs : EventArgs
        {
            public string Member;
            public object NewValue;
            public bool CancelFieldUpdate = true;
            public bool RefreshValue = false;
        }

        public delegate void GetDateEvent(object sender, GetDateArgs e);
        public delegate void SetDateEvent(object sender, SetDateArgs e);
        public delegate void GetTextEvent(object sender, GetTextArgs e);
        public delegate void SetValueEvent(object sender, SetValueArgs e);
        public delegate void GetValueEvent(object sender, GetValueArgs e);
        public delegate void SetIdListEvent(object sender, SetIdListArgs e);
        public delegate void GetIdListEvent(object sender, GetIdListArgs e);
        public delegate void ClickButton(object sender, ClickButtonArgs e);

        public event GetDateEvent GetDateMember;
        public event SetDateEvent SetDateMember;
        public event GetTextEvent GetTextMember;
        public event SetValueEvent SetValueMember;
        public event GetValueEvent GetValueMember;
        public event SetIdListEvent SetIdListMember;
        public event GetIdListEvent GetIdListMember;
        public event ClickButton ClickButtonMember;

        /// <summary>
        /// A control bound to a member, and the value it shows.
        /// </summary>
        class Field
        {
            public CellLayoutFormat Format;
            public Control Control;
            public object Value;
        }

        List<Field> fields_ = new List<Field>();
        Dictionary<string, Control> controls_ = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, List<DataModel.DictItem>> lookups_ = new Dictionary<string, List<DataModel.DictItem>>();
        /// <summary>
        /// True while controls are written from values or while an edit is handled, so control
        /// events raise nothing.
        /// </summary>
        bool busy_ = false;

        static readonly string[] DateFormats = { "M/d/yyyy", "M/d/yy", "M-d-yyyy", "yyyy-MM-dd" };

        /// <summary>
        /// Builds the controls of the format into target. The fields stay empty until FillMembers;
        /// lookups come through GetLookupValues, so conn is not read here.
        /// </summary>
        public bool Make(TableLayoutFormat format, TableLayoutPanel target, IDbConnection conn)
        {
            fields_.Clear();
            controls_.Clear();
            lookups_.Clear();
            target.SuspendLayout();
            MakeTable(format, target);
            target.ResumeLayout();
            return true;
        }

        /// <summary>
        /// The control made for the cell of that name, or null.
        /// </summary>
        public Control get(string name)
        {
            Control c;
            return controls_.TryGetValue(name, out c) ? c : null;
        }

        /// <summary>
        /// Reads every field again through its Get event.
        /// </summary>
        public void FillMembers()
        {
            FillMembers("");
        }

        /// <summary>
        /// Reads again the fields whose member starts with memberPrefix.
        /// </summary>
        public void FillMembers(string memberPrefix)
        {
            foreach (Field f in fields_.Where(x => x.Format.Kind != CellLayoutFormat.Kinds.Button && x.Format.Member.StartsWith(memberPrefix, StringComparison.Ordinal)))
                Fill(f);
        }

        /// <summary>
        /// Makes the named fields read-only, or editable again; a value field stays read-only.
        /// </summary>
        public void MakeReadonly(string[] names, bool readOnly)
        {
            foreach (string name in names)
            {
                Field f = fields_.FirstOrDefault(x => x.Control == get(name));
                if (f == null) continue;
                if (f.Control is TextBox)
                    ((TextBox)f.Control).ReadOnly = readOnly || f.Format.Kind == CellLayoutFormat.Kinds.Value;
                else
                    f.Control.Enabled = !readOnly;
            }
        }

        private void MakeTable(TableLayoutFormat format, TableLayoutPanel panel)
        {
            panel.Controls.Clear();
            panel.ColumnStyles.Clear();
            panel.RowStyles.Clear();
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // Places the cells left to right, past the places that the row spans above take.
            HashSet<Point> taken = new HashSet<Point>();
            List<KeyValuePair<CellLayoutFormat, Point>> places = new List<KeyValuePair<CellLayoutFormat, Point>>();
            int columns = Math.Max(1, format.Columns);
            for (int row = 0; row < format.Rows.Count; row++)
            {
                int col = 0;
                foreach (CellLayoutFormat cell in format.Rows[row].Cells)
                {
                    while (taken.Contains(new Point(col, row))) col++;
                    places.Add(new KeyValuePair<CellLayoutFormat, Point>(cell, new Point(col, row)));
                    for (int c = col; c < col + cell.ColSpan; c++)
                        for (int r = row; r < row + cell.RowSpan; r++)
                            taken.Add(new Point(c, r));
                    col += cell.ColSpan;
                    columns = Math.Max(columns, col);
                }
            }
            panel.ColumnCount = columns;
            panel.RowCount = Math.Max(1, format.Rows.Count);
            for (int c = 0; c < panel.ColumnCount; c++)
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            for (int r = 0; r < panel.RowCount; r++)
                panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            foreach (KeyValuePair<CellLayoutFormat, Point> place in places)
            {
                Control control = MakeCell(place.Key);
                panel.Controls.Add(control, place.Value.X, place.Value.Y);
                panel.SetColumnSpan(control, place.Key.ColSpan);
                panel.SetRowSpan(control, place.Key.RowSpan);
            }
        }

        /// <summary>
        /// The control of a cell; a field with a button comes in a panel with its button.
        /// </summary>
        private Control MakeCell(CellLayoutFormat cell)
        {
            Control control = null;
            Field field = new Field { Format = cell };
            switch (cell.Kind)
            {
                case CellLayoutFormat.Kinds.Label:
                    control = new Label { Text = cell.Text, AutoSize = true, Anchor = AnchorStyles.Left };
                    break;
                case CellLayoutFormat.Kinds.Button:
                    control = new Button { Text = cell.Text, AutoSize = true };
                    if (cell.Member.Length > 0)
                        control.Click += (s, e) => Click(field);
                    break;
                case CellLayoutFormat.Kinds.Check:
                    CheckBox check = new CheckBox { Text = cell.Text, AutoSize = true };
                    check.CheckedChanged += (s, e) => { if (!busy_) SetValue(field, check.Checked); };
                    control = check;
                    break;
                case CellLayoutFormat.Kinds.Text:
                case CellLayoutFormat.Kinds.Date:
                case CellLayoutFormat.Kinds.Value:
                    TextBox box = new TextBox { Width = cell.Width > 0 ? cell.Width : (cell.Kind == CellLayoutFormat.Kinds.Date ? 90 : 150) };
                    box.ReadOnly = cell.Kind == CellLayoutFormat.Kinds.Value;
                    if (cell.Lines > 1)
                    {
                        box.Multiline = true;
                        box.ScrollBars = ScrollBars.Vertical;
                        box.Height = cell.Lines * box.Font.Height + 8;
                    }
                    if (cell.Kind == CellLayoutFormat.Kinds.Text)
                        box.Validated += (s, e) => { if (!busy_ && box.Text != Format(field.Value)) SetValue(field, box.Text); };
                    else if (cell.Kind == CellLayoutFormat.Kinds.Date)
                        box.Validated += (s, e) => { if (!busy_) SetDate(field); };
                    control = box;
                    break;
                case CellLayoutFormat.Kinds.Lookup:
                    ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = cell.Width > 0 ? cell.Width : 150 };
                    // The empty first item stands for no value.
                    combo.Items.Add(DataModel.DictItem.Special(0, ""));
                    combo.Items.AddRange(Lookup(cell.Lookup).ToArray());
                    combo.SelectionChangeCommitted += (s, e) =>
                    {
                        if (busy_) return;
                        DataModel.DictItem item = combo.SelectedItem as DataModel.DictItem;
                        SetValue(field, item == null || item.Id == 0 ? null : (object)item.Id);
                    };
                    control = combo;
                    break;
                case CellLayoutFormat.Kinds.IdList:
                    CheckedListBox list = new CheckedListBox { CheckOnClick = true, Width = cell.Width > 0 ? cell.Width : 150 };
                    list.Height = Math.Max(cell.Lines, 3) * list.ItemHeight + 8;
                    list.Items.AddRange(Lookup(cell.Lookup).ToArray());
                    list.ItemCheck += (s, e) => { if (!busy_) SetIdList(field, e); };
                    control = list;
                    break;
                case CellLayoutFormat.Kinds.Group:
                    GroupBox group = new GroupBox { Text = cell.Text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                    if (cell.Table != null)
                    {
                        TableLayoutPanel inner = new TableLayoutPanel { Name = cell.Table.Name, Location = new Point(6, 18) };
                        MakeTable(cell.Table, inner);
                        group.Controls.Add(inner);
                        Register(cell.Table.Name, inner);
                    }
                    control = group;
                    break;
                case CellLayoutFormat.Kinds.Table:
                    TableLayoutPanel table = new TableLayoutPanel();
                    MakeTable(cell.Table, table);
                    control = table;
                    break;
            }
            control.Name = cell.Name;
            Register(cell.Name, control);
            field.Control = control;
            if (cell.Member.Length > 0 && cell.Kind != CellLayoutFormat.Kinds.Label && cell.Kind != CellLayoutFormat.Kinds.Group && cell.Kind != CellLayoutFormat.Kinds.Table)
                fields_.Add(field);

            if (cell.Button.Length > 0 && cell.Member.Length > 0)
            {
                FlowLayoutPanel pair = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
                Button button = new Button { Text = cell.Button, AutoSize = true, Name = cell.Name + "Button" };
                button.Click += (s, e) => Click(field);
                pair.Controls.Add(control);
                pair.Controls.Add(button);
                return pair;
            }
            return control;
        }

        private void Register(string name, Control control)
        {
            if (name.Length > 0 && !controls_.ContainsKey(name))
                controls_[name] = control;
        }

        private List<DataModel.DictItem> Lookup(string name)
        {
            if (!lookups_.ContainsKey(name))
                lookups_[name] = GetLookupValues == null ? new List<DataModel.DictItem>() : GetLookupValues(name).ToList();
            return lookups_[name];
        }

        /// <summary>
        /// Reads the field's value through its Get event and shows it.
        /// </summary>
        private void Fill(Field f)
        {
            string member = f.Format.Member;
            object value = null;
            switch (f.Format.Kind)
            {
                case CellLayoutFormat.Kinds.Text:
                    GetTextArgs text = new GetTextArgs { Member = member };
                    GetTextMember?.Invoke(this, text);
                    value = text.Text ?? "";
                    break;
                case CellLayoutFormat.Kinds.Date:
                    GetDateArgs date = new GetDateArgs { Member = member };
                    GetDateMember?.Invoke(this, date);
                    value = date.date;
                    break;
                case CellLayoutFormat.Kinds.IdList:
                    GetIdListArgs ids = new GetIdListArgs { Member = member };
                    GetIdListMember?.Invoke(this, ids);
                    value = ids.Value ?? new List<uint>();
                    break;
                default:
                    GetValueArgs v = new GetValueArgs { Member = member };
                    GetValueMember?.Invoke(this, v);
                    value = v.Value;
                    if (f.Format.Kind == CellLayoutFormat.Kinds.Check)
                        value = value != null && !(value is DBNull) && Convert.ToInt64(value) != 0;
                    else if (f.Format.Kind == CellLayoutFormat.Kinds.Lookup)
                        value = value == null || value is DBNull ? null : (object)Convert.ToUInt32(value);
                    break;
            }
            f.Value = value;
            Show(f);
        }

        /// <summary>
        /// Writes the field's value into its control without raising Set events.
        /// </summary>
        private void Show(Field f)
        {
            bool busy = busy_;
            busy_ = true;
            try
            {
                if (f.Control is TextBox)
                    f.Control.Text = Format(f.Value);
                else if (f.Control is CheckBox)
                    ((CheckBox)f.Control).Checked = Convert.ToBoolean(f.Value);
                else if (f.Control is ComboBox)
                {
                    ComboBox combo = (ComboBox)f.Control;
                    uint id = f.Value == null ? 0 : Convert.ToUInt32(f.Value);
                    combo.SelectedIndex = Math.Max(0, combo.Items.Cast<DataModel.DictItem>().ToList().FindIndex(x => x.Id == id));
                }
                else if (f.Control is CheckedListBox)
                {
                    CheckedListBox list = (CheckedListBox)f.Control;
                    for (int i = 0; i < list.Items.Count; i++)
                        list.SetItemChecked(i, (f.Value as List<uint> ?? new List<uint>()).Contains(((DataModel.DictItem)list.Items[i]).Id));
                }
            }
            finally
            {
                busy_ = busy;
            }
        }

        /// <summary>
        /// A value as a field shows it: dates as MM/dd/yyyy, a list of texts one a line.
        /// </summary>
        private static string Format(object value)
        {
            if (value == null || value is DBNull) return "";
            if (value is DTime) return DTime.ToMMddyyyy((DTime)value, "/");
            if (value is DateTime) return DTime.ToMMddyyyy((DateTime)value, "/");
            if (value is string) return (string)value;
            if (value is IEnumerable) return string.Join(Environment.NewLine, ((IEnumerable)value).Cast<object>());
            return value.ToString();
        }

        /// <summary>
        /// Raises SetValueMember for an edit; the edit stands only when a handler cleared Cancel.
        /// </summary>
        private void SetValue(Field f, object value)
        {
            bool busy = busy_;
            busy_ = true;
            try
            {
                SetValueArgs e = new SetValueArgs { Member = f.Format.Member, NewValue = value };
                SetValueMember?.Invoke(this, e);
                if (!e.Cancel) f.Value = f.Format.Kind == CellLayoutFormat.Kinds.Check ? (object)Convert.ToBoolean(value) : value;
            }
            finally
            {
                busy_ = busy;
            }
            Show(f);
        }

        /// <summary>
        /// A date typed as M/d/yyyy, or cleared; text that is no date is undone unsaid.
        /// </summary>
        private void SetDate(Field f)
        {
            string text = f.Control.Text.Trim();
            if (text == Format(f.Value)) return;
            DateTime d;
            if (text.Length > 0 && DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                RaiseSetDate(f, new DTime(d));
            else if (text.Length == 0)
                RaiseSetDate(f, null);
            Show(f);
        }

        private void RaiseSetDate(Field f, DTime value)
        {
            bool busy = busy_;
            busy_ = true;
            try
            {
                SetDateArgs e = new SetDateArgs { Member = f.Format.Member, NewValue = value };
                SetDateMember?.Invoke(this, e);
                if (!e.Cancel) f.Value = value;
            }
            finally
            {
                busy_ = busy;
            }
        }

        /// <summary>
        /// A tick about to change: raises SetIdListMember with the list it makes, and keeps the
        /// tick as it was when a handler leaves Cancel.
        /// </summary>
        private void SetIdList(Field f, ItemCheckEventArgs check)
        {
            CheckedListBox list = (CheckedListBox)f.Control;
            List<uint> ids = new List<uint>();
            for (int i = 0; i < list.Items.Count; i++)
            {
                bool on = i == check.Index ? check.NewValue == CheckState.Checked : list.GetItemChecked(i);
                if (on) ids.Add(((DataModel.DictItem)list.Items[i]).Id);
            }
            bool busy = busy_;
            busy_ = true;
            try
            {
                SetIdListArgs e = new SetIdListArgs { Member = f.Format.Member, NewValue = ids };
                SetIdListMember?.Invoke(this, e);
                if (e.Cancel)
                    check.NewValue = check.CurrentValue;
                else
                    f.Value = ids;
            }
            finally
            {
                busy_ = busy;
            }
        }

        private void Click(Field f)
        {
            ClickButtonArgs e = new ClickButtonArgs { Member = f.Format.Member, NewValue = f.Value };
            ClickButtonMember?.Invoke(this, e);
            if (!e.CancelFieldUpdate)
                SetValue(f, e.NewValue);
            if (e.RefreshValue && f.Format.Kind != CellLayoutFormat.Kinds.Button)
                Fill(f);
        }
    }
}
