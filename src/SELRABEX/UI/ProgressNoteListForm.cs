/*
 * Lists a client's progress notes from the database in a read-only grid and adds new ones. Fill
 * reloads every note for the client id on each call. Add builds a note from the picked day, the
 * trimmed text and the current user's name, then creates it. On success Add clears the text box
 * and calls Fill again; on failure it shows the error text.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    /// <summary>
    /// The client's progress notes, newest first; a note is added on a date.
    /// </summary>
    public class ProgressNoteListForm : Form
    {
        private Client client_;
        private DataGridView grid_ = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        private DateTimePicker date_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };
        private TextBox text_ = new TextBox { Width = 300 };

        public ProgressNoteListForm(Client client)
        {
            client_ = client;
            Text = "Progress notes: " + client.FullName;
            Width = 640;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            grid_.Columns.Add("date", "Date");
            grid_.Columns.Add("text", "Note");
            grid_.Columns.Add("user", "User");
            grid_.Columns["text"].FillWeight = 300;
            Button add = new Button { Text = "Add", AutoSize = true };
            Button close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
            add.Click += (s, e) => Add();
            CancelButton = close;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { date_, text_, add, close });
            Controls.Add(grid_);
            Controls.Add(buttons);
            Fill();
        }

        private void Fill()
        {
            grid_.Rows.Clear();
            // Rows appear in the order Load returns them, and the form sorts nothing itself.
            foreach (ProgressNote note in ProgressNote.Load(DBUtils.OpenConnection, client_.Id))
                grid_.Rows.Add(DTime.ToMMddyyyy(note.getDate("date"), "/"), note.getString("text"), note.getString("user"));
        }

        private void Add()
        {
            // A blank or all-space note is ignored without a message.
            if (text_.Text.Trim() == "") return;
            ProgressNote note = new ProgressNote();
            note.set("client", client_.Id);
            // Only the date part of the picker is stored, so any time of day it carries is
            // dropped.
            note.set("date", date_.Value.Date);
            note.set("text", text_.Text.Trim());
            note.set("user", KDC.Persistence.Facade.Common.CommonUserService.Current.Name);
            string err = "";
            // On failure the typed text is kept so the user can try again, and err holds the
            // reason shown.
            if (note.DBCreate(DBUtils.OpenConnection, null, ref err))
            {
                text_.Text = "";
                Fill();
            }
            else
                MessageBox.Show(err);
        }
    }
}
