/*
 * Edits one SELRABEXVisit in place, checking each edit against a WeekAttendance. Load fills the
 * pick lists, then Fill copies the visit into the controls. The date, shift and client buttons
 * write to the visit at once. Every other control is written back only by Capture, when the form
 * closes with OK. The shared criticalChanges flag gathers edits that touch scheduling or billing,
 * and FormClosing runs CheckPaid before Capture, so a paid visit can block saving or deleting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Common;
using StepType = Common.StepType;
using TELBELIA = KDC;

namespace SELRABEX
{
    public partial class SELRABEXVisitForm : Form
    {
        /// <summary>
        /// Returns the same object passed to the constructor, so the caller sees every edit made to
        /// it, including date, shift or client edits made before the form was cancelled.
        /// </summary>
        public SELRABEXVisit Visit { get { return visit_; } }
        private SELRABEXVisit visit_ = null;
        private WeekAttendance week_ = null;
        /// <summary>
        /// Only ever set to true in the shown code, so once a date, shift, client or unit-step edit
        /// occurs, or CheckPaid sees a status, employee or code difference, it stays true while the
        /// form is open.
        /// </summary>
        private bool criticalChanges = false;
        /// <summary>
        /// Set by CheckPaid when the visit is paid, read by FormClosing to cancel the close, and
        /// reset there after each close attempt.
        /// </summary>
        private bool doNotCloseForm = false;
        /// <summary>
        /// The order in which btnPrivate_Click cycles the payer code; the empty string means no
        /// private payer.
        /// </summary>
        private List<string> privatePayers = new List<string>() { "", "JF" };

        /// <summary>
        /// With ro true, Ok and Delete are disabled, but the date, shift and client buttons stay
        /// active and can still change visit_.
        /// </summary>
        public SELRABEXVisitForm(SELRABEXVisit visit, WeekAttendance week, bool ro = false)
        {
            InitializeComponent();
            visit_ = visit;
            week_ = week;
            btnOk.Enabled = !ro;
            btnDelete.Enabled = !ro;
        }

        /// <summary>
        /// Setting cobStatuses.SelectedItem here raises cobStatuses_SelectedIndexChanged, so the
        /// cancel-reason list and letter button are shown or hidden to match the loaded status.
        /// </summary>
        private void Fill()
        {
            btnDate.Text = DTime.ToMMddyyyy(visit_.Date,"/");
            btnShift.Text = visit_.Shift.IntervalInfo;
            // A client id of 0 leaves the button blank.
            btnClient.Text = (visit_.ClientId > 0) ? Client.Get(visit_.ClientId, false).FullName : "";
            cobEmployees.SelectedItem = (visit_.EmployeeId > 0) ? Employee.Get(visit_.EmployeeId) : null;
            cobStatuses.SelectedItem = visit_.Status;
            cobSubType.SelectedItem = visit_.SubType;
            teComment.Text = visit_.getString("comment");
            cobCancel.SelectedItem = (visit_.Reason > 0) ? CancelReason.Find(visit_.Reason) : null;
            chkWarning.Checked = visit_.Warning;
            // The Tag holds the working unit step; visit_.Step stays unchanged until Capture
            // compares the two.
            btnUnitType.Tag = visit_.Step;
            // btnPrivate.Text holds the working payer code until Capture writes it back.
            btnPrivate.Text = Visit.Code;

            RefreshUnitType();
            RefreshPrivate();
        }

        /// <summary>
        /// Looks up the billing unit type for the client's program on the visit date, labels the
        /// button from the Tag, and colours it red when the Tag disagrees; when the client is not
        /// found, nothing changes.
        /// </summary>
        private void RefreshUnitType()
        {
            var cl = Client.Get(visit_.ClientId, false);
            if (cl != null) {
                var pid = cl.Program(visit_.Date);
                var provider = Billing.MedicaidProvider.FindByDBId(pid);
                // With no provider found, the enum's default value is passed as the provider type.
                var unitType = TELBELIA.Persistence.Facade.Cloud.Common.ClientBillingInfoFacade.GetUnitType(cl.Medicaid, visit_.Date, provider?.ProviderType ?? default(TELBELIA.DomainModel.Billing.MedicaidProviderType));
                // The Tag holds a uint after Fill and a StepType.Type after btnUnitType_Click;
                // Convert.ToInt32 reads both.
                var curStep = (StepType.Type)Convert.ToInt32(btnUnitType.Tag);
                switch (curStep) {
                    case StepType.Type.Min15:
                        btnUnitType.Text = "15 min";
                        break;

                    case StepType.Type.Min30:
                        btnUnitType.Text = "30 min";
                        break;

                    default:
                        btnUnitType.Text = "";
                        break;

                }

                // Example: billing type UNIT_15_MIN with Tag Min30 gives red with white text; a
                // matching step or any other unit type gives normal window colours.
                bool highlight = false;
                if (unitType == TELBELIA.DomainModel.Cloud.Common.PCSUnitType.UNIT_15_MIN && curStep == StepType.Type.Min30)
                    highlight = true;
                else if (unitType == TELBELIA.DomainModel.Cloud.Common.PCSUnitType.UNIT_30_MIN && curStep == StepType.Type.Min15)
                    highlight = true;

                if (highlight) {
                    btnUnitType.BackColor = System.Drawing.Color.Red;
                    btnUnitType.ForeColor = System.Drawing.Color.White;
                } else {
                    btnUnitType.BackColor = System.Drawing.SystemColors.Window;
                    btnUnitType.ForeColor = System.Drawing.SystemColors.WindowText;
                }
            }
        }

        private void RefreshPrivate()
        {
            string pv = btnPrivate.Text;
            // An empty code gives ButtonFace with black text; any code, such as "JF", gives orange
            // with white text.
            var bk = String.IsNullOrEmpty(pv) ? System.Drawing.SystemColors.ButtonFace : System.Drawing.Color.Orange;
            var fr = String.IsNullOrEmpty(pv) ? System.Drawing.Color.Black : System.Drawing.Color.White;

            btnPrivate.BackColor = bk;
            btnPrivate.ForeColor = fr;
        }

        /// <summary>
        /// Fields are written to visit_ before CheckVisit runs, so the check sees the edited visit;
        /// when it fails, FormClosing cancels the close and the user can correct and retry.
        /// </summary>
        private bool Capture()
         {
            visit_.set("comment", teComment.Text);
            visit_.Status = (SELRABEXVisit.Statuses)cobStatuses.SelectedItem;
            visit_.SubType = (PCSSubType)cobSubType.SelectedItem;
            visit_.EmployeeId = (cobEmployees.SelectedItem == null) ? 0 : (cobEmployees.SelectedItem as Employee).Id;
            // The reason is only written for Cancelled; any other status keeps the stored reason.
            if (visit_.Status == SELRABEXVisit.Statuses.Cancelled)
            {
                visit_.Reason = (cobCancel.SelectedItem == null) ? 0 : (cobCancel.SelectedItem as CancelReason).Id;
            }
            visit_.Warning = chkWarning.Checked;
            visit_.Code = btnPrivate.Text;

            StepType.Type curStep = (StepType.Type)Convert.ToInt32(btnUnitType.Tag);
            // Units are rescaled so the covered time stays the same. Example: 3 units at Min30
            // become 6 units at Min15, and 6 units at Min15 become 3 units at Min30.
            if (curStep == StepType.Type.Min15 && visit_.Step == (uint)StepType.Type.Min30) {
                criticalChanges = true;
                visit_.Step = (uint)curStep;
                visit_.Units = visit_.Units * 2;
            } else if (curStep == StepType.Type.Min30 && visit_.Step == (uint)StepType.Type.Min15) {
                criticalChanges = true;
                visit_.Step = (uint)curStep;
                visit_.Units = visit_.Units / 2;
            }

            string mess = "";
            // CheckVisit fills mess by ref with the text shown to the user.
            if (!week_.CheckVisit(visit_, ref mess))
            {
                MessageBox.Show(mess);
                return false;
            }
            return true;
        }

        private void SELRABEXVisitForm_Load(object sender, EventArgs e)
        {
            // Only active employees flagged for SELRABEX visits are offered. Fill runs after all lists
            // are loaded so the selections can match existing items.
            foreach (Employee e1 in Employee.ActiveEmployees(visit_.Date))
            {
                if (e1.getBool("selrabex_visit"))
                {
                    cobEmployees.Items.Add(e1);
                }
            }
            foreach (SELRABEXVisit.Statuses st in Enum.GetValues(typeof(SELRABEXVisit.Statuses)))
            {
                cobStatuses.Items.Add(st);
            }
            foreach (PCSSubType st in Enum.GetValues(typeof(PCSSubType)))
            {
                cobSubType.Items.Add(st);
            }
            foreach (CancelReason cr in CancelReason.Items)
            {
                cobCancel.Items.Add(cr);
            }
            cobCancel.DisplayMember = "FullName";
            Fill();
        }

        /// <summary>
        /// The date goes straight into visit_. When CheckLock returns true, the picked date is
        /// dropped. The unit type is refreshed because the billing unit type depends on the date.
        /// </summary>
        private void btnDate_Click(object sender, EventArgs e)
        {
            using Utils.Dialog.AskDate ad = new Utils.Dialog.AskDate();
            ad.Date = new DTime(visit_.Date);
            if (ad.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (VisitLock.CheckLock(ad.Date.Date, DBUtils.OpenConnection)) return;
                if (visit_.Date != ad.Date.Date) criticalChanges = true;
                visit_.Date = ad.Date.Date;
                btnDate.Text = DTime.ToMMddyyyy(visit_.Date,"/");
                RefreshUnitType();
            }
        }

        private void btnShift_Click(object sender, EventArgs e)
        {
            using ShiftForm sf = new ShiftForm(visit_.Shift);
            if (sf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A copy is taken before the change so the old shift can be restored if CheckVisit
                // rejects the new one; criticalChanges stays true even after the restore.
                Shift oldShift = visit_.Shift.Copy;
                if (visit_.Shift != sf.Shift) criticalChanges = true;
                visit_.Shift = sf.Shift;
                string mess = "";
                if (!week_.CheckVisit(visit_, ref mess))
                {
                    visit_.Shift = oldShift;
                    MessageBox.Show(mess);
                }
                btnShift.Text = visit_.Shift.IntervalInfo;
            }
        }

        private void cobEmployees_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ok and Delete are judged here, whether their Click handlers run before or after this
        /// event: CheckPaid first, so a paid visit sets doNotCloseForm before Capture writes
        /// anything, and the close is cancelled. The flag is then reset so the next close attempt
        /// is judged again.
        /// </summary>
        private void SELRABEXVisitForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel closes with DialogResult.Cancel, so neither CheckPaid nor Capture runs, and
            // no control values are written back.
            if (DialogResult == System.Windows.Forms.DialogResult.OK || DialogResult == System.Windows.Forms.DialogResult.Abort) CheckPaid();
            if (doNotCloseForm)
            {
                e.Cancel = true;
            }
            else if (DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                e.Cancel = !Capture();
            }
            doNotCloseForm = false;
        }

        /// <summary>
        /// criticalChanges is set even if the same client is picked again. On rejection, the old
        /// client id is restored without a message, unlike the shift handler.
        /// </summary>
        private void btnClient_Click(object sender, EventArgs e)
        {
            using SELRABEX.UI.ClientsForm clf = new SELRABEX.UI.ClientsForm();
            clf.SelectMode = true;
            if (clf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                uint oldClientId = visit_.ClientId;
                visit_.ClientId = clf.ClientId;
                criticalChanges = true;
                string mess = "";
                if (!week_.CheckVisit(visit_, ref mess))
                {
                    visit_.ClientId = oldClientId;
                }
                else
                {
                    btnClient.Text = Client.Get(visit_.ClientId, false).FullName;
                }
            }
        }

        private void cobStatuses_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cancel-reason list and letter button appear only for Cancelled.
            cobCancel.Visible = (SELRABEXVisit.Statuses)cobStatuses.SelectedItem == SELRABEXVisit.Statuses.Cancelled;
            btnLetter.Visible = (SELRABEXVisit.Statuses)cobStatuses.SelectedItem == SELRABEXVisit.Statuses.Cancelled;
        }

        private void btnLetter_Click(object sender, System.EventArgs e) {
            // Needs a client; without one, the click does nothing.
            if (visit_ != null && visit_.ClientId != 0)
                TELBELIA.Persistence.Facade.Cloud.Common.RemoteUserFacade.OpenLetterList((int)visit_.ClientId, "PCS");
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void button3_Click(object sender, EventArgs e)
        {
        }

        private void CheckPaid() 
        {
            // Cleared on entry so that only this call's paid check decides whether the close is
            // blocked.
            doNotCloseForm = false;
            // The critical-change test must run before Capture overwrites visit_, otherwise the
            // comparison would always see equal values.
            if (visit_.Status != (SELRABEXVisit.Statuses)cobStatuses.SelectedItem
                || visit_.EmployeeId != ((cobEmployees.SelectedItem == null) ? 0 : (cobEmployees.SelectedItem as Employee).Id)
                || visit_.Code != btnPrivate.Text) criticalChanges = true;
            // Only saved visits (Id > 0) with a critical change or a Delete are checked against
            // payment. New visits and edits that touch only comment, subtype, reason or warning pass.
            if (visit_?.Id > 0 && (criticalChanges || DialogResult == System.Windows.Forms.DialogResult.Abort) && PCSVisitService.IsPaid(visit_.Id, CMN.Adapt.Open)) {
                // FormClosing reads this flag and cancels the close, so Capture never runs and no
                // control values reach visit_.
                doNotCloseForm = true;
                MessageBox.Show("This visit is already paid to employee. You can't modify or delete it");
            }
        }

        /// <summary>
        /// Worked cycle: "" gives index 0, then 1, so "JF" is shown; "JF" gives 1, then 0, so "" is
        /// shown. A code not in the list gives IndexOf -1, then 0, so it is replaced by "".
        /// </summary>
        private void btnPrivate_Click(object sender, EventArgs e)
        {
            string pv = btnPrivate.Text;
            int inum = String.IsNullOrEmpty(pv)?0:privatePayers.IndexOf(pv);
            inum = (inum + 1) % privatePayers.Count;
            btnPrivate.Text = privatePayers[inum];
            RefreshPrivate();
        }

        /// <summary>
        /// A click only moves the Tag toward the client's billing unit type. When the step already
        /// matches, or the unit type is neither 15 nor 30 minutes, the click just refreshes the
        /// button. visit_ itself changes only in Capture.
        /// </summary>
        private void btnUnitType_Click(object sender, EventArgs e)
        {
            var cl = Client.Get(visit_.ClientId, false);
            if (cl != null) {
                var pid = cl.Program(visit_.Date);
                var provider = Billing.MedicaidProvider.FindByDBId(pid);
                var unitType = TELBELIA.Persistence.Facade.Cloud.Common.ClientBillingInfoFacade.GetUnitType(cl.Medicaid, visit_.Date, provider?.ProviderType ?? default(TELBELIA.DomainModel.Billing.MedicaidProviderType));
                var curStep = (StepType.Type)Convert.ToInt32(btnUnitType.Tag);
                if (unitType == TELBELIA.DomainModel.Cloud.Common.PCSUnitType.UNIT_15_MIN && curStep == StepType.Type.Min30) {
                    criticalChanges = true;
                    btnUnitType.Tag = StepType.Type.Min15;
                } else if (unitType == TELBELIA.DomainModel.Cloud.Common.PCSUnitType.UNIT_30_MIN && curStep == StepType.Type.Min15) {
                    criticalChanges = true;
                    btnUnitType.Tag = StepType.Type.Min30;
                }

                RefreshUnitType();
            }
        }
    }
}
