/*
 * Shows one cloud client's program assignments sorted by date and, unless readOnly, adds or
 * deletes them through ClientLockInProviderFacade. The connection factory is called anew for each
 * load and each change. Add and Delete each go through Run, which shows any exception's message
 * and then reloads the grid, so the grid shows what the store holds after success or failure
 * alike. Program names come from the list of all programs read once when the form is made.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using KDC.DomainModel;
using KDC.DomainModel.Billing;
using KDC.Persistence.Billing;
using KDC.Persistence.Facade.Cloud.Common;

namespace SELRABEX.UI
{
    /// <summary>
    /// The programs (cloud lock-in providers) a cloud client is assigned to, by date, kept through
    /// the connection given; unless readOnly, an assignment is added on a date or the chosen one
    /// deleted.
    /// </summary>
    public class ClientLockInProviderListForm : Form
    {
        private int clientId_;
        private Func<IDbConnection> connection_;
        private List<LockInProvider> programs_ = LockInProviderFacade.All;
        private DataGridView grid_ = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        private DateTimePicker date_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };
        private ComboBox program_ = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160, DisplayMember = "ShortName" };

        /// <summary>
        /// module: the program asking (1 this one); every cloud program can be chosen.
        /// </summary>
        public ClientLockInProviderListForm(int remoteClientId, Func<IDbConnection> connection, bool readOnly, int module)
        {
            clientId_ = remoteClientId;
            connection_ = connection;
            Text = "Programs";
            Width = 480;
            Height = 320;
            StartPosition = FormStartPosition.CenterParent;
            grid_.Columns.Add("date", "From");
            grid_.Columns.Add("program", "Program");
            program_.Items.AddRange(programs_.ToArray());
            Button add = new Button { Text = "Add", AutoSize = true };
            Button delete = new Button { Text = "Delete", AutoSize = true };
            Button close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
            add.Click += (s, e) => Add();
            delete.Click += (s, e) => Delete();
            CancelButton = close;
            // readOnly hides the date, the program and both edit buttons; Close stays.
            date_.Visible = program_.Visible = add.Visible = delete.Visible = !readOnly;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { date_, program_, add, delete, close });
            Controls.Add(grid_);
            Controls.Add(buttons);
            Fill();
        }

        private void Fill()
        {
            grid_.Rows.Clear();
            foreach (ClientLockInProvider p in ClientLockInProviderFacade.Load(connection_(), new List<int> { clientId_ }).OrderBy(x => x.Date))
            {
                // The program's name is looked up by id in programs_, and an id not there shows an
                // empty name. The row's Tag keeps the assignment so Delete can hand it back.
                int row = grid_.Rows.Add(DTime.ToMMddyyyy(p.Date, "/"), programs_.FirstOrDefault(x => x.LockInProviderId == p.LockInProviderId)?.ShortName ?? "");
                grid_.Rows[row].Tag = p;
            }
        }

        private void Add()
        {
            LockInProvider program = program_.SelectedItem as LockInProvider;
            // With no program chosen, nothing is saved and the grid is not reloaded.
            if (program == null) return;
            // Only the picker's day is stored; its time is dropped.
            Run(() => ClientLockInProviderFacade.Save(connection_(), new ClientLockInProvider { ClientId = clientId_, Date = date_.Value.Date, LockInProviderId = program.LockInProviderId }));
        }

        private void Delete()
        {
            // MultiSelect is off, so at most one row is selected; with none selected nothing
            // happens.
            if (grid_.SelectedRows.Count > 0)
                Run(() => ClientLockInProviderFacade.Delete(connection_(), (ClientLockInProvider)grid_.SelectedRows[0].Tag));
        }

        private void Run(Action change)
        {
            try
            {
                change();
            }
            catch (Exception e)
            {
                // A failed change is reported only by its message, and the exception goes no
                // further.
                MessageBox.Show(e.Message);
            }
            Fill();
        }
    }
}
