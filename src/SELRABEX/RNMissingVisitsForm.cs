/*
 * Lists, for one month, the visits found in a per-client, per-date lookup for each given client,
 * lets the user tick which ones to keep, and on Confirm marks the ticked visits Planned and saves
 * them in one transaction. Each grid row keeps its Row object in Tag, so ticking a checkbox
 * updates that Row, and Confirm works from rows_ rather than from the grid. Callers read
 * AffectedClientIds after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX
{
    public class RNMissingVisitsForm : Form
    {
        #region Row class

        /// <summary>
        /// Pairs a visit with its client for one grid line; Checked starts true, so every listed
        /// visit is selected by default.
        /// </summary>
        public class Row
        {
            public RNVisit       Visit   { get; set; }
            public Client        Client  { get; set; }
            public bool          Checked { get; set; } = true;
        }

        #endregion

        private readonly List<Row> rows_;

        private DataGridView                gv;
        private DataGridViewCheckBoxColumn  colCheck;
        private DataGridViewTextBoxColumn   colClient;
        private DataGridViewTextBoxColumn   colType;
        private DataGridViewTextBoxColumn   colDate;
        private DataGridViewTextBoxColumn   colEmployee;
        private Button   btnOK;
        private Button   btnCancel;
        private Button   btnCheckAll;
        private Button   btnUncheckAll;
        private Label    lblTotal;
        private FlowLayoutPanel panelLeft;
        private FlowLayoutPanel panelRight;
        private Panel           panelBottom;

        /// <summary>
        /// Filled only after a successful save in btnOK_Click; it stays empty on Cancel, on a
        /// failed save, or when nothing is ticked.
        /// </summary>
        public List<uint> AffectedClientIds { get; private set; } = new List<uint>();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// A client gets a row only if rnmissing has its Id and an inner key exactly equal to
        /// month, time of day included, so a key of 2024-03-15 will not match a month of
        /// 2024-03-01. Rows follow the order of clients.
        /// </summary>
        public RNMissingVisitsForm(DateTime month, Dictionary<uint, Dictionary<DateTime, RNVisit>> rnmissing, List<Client> clients)
        {
            InitializeComponent();
            // Months is indexed from zero, so month.Month = 1 reads Months[0].
            Text = $"Plan visits on {month.Year}, {DTime.Months[month.Month - 1]}";

            rows_ = new List<Row>();
            foreach (Client c in clients)
            {
                if (!rnmissing.ContainsKey(c.Id)) continue;
                if (!rnmissing[c.Id].ContainsKey(month)) continue;
                rows_.Add(new Row()
                {
                    Visit      = rnmissing[c.Id][month],
                    Client     = c
                });
            }
            FillGrid();
        }

        /// <summary>
        /// Rebuilds the grid from rows_, so it can be called again after rows_ changes; the Tag
        /// link means the handlers never rely on grid order matching rows_.
        /// </summary>
        private void FillGrid()
        {
            gv.Rows.Clear();
            foreach (Row row in rows_)
            {
                RNVisit v   = row.Visit;
                // The values must follow the column order given in Columns.AddRange, because Add
                // fills cells by position.
                int index = gv.Rows.Add(
                    row.Checked,                                        // colCheck
                    row.Client.FullName,                                // colClient
                    v.SubTypeTitle,                                     // colType
                    v.Date.ToString("MM/dd/yyyy"),                      // colDate
                    Employee.Get(v.EmployeeId)?.FullName ?? ""          // colEmployee
                );
                gv.Rows[index].Tag = row;
            }
            lblTotal.Text = $"Total: {rows_.Count}";
        }

        /// <summary>
        /// Copies a checkbox cell back into its Row; a null cell counts as unchecked, and header
        /// clicks (RowIndex -1) are ignored.
        /// </summary>
        private void gv_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == colCheck.Index && e.RowIndex >= 0)
            {
                Row row = gv.Rows[e.RowIndex].Tag as Row;
                if (row != null)
                    row.Checked = (bool)(gv.Rows[e.RowIndex].Cells[colCheck.Index].Value ?? false);
            }
        }

        private void gv_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commit checkbox edits immediately so CellValueChanged fires
            if (gv.IsCurrentCellDirty && gv.CurrentCell is DataGridViewCheckBoxCell)
                gv.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void btnCheckAll_Click(object sender, EventArgs e)   { SetAll(true);  }
        private void btnUncheckAll_Click(object sender, EventArgs e){ SetAll(false); }

        /// <summary>
        /// Updates both the Row objects and the cells, so the grid and rows_ agree without
        /// rebuilding the grid.
        /// </summary>
        private void SetAll(bool value)
        {
            foreach (Row r in rows_) r.Checked = value;
            foreach (DataGridViewRow gr in gv.Rows) gr.Cells[colCheck.Index].Value = value;
        }

        /// <summary>
        /// All or nothing: the first failed save stops the loop, rolls back every earlier save and
        /// shows its message. An empty list commits nothing and returns true.
        /// </summary>
        public static bool DBSaveMessage(List<RNVisit> list, IDbConnection conn)
        {
            IDbTransaction tr = DBUtils.BeginTransaction(conn);
            string mess = "";
            bool success = true;
            foreach (RNVisit visit in list)
            {
                // mess is passed by ref, so after a failure it holds the message from the save
                // that failed.
                success = visit.DBSave(conn, tr, ref mess);
                if (!success)
                    break;
            }

            if (success)
                tr.Commit();
            else
            {
                tr.Rollback();
                MessageBox.Show(mess);
            }
            return success;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            AffectedClientIds = new List<uint>();
            // Only ticked rows are saved, and their status is set to Planned before the save is
            // attempted.
            List<RNVisit> visits = rows_.Where(r => r.Checked).Select(x => x.Visit).ToList();
            visits.ForEach(x => x.Status = RNVisit.Statuses.Planned);

            bool success = DBSaveMessage(visits, DBUtils.OpenConnection);
            if (success)
            {
                AffectedClientIds.AddRange(visits.Select(x => x.ClientId));
            }
            // The result is OK whether or not the save succeeded, so callers tell the cases apart
            // by AffectedClientIds.
            DialogResult = DialogResult.OK;
            Close();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }
        

        /// <summary>
        /// gv is added before panelBottom, so the bottom panel is docked first and the Fill grid
        /// takes only the space left above it.
        /// </summary>
        private void InitializeComponent()
        {
            this.gv = new DataGridView();
            this.colCheck = new DataGridViewCheckBoxColumn();
            this.colClient = new DataGridViewTextBoxColumn();
            this.colType = new DataGridViewTextBoxColumn();
            this.colDate = new DataGridViewTextBoxColumn();
            this.colEmployee = new DataGridViewTextBoxColumn();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.btnCheckAll = new Button();
            this.btnUncheckAll = new Button();
            this.lblTotal = new Label();
            this.panelLeft = new FlowLayoutPanel();
            this.panelRight = new FlowLayoutPanel();
            this.panelBottom = new Panel();

            ((System.ComponentModel.ISupportInitialize)this.gv).BeginInit();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();

            // gv
            this.gv.Dock = DockStyle.Fill;
            this.gv.AllowUserToAddRows = false;
            this.gv.AllowUserToDeleteRows = false;
            this.gv.AllowUserToResizeRows = false;
            this.gv.RowHeadersVisible = false;
            this.gv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.gv.EnableHeadersVisualStyles = false;
            this.gv.Columns.AddRange(new DataGridViewColumn[] {
                colCheck, colClient, colType, colDate, colEmployee
            });
            this.gv.CellValueChanged += new DataGridViewCellEventHandler(this.gv_CellValueChanged);
            this.gv.CurrentCellDirtyStateChanged += new EventHandler(this.gv_CurrentCellDirtyStateChanged);

            // colCheck
            colCheck.HeaderText = "";
            colCheck.Name = "colCheck";
            colCheck.Width = 30;
            colCheck.Resizable = DataGridViewTriState.False;

            // colClient
            colClient.HeaderText = "Client";
            colClient.Name = "colClient";
            colClient.ReadOnly = true;
            colClient.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colClient.FillWeight = 40;

            // colType
            colType.HeaderText = "Type";
            colType.Name = "colType";
            colType.ReadOnly = true;
            colType.Width = 80;

            // colDate
            colDate.HeaderText = "Date";
            colDate.Name = "colDate";
            colDate.ReadOnly = true;
            colDate.Width = 90;

            // colEmployee
            colEmployee.HeaderText = "Employee";
            colEmployee.Name = "colEmployee";
            colEmployee.ReadOnly = true;
            colEmployee.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colEmployee.FillWeight = 60;

            // panelBottom
            this.panelBottom.Dock = DockStyle.Bottom;
            this.panelBottom.Height = 40;
            this.panelBottom.Controls.Add(this.panelLeft);
            this.panelBottom.Controls.Add(this.panelRight);

            // panelLeft
            this.panelLeft.Dock = DockStyle.Left;
            this.panelLeft.AutoSize = true;
            this.panelLeft.FlowDirection = FlowDirection.LeftToRight;
            this.panelLeft.WrapContents = false;
            this.panelLeft.Padding = new Padding(4, 6, 0, 0);
            this.panelLeft.Controls.Add(this.lblTotal);
            this.panelLeft.Controls.Add(this.btnCheckAll);
            this.panelLeft.Controls.Add(this.btnUncheckAll);

            // panelRight
            this.panelRight.Dock = DockStyle.Right;
            this.panelRight.AutoSize = true;
            this.panelRight.FlowDirection = FlowDirection.LeftToRight;
            this.panelRight.WrapContents = false;
            this.panelRight.Padding = new Padding(0, 6, 4, 0);
            this.panelRight.Controls.Add(this.btnCancel);
            this.panelRight.Controls.Add(this.btnOK);

            // lblTotal
            this.lblTotal.AutoSize = true;
            this.lblTotal.Margin = new Padding(0, 4, 8, 0);

            // btnCheckAll
            this.btnCheckAll.Text = "Check All";
            this.btnCheckAll.Width = 80;
            this.btnCheckAll.Click += new EventHandler(this.btnCheckAll_Click);

            // btnUncheckAll
            this.btnUncheckAll.Text = "Uncheck All";
            this.btnUncheckAll.Width = 85;
            this.btnUncheckAll.Click += new EventHandler(this.btnUncheckAll_Click);

            // btnCancel
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Width = 75;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            // btnOK
            this.btnOK.Text = "Confirm";
            this.btnOK.Width = 80;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);

            // RNMissingVisitsForm
            this.ClientSize = new System.Drawing.Size(700, 450);
            this.Controls.Add(this.gv);
            this.Controls.Add(this.panelBottom);
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Missing RN Visits";

            ((System.ComponentModel.ISupportInitialize)this.gv).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
