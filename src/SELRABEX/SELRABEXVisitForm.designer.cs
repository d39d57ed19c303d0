namespace SELRABEX
{
    partial class SELRABEXVisitForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnDate = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cobEmployees = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cobStatuses = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btnShift = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.teComment = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.btnClient = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.cobCancel = new System.Windows.Forms.ComboBox();
            this.btnLetter = new System.Windows.Forms.Button();
            this.chkWarning = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.btnPrivate = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.btnUnitType = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.cobSubType = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // btnDate
            // 
            this.btnDate.Location = new System.Drawing.Point(80, 16);
            this.btnDate.Name = "btnDate";
            this.btnDate.Size = new System.Drawing.Size(94, 23);
            this.btnDate.TabIndex = 0;
            this.btnDate.UseVisualStyleBackColor = true;
            this.btnDate.Click += new System.EventHandler(this.btnDate_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(38, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Date:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(35, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Client:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 81);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Employee:";
            // 
            // cobEmployees
            // 
            this.cobEmployees.DisplayMember = "FullName";
            this.cobEmployees.FormattingEnabled = true;
            this.cobEmployees.Location = new System.Drawing.Point(81, 78);
            this.cobEmployees.Name = "cobEmployees";
            this.cobEmployees.Size = new System.Drawing.Size(474, 21);
            this.cobEmployees.TabIndex = 5;
            this.cobEmployees.SelectedIndexChanged += new System.EventHandler(this.cobEmployees_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(29, 111);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(40, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Status:";
            // 
            // cobStatuses
            // 
            this.cobStatuses.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobStatuses.FormattingEnabled = true;
            this.cobStatuses.Location = new System.Drawing.Point(81, 105);
            this.cobStatuses.Name = "cobStatuses";
            this.cobStatuses.Size = new System.Drawing.Size(474, 21);
            this.cobStatuses.TabIndex = 7;
            this.cobStatuses.SelectedIndexChanged += new System.EventHandler(this.cobStatuses_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(177, 21);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(33, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Time:";
            // 
            // btnShift
            // 
            this.btnShift.Location = new System.Drawing.Point(208, 16);
            this.btnShift.Name = "btnShift";
            this.btnShift.Size = new System.Drawing.Size(124, 23);
            this.btnShift.TabIndex = 9;
            this.btnShift.UseVisualStyleBackColor = true;
            this.btnShift.Click += new System.EventHandler(this.btnShift_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 205);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(54, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Comment:";
            // 
            // teComment
            // 
            this.teComment.Location = new System.Drawing.Point(81, 205);
            this.teComment.MaxLength = 1000;
            this.teComment.Multiline = true;
            this.teComment.Name = "teComment";
            this.teComment.Size = new System.Drawing.Size(474, 149);
            this.teComment.TabIndex = 11;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(80, 360);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 12;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(480, 361);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 13;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // btnClient
            // 
            this.btnClient.Location = new System.Drawing.Point(81, 51);
            this.btnClient.Name = "btnClient";
            this.btnClient.Size = new System.Drawing.Size(474, 23);
            this.btnClient.TabIndex = 14;
            this.btnClient.UseVisualStyleBackColor = true;
            this.btnClient.Click += new System.EventHandler(this.btnClient_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.btnDelete.Location = new System.Drawing.Point(220, 361);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.TabIndex = 15;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.button3_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(17, 139);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(43, 13);
            this.label7.TabIndex = 16;
            this.label7.Text = "Cancel:";
            // 
            // cobCancel
            // 
            this.cobCancel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobCancel.FormattingEnabled = true;
            this.cobCancel.Location = new System.Drawing.Point(82, 134);
            this.cobCancel.Name = "cobCancel";
            this.cobCancel.Size = new System.Drawing.Size(474, 21);
            this.cobCancel.TabIndex = 17;
            // 
            // btnLetter
            // 
            this.btnLetter.Location = new System.Drawing.Point(2, 221);
            this.btnLetter.Name = "btnLetter";
            this.btnLetter.Size = new System.Drawing.Size(67, 38);
            this.btnLetter.TabIndex = 18;
            this.btnLetter.Text = "MIF/CCNF";
            this.btnLetter.UseVisualStyleBackColor = true;
            this.btnLetter.Click += new System.EventHandler(this.btnLetter_Click);
            // 
            // chkWarning
            // 
            this.chkWarning.AutoSize = true;
            this.chkWarning.BackColor = System.Drawing.Color.Gold;
            this.chkWarning.ForeColor = System.Drawing.Color.Red;
            this.chkWarning.Location = new System.Drawing.Point(2, 278);
            this.chkWarning.Name = "chkWarning";
            this.chkWarning.Size = new System.Drawing.Size(79, 17);
            this.chkWarning.TabIndex = 19;
            this.chkWarning.Text = "WARNING";
            this.chkWarning.UseVisualStyleBackColor = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(15, 173);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(56, 13);
            this.label8.TabIndex = 21;
            this.label8.Text = "PRIVATE:";
            // 
            // btnPrivate
            // 
            this.btnPrivate.Location = new System.Drawing.Point(82, 161);
            this.btnPrivate.Name = "btnPrivate";
            this.btnPrivate.Size = new System.Drawing.Size(474, 35);
            this.btnPrivate.TabIndex = 22;
            this.btnPrivate.UseVisualStyleBackColor = true;
            this.btnPrivate.Click += new System.EventHandler(this.btnPrivate_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(336, 21);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(29, 13);
            this.label9.TabIndex = 24;
            this.label9.Text = "Unit:";
            // 
            // btnUnitType
            // 
            this.btnUnitType.Location = new System.Drawing.Point(365, 17);
            this.btnUnitType.Name = "btnUnitType";
            this.btnUnitType.Size = new System.Drawing.Size(75, 23);
            this.btnUnitType.TabIndex = 25;
            this.btnUnitType.UseVisualStyleBackColor = true;
            this.btnUnitType.Click += new System.EventHandler(this.btnUnitType_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(443, 21);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(64, 13);
            this.label10.TabIndex = 26;
            this.label10.Text = "SELRABEX\\EPSS:";
            // 
            // cobSubType
            // 
            this.cobSubType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobSubType.FormattingEnabled = true;
            this.cobSubType.Location = new System.Drawing.Point(505, 18);
            this.cobSubType.Name = "cobSubType";
            this.cobSubType.Size = new System.Drawing.Size(51, 21);
            this.cobSubType.TabIndex = 27;
            // 
            // SELRABEXVisitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(568, 414);
            this.Controls.Add(this.cobSubType);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.btnUnitType);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.btnPrivate);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.chkWarning);
            this.Controls.Add(this.btnLetter);
            this.Controls.Add(this.cobCancel);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnClient);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.teComment);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnShift);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cobStatuses);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cobEmployees);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnDate);
            this.Name = "SELRABEXVisitForm";
            this.Text = "SELRABEXVisitForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SELRABEXVisitForm_FormClosing);
            this.Load += new System.EventHandler(this.SELRABEXVisitForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnDate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cobEmployees;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cobStatuses;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnShift;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox teComment;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button btnClient;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cobCancel;
        private System.Windows.Forms.Button btnLetter;
        private System.Windows.Forms.CheckBox chkWarning;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button btnPrivate;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button btnUnitType;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cobSubType;
    }
}
