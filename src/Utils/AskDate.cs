/*
 * A fixed-size modal dialog with a date picker. Enter and Escape act as OK and Cancel, and Date
 * reads or sets the picker.
 */
using System;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// Asks for a date: OK gives it in Date.
    /// </summary>
    public class AskDate : Form
    {
        private DateTimePicker picker_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 120 };

        public AskDate()
        {
            Text = "Date";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { picker_, ok, cancel });
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public DTime Date
        {
            // The time of day is dropped, so the caller always gets midnight of the picked day.
            get { return new DTime(picker_.Value.Date); }
            // A null value shows today's date.
            set { picker_.Value = value == null ? DateTime.Today : value.Date; }
        }
    }
}
