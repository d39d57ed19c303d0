/*
 * Lists a client's care plans sorted by start day and edits one at a time. list_ holds one label
 * per entry of plans_ in the same order, so the list's selected index picks the plan. Selecting a
 * plan shows its fields and records, and New plan appends an unsaved plan. Save copies the
 * controls into the plan, writes it and its records in one transaction, then rebuilds the list.
 * Nothing reaches the database until Save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    /// <summary>
    /// The client's care plans: the chosen plan's days in force, its PCP, SMI and symptoms, and
    /// its records (code and value). Save writes the plan with its records, all or none; a new
    /// plan starts empty.
    /// </summary>
    public class CCPItemForm : Form
    {
        private Client client_;
        private List<Client.CCP> plans_;
        private ListBox list_ = new ListBox { Dock = DockStyle.Left, Width = 190 };
        private DateTimePicker from_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };
        private DateTimePicker to_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110, ShowCheckBox = true };
        private TextBox pcp_ = new TextBox { Width = 200 };
        private TextBox smi_ = new TextBox { Width = 200 };
        private TextBox symp_ = new TextBox { Width = 420, Multiline = true, Height = 40 };
        private DataGridView records_ = new DataGridView { Dock = DockStyle.Fill, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public CCPItemForm(Client client)
        {
            client_ = client;
            // Sorted by start day only, oldest first, so the constructor's final FillList selects
            // the plan that starts last.
            plans_ = client.Profile.GetItems(typeof(Client.CCP)).Cast<Client.CCP>().OrderBy(x => x.Date.Date).ToList();
            Text = "Care plans: " + client.FullName;
            Width = 760;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            records_.Columns.Add("code", "Record");
            records_.Columns.Add("value", "Value");
            records_.Columns["value"].FillWeight = 300;

            FlowLayoutPanel fields = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            fields.Controls.AddRange(new Control[] { Label("From"), from_, Label("To"), to_, Label("PCP"), pcp_, Label("SMI"), smi_, Label("Symptoms"), symp_ });
            Button add = new Button { Text = "New plan", AutoSize = true };
            Button save = new Button { Text = "Save", AutoSize = true };
            Button close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
            // A new plan goes at the end, unsorted, and is selected; its null Date labels it
            // "(new)" and puts today in the From picker.
            add.Click += (s, e) => { plans_.Add(new Client.CCP(client_)); FillList(plans_.Count - 1); };
            save.Click += (s, e) => Save();
            CancelButton = close;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { add, save, close });
            Panel right = new Panel { Dock = DockStyle.Fill };
            right.Controls.Add(records_);
            right.Controls.Add(fields);
            Controls.Add(right);
            Controls.Add(list_);
            Controls.Add(buttons);
            list_.SelectedIndexChanged += (s, e) => ShowPlan();
            // With no plans this selects -1, so Current is null and the record grid stays empty.
            FillList(plans_.Count - 1);
        }

        private static Label Label(string text)
        {
            return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
        }

        private Client.CCP Current
        {
            get { return list_.SelectedIndex < 0 ? null : plans_[list_.SelectedIndex]; }
        }

        private void FillList(int select)
        {
            list_.Items.Clear();
            foreach (Client.CCP p in plans_)
                list_.Items.Add(p.Date == null ? "(new)" : p.Interval);
            list_.SelectedIndex = select;
            // Called directly because with an empty list the index stays -1 and
            // SelectedIndexChanged does not fire.
            ShowPlan();
        }

        private void ShowPlan()
        {
            Client.CCP p = Current;
            records_.Rows.Clear();
            // With no plan only the grid is cleared; the text fields keep what they showed before.
            if (p == null) return;
            from_.Value = p.Date == null ? DateTime.Today : p.Date.Date;
            // An unticked To box means no end date, and its date is then left as it was.
            to_.Checked = p.DateTo != null;
            if (p.DateTo != null) to_.Value = p.DateTo.Date;
            pcp_.Text = p.getString("pcp");
            smi_.Text = p.getString("smi");
            symp_.Text = p.getString("symp");
            foreach (DataRecord rec in p.Records.Values)
                records_.Rows.Add(rec.Code, rec.Value);
        }

        private void Save()
        {
            Client.CCP p = Current;
            if (p == null) return;
            // Keeps rows whose code is not blank after trimming; the code is trimmed, the value is
            // not. A row " A1 " / "x" becomes code A1 with value x, and a row whose code is only
            // spaces is dropped.
            List<DataRecord> records = records_.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && Convert.ToString(r.Cells["code"].Value).Trim() != "")
                .Select(r => new DataRecord("", Convert.ToString(r.Cells["code"].Value).Trim()) { Value = Convert.ToString(r.Cells["value"].Value) }).ToList();
            // Snapshot taken before the set calls below, so a failed save can put the plan's
            // DbValues back.
            Dictionary<string, object> before = new Dictionary<string, object>(p.DbValues);
            bool isNew = p.Id == 0;
            p.Date = new DTime(from_.Value.Date);
            p.DateTo = to_.Checked ? new DTime(to_.Value.Date) : null;
            p.set("pcp", pcp_.Text);
            p.set("smi", smi_.Text);
            p.set("symp", symp_.Text);

            IDbConnection conn = DBUtils.OpenConnection;
            IDbTransaction tran = DBUtils.BeginTransaction(conn);
            string err = "";
            // The && stops after a failed plan save, so records are written only once the plan is,
            // under its Id, and both go through the same transaction.
            if (p.DBSave(conn, tran, ref err) && CCPRecordManager.Manager.Save(p.Id, conn, tran, records, ref err))
            {
                tran.Commit();
                // The plan's in-memory records are replaced only after the commit, and a new plan
                // joins the client's profile only then.
                p.Records.Clear();
                foreach (DataRecord rec in records)
                    p.AddRecord(rec);
                if (isNew) client_.Profile.AddItem(p);
            }
            else
            {
                tran.Rollback();
                p.DbValues.Clear();
                Sql.copy(before, p.DbValues);
                // A new plan is marked unsaved again, so the next Save treats it as new.
                if (isNew) p.Id = 0;
                MessageBox.Show(err);
            }
            // The plan keeps its place in the list, which is not re-sorted by the new start day.
            FillList(plans_.IndexOf(p));
        }
    }
}
