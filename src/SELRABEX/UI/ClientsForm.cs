/*
 * Lists every client by name and, in SelectMode, lets the user pick one. OK is enabled only while
 * a client is selected, a double-click closes with OK only in SelectMode, and ClientId then gives
 * the chosen client's Id. SelectMode must be set before the form loads, since OK's visibility is
 * taken from it then.
 */
using System;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    /// <summary>
    /// The clients in name order. In SelectMode OK, or a double-click, picks one: its id is then
    /// in ClientId.
    /// </summary>
    public class ClientsForm : Form
    {
        private ListBox list_ = new ListBox { Dock = DockStyle.Fill, DisplayMember = "FullName", IntegralHeight = false };
        private Button ok_ = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };

        public bool SelectMode { get; set; }

        public uint ClientId
        {
            // Gives 0 when nothing is selected.
            get { return list_.SelectedItem == null ? 0 : (list_.SelectedItem as Client).Id; }
        }

        public ClientsForm()
        {
            Text = "Clients";
            Width = 360;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;
            foreach (Client c in Client.NameOrdered(Client.AllClients().ToArray()))
                list_.Items.Add(c);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok_ });
            list_.SelectedIndexChanged += (s, e) => ok_.Enabled = list_.SelectedItem != null;
            ok_.Enabled = false;
            list_.DoubleClick += (s, e) => { if (SelectMode && list_.SelectedItem != null) DialogResult = DialogResult.OK; };
            Controls.Add(list_);
            Controls.Add(buttons);
            AcceptButton = ok_;
            CancelButton = cancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Read once at load, so changing SelectMode later leaves OK as it is, though the
            // double-click handler reads it each time.
            ok_.Visible = SelectMode;
            base.OnLoad(e);
        }
    }
}
