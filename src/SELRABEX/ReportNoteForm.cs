/*
 * A modal dialog for one report note. The caller sets Text, From, To and Intervals, shows the
 * dialog, and reads the values back according to the result: OK, Abort for Delete, or Cancel. The
 * other notes' intervals are listed for reference only and are not compared with From and To.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SELRABEX
{
    /// <summary>
    /// Edits a report note: Text (the note's text, not the caption), From and To, beside the
    /// client's other notes' intervals. OK is the save, Delete closes with Abort.
    /// </summary>
    public class ReportNoteForm : Form
    {
        private TextBox text_ = new TextBox { Multiline = true, Width = 360, Height = 100, ScrollBars = ScrollBars.Vertical };
        private DateTimePicker from_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };
        private DateTimePicker to_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };
        private ListBox intervals_ = new ListBox { Width = 360, Height = 80 };

        /// <summary>
        /// The client's other notes, each {from, to}.
        /// </summary>
        public List<DateTime[]> Intervals = new List<DateTime[]>();

        public ReportNoteForm()
        {
            // base.Text sets the caption, because Text below is overridden to mean the note's
            // text.
            base.Text = "Report note";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            // The form grows and shrinks to fit the panel, so no size is set.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Each button closes the dialog with its DialogResult; CancelButton makes Escape act
            // as Cancel.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button delete = new Button { Text = "Delete", DialogResult = DialogResult.Abort };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8), FlowDirection = FlowDirection.TopDown };
            FlowLayoutPanel dates = new FlowLayoutPanel { AutoSize = true };
            dates.Controls.AddRange(new Control[] { new Label { Text = "From:", AutoSize = true }, from_, new Label { Text = "To:", AutoSize = true }, to_ });
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { ok, delete, cancel });
            panel.Controls.AddRange(new Control[] { text_, dates, new Label { Text = "The client's other notes:", AutoSize = true }, intervals_, buttons });
            Controls.Add(panel);
            CancelButton = cancel;
        }

        public override string Text
        {
            get { return text_.Text; }
            set { text_.Text = value; }
        }

        public DateTime From
        {
            // The time of day is dropped on reading, so the caller always gets whole days.
            get { return from_.Value.Date; }
            set { from_.Value = value; }
        }

        public DateTime To
        {
            get { return to_.Value.Date; }
            set { to_.Value = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The list is filled only when the form loads, so Intervals must be set before the
            // form is shown; each array is read as [0] from and [1] to.
            foreach (DateTime[] i in Intervals)
                intervals_.Items.Add(DTime.IntervalTextEx(i[0], i[1]));
            base.OnLoad(e);
        }
    }
}
