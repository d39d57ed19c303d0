/*
 * Shows a client's diagnosis sets in a read-only grid and lets the user add or delete one through
 * the cloud facade. Each change goes to the facade first. Only when that call returns without
 * throwing is the client's in-memory Diagnosis list changed and the grid rebuilt from it by Fill.
 * Add re-sorts the list after appending, so it stays in start-date order.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using KDC.DomainModel;
using KDC.Persistence.Facade.Cloud.Common;

namespace SELRABEX.UI
{
    /// <summary>
    /// The client's diagnosis sets by start day, each a list of ICD-10 codes; a set is added from
    /// a day and its codes, or the chosen one deleted. Diagnoses are kept by the client's remote
    /// id, so a client not linked to the cloud has none to edit.
    /// </summary>
    public class DiagnosisItemForm : Form
    {
        private Client client_;
        private DataGridView grid_ = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        private DateTimePicker date_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };
        private TextBox codes_ = new TextBox { Width = 260 };

        public DiagnosisItemForm(Client client)
        {
            client_ = client;
            Text = "Diagnoses: " + client.FullName;
            Width = 640;
            Height = 340;
            StartPosition = FormStartPosition.CenterParent;
            grid_.Columns.Add("date", "From");
            grid_.Columns.Add("codes", "ICD-10 codes");
            grid_.Columns["codes"].FillWeight = 300;
            Button add = new Button { Text = "Add", AutoSize = true };
            Button delete = new Button { Text = "Delete", AutoSize = true };
            Button close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
            add.Click += (s, e) => Add();
            delete.Click += (s, e) => Delete();
            CancelButton = close;
            // Add reads RemoteId.Value, so both buttons stay off for a client without a remote id;
            // the grid still shows that client's diagnoses.
            add.Enabled = delete.Enabled = client.RemoteId.HasValue;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { date_, new Label { Text = "Codes", AutoSize = true, Anchor = AnchorStyles.Left }, codes_, add, delete, close });
            Controls.Add(grid_);
            Controls.Add(buttons);
            Fill();
        }

        private void Fill()
        {
            grid_.Rows.Clear();
            foreach (ClientICD icd in client_.Diagnosis)
            {
                int row = grid_.Rows.Add(DTime.ToMMddyyyy(icd.StartDate, "/"), icd.ICD);
                // The row's Tag holds the list's own item, which Delete reads back to know what to
                // send and what to remove.
                grid_.Rows[row].Tag = icd;
            }
        }

        private void Add()
        {
            // The codes are stored as typed, only trimmed, and an empty text is passed on as it
            // is.
            ClientICD icd = new ClientICD { ClientId = client_.RemoteId.Value, StartDate = date_.Value.Date, ICD = codes_.Text.Trim() };
            try
            {
                ClientICDFacade.Save(CMN.Adapt.Open, icd);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }
            // The new set is appended and the list re-sorted by StartDate; OrderBy is stable, so a
            // set on the same day as an existing one lands after it.
            client_.Diagnosis = client_.Diagnosis.Concat(new[] { icd }).OrderBy(x => x.StartDate).ToList();
            codes_.Text = "";
            Fill();
        }

        private void Delete()
        {
            if (grid_.SelectedRows.Count == 0) return;
            ClientICD icd = (ClientICD)grid_.SelectedRows[0].Tag;
            try
            {
                ClientICDFacade.Delete(CMN.Adapt.Open, icd);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }
            // The Tag is the same object the list holds. It is removed only after the facade call
            // succeeded, so a failed delete leaves the list and grid as they were.
            client_.Diagnosis.Remove(icd);
            Fill();
        }
    }
}
