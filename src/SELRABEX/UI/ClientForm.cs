/*
 * Edits one client's record through a table of fields whose layout comes from clientform.xml and
 * whose controls are built by a DateFieldTable. The constructor loads that layout, sets the lookup
 * delegate, builds the table and wires its events; LoadClient works only after all of that
 * succeeds and sets ok. Reads flow from the table through the Get*Member handlers into the loaded
 * Client, and each edit comes back through a Set*Member handler that writes one member in its own
 * transaction. Fill repaints the fields with blockSignals raised and uses the clientIds_ list to
 * set up prior/next navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Data;
using Common;
using KDC.Map;
using System.Diagnostics;
using Transportation.Form;
using Persistence = KDC.Persistence;

namespace SELRABEX.UI
{
    public partial class ClientForm: Form
    {
        /// <summary>
        /// Shared tooltip provider for the report and letter buttons wired in MakeEvents.
        /// </summary>
        private ToolTip tt = new ToolTip();
        /// <summary>
        /// The loaded client; null until LoadClient runs, and most handlers read it without a null
        /// check, so they need a client to be loaded first.
        /// </summary>
        private Client client = null;
        /// <summary>
        /// Layout description that LoadTableFormat fills from XML and tbl.Make turns into controls.
        /// </summary>
        private TableLayoutFormat tableFormat = null;
        /// <summary>
        /// Builds the field controls inside layoutTable and raises the get/set/click events handled
        /// below.
        /// </summary>
        private DateFieldTable tbl = new DateFieldTable();
        /// <summary>
        /// Ordered ids added by AddClient; Fill uses a client's position here for prior/next, and
        /// OpenHistory loads every id listed.
        /// </summary>
        List<uint> clientIds_ = new List<uint>();
        DateTime dt_ = DateTime.Now.Date; 

        public ClientForm()
        {
            InitializeComponent();
            tableFormat = new TableLayoutFormat();
            // The && chain stops at the first failure: with no usable clientforms layout,
            // InitLookup and Make never run, ok stays false and LoadClient returns false. The
            // lookup delegate is set before Make runs.
            if (LoadTableFormat() && InitLookup() && tbl.Make(tableFormat, layoutTable, DBUtils.OpenConnection)){
                MakeEvents();

                // The photo cell is optional; when the layout has no tblPhoto panel, photo stays
                // null and ResetPhoto does nothing.
                TableLayoutPanel panel = tbl.get("tblPhoto") as TableLayoutPanel;
                if (panel != null) {
                    photo = new PictureBox();
                    photo.SizeMode = PictureBoxSizeMode.StretchImage;
                    photo.BackColor = Color.Red;
                    panel.Controls.Add(photo, 0, 0);
                }
                // Set only after the layout, lookups, table and events are all in place;
                // LoadClient checks it.
                ok = true; 
            }
        }

        private bool InitLookup()
        {
              // Hands the table the source of the drop-down items named in the layout.
              tbl.GetLookupValues = new DateFieldTable.GetLookupValuesDelegate(GetLookupValues);
            return true;
        }

        /// <summary>
        /// Returns the items for one lookup name: hospitals sorted by name, counties and genders
        /// sorted by Sort and then Value, each id cast to uint. An unknown name gives an empty
        /// list.
        /// </summary>
        private List<DataModel.DictItem> GetLookupValues(string lookupName)
        {
            var items = new List<DataModel.DictItem>(); 
            switch (lookupName) { 
            // Hospital
            case "hospital":
                items.AddRange(Persistence.Facade.Cloud.Common.HospitalFacade
                    .All
                    .OrderBy(x => x.Name)
                    .Select(x => DataModel.DictItem.Special((uint)x.HospitalId, x.Name))
                    ); 
                break;

            case "county":
                items.AddRange(Persistence.Facade.Cloud.Common.LookupFacade
                    .GetValues((int)KDC.DomainModel.Cloud.Common.LookupHeaderEnum.Counties)
                    .OrderBy(x => x.Sort)
                    .ThenBy(x => x.Value)
                    .Select(x => DataModel.DictItem.Special((uint)x.LookupValueId, x.Value))
                    );
                break;

            case "sex":
                items.AddRange(Persistence.Facade.Cloud.Common.LookupFacade
                    .GetValues((int)KDC.DomainModel.Cloud.Common.LookupHeaderEnum.Genders)
                    .OrderBy(x => x.Sort)
                    .ThenBy(x => x.Value)
                    .Select(x => DataModel.DictItem.Special((uint)x.LookupValueId, x.Value))
                    );
                break;
            }
            
            return items;
        }

        /// <summary>
        /// The getter reads false until a value has been set. The setter calls MakeReadOnly only on
        /// the first assignment or on a change, so loading two remote clients in a row locks the
        /// identity fields once, and a following local client unlocks them.
        /// </summary>
        private bool IsRemoteClient {
            get {
                return isRemote_.GetValueOrDefault();
            }
            set {
                if (!isRemote_.HasValue || isRemote_.Value != value) {
                    isRemote_ = value;
                    MakeReadOnly(value);
                }
            }
        }

        /// <summary>
        /// Null means no client has been loaded yet, so the first assignment always applies
        /// MakeReadOnly, even for false.
        /// </summary>
        private bool? isRemote_ = null;

        /// <summary>
        /// Appends without a duplicate check; ids must be added before LoadClient for Fill to
        /// enable navigation, and with duplicates IndexOf finds the first copy.
        /// </summary>
        public void AddClient(uint id)
        {
            clientIds_.Add(id); 
        }

        /// <summary>
        /// Returns false when the constructor did not finish. RemoteId is nullable, and a null
        /// value makes RemoteId &gt; 0 false, so a client without a remote id is treated as local
        /// and editable.
        /// </summary>
        public bool LoadClient( uint id)
        {
            if (ok)
            {
                client = Client.Load((int)id);

                IsRemoteClient = client.RemoteId > 0;
                return Fill(client);
            }
            return false;
        }

        /// <summary>
        /// Null when the layout has no "program" control or when that control is not a TextBox.
        /// </summary>
        TextBox TEProgram { 
            get {
                return tbl.get("program") as TextBox;   
            } 
        }

        /// <summary>
        /// Reads clientform.xml from the working directory and loads the first TABLE element that
        /// parses. It returns false when the file is missing or no TABLE element loads. The window
        /// title changes only on success.
        /// </summary>
        bool LoadTableFormat()
        {
            string fileName = "clientform.xml";
            if (File.Exists(fileName)) {
                string xml = File.ReadAllText(fileName);
                XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Document, null); 
                // With no resolver, external entities and DTDs referenced by the file are not
                // fetched.
                reader.XmlResolver = null;

                while (reader.Read()) {
                    // The upper-case comparison matches "table" in any casing; the NodeType check
                    // skips end tags.
                    if (reader.Name.ToUpper() == "TABLE" && reader.NodeType == XmlNodeType.Element) {
                        // If this element fails to load, the loop goes on to the next TABLE
                        // element.
                        if (tableFormat.LoadXml(reader)) {
                            this.Text = "Customer's data edit form";
                            return true; 
                        }
                    }
                }
            }
            return false; 
        }

        /// <summary>
        /// Cuts text to at most len characters, e.g. left("abcdef", 3) gives "abc", while a shorter
        /// text comes back whole; a null text throws on Length.
        /// </summary>
        string left( string text, int len)
        {
            if (text.Length > len)
                return text.Substring(0, len);
            return text;
        }

        void MakeEvents()
        {
            // Raised while wiring so that no Set handler writes to the database during setup.
            blockSignals = true;
            // The layout must define each control named here; btnRemoteClient is the only one
            // checked for null.
            tbl.get("btnPackages").Click += btnPackages_Click;
            tbl.get("btnProgressNote").Click += ProgressNote_Click;

            // These delegates are the table's only path to the client's values, both for reading
            // and for writing.
            tbl.GetDateMember += new DateFieldTable.GetDateEvent(tbl_GetDateMember);
            tbl.SetDateMember += new DateFieldTable.SetDateEvent(tbl_SetDateMember);

            tbl.GetTextMember += new DateFieldTable.GetTextEvent(tbl_GetTextMember);
            tbl.SetValueMember += new DateFieldTable.SetValueEvent(tbl_SetValueMember);
            tbl.GetValueMember += new DateFieldTable.GetValueEvent(tbl_GetValueMember);
            tbl.SetIdListMember += new DateFieldTable.SetIdListEvent(tbl_SetIdListMember);
            tbl.GetIdListMember += new DateFieldTable.GetIdListEvent(tbl_GetIdListMember);
            tbl.ClickButtonMember += new DateFieldTable.ClickButton(tbl_ClickButtonMember);

            // Both buttons share one handler; the target client id travels in each button's Tag,
            // which Fill sets.
            tbl.get("btnPriorClient").Click += btnChangeClient_Click;
            tbl.get("btnNextClient").Click += btnChangeClient_Click;

            Button btn = tbl.get("btnCIReport") as Button;
            btn.Text = "";
            // The icon is loaded from print.gif in the working directory.
            btn.Image = new Bitmap("print.gif");
            tt.SetToolTip(btn, "Preview/Print Client's Information");
            btn.Click += btnCIPrint_Click;

            btn = tbl.get("btnCEIReport") as Button;
            btn.Text = "";
            btn.Image = new Bitmap("print.gif");
            tt.SetToolTip(btn, "Preview/Print Client's Emergency Information");
            btn.Click += btnCEIPrint_Click;

            btn = tbl.get("btnViewLetters") as Button;
            tt.SetToolTip(btn, "View all MIFs/CCNFs for client");
            btn.Click += ViewLetters;

            btn = tbl.get("btnRemoteClient") as Button;
            if (btn != null)
                btn.Click += RemoteClient;

            tbl.get("btnHistory").Click += OpenHistory;
            tbl.get("btnCopyAddress").Click += CopyFromLegalAddress;
            tbl.get("btnLegalAddress").Click += ShowLegalAddress;
            tbl.get("btnRealAddress").Click += ShowRealAddress;

            blockSignals = false;
        }

        /// <summary>
        /// Locks or unlocks the identity fields; for a remote client they are read-only.
        /// </summary>
        private void MakeReadOnly(bool readOnly)
        {
            tbl.MakeReadonly(new string[] { "ssn", "medicaid", "dbirth", "lastname", "firstname", "midname" }, readOnly);
        }

        /// <summary>
        /// Asks the facade to link the client to a remote record. The error is shown only when
        /// there is no result and the message is non-empty; in every other case the client is
        /// reloaded, which refreshes the remote flag, the read-only state and the fields.
        /// </summary>
        private void RemoteClient() { 
            PCS.PCSLocalClientService clientService = new PCS.PCSLocalClientService(); 
            string error = string.Empty; 
            var remoteClient = Persistence.Facade.Cloud.Common.RemoteClientFacade.AssignRemoteClient(client, clientService, out error); 
            if (remoteClient == null && !string.IsNullOrEmpty(error)) { 
                MessageBox.Show(error); 
                return; 
            }
            else { 
                LoadClient(client.Id); 
            }
        }

        /// <summary>
        /// Button adapter for the parameterless RemoteClient.
        /// </summary>
        private void RemoteClient(object sender, EventArgs e){
            RemoteClient();
        }

        private void btnPackages_Click(object sender, EventArgs e)
        {
            // Needs a loaded client; the packages are looked up by its remote id.
            Persistence.Facade.Cloud.Common.RemoteUserFacade.OpenIncomingPackages(client.RemoteId);
        }

        private void ProgressNote_Click(object sender, EventArgs e)
        {
            var form = new ProgressNoteListForm(client); 
            form.ShowDialog();
        }

        /// <summary>
        /// Builds two history decoders for every client in clientIds_, one for general records and
        /// one for visits. For ids [5, 7], four decoders are opened, and the general one of the
        /// client on screen is selected.
        /// </summary>
        private void OpenHistory(object sender, EventArgs e)
        {
            HistoryRecord.HistoryType[] coreGroups = new HistoryRecord.HistoryType[] {
                HistoryRecord.HistoryType.Client, 
                HistoryRecord.HistoryType.ClientEnroll, 
                HistoryRecord.HistoryType.Program,
                HistoryRecord.HistoryType.ClientSchedule, 
                HistoryRecord.HistoryType.ClientScheduleLine, 
                HistoryRecord.HistoryType.MedProfile,
                HistoryRecord.HistoryType.MIF, 
                HistoryRecord.HistoryType.CCNF, 
                HistoryRecord.HistoryType.Letter, 
                HistoryRecord.HistoryType.Diagnosis, 
                HistoryRecord.HistoryType.DiagnosisRecord
            };

            HistoryRecord.HistoryType[] visitGroups = new HistoryRecord.HistoryType[]{ 
                HistoryRecord.HistoryType.SELRABEXVisit, 
                HistoryRecord.HistoryType.RN_Visit, 
                HistoryRecord.HistoryType.EMPVisit 
            };

            // The history type enums are passed to the decoders as uint codes.
            List<uint> core = new List<uint>(); 
            List<uint> visit = new List<uint>();

            foreach (var x in coreGroups)
                core.Add((uint)x); 

            foreach (var x in visitGroups)
                visit.Add((uint)x);

            Common.HistoryRecord.Decoder initDecoder = null; 
            
            List<Common.HistoryRecord.Decoder> list = new List<Common.HistoryRecord.Decoder>();
            var clients = Client.LoadClients( CMN.Adapt.Open, clientIds_.Select( x => (int)x).ToList());
            foreach (var c in clients)
            {
                History.DefaultDecoder coreDecoder = new History.DefaultDecoder(core.ToArray(), c.FullName + ": General");
                History.DefaultDecoder visitDecoder = new History.DefaultDecoder(visit.ToArray(), c.FullName + ": Visits");
                coreDecoder.ObjectId = c.Id;
                // Visit records are matched by the value filter on the client id, not by object
                // id.
                visitDecoder.ObjectId = 0;

                visitDecoder.ValueFilter = "client<=>" + c.Id.ToString();
                if (c.Id == client.Id)
                {
                    // Stays null when the current client is not in clientIds_; with an empty list
                    // no decoders are built at all.
                    initDecoder = coreDecoder;
                }
                list.Add(coreDecoder);
                list.Add(visitDecoder);
            }

            // Any open history window is closed first, so the new decoder list replaces the old
            // one.
            HistoryForm.CloseHistory();
            HistoryForm.Open(list.ToArray());

            HistoryForm.SetDecoder(initDecoder);
        }

        void tbl_GetIdListMember(object sender, DateFieldTable.GetIdListArgs e)
        {
            // The member holds ids as comma-separated text; empty entries are dropped, so "3,,7"
            // gives [3, 7], and a non-numeric entry makes Convert.ToUInt32 throw.
            string[] ids = client.getString(e.Member).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            e.Value = new List<uint>();
            foreach (string id in ids)
                e.Value.Add(Convert.ToUInt32(id));
        }

        void tbl_SetIdListMember(object sender, DateFieldTable.SetIdListArgs e)
        {
            // Skipped during Fill and wiring, and for controls with no member name.
            if (e.Member.Length > 0 && !blockSignals )
            {
                var ids = new List<uint>();
                if (e.NewValue != null)
                    ids = e.NewValue;

                List<string> idStrList = new List<string>();

                foreach (uint id in ids)
                    idStrList.Add(id.ToString());

                IDbConnection cn = DBUtils.OpenConnection;
                IDbTransaction tr = DBUtils.BeginTransaction(cn);
                string errMsg = "";
                // The ids are joined back into text, e.g. [3, 7] becomes "3,7", and written in a
                // single transaction.
                if (client.UpdateMember(cn, tr, e.Member, string.Join(",", idStrList.ToArray()), ref errMsg))
                {
                    tr.Commit();
                    // Clearing Cancel tells the table the write succeeded; after a failed write,
                    // Cancel is left unchanged.
                    e.Cancel = false;
                }
                else
                {
                    tr.Rollback();
                    MessageBox.Show(errMsg);
                }
            }
        }

        void ViewLetters(object sender, EventArgs e)
        {
            Persistence.Facade.Cloud.Common.RemoteUserFacade.OpenLetterList((int)client.Id, "PCS");
        }

        void tbl_ClickButtonMember(object sender, DateFieldTable.ClickButtonArgs e)
        {
            // The service gets the first try; when it returns field names, only those fields are
            // refilled, and the branches below run only for members it does not handle.
            string[] fieldsToFill = Persistence.Forms.Cloud.Common.ClientFormService.ClickButton(client, e.Member, CMN.Adapt.Open);
            if (fieldsToFill != null) {
                foreach (string field in fieldsToFill) {
                    tbl.FillMembers(field);
                }
            }
            else if (e.Member.StartsWith("General.Edit")) {
                RemoteClient(); 
            } 
            else if (e.Member == "Language") {
                // Offers every language with the client's current ones preselected.
                Utils.Dialog.AskItemList form = new Utils.Dialog.AskItemList(Employee.Language.Items.Values.ToArray(), "Id", "Name");
                form.AddValues(Employee.Language.FromIdListItems(client.getString(e.Member)).ToArray());
                if (form.ShowDialog() == DialogResult.OK) {
                    List<string> strIds = new List<string>();
                    foreach (Employee.Language value in form.Values) {
                        strIds.Add(value.Id.ToString());
                    }
                    // On OK, the chosen ids go back as comma-separated text, and the table is told
                    // to apply and refresh the field.
                    e.NewValue = string.Join(",", strIds.ToArray());

                    e.CancelFieldUpdate = false;
                    e.RefreshValue = true;
                }
            }
            else if (e.Member == "refferal") {
                // The field is refreshed only when the screening form reports a change.
                if (Ref.ScreeningForm.Open(DBUtils.OpenConnection, client.FirstName, client.LastName, client.SSNReport))
                    tbl.FillMembers(e.Member);
            } else if (e.Member == "ScheduleLines") {
                var form = new ScheduleItemForm(client);
                form.ShowDialog();
                tbl.FillMembers(e.Member);
            } else if (e.Member == "ICD9") {
                var form = new DiagnosisItemForm(client);
                form.ShowDialog();
                tbl.FillMembers(e.Member);
            } else if (e.Member == "ICD10") {
                // ICD9 and ICD10 open the same diagnosis form.
                var form = new DiagnosisItemForm(client);
                form.ShowDialog();
                tbl.FillMembers(e.Member);
            }
            else if (e.Member == "HoldDate") {
                // Edits the client's hold periods, each with a comment; afterwards every field is
                // refilled, since several may depend on them.
                var form = new Common.StateDataItemForm(client.Id, client.Profile, typeof(Client.HoldItem), Client.HoldItem.Titles, new Client.HoldItem.Factory());
                form.UseComment = true;
                form.ShowDialog();
                tbl.FillMembers();
            }
            else if (e.Member == "EnrollDate" || e.Member == "DischargeDate") {
                // Enroll and discharge dates share one state-history editor.
                var form = new Common.StateDataItemForm(client.Id, client.Profile, typeof(Client.EnrollItem), Client.EnrollItem.Titles, new Client.EnrollItem.Factory());
                form.ShowDialog();
                tbl.FillMembers();
            }
            else if ((e.Member == "Program" || e.Member == "ProgramDate") && client.RemoteId.HasValue) {
                // Programs are the cloud's: a client with no remote id has none to edit.
                ClientLockInProviderListForm form = new ClientLockInProviderListForm(client.RemoteId.Value, () => CMN.Adapt.Open, false, 1);
                form.ShowDialog();
                // Providers are reloaded and sorted by date after the dialog so the refill shows
                // the edited program list.
                client.Providers = Persistence.Facade.Cloud.Common.ClientLockInProviderFacade.Load(CMN.Adapt.Open, new List<int>() { client.RemoteId.Value }).OrderBy(d => d.Date).ToList();
                tbl.FillMembers();

            }

            else if (e.Member == "CCPFrom" || e.Member == "CCPTo")
            {
                if (client != null)
                {
                    var form = new CCPItemForm(client);
                    form.ShowDialog();
                    tbl.FillMembers();
                }
            }

            else if (e.Member == "map")
            {
                // Builds a directions request from the company address to the client's real
                // address; the destination is empty when there is no real address.
                var from = Company.Address + ", " + Company.City + ", " + Company.State + " " + Company.Zip;
                var dest = Persistence.Facade.Common.Services.ClientAddressService.GetReal(client)?.MapAddress ?? "";
                // Both addresses are escaped so commas and spaces survive in the query string;
                // Process.Start opens the URL with the default handler.
                var url = string.Format(@"http://maps.google.com/maps?f=d&source=s_d&saddr={0}&daddr={1}&hl=en&output=html", Uri.EscapeDataString(from), Uri.EscapeDataString(dest));
                
                Process.Start(url);
            }
        }

        /// <summary>
        /// Copies the six legal address parts into the real address ("r_") members in a single
        /// transaction. The local ok hides the field of the same name, so the form's ok flag is
        /// untouched.
        /// </summary>
        void CopyFromLegalAddress(object sender, EventArgs e)
        {
            IDbConnection cn = DBUtils.OpenConnection;
            IDbTransaction tr = DBUtils.BeginTransaction(cn);
            string errMsg = "";
            var legalAdress = Persistence.Facade.Common.Services.ClientAddressService.GetLegal(client);
            bool ok = client.UpdateMember(cn, tr, "r_address", legalAdress.Address, ref errMsg);
            // Each step runs only while every earlier one succeeded; after the first failure the
            // rest are skipped and errMsg holds that failure.
            ok = ok ? client.UpdateMember(cn, tr, "r_room", legalAdress.Room, ref errMsg) : ok;
            ok = ok ? client.UpdateMember(cn, tr, "r_city", legalAdress.City, ref errMsg) : ok;
            ok = ok ? client.UpdateMember(cn, tr, "r_state", legalAdress.State, ref errMsg) : ok;
            ok = ok ? client.UpdateMember(cn, tr, "r_zip", legalAdress.Zip, ref errMsg) : ok;
            ok = ok ? client.UpdateMember(cn, tr, "r_county", legalAdress.CountyId, ref errMsg) : ok;

            if (ok){
                tr.Commit();
            } else {
                tr.Rollback();
                // After a rollback the client is reloaded from the store so the fields show the
                // stored values.
                client = Client.Load((int)client.Id);
                MessageBox.Show(errMsg);
            }
            tbl.FillMembers("r_");
        }

        void ShowLegalAddress(object sender, EventArgs e)
        {
            // Both addresses must sit inside GroupBoxes; the two buttons show one box and hide the
            // other.
            GroupBox legalBox = tbl.get("legalAddress").Parent as GroupBox;
            GroupBox realBox = tbl.get("realAddress").Parent as GroupBox;

            legalBox.Visible = true;
            realBox.Visible = false;

            // The pink highlight is not undone by ShowRealAddress, so it stays once the legal
            // address has been shown.
            legalBox.BackColor = Color.Pink; 
        }

        void ShowRealAddress(object sender, EventArgs e)
        {
            GroupBox legalBox = tbl.get("legalAddress").Parent as GroupBox;
            GroupBox realBox = tbl.get("realAddress").Parent as GroupBox;

            legalBox.Visible = false;
            realBox.Visible = true;
        }

        void btnCIPrint_Click(object sender, EventArgs e)
        {
            if (client != null) {
                // The report is built for today's date and opened as a preview.
                Reports.ClientInformation report = new Reports.ClientInformation(client, DateTime.Now.Date);
                report.Preview();
            }
        }

        void btnCEIPrint_Click(object sender, EventArgs e)
        {
            if (client != null) {
                Reports.ClientEmergencyInformation report = new Reports.ClientEmergencyInformation(client, DateTime.Now.Date);
                report.Preview();
            }
        }

        /// <summary>
        /// The service gets the first try, then the special members, then the client's generic
        /// getter. An empty member name leaves e.Value as the table passed it.
        /// </summary>
        void tbl_GetValueMember(object sender, DateFieldTable.GetValueArgs e)
        {
            bool handled = Persistence.Forms.Cloud.Common.ClientFormService.GetValue(client, e.Member, ref e.Value);
            if (handled)
                return;
            else if (e.Member == "Language") {
                // Stored language ids are turned into names joined by commas.
                e.Value = string.Join(",", Employee.Language.FromIdListNames(client.getString(e.Member)));
            } else if (e.Member == "refferal") {
                uint id = Ref.ScreeningForm.GetRef(client.SSNReport, DBUtils.OpenConnection);
                // The referral is found by the client's SSN; an id missing from Refs shows as an
                // empty string.
                e.Value = Ref.Refferal.Refs.ContainsKey(id) ? Ref.Refferal.Refs[id].Name : "";
            } else if (e.Member.Length > 0) {
                e.Value = client.getValue(e.Member);
            }
        }

        void btnChangeClient_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            // The Tag is set only when Fill enables the button, so a button that was never enabled
            // does nothing.
            if (btn != null && btn.Tag != null){
                uint id = Convert.ToUInt32(btn.Tag);
                LoadClient(id);
            }
        }

        void tbl_SetValueMember(object sender, DateFieldTable.SetValueArgs e)
        {
            // Same write pattern as the id-list handler: one member per transaction, with Cancel
            // cleared only on commit.
            if (e.Member.Length > 0 && !blockSignals ) {
                IDbConnection cn = DBUtils.OpenConnection;
                IDbTransaction tr = DBUtils.BeginTransaction(cn);
                string errMsg = "";
                if (client.UpdateMember(cn, tr, e.Member, e.NewValue, ref errMsg))
                {
                    tr.Commit();
                    e.Cancel = false;
                }
                else {
                    tr.Rollback();
                    MessageBox.Show(errMsg);
                }
            }
        }

        void tbl_GetTextMember(object sender, DateFieldTable.GetTextArgs e)
        {
            if (e.Member.Length > 0)
            {
                // The result is null when the member's value is not a string.
                e.Text = client.get(e.Member) as string; 
            }
        }

        void tbl_SetDateMember(object sender, DateFieldTable.SetDateArgs e)
        {
            // Date edits are written with the same per-member transaction as other values.
            if (e.Member.Length > 0 && !blockSignals){
                IDbConnection cn = DBUtils.OpenConnection;
                IDbTransaction tr = DBUtils.BeginTransaction(cn);
                string errMsg = "";
                if (client.UpdateMember(cn, tr, e.Member, e.NewValue, ref errMsg))
                {
                    tr.Commit();
                    e.Cancel = false;
                }
                else {
                    tr.Rollback();
                    MessageBox.Show(errMsg);
                }
            }
        }

        /// <summary>
        /// Turns the Registration button red with white text and appends the date of the first
        /// incomplete remote package in MM/dd/yyyy form; with none left, it gets the default colors
        /// and plain text.
        /// </summary>
        private void FillRegDocsInfo()
        {
            Button registrationBtn = tbl.get("btnRegistration") as Button;
            if (registrationBtn != null)
            {
                var firstIncomplete = RegDoc.Document.FirstIncompleteRemotePackage(Persistence.Facade.Common.ApplicationService.Current.CloudConnection, client.RemoteId);
                registrationBtn.BackColor = firstIncomplete == null ? SystemColors.ButtonFace : Color.Red;
                registrationBtn.ForeColor = firstIncomplete == null ? SystemColors.WindowText : Color.White;
                registrationBtn.Text = "Registration" + (firstIncomplete == null ? "" : " (" + firstIncomplete.Value.ToString("MM/dd/yyyy") + ")");
            }
        }

        void tbl_GetDateMember(object sender, DateFieldTable.GetDateArgs e)
        {
            if (e.Member.Length > 0)
            {
                // The result is null when the member is not a DTime.
                e.date = client.get(e.Member) as DTime;
            }
        }

        /// <summary>
        /// Refills every field with signals blocked, then enables navigation from the client's
        /// position. For ids [4, 9, 12] and client 9, the index is 1, so prior gets Tag 4 and next
        /// gets Tag 12. Client 4 keeps prior disabled, and a client not in the list (index -1)
        /// keeps both disabled. Always returns true.
        /// </summary>
        bool Fill(Client client)
        {
            blockSignals = true;
            tbl.FillMembers();
            FillRegDocsInfo();
            ResetPhoto();
            blockSignals = false;

            // Both buttons are disabled first so that stale Tags from the previous client are
            // never used.
            tbl.get("btnPriorClient").Enabled = false;
            tbl.get("btnNextClient").Enabled = false;
          
            if ( clientIds_.Count > 0 ){
                int index = clientIds_.IndexOf( client.Id);
                if ( index > 0) {
                    tbl.get("btnPriorClient").Enabled = true;
                    tbl.get("btnPriorClient").Tag = clientIds_[index - 1];
                }
                if( index >= 0 && index < clientIds_.Count - 1) {
                    tbl.get("btnNextClient").Enabled = true;
                    tbl.get("btnNextClient").Tag = clientIds_[index + 1];
                }
            }
            return true;
        }

        /// <summary>
        /// Clears the picture, and for a client with a remote id, loads one from the remote picture
        /// URL built from the hashed Medicaid number. Any exception from hashing or loading is
        /// caught, so the photo stays empty.
        /// </summary>
        private void ResetPhoto()
        {
            if (photo != null) photo.Image = null;
            if (photo != null && client.RemoteId.HasValue){
                photo.Width = 200; 
                photo.Height = 400; 
                try {
                    var medicaidHash = FileNetworkItem.EncryptMedicaid(client.Medicaid); 
                    photo.Load(KDC.Persistence.Facade.Cloud.Common.RemoteUserFacade.ClientPictureUrl(medicaidHash));
                } catch (Exception) {

                } 
            }
        }

        /// <summary>
        /// True while MakeEvents or Fill runs; the Set handlers check it so that values the code
        /// fills in are not written back.
        /// </summary>
        bool blockSignals = false;
        /// <summary>
        /// Becomes true only when the constructor completes setup; LoadClient refuses to load
        /// before then.
        /// </summary>
        bool ok = false;
        /// <summary>
        /// Created in the constructor only when the layout has a tblPhoto panel.
        /// </summary>
        PictureBox photo = null;
    }
}
