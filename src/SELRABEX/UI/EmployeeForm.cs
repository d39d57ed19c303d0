/*
 * Shows one employee's record in a layout read from an XML file and built by a DateFieldTable,
 * which pulls and pushes each field through the getter and setter events wired here. Load parses
 * the layout, registers lookup lists, builds the controls and sets the ok flag; only then does
 * LoadEmployee fill the fields. Each field edit is written straight to the database, either
 * through the employee's UpdateMember inside a transaction or, for members named
 * 'exval_<id>_<field>', through an expired-value record saved on its own. The blockSignals flag
 * suppresses these writes while the form fills its own controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Utils;
using CMN;
using DataModel;
using SELRABEX;
using KDC.DomainModel.Cloud.Common;
using KDC.Persistence.Facade.Cloud.Common;
using System.Linq;
using KDC.DomainModel.Technical;
using KDC.Persistence.Facade.Technical;

namespace SELRABEX.UI
{
    public partial class EmployeeForm : Form
    {
        /// <summary>
        /// Id of the employee on screen; the employee property fetches the object by this id.
        /// </summary>
        private uint employeeId = 0;
        private TableLayoutFormat tableFormat = null;
        DateFieldTable tbl = new DateFieldTable();
        /// <summary>
        /// Ordered ids for prior/next navigation, filled through AddEmployee; Fill looks up the
        /// current id here to set the neighbour buttons.
        /// </summary>
        List<uint> employees_ = new List<uint>();
        DateTime dt_ = DateTime.Now.Date;
        /// <summary>
        /// Created in Load only when the layout contains a 'tblPhoto' panel, and otherwise stays
        /// null, so ResetPhoto does nothing.
        /// </summary>
        PictureBox photo = null;
        /// <summary>
        /// Becomes true only after the layout is built in Load; until then LoadEmployee refuses to
        /// fill.
        /// </summary>
        bool ok = false;
        /// <summary>
        /// Raised while the form itself pushes values into controls, so setter events caused by
        /// that filling do not write back to the database.
        /// </summary>
        bool blockSignals = false;
        private ToolTip tt = new ToolTip();

        /// <summary>
        /// Each use calls Employee.Get anew rather than holding an object, so the handlers always
        /// work with whatever that call returns for employeeId.
        /// </summary>
        private Employee employee { get { return Employee.Get(employeeId); } }

        public EmployeeForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ids should be added before LoadEmployee, because Fill reads this list to enable the
        /// navigation buttons.
        /// </summary>
        public void AddEmployee(uint id)
        {
            employees_.Add(id);
        }

        /// <summary>
        /// Returns true so it can sit in the short-circuit chain in EmployeeForm_Load, which sets
        /// the delegate before tbl.Make runs.
        /// </summary>
        bool InitLookup()
        {
            tbl.GetLookupValues = new DateFieldTable.GetLookupValuesDelegate(GetLookupValues);
            return true;
        }

        /// <summary>
        /// Lookup names other than "county" and "sex" yield an empty list. Values are sorted by
        /// their Sort field, ties are broken by text, and each becomes a DictItem keyed by its
        /// lookup value id.
        /// </summary>
        List<DictItem> GetLookupValues(string lookupName)
        {
            List<DictItem> items = new List<DictItem>();
            switch (lookupName)
            {
                case "county":
                    {
                        items.AddRange(LookupFacade.GetValues((int)LookupHeaderEnum.Counties, null)
                            .OrderBy(x => x.Sort)
                            .ThenBy(x => x.Value)
                            .Select(x => DataModel.DictItem.Special((uint)x.LookupValueId, x.Value))
                        );
                        break;
                    }
                case "sex":
                    {
                        items.AddRange(LookupFacade.GetValues((int)LookupHeaderEnum.Genders, null)
                            .OrderBy(x => x.Sort)
                            .ThenBy(x => x.Value)
                            .Select(x => DataModel.DictItem.Special((uint)x.LookupValueId, x.Value))
                        );
                        break;
                    }
            }
            return items;
        }

        public bool LoadEmployee(uint id)
        {
            // When Load has not finished building the layout, this returns false without changing
            // employeeId, for example when it is called before the form loads or when the layout
            // file is missing.
            if (ok)
            {
                employeeId = id;
                return Fill();
            }
            return false;
        }

        /// <summary>
        /// Reads employeeform_ro.xml from the working directory and passes TABLE elements to
        /// tableFormat.LoadXml, returning true on the first one that loads; a missing file or no
        /// loadable TABLE gives false. tableFormat must already exist.
        /// </summary>
        private bool LoadTableFormat()
        {
            string fn = "employeeform_ro.xml";
            if (File.Exists(fn))
            {
                String tblxml = File.ReadAllText(fn);
                XmlTextReader source = new XmlTextReader(tblxml, XmlNodeType.Document, null);
                // No external entities or DTDs referenced by the document are resolved while it is
                // read.
                source.XmlResolver = null;
                while (source.Read())
                {
                    if (source.Name.ToUpper() == "TABLE" && source.NodeType == XmlNodeType.Element)
                    {
                        if (tableFormat.LoadXml(source))
                        {
                            Text = "Employee's data edit form";

                            // If the layout has an 'ExpiredValues' cell with a nested table, a
                            // header row and one row per entry in ExpiredInfo.Info are appended,
                            // so those rows come from code rather than from the XML.
                            CellLayoutFormat cell = tableFormat.GetCell("ExpiredValues");
                            if (cell != null)
                            {
                                TableLayoutFormat sub = cell.Table;
                                if (sub != null)
                                {
                                    sub.Rows.Add(Employee.ExpiredInfo.HeaderRowFormat);
                                    foreach (Employee.ExpiredInfo info in Employee.ExpiredInfo.Info.Values)
                                    {
                                        sub.Rows.Add(info.RowFormat);
                                    }
                                }
                            }

                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private string left(string text, int len)
        {
            if (text.Length > len)
                return text.Substring(0, len);
            return text;
        }
        /// <summary>
        /// Runs once from Load, after tbl.Make has created the named buttons; a second call would
        /// attach every handler again and make each event fire twice.
        /// </summary>
        private void MakeEvents()
        {
            blockSignals = true;

            tbl.GetDateMember += new DateFieldTable.GetDateEvent(tbl_GetDateMember);
            tbl.SetDateMember += new DateFieldTable.SetDateEvent(tbl_SetDateMember);
            tbl.GetTextMember += new DateFieldTable.GetTextEvent(tbl_GetTextMember);
            tbl.SetValueMember += new DateFieldTable.SetValueEvent(tbl_SetValueMember);
            tbl.GetValueMember += new DateFieldTable.GetValueEvent(tbl_GetValueMember);
            tbl.ClickButtonMember += new DateFieldTable.ClickButton(tbl_ClickButtonMember);
            tbl.GetIdListMember += new DateFieldTable.GetIdListEvent(tbl_GetIdListMember);
            tbl.SetIdListMember += new DateFieldTable.SetIdListEvent(tbl_SetIdListMember);

            // Both navigation buttons share one handler, which reads the target id from the Tag
            // that Fill stores on the button.
            tbl.get("btnPriorEmployee").Click += new EventHandler(btnChangeEmployee_Click);
            tbl.get("btnNextEmployee").Click += new EventHandler(btnChangeEmployee_Click);
            tbl.get("btnChart").Click += new EventHandler(OpenChart);

            blockSignals = false;
        }

        void OpenChart(object sender, EventArgs e)
        {
            EmployeeChartForm f = new EmployeeChartForm(employee);
            f.ShowDialog();
        }

        void tbl_GetIdListMember(object sender, DateFieldTable.GetIdListArgs e)
        {
            // Id lists are stored on the employee as comma-separated text; e.g. "3,,7" yields [3,
            // 7] because empty entries are dropped, and a non-numeric entry makes Convert.ToUInt32
            // throw.
            string[] s = employee.getString(e.Member).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            e.Value = new List<uint>();

            foreach (string t in s)
                e.Value.Add(System.Convert.ToUInt32(t));
        }

        void tbl_SetIdListMember(object sender, DateFieldTable.SetIdListArgs e)
        {
            // An empty member name or a fill in progress makes the handler do nothing. Otherwise a
            // null list is saved as an empty string, and [3, 7] is saved as "3,7".
            if (e.Member.Length > 0 && !blockSignals)
            {
                List<uint> l = new List<uint>();
                if (e.NewValue != null)
                    l = e.NewValue;
                List<string> ls = new List<string>();
                foreach (uint i in l)
                    ls.Add(i.ToString());

                System.Data.IDbConnection conn = DBUtils.OpenConnection;
                System.Data.IDbTransaction trans = DBUtils.BeginTransaction(conn);

                string message = "";
                // e.Cancel is cleared only after a committed update; on failure the transaction
                // rolls back and the message filled in by UpdateMember is shown.
                if (employee.UpdateMember(conn, trans, e.Member, string.Join(",", ls.ToArray()), ref message))
                {
                    trans.Commit();
                    e.Cancel = false;
                }
                else
                {
                    trans.Rollback();
                    MessageBox.Show(message);
                }
            }
        }

        void tbl_ClickButtonMember(object sender, DateFieldTable.ClickButtonArgs e)
        {
            // For enroll and discharge dates of an employee with no application date, a read-only
            // enrollment history dialog opens, and all fields are refilled when it closes.
            if (e.Member == "EnrollDate" || e.Member == "DischargeDate")
            {
                if (employee.ApplicationDate == null)
                {
                    Common.StateDataItemForm f = new Common.StateDataItemForm(employee.Id, employee.Profile, typeof(Employee.EnrollItem), Employee.EnrollItem.Titles, new Employee.EnrollItem.Factory());
                    f.ReadOnly = true;
                    f.ShowDialog();
                    tbl.FillMembers();
                }
            }
            else if (e.Member == "application")
            {
                // Removes an applicant: after confirmation and a chosen date, one batch deletes
                // the application row, stamps app_changed with the current time and inserts an
                // enrollment row carrying the chosen date.
                if (employee.ApplicationDate != null)
                {
                    if (MessageBox.Show("Would you like to remove this employee from applicants?", "Enrollment of applicant", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        Utils.Dialog.AskDate d = new Utils.Dialog.AskDate();
                        d.Text = "Employee Enrollment Date";
                        d.Date = DTime.Today;
                        if (d.ShowDialog() != DialogResult.OK) return;

                        string message = "";
                        string sql = "delete from personal.dep_application where department = 3 and employee = {1};"
                            + @"update personal.employees set app_changed = {0} where id = {1};"
                            + @"insert into personal.dep_enroll(date,employee,department) values({2},{1},3);";
                        // Placeholders: {0} is the change timestamp, {1} the employee's
                        // PersonalId, {2} the chosen enrollment date.
                        sql = string.Format(
                            sql,
                            SqlMacros.SqlValue(DateTime.Now),
                            employee.PersonalId,
                            SqlMacros.SqlValue(d.Date));

                        System.Data.IDbConnection conn = DBUtils.OpenConnection;
                        System.Data.IDbTransaction trans = CMN.DB.BeginTransaction(conn);
                        // All three statements share one transaction, so on failure none of them
                        // is committed and the message is shown.
                        if (!CMN.DB.ExecuteOnRow(conn, trans, sql, ref message))
                        {
                            trans.Rollback();
                            MessageBox.Show(message);
                        }
                        else
                        {
                            trans.Commit();
                            // After a commit, the cached application field is cleared, enrollment
                            // items are reloaded, and the fields and visit checkboxes are
                            // refreshed.
                            employee.set("application", null);
                            Employee.EnrollItem.Load(DBUtils.OpenConnection, null);
                            tbl.FillMembers();
                            CheckApplicant();
                        }
                    }
                }
            }
        }

        void tbl_GetValueMember(object sender, DateFieldTable.GetValueArgs e)
        {
            if (e.Member.Length > 0)
            {
                // Members prefixed 'exval_' are read from the employee's expired-value collection
                // and all others from the employee itself; an empty member name leaves e.Value
                // unset.
                if (e.Member.StartsWith("exval_"))
                {
                    e.Value = employee.ExpiredValues.getValue(e.Member);
                }
                else
                {
                    e.Value = employee.getValue(e.Member); 
                }
            }
        }

        void btnChangeEmployee_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;
            // Tag holds the neighbouring id stored by Fill; a button without a Tag does nothing.
            if (b != null && b.Tag != null)
            {
                uint id = Convert.ToUInt32(b.Tag);
                LoadEmployee(id);
            }
        }

        void tbl_SetValueMember(object sender, DateFieldTable.SetValueArgs e)
        {
            if (e.Member.Length>0 && !blockSignals)
            {
                if (e.Member.StartsWith("exval_"))
                {
                    // Expired-value members are named 'exval_<id>_<field>'; e.g. 'exval_12_date'
                    // splits into id 12 and field "date". Names that do not split into exactly
                    // three parts are ignored.
                    string[] sa = e.Member.Split(new char[] { '_' });
                    if (sa.Length == 3)
                    {
                        uint id = Convert.ToUInt32(sa[1]);
                        Employee.ExpiredValue ev = employee.ExpiredValues.getItem(id) as Employee.ExpiredValue;
                        // When no record is stored for this id, a new one bound to the current
                        // employee is created.
                        if (ev == null)
                        {
                            ev = new Employee.ExpiredValue(id, employee.Id);
                        }
                        // The previous field value is kept so that a failed save can restore it,
                        // leaving the in-memory record as it was.
                        object old = ev.get(sa[2]);
                        ev.set(sa[2], e.NewValue);
                        if (ev.DBSaveMessage(DBUtils.OpenConnection))
                        {
                            e.Cancel = false;
                            // The saved record is put into the collection, covering the case where
                            // it was newly created, and the 'exval_' fields are refilled.
                            employee.ExpiredValues[id] = ev;
                            tbl.FillMembers("exval_");
                        }
                        else
                        {
                            ev.set(sa[2], old);
                        }
                    }
                }
                else
                {
                    System.Data.IDbConnection conn = DBUtils.OpenConnection;
                    System.Data.IDbTransaction trans = DBUtils.BeginTransaction(conn);

                    string message = "";
                    bool ok = employee.UpdateMember(conn, trans, e.Member, e.NewValue, ref message);
                    if (ok)
                    {
                        trans.Commit();
                        e.Cancel = false;
                        // The visit checkboxes are rechecked after each committed plain-member
                        // change, since they depend on ApplicationDate.
                        CheckApplicant();
                    }
                    else
                    {
                        trans.Rollback();
                        MessageBox.Show(message);
                    }
                }
            }           
        }

        /// <summary>
        /// The three visit checkboxes are enabled only when the employee has no application date.
        /// tbl.get must return CheckBox controls under these names, or the cast yields null and
        /// setting Enabled throws.
        /// </summary>
        void CheckApplicant()
        {
            (tbl.get("chkSupervisoryVisit") as CheckBox).Enabled = employee.ApplicationDate == null;
            (tbl.get("chkSELRABEXVisit") as CheckBox).Enabled = employee.ApplicationDate == null;
            (tbl.get("chkAdminVisit") as CheckBox).Enabled = employee.ApplicationDate == null;
        }

        void tbl_GetTextMember(object sender, DateFieldTable.GetTextArgs e)
        {
            if (e.Member.Length>0)
            {
                // A stored value that is not a string gives a null text.
                e.Text = (employee.get(e.Member) as string);
            }
        }

        void tbl_SetDateMember(object sender, DateFieldTable.SetDateArgs e)
        {
            string msg = "";
            if (e.Member.Length > 0 && !blockSignals)
            {
                if (e.Member.StartsWith("exval_"))
                {
                    string[] sa = e.Member.Split(new char[] { '_' });
                    if (sa.Length == 3)
                    {
                        uint id = Convert.ToUInt32(sa[1]);
                        Employee.ExpiredValue ev = employee.ExpiredValues.getItem(id) as Employee.ExpiredValue;
                        if (ev == null)
                        {
                            ev = new Employee.ExpiredValue(id, employee.Id);
                        }
                        bool ok = true;
                        // Clearing the date of an expired value deletes the whole record and drops
                        // it from the collection, instead of saving a null date.
                        if (sa[2] == "date" && e.NewValue == null)
                        {
                            ok = ev.DBDeleteMessage(DBUtils.OpenConnection);
                            if (ok)
                            {
                                employee.ExpiredValues.Remove(id);
                                e.Cancel = false;
                            }
                        }
                        else
                        {
                            object old = ev.get(sa[2]);
                            ev.set(sa[2], e.NewValue);
                            ok = ev.DBSaveMessage(DBUtils.OpenConnection);
                            if (ok)
                            {
                                e.Cancel = false;
                                employee.ExpiredValues[id] = ev;
                            }
                            else
                            {
                                ev.set(sa[2], old);
                            }
                        }
                        // The 'exval_' fields are refilled whether or not the write succeeded, so
                        // the controls show the stored state.
                        tbl.FillMembers("exval_");
                    }
                }
                else
                {
                    // Plain members go through UpdateMember in a transaction, which is committed
                    // on success and rolled back and reported on failure.
                    System.Data.IDbConnection conn = DBUtils.OpenConnection;
                    System.Data.IDbTransaction trans = DBUtils.BeginTransaction(conn);
                    if (employee.UpdateMember(conn, trans, e.Member, e.NewValue, ref msg))
                    {
                        trans.Commit();
                        e.Cancel = false;
                    }
                    else
                    {
                        trans.Rollback();
                        MessageBox.Show(msg);
                    }
                }
            }
        }

        void tbl_GetDateMember(object sender, DateFieldTable.GetDateArgs e)
        {
            if (e.Member.Length > 0)
            {
                if (e.Member.StartsWith("exval_"))
                {
                    // A value that is not a DTime yields a null date.
                    e.date = employee.ExpiredValues.getValue(e.Member) as DTime;
                }
                else
                {
                    e.date = employee.get(e.Member) as DTime;
                }
            }
        }

        private void ResetPhoto()
        {
            if (photo != null)
            {
                // Width is fixed at 200 and height follows the image's aspect ratio; e.g. a
                // 400×300 image gives 200×150 by integer math. Without an image, the height is
                // left as it was.
                photo.Width = 200;
                photo.Image = EmpPicture.Get(employee.Id);
                if (photo.Image != null)
                {
                    photo.Height = photo.Width * photo.Image.Height / photo.Image.Width;
                }
            }
        }

        private bool Fill()
        {
            // blockSignals stays raised during filling so that setter events raised by the
            // controls do not write the same values back.
            blockSignals = true;
            tbl.FillMembers();
            ResetPhoto();
            blockSignals = false;

            // Both buttons start disabled and are enabled only when a neighbour exists in
            // employees_.
            tbl.get("btnPriorEmployee").Enabled = false;
            tbl.get("btnNextEmployee").Enabled = false;

            if (employees_.Count > 0)
            {
                // E.g. with [5, 8, 9] and current id 8, n is 1, so prior points to 5 and next to
                // 9. An id not in the list gives -1: prior stays disabled while next points to the
                // first id.
                int n = employees_.IndexOf(employee.Id);
                if (n > 0)
                {
                    tbl.get("btnPriorEmployee").Enabled = true;
                    tbl.get("btnPriorEmployee").Tag = employees_[n - 1];
                }
                if (n < employees_.Count - 1)
                {
                    tbl.get("btnNextEmployee").Enabled = true;
                    tbl.get("btnNextEmployee").Tag = employees_[n + 1];
                }
            }
            CheckApplicant();
            return true;
        }

        private void EmployeeForm_Load(object sender, EventArgs e)
        {
            tableFormat = new TableLayoutFormat();
            // The chain short-circuits: the layout must load, lookups must be registered and
            // tbl.Make must build the controls into layoutTable before events are wired. Any
            // failure leaves ok false, so LoadEmployee does nothing.
            if (LoadTableFormat() && InitLookup() && tbl.Make(tableFormat, layoutTable, DBUtils.OpenConnection))
            {
                MakeEvents();

                TableLayoutPanel p = tbl.get("tblPhoto") as TableLayoutPanel;
                if (p != null)
                {
                    photo = new PictureBox();
                    photo.SizeMode = PictureBoxSizeMode.StretchImage;
                    photo.BackColor = Color.Red;
                    p.Controls.Add(photo, 0, 0);
                }
                ok = true;
                Common.Logger.Trace("Employee - ok");
            }
        }
    }
}
