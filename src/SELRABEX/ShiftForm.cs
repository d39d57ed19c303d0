/*
 * A dialog that copies a Shift's step, start time and length into three controls and, when Shift
 * is read, builds a new Shift from them. The caller reads Shift after the dialog returns OK, and
 * the Shift passed in is never changed.
 */
using System;
using System.Windows.Forms;
using Common;

namespace SELRABEX
{
    /// <summary>
    /// Edits a shift: its step, start time and length in steps. OK gives it in Shift.
    /// </summary>
    public class ShiftForm : Form
    {
        private ComboBox step_ = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private DateTimePicker start_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "hh:mm tt", ShowUpDown = true, Width = 90 };
        /// <summary>
        /// The shift's Length must lie within 1 to 1440, since the constructor assigns it to Value,
        /// which throws outside these bounds.
        /// </summary>
        private NumericUpDown units_ = new NumericUpDown { Minimum = 1, Maximum = 1440, Width = 60 };

        public ShiftForm(Shift shift)
        {
            Text = "Time";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            foreach (StepType.Type t in Enum.GetValues(typeof(StepType.Type)))
                step_.Items.Add(t);
            step_.SelectedItem = shift.Step;
            // Today's date only carries the time for the picker, which shows 12-hour time, so a
            // start of 13:30 shows as 01:30 PM.
            start_.Value = DateTime.Today + shift.StartTime;
            units_.Value = shift.Length;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { new Label { Text = "Step:", AutoSize = true }, step_, new Label { Text = "Start:", AutoSize = true }, start_,
                new Label { Text = "Units:", AutoSize = true }, units_, ok, cancel });
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public Shift Shift
        {
            // Only hour and minute are read back, so a start of 08:15:40 comes back as 08:15.
            get { return new Shift((StepType.Type)step_.SelectedItem, new TimeSpan(start_.Value.Hour, start_.Value.Minute, 0), (uint)units_.Value); }
        }
    }
}
