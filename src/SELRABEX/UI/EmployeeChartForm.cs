/*
 * Builds a read-only three-column grid from an Employee once, in the constructor. It holds an
 * application row when there is an application date, one row per enrollment item in date order,
 * then one row per known expiring-document kind. Nothing is reloaded or saved, and Close only
 * dismisses the form.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    /// <summary>
    /// The employee's chart: the application, the enrollments and discharges, and each kind of
    /// expiring document with its date, whether it has expired and whether a copy is on file.
    /// </summary>
    public class EmployeeChartForm : Form
    {
        private DataGridView grid_ = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };

        public EmployeeChartForm(Employee employee)
        {
            Text = "Chart: " + employee.FullName;
            Width = 560;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            grid_.Columns.Add("item", "Item");
            grid_.Columns.Add("date", "Date");
            grid_.Columns.Add("note", "Note");
            Button close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            CancelButton = close;
            Controls.Add(grid_);
            Controls.Add(close);

            if (employee.ApplicationDate != null)
                grid_.Rows.Add("Application", DTime.ToMMddyyyy(employee.ApplicationDate, "/"), "Applicant");
            // An item's State is looked up in Titles, and a state with no title shows an empty
            // item cell; the note column holds UserUpdate.
            foreach (Common.StateDataItem item in employee.Profile.GetItems(typeof(Employee.EnrollItem)).Cast<Common.StateDataItem>().OrderBy(x => x.Date.Date))
                grid_.Rows.Add(Employee.EnrollItem.Titles.ContainsKey(item.State) ? Employee.EnrollItem.Titles[item.State] : "", DTime.ToMMddyyyy(item.Date, "/"), item.UserUpdate);
            foreach (Employee.ExpiredInfo info in Employee.ExpiredInfo.Info.Values)
            {
                Employee.ExpiredValue value = employee.ExpiredValues.getItem(info.Id) as Employee.ExpiredValue;
                DTime date = value == null ? null : value.getDate("date");
                // Only a date strictly before today counts as expired, so a date of yesterday
                // gives "Expired" and today gives "Valid". A kind with no stored value or no date
                // gives "Missing".
                string note = date == null ? "Missing" : (date.Date < DateTime.Today ? "Expired" : "Valid");
                // The on-file flag is appended to any of the three notes, e.g. "Missing, copy on
                // file".
                if (value != null && value.getBool("onfile")) note += ", copy on file";
                grid_.Rows.Add(info.Name, DTime.ToMMddyyyy(date, "/"), note);
            }
        }
    }
}
