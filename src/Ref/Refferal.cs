/*
 * Keeps the referral sources in a process-wide cache and provides a dialog that records, per SSN,
 * which source referred a person and on what date. Open builds the form, whose constructor fills
 * the combo from the cached Refs. It then preselects the saved source through GetRef and the saved
 * date from screenings. After OK it inserts or updates the single screenings row for that SSN.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Ref
{
    /// <summary>
    /// A source clients are referred by (table refferals).
    /// </summary>
    public class Refferal
    {
        /// <summary>
        /// Null until Refs is first read, and never reloaded after that, so sources added later in
        /// the process do not appear.
        /// </summary>
        private static Dictionary<uint, Refferal> refs_ = null;

        public uint Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The sources by id, in name order; read on first use.
        /// </summary>
        public static Dictionary<uint, Refferal> Refs
        {
            get
            {
                // Reads through DBUtils.OpenConnection, not the caller's connection; ToDictionary
                // throws if two rows share an id.
                if (refs_ == null)
                    refs_ = KDC.Persistence.Rows.Read(DBUtils.OpenConnection, "select id, name from refferals order by name",
                        r => new Refferal { Id = Convert.ToUInt32(r["id"]), Name = r["name"].ToString() }).ToDictionary(x => x.Id);
                return refs_;
            }
        }
    }

    /// <summary>
    /// The screening of a person to be a client (table screenings, one row an SSN): who referred
    /// them and when.
    /// </summary>
    public class ScreeningForm : Form
    {
        private ComboBox refs_ = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private DateTimePicker date_ = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "MM/dd/yyyy", Width = 110 };

        private ScreeningForm(string name)
        {
            Text = "Referral: " + name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The combo holds the cached Refferal objects and shows them through ToString, that
            // is, by Name; Open relies on this to select Refs[current] by reference.
            refs_.Items.AddRange(Refferal.Refs.Values.ToArray());
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { new Label { Text = "Referred by", AutoSize = true, Anchor = AnchorStyles.Left }, refs_, date_, ok, cancel });
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Asks who referred the person of that SSN and when, and saves it; true when saved.
        /// </summary>
        public static bool Open(IDbConnection conn, string firstName, string lastName, string ssn)
        {
            // The separator is trimmed from the title, so "Doe, " becomes "Doe" and ", Ann"
            // becomes "Ann".
            using (ScreeningForm form = new ScreeningForm((lastName + ", " + firstName).Trim(' ', ',')))
            {
                // GetRef gives 0 when the SSN has no row, which leaves the combo without a
                // selection unless some source has id 0.
                uint current = GetRef(ssn, conn);
                form.refs_.SelectedItem = Refferal.Refs.ContainsKey(current) ? Refferal.Refs[current] : null;
                // With a saved row the picker takes its date; with none it keeps the
                // DateTimePicker default of today.
                foreach (DateTime d in KDC.Persistence.Rows.Read(conn, "select date from screenings where ssn = @p0", r => Convert.ToDateTime(r["date"]), ssn))
                    form.date_.Value = d;
                // Cancel, or OK with no source chosen, writes nothing and returns false.
                if (form.ShowDialog() != DialogResult.OK || form.refs_.SelectedItem == null)
                    return false;
                uint id = ((Refferal)form.refs_.SelectedItem).Id;
                // Existence is checked by SSN; Convert.ToInt64 accepts whatever numeric type
                // count(*) returns, and the date is stored without time.
                if (Convert.ToInt64(KDC.Persistence.Rows.Exec(conn, "select count(*) from screenings where ssn = @p0", ssn)) == 0)
                    KDC.Persistence.Rows.Exec(conn, "insert into screenings (ssn, firstname, lastname, refferal, date) values (@p0, @p1, @p2, @p3, @p4)", ssn, firstName, lastName, id, form.date_.Value.Date);
                else
                    KDC.Persistence.Rows.Exec(conn, "update screenings set firstname = @p1, lastname = @p2, refferal = @p3, date = @p4 where ssn = @p0", ssn, firstName, lastName, id, form.date_.Value.Date);
                // True only after the insert or update has run.
                return true;
            }
        }

        /// <summary>
        /// The id of the source that referred the person of that SSN; 0 for none.
        /// </summary>
        public static uint GetRef(string ssn, IDbConnection conn)
        {
            // FirstOrDefault on the list of ids gives 0 when no row matches.
            return KDC.Persistence.Rows.Read(conn, "select refferal from screenings where ssn = @p0", r => Convert.ToUInt32(r["refferal"]), ssn).FirstOrDefault();
        }
    }
}
