using System;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    /// <summary>
    /// The one history window: the rows of the decoder chosen above the list, newest first.
    /// </summary>
    public class HistoryForm : Form
    {
        private static HistoryForm current_ = null;

        private ComboBox decoders_ = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private DataGridView grid_ = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };

        private HistoryForm(Common.HistoryRecord.Decoder[] decoders)
        {
            Text = "History";
            Width = 760;
            Height = 420;
            grid_.Columns.Add("date", "Date");
            grid_.Columns.Add("type", "Type");
            grid_.Columns.Add("user", "User");
            grid_.Columns.Add("text", "Changes");
            grid_.Columns["text"].FillWeight = 300;
            decoders_.Items.AddRange(decoders);
            decoders_.SelectedIndexChanged += (s, e) => Fill();
            Controls.Add(grid_);
            Controls.Add(decoders_);
            if (decoders.Length > 0) decoders_.SelectedIndex = 0;
        }

        private void Fill()
        {
            grid_.Rows.Clear();
            Common.HistoryRecord.Decoder d = decoders_.SelectedItem as Common.HistoryRecord.Decoder;
            if (d == null) return;
            foreach (Common.HistoryRecord rec in d.Load(DBUtils.OpenConnection))
                grid_.Rows.Add(rec.Date.ToString("MM/dd/yyyy HH:mm"), Enum.GetName(typeof(Common.HistoryRecord.HistoryType), (int)rec.Type) ?? rec.Type.ToString(),
                    rec.User, d.Describe(rec));
        }

        /// <summary>
        /// Closes the history window when one is open.
        /// </summary>
        public static void CloseHistory()
        {
            if (current_ != null && !current_.IsDisposed) current_.Close();
            current_ = null;
        }

        /// <summary>
        /// Shows a history window with these decoders to choose from, the first chosen.
        /// </summary>
        public static void Open(Common.HistoryRecord.Decoder[] decoders)
        {
            current_ = new HistoryForm(decoders);
            current_.Show();
        }

        /// <summary>
        /// Chooses the decoder in the open window; null leaves the choice as it is.
        /// </summary>
        public static void SetDecoder(Common.HistoryRecord.Decoder decoder)
        {
            if (current_ != null && decoder != null && current_.decoders_.Items.Contains(decoder))
                current_.decoders_.SelectedItem = decoder;
        }
    }
}
