/*
 * Shows one owner's dated state records from the shared multi-storage, and each grid row carries
 * its record so Delete can find the chosen one. Add builds a record through the factory, inserts
 * it inside a transaction and only after the commit adds it to the storage and redraws the grid.
 * Delete removes the record from the database first, then clears that type in the storage and adds
 * back the remaining records. ReadOnly and UseComment must be set before the form loads, because
 * OnLoad reads them once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// The dated states of one owner kept in its storage (a client's enrollment or holds, an
    /// employee's enrollment), oldest first. Unless ReadOnly, it adds a state on a date and deletes
    /// the chosen one, in the database and in the storage.
    /// </summary>
    public class StateDataItemForm : Form
    {
        private uint owner_;
        private DataItemMultiStorage storage_;
        private Type type_;
        private Dictionary<uint, string> titles_;
        private Sql.Factory<DataItem> factory_;

        private DataGridView grid_ = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        private FlowLayoutPanel buttons_ = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
        private Button add_ = new Button { Text = "Add", AutoSize = true };
        private Button delete_ = new Button { Text = "Delete", AutoSize = true };
        private DateTimePicker date_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };
        private ComboBox state_ = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private TextBox comment_ = new TextBox { Width = 200 };

        /// <summary>
        /// Only shows the states.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Shows each state's comment and asks one for a new state.
        /// </summary>
        public bool UseComment { get; set; }

        /// <summary>
        /// The titles dictionary must hold at least one entry, because setting SelectedIndex to 0
        /// throws on an empty combo box.
        /// </summary>
        public StateDataItemForm(uint ownerId, DataItemMultiStorage storage, Type itemType, Dictionary<uint, string> titles, Sql.Factory<DataItem> factory)
        {
            owner_ = ownerId;
            storage_ = storage;
            type_ = itemType;
            titles_ = titles;
            factory_ = factory;

            Text = "History";
            Width = 520;
            Height = 320;
            StartPosition = FormStartPosition.CenterParent;
            // The combo box lists titles in the dictionary's enumeration order, and Add maps the
            // chosen index back through Keys in that same order: with titles {3:"Active",
            // 7:"Hold"}, picking "Hold" (index 1) stores state 7.
            state_.Items.AddRange(titles.Values.ToArray());
            state_.SelectedIndex = 0;
            add_.Click += (s, e) => Add();
            delete_.Click += (s, e) => Delete();
            // Close gets DialogResult.Cancel and is also the CancelButton, so both a click and
            // Escape close a dialog.
            Button close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
            CancelButton = close;
            buttons_.Controls.AddRange(new Control[] { date_, state_, comment_, add_, delete_, close });
            // The grid is added before the bottom panel, so the panel is docked first and the grid
            // fills the space that is left.
            Controls.Add(grid_);
            Controls.Add(buttons_);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The columns are built here rather than in the constructor, so UseComment set after
            // construction still applies. Fill must add cells in this same column order.
            grid_.Columns.Add("date", "Date");
            grid_.Columns.Add("state", "State");
            if (UseComment) grid_.Columns.Add("comment", "Comment");
            grid_.Columns.Add("user", "Changed by");
            comment_.Visible = UseComment && !ReadOnly;
            date_.Visible = state_.Visible = add_.Visible = delete_.Visible = !ReadOnly;
            Fill();
            base.OnLoad(e);
        }

        private void Fill()
        {
            grid_.Rows.Clear();
            // A record with a null date sorts first as DateTime.MinValue. Only the date part is
            // compared, so records on the same day keep the storage's order.
            foreach (StateDataItem item in storage_.GetItems(type_).Cast<StateDataItem>().OrderBy(x => x.Date == null ? DateTime.MinValue : x.Date.Date))
            {
                // A state code missing from titles is shown as its number.
                List<object> cells = new List<object> { DTime.ToMMddyyyy(item.Date, "/"), titles_.ContainsKey(item.State) ? titles_[item.State] : item.State.ToString() };
                if (UseComment) cells.Add(item.getString("comment"));
                cells.Add(item.UserUpdate);
                int row = grid_.Rows.Add(cells.ToArray());
                grid_.Rows[row].Tag = item;
            }
        }

        private void Add()
        {
            StateDataItem item = (StateDataItem)factory_.Create();
            item.Owner = owner_;
            item.Date = new DTime(date_.Value.Date);
            item.State = titles_.Keys.ElementAt(state_.SelectedIndex);
            if (UseComment) item.set("comment", comment_.Text);
            string err = "";
            // The insert runs in its own transaction. The storage changes only after the commit,
            // so it never holds a record that failed to save.
            IDbConnection conn = DBUtils.OpenConnection;
            IDbTransaction tran = DBUtils.BeginTransaction(conn);
            if (item.DBCreate(conn, tran, ref err))
            {
                tran.Commit();
                storage_.AddItem(item);
                Fill();
            }
            else
            {
                tran.Rollback();
                MessageBox.Show(err);
            }
        }

        private void Delete()
        {
            // With no row selected, nothing happens.
            if (grid_.SelectedRows.Count == 0) return;
            StateDataItem item = (StateDataItem)grid_.SelectedRows[0].Tag;
            string err = "";
            // The delete runs without a transaction. On failure the storage and grid stay
            // unchanged and the error text is shown.
            if (item.DBDelete(DBUtils.OpenConnection, null, ref err))
            {
                List<DataItem> rest = storage_.GetItems(type_);
                rest.Remove(item);
                storage_.ClearItems(type_);
                storage_.AddItems(rest);
                Fill();
            }
            else
                MessageBox.Show(err);
        }
    }
}
