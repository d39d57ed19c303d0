using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    /// <summary>
    /// Editor of one table: the first layout row is left to a subclass's filter controls, below it
    /// the grid of the rows LoadQuery selects and the Save and Close buttons. The grid's new,
    /// changed and deleted rows are written back by Save, which also runs before the rows are
    /// reloaded and when the form closes. Rows are keyed by the table's id column.
    /// </summary>
    public class DictionaryForm : Form
    {
        DataModel.TableFormat format_ = null;
        // The ids of the rows as loaded; those no longer in the grid were deleted.
        List<object> ids_ = new List<object>();
        HashSet<DataGridViewRow> changed_ = new HashSet<DataGridViewRow>();

        public TableLayoutPanel TableLayout { get; private set; }
        public DataGridView Grid { get; private set; }

        /// <summary>
        /// Builds the controls only: the rows are first loaded when the form loads, after a
        /// subclass's constructor has made its filter controls.
        /// </summary>
        public DictionaryForm(DataModel.TableFormat format)
        {
            format_ = format;
            Text = format.Name;
            Size = new Size(600, 450);

            TableLayout = new TableLayoutPanel();
            TableLayout.Dock = DockStyle.Fill;
            TableLayout.ColumnCount = 1;
            TableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            TableLayout.RowCount = 3;
            TableLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            TableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            TableLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            Grid = new DataGridView();
            Grid.Dock = DockStyle.Fill;
            Grid.AutoGenerateColumns = false;
            Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            foreach (DataModel.TableFormat.Column c in format.Columns)
            {
                DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                col.Name = c.Name;
                col.HeaderText = c.Title;
                col.Visible = c.Title != null;
                Grid.Columns.Add(col);
            }
            // The event's row is the added one under Mono but the next new row under .NET; the
            // current cell is in the added row under both.
            Grid.UserAddedRow += (s, e) => InitValues(Grid.CurrentCell.RowIndex);
            Grid.CellValueChanged += (s, e) => { if (e.RowIndex >= 0) changed_.Add(Grid.Rows[e.RowIndex]); };
            TableLayout.Controls.Add(Grid, 0, 1);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Fill;
            buttons.AutoSize = true;
            Button close = new Button();
            close.Text = "Close";
            close.Click += (s, e) => Close();
            Button save = new Button();
            save.Text = "Save";
            save.Click += (s, e) => Save();
            buttons.Controls.Add(close);
            buttons.Controls.Add(save);
            TableLayout.Controls.Add(buttons, 0, 2);

            Controls.Add(TableLayout);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshDictionary();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            Save();
            base.OnFormClosing(e);
        }

        protected virtual string LoadQuery(DataModel.TableFormat format)
        {
            return "select * from " + format.Name;
        }

        /// <summary>
        /// Sets the defaults of the new grid row; called when the row is entered.
        /// </summary>
        public virtual void InitValues(int row)
        {
        }

        /// <summary>
        /// Saves the changes of the rows shown, then shows the rows LoadQuery selects.
        /// </summary>
        public void RefreshDictionary()
        {
            Save();
            Grid.Rows.Clear();
            ids_.Clear();
            using (IDataReader reader = SqlMacros.QueryCommand(LoadQuery(format_), DBUtils.OpenConnection).ExecuteReader())
            {
                while (reader.Read())
                {
                    DataGridViewRow row = Grid.Rows[Grid.Rows.Add()];
                    row.Tag = reader["id"];
                    foreach (DataModel.TableFormat.Column c in format_.Columns)
                        row.Cells[c.Name].Value = reader[c.Name];
                    ids_.Add(row.Tag);
                }
            }
            changed_.Clear();
        }

        /// <summary>
        /// Writes the grid's new, changed and deleted rows to the table; on an error shows it and
        /// returns false, the rows not yet written keeping their changes.
        /// </summary>
        public bool Save()
        {
            Grid.EndEdit();
            IDbConnection conn = DBUtils.OpenConnection;
            string err = "";
            foreach (DataGridViewRow row in Grid.Rows)
            {
                if (row.IsNewRow)
                    continue;
                if (row.Tag == null)
                {
                    long id = 0;
                    if (!CMN.DB.InsertRow(CMN.DB.InsertCommand(conn, null, format_.Name, Values(row), "id", null, null), ref id, ref err))
                        return Failed(err);
                    row.Tag = id;
                    ids_.Add(id);
                }
                else if (changed_.Contains(row))
                {
                    IDbCommand cmd = CMN.DB.UpdateCommand(conn, null, format_.Name, Values(row), "id", "id");
                    CMN.DB.AddParam(cmd, "id", row.Tag);
                    if (!Sql.ExecuteOnRow(cmd, ref err))
                        return Failed(err);
                }
                changed_.Remove(row);
            }
            foreach (object id in ids_.Except(Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Tag)).ToList())
            {
                IDbCommand cmd = SqlMacros.QueryCommand("delete from " + format_.Name + " where id=@id", conn);
                CMN.DB.AddParam(cmd, "id", id);
                if (Sql.DeleteRows(cmd, ref err) < 0)
                    return Failed(err);
                ids_.Remove(id);
            }
            return true;
        }

        bool Failed(string err)
        {
            MessageBox.Show(err);
            return false;
        }

        Dictionary<string, object> Values(DataGridViewRow row)
        {
            return format_.Columns.ToDictionary(c => c.Name, c => row.Cells[c.Name].Value);
        }
    }
}

        /// <summary>
        /// Writes the grid's new, changed and deleted rows to the table; on an error shows it and
        /// returns false, the rows not yet written keeping their changes.
        /// </summary>
