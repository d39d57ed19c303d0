/*
 * Edits the schedules held in the client's Profile. The list on the left shows them by start day,
 * and the grid shows the lines of the selected schedule. New schedules are added to the profile in
 * memory with Id 0. They reach the database only when Save writes the selected schedule and
 * replaces its lines in one transaction. After each change FillSchedules rebuilds the list,
 * reselects and redraws the grid, so grid edits are read back only by Save and are lost on
 * switching schedules. Closing the form strips unsaved schedules from the profile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    /// <summary>
    /// The client's schedules by start day and the lines of the chosen one: a code, the days of
    /// the week, the start, the units and the month limit. Save writes the chosen schedule with
    /// its lines; a new schedule starts on the day picked.
    /// </summary>
    public class ScheduleItemForm : Form
    {
        private Client client_;
        private ListBox schedules_ = new ListBox { Dock = DockStyle.Left, Width = 200 };
        private DataGridView lines_ = new DataGridView { Dock = DockStyle.Fill, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private DateTimePicker date_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };

        public ScheduleItemForm(Client client)
        {
            client_ = client;
            Text = "Schedules: " + client.FullName;
            Width = 860;
            Height = 380;
            StartPosition = FormStartPosition.CenterParent;
            lines_.Columns.Add("code", "Code");
            // The seven checkbox columns are named day0 to day6 and share their index with
            // WeekDayNames3, WeekPlan and the plan string ReadLines builds.
            for (int d = 0; d < 7; d++)
                lines_.Columns.Add(new DataGridViewCheckBoxColumn { Name = "day" + d, HeaderText = DTime.WeekDayNames3[d], FillWeight = 40 });
            lines_.Columns.Add("start", "Start");
            lines_.Columns.Add("units", "Units");
            DataGridViewComboBoxColumn month = new DataGridViewComboBoxColumn { Name = "month", HeaderText = "Month limit" };
            // The combo items are MonthName's texts; ReadLines maps the chosen text back to the
            // enum by the same names.
            month.Items.AddRange(Enum.GetValues(typeof(Client.Schedule.Line.MonthLimitType)).Cast<Client.Schedule.Line.MonthLimitType>().Select(MonthName).ToArray());
            lines_.Columns.Add(month);
            schedules_.SelectedIndexChanged += (s, e) => ShowLines();

            Button add = new Button { Text = "New schedule", AutoSize = true };
            Button save = new Button { Text = "Save", AutoSize = true };
            Button close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
            add.Click += (s, e) => AddSchedule();
            save.Click += (s, e) => Save();
            CancelButton = close;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { date_, add, save, close });
            Controls.Add(lines_);
            Controls.Add(schedules_);
            Controls.Add(buttons);
            FillSchedules(null);
        }

        private static string MonthName(Client.Schedule.Line.MonthLimitType t)
        {
            string name = Client.Schedule.Line.MonthLimit(t).Name;
            // An empty limit name shows as "All", so every enum value has a visible item.
            return name == "" ? "All" : name;
        }

        private List<Client.Schedule> Schedules
        {
            // Read fresh from the profile on each use and sorted by start day; list indices follow
            // this order.
            get { return client_.Profile.GetItems(typeof(Client.Schedule)).Cast<Client.Schedule>().OrderBy(x => x.Date.Date).ToList(); }
        }

        private void FillSchedules(Client.Schedule select)
        {
            schedules_.Items.Clear();
            foreach (Client.Schedule s in Schedules)
                schedules_.Items.Add(new ScheduleItem(s));
            // IndexOf looks select up among the same schedule objects. A null or missing select
            // picks the last, latest-starting schedule, and an empty list gets -1, no selection.
            int i = Schedules.IndexOf(select);
            schedules_.SelectedIndex = i >= 0 ? i : schedules_.Items.Count - 1;
            // Called directly so the grid is redrawn even when the selection event does not fire.
            ShowLines();
        }

        private Client.Schedule Current
        {
            get { return schedules_.SelectedItem == null ? null : ((ScheduleItem)schedules_.SelectedItem).Schedule; }
        }

        private void ShowLines()
        {
            lines_.Rows.Clear();
            if (Current == null) return;
            foreach (Client.Schedule.Line line in Current.Lines)
            {
                List<object> cells = new List<object> { line.Code };
                // A day is checked when its WeekPlan character is 'H'; ReadLines writes 'H' or a
                // space back.
                for (int d = 0; d < 7; d++) cells.Add(line.WeekPlan(d) == 'H');
                cells.Add(DTime.ToPM_AM_Time(line.Start));
                cells.Add(line.TotalLength.ToString());
                cells.Add(MonthName(line.MLT));
                lines_.Rows.Add(cells.ToArray());
            }
        }

        private void AddSchedule()
        {
            // Only one schedule may start on a given day, and only the date parts are compared.
            if (Schedules.Any(x => x.Date.Date == date_.Value.Date))
            {
                MessageBox.Show("A schedule starts on that day already.");
                return;
            }
            Client.Schedule s = (Client.Schedule)new Client.Schedule.Factory().Create();
            s.Owner = client_.Id;
            s.Date = new DTime(date_.Value.Date);
            client_.Profile.AddItem(s);
            // AdjustSchedule follows every change to the profile's schedules, here and on close.
            client_.AdjustSchedule();
            FillSchedules(s);
        }

        /// <summary>
        /// The grid's lines for the schedule; null, with the reason shown, when a start or a
        /// number of units can't be read.
        /// </summary>
        private List<Client.Schedule.Line> ReadLines(Client.Schedule s)
        {
            List<Client.Schedule.Line> res = new List<Client.Schedule.Line>();
            foreach (DataGridViewRow row in lines_.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow))
            {
                // With day1 and day3 checked the plan is " H H   ", seven characters. An unset
                // cell counts as unchecked.
                string plan = new string(Enumerable.Range(0, 7).Select(d => Convert.ToBoolean(row.Cells["day" + d].Value ?? false) ? 'H' : ' ').ToArray());
                DateTime start;
                uint units;
                // The start is parsed with the invariant culture, like "9:00 AM", and only its
                // time of day is used. Units must be a whole number of zero or more, so "1.5" or
                // "-2" fails.
                if (!DateTime.TryParse(Convert.ToString(row.Cells["start"].Value), CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out start)
                    || !uint.TryParse(Convert.ToString(row.Cells["units"].Value), out units))
                {
                    MessageBox.Show("Line " + (row.Index + 1) + ": the start (like 9:00 AM) or the units are not right.");
                    return null;
                }
                // A month text that matches no name falls back to the enum's default value.
                Client.Schedule.Line.MonthLimitType mlt = Enum.GetValues(typeof(Client.Schedule.Line.MonthLimitType)).Cast<Client.Schedule.Line.MonthLimitType>()
                    .FirstOrDefault(t => MonthName(t) == Convert.ToString(row.Cells["month"].Value));
                // The line starts on the schedule's start day at the typed time, e.g. that day at
                // 9:00 for "9:00 AM". The code is trimmed, and an empty cell gives "".
                res.Add(new Client.Schedule.Line(plan, units, Convert.ToString(row.Cells["code"].Value ?? "").Trim(), s.Date.Date + start.TimeOfDay, s, mlt));
            }
            return res;
        }

        /// <summary>
        /// Writes the chosen schedule and, in place of its old lines, the grid's, all or none.
        /// </summary>
        private void Save()
        {
            Client.Schedule s = Current;
            // With no schedule chosen, or a line that can't be read, nothing is written.
            List<Client.Schedule.Line> lines = s == null ? null : ReadLines(s);
            if (lines == null) return;
            // isNew is kept because the save gives a new schedule its id. On rollback the id goes
            // back to 0, so the schedule still counts as new and unsaved.
            bool isNew = s.Id == 0;
            IDbConnection conn = DBUtils.OpenConnection;
            IDbTransaction tran = DBUtils.BeginTransaction(conn);
            string err = "";
            // The old lines are deleted by the schedule's id after the schedule is saved, so a new
            // schedule already has its id. Any failure skips every later step.
            bool ok = s.DBSave(conn, tran, ref err) && Client.Schedule.Line.DeleteLines(s.Id, conn, tran, ref err);
            for (int i = 0; ok && i < lines.Count; i++)
            {
                lines[i].set("owner", s.Id);
                // The sort value keeps the grid's order of lines.
                lines[i].set("sort", i);
                ok = lines[i].DBCreate(conn, tran, ref err);
            }
            if (ok)
            {
                tran.Commit();
                // In-memory lines are replaced only after the commit. On failure Lines stays as
                // before, and FillSchedules then redraws the grid from it, dropping the typed
                // edits.
                s.Lines.Clear();
                s.Lines.AddRange(lines);
            }
            else
            {
                tran.Rollback();
                if (isNew) s.Id = 0;
                MessageBox.Show(err);
            }
            FillSchedules(s);
        }

        /// <summary>
        /// A new schedule left unsaved is dropped.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Schedules with Id 0 were never saved; the profile's schedules are rebuilt from the
            // rest.
            List<Common.DataItem> saved = client_.Profile.GetItems(typeof(Client.Schedule)).Where(x => x.Id != 0).ToList();
            client_.Profile.ClearItems(typeof(Client.Schedule));
            client_.Profile.AddItems(saved);
            client_.AdjustSchedule();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// A schedule as the list shows it: its days in force.
        /// </summary>
        private class ScheduleItem
        {
            public Client.Schedule Schedule;

            public ScheduleItem(Client.Schedule s)
            {
                Schedule = s;
            }

            public override string ToString()
            {
                // An unsaved schedule shows "(new)" after its interval.
                return Schedule.Interval + (Schedule.Id == 0 ? " (new)" : "");
            }
        }
    }
}
