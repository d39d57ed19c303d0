namespace SELRABEX
{
  partial class MonthlyReport
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
      this.gvTable = new System.Windows.Forms.DataGridView();
      this.cPrint = new System.Windows.Forms.DataGridViewCheckBoxColumn();
      this.cDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cLen = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cReasonLetter = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cReasonName = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cReport = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cReportDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cLetterDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cLetter = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.button1 = new System.Windows.Forms.Button();
      this.button2 = new System.Windows.Forms.Button();
      this.gbP1 = new System.Windows.Forms.GroupBox();
      this.cobProviders = new System.Windows.Forms.ComboBox();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn10 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.button3 = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.gvTable)).BeginInit();
      this.gbP1.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // gvTable
      // 
      this.gvTable.AllowUserToAddRows = false;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.gvTable.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.gvTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.gvTable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cPrint,
            this.cDate,
            this.cStatus,
            this.cLen,
            this.cReasonLetter,
            this.cReasonName,
            this.cReport,
            this.cReportDate,
            this.cLetterDate,
            this.cLetter});
      this.tableLayoutPanel1.SetColumnSpan(this.gvTable, 2);
      dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
      dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      this.gvTable.DefaultCellStyle = dataGridViewCellStyle2;
      this.gvTable.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gvTable.Location = new System.Drawing.Point(3, 99);
      this.gvTable.Name = "gvTable";
      dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.gvTable.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
      this.gvTable.Size = new System.Drawing.Size(1230, 307);
      this.gvTable.TabIndex = 0;
      this.gvTable.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gvTable_CellDoubleClick);
      this.gvTable.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.gvTable_CellEndEdit);
      this.gvTable.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gvTable_CellMouseDoubleClick);
      // 
      // cPrint
      // 
      this.cPrint.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      this.cPrint.HeaderText = "Print";
      this.cPrint.Name = "cPrint";
      this.cPrint.ReadOnly = false;
      this.cPrint.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.cPrint.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
      this.cPrint.Width = 53;
      // 
      // cDate
      // 
      this.cDate.HeaderText = "Date";
      this.cDate.Name = "cDate";
      this.cDate.ReadOnly = true;
      // 
      // cStatus
      // 
      this.cStatus.HeaderText = "Status";
      this.cStatus.Name = "cStatus";
      this.cStatus.ReadOnly = true;
      // 
      // cLen
      // 
      this.cLen.HeaderText = "Length";
      this.cLen.Name = "cLen";
      this.cLen.ReadOnly = true;
      // 
      // cReasonLetter
      // 
      this.cReasonLetter.HeaderText = "Cancel Type";
      this.cReasonLetter.Name = "cReasonLetter";
      this.cReasonLetter.ReadOnly = true;
      this.cReasonLetter.Width = 92;
      // 
      // cReasonName
      // 
      this.cReasonName.HeaderText = "Cancel Name";
      this.cReasonName.Name = "cReasonName";
      this.cReasonName.ReadOnly = true;
      this.cReasonName.Width = 96;
      // 
      // cReport
      // 
      this.cReport.HeaderText = "Report";
      this.cReport.Name = "cReport";
      this.cReport.ReadOnly = true;
      this.cReport.Width = 250;
      // 
      // cReportDate
      // 
      this.cReportDate.HeaderText = "Interval";
      this.cReportDate.Name = "cReportDate";
      this.cReportDate.ReadOnly = true;
      this.cReportDate.Width = 67;
      // 
      // cLetterDate
      // 
      this.cLetterDate.HeaderText = "Letter";
      this.cLetterDate.Name = "cLetterDate";
      this.cLetterDate.ReadOnly = true;
      // 
      // cLetter
      // 
      this.cLetter.HeaderText = "Letter Text";
      this.cLetter.Name = "cLetter";
      this.cLetter.ReadOnly = true;
      this.cLetter.Width = 250;
      // 
      // button1
      // 
      this.button1.AutoSize = true;
      this.tableLayoutPanel1.SetColumnSpan(this.button1, 2);
      this.button1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.button1.Location = new System.Drawing.Point(3, 3);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(1230, 23);
      this.button1.TabIndex = 1;
      this.button1.Text = "SAVE";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // button2
      // 
      this.button2.AutoSize = true;
      this.button2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.button2.Location = new System.Drawing.Point(3, 32);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(194, 61);
      this.button2.TabIndex = 2;
      this.button2.Text = "PRINT";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.Click += new System.EventHandler(this.button2_Click);
      // 
      // gbP1
      // 
      this.gbP1.AutoSize = true;
      this.gbP1.Controls.Add(this.button3);
      this.gbP1.Controls.Add(this.cobProviders);
      this.gbP1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gbP1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.gbP1.Location = new System.Drawing.Point(203, 32);
      this.gbP1.Name = "gbP1";
      this.gbP1.Size = new System.Drawing.Size(1030, 61);
      this.gbP1.TabIndex = 5;
      this.gbP1.TabStop = false;
      // 
      // cobProviders
      // 
      this.cobProviders.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cobProviders.FormattingEnabled = true;
      this.cobProviders.Location = new System.Drawing.Point(14, 19);
      this.cobProviders.Name = "cobProviders";
      this.cobProviders.Size = new System.Drawing.Size(687, 21);
      this.cobProviders.TabIndex = 5;
      this.cobProviders.SelectedIndexChanged += new System.EventHandler(this.cobProviders_SelectedIndexChanged);
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 2;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 1036F));
      this.tableLayoutPanel1.Controls.Add(this.gvTable, 0, 3);
      this.tableLayoutPanel1.Controls.Add(this.button1, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.button2, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.gbP1, 1, 1);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 4;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.Size = new System.Drawing.Size(1236, 409);
      this.tableLayoutPanel1.TabIndex = 1;
      // 
      // dataGridViewTextBoxColumn1
      // 
      this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      this.dataGridViewTextBoxColumn1.HeaderText = "Date";
      this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
      this.dataGridViewTextBoxColumn1.ReadOnly = true;
      // 
      // dataGridViewTextBoxColumn2
      // 
      this.dataGridViewTextBoxColumn2.HeaderText = "Length";
      this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
      this.dataGridViewTextBoxColumn2.ReadOnly = true;
      // 
      // dataGridViewTextBoxColumn3
      // 
      this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      this.dataGridViewTextBoxColumn3.HeaderText = "Cancel Type";
      this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
      this.dataGridViewTextBoxColumn3.ReadOnly = true;
      // 
      // dataGridViewTextBoxColumn4
      // 
      this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      this.dataGridViewTextBoxColumn4.HeaderText = "Cancel Name";
      this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
      this.dataGridViewTextBoxColumn4.ReadOnly = true;
      // 
      // dataGridViewTextBoxColumn5
      // 
      this.dataGridViewTextBoxColumn5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      this.dataGridViewTextBoxColumn5.HeaderText = "Comment";
      this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
      this.dataGridViewTextBoxColumn5.ReadOnly = true;
      // 
      // dataGridViewTextBoxColumn6
      // 
      this.dataGridViewTextBoxColumn6.HeaderText = "Letter Text";
      this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
      this.dataGridViewTextBoxColumn6.ReadOnly = true;
      this.dataGridViewTextBoxColumn6.Width = 250;
      // 
      // dataGridViewTextBoxColumn7
      // 
      this.dataGridViewTextBoxColumn7.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      this.dataGridViewTextBoxColumn7.HeaderText = "Letter Text";
      this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
      this.dataGridViewTextBoxColumn7.ReadOnly = true;
      // 
      // dataGridViewTextBoxColumn8
      // 
      this.dataGridViewTextBoxColumn8.HeaderText = "Letter Text";
      this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
      this.dataGridViewTextBoxColumn8.ReadOnly = true;
      this.dataGridViewTextBoxColumn8.Width = 250;
      // 
      // dataGridViewTextBoxColumn9
      // 
      this.dataGridViewTextBoxColumn9.HeaderText = "Letter Text";
      this.dataGridViewTextBoxColumn9.Name = "dataGridViewTextBoxColumn9";
      this.dataGridViewTextBoxColumn9.ReadOnly = true;
      this.dataGridViewTextBoxColumn9.Width = 250;
      // 
      // dataGridViewTextBoxColumn10
      // 
      this.dataGridViewTextBoxColumn10.HeaderText = "Print";
      this.dataGridViewTextBoxColumn10.Name = "dataGridViewTextBoxColumn10";
      // 
      // button3
      // 
      this.button3.Location = new System.Drawing.Point(743, 19);
      this.button3.Name = "button3";
      this.button3.Size = new System.Drawing.Size(75, 23);
      this.button3.TabIndex = 6;
      this.button3.Text = "Refresh";
      this.button3.UseVisualStyleBackColor = true;
      this.button3.Click += new System.EventHandler(this.button3_Click);
      // 
      // MonthlyReport
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1236, 409);
      this.Controls.Add(this.tableLayoutPanel1);
      this.Name = "MonthlyReport";
      this.Text = "MonthlyReport";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MonthlyReport_FormClosing);
      this.Load += new System.EventHandler(this.MonthlyReport_Load);
      ((System.ComponentModel.ISupportInitialize)(this.gvTable)).EndInit();
      this.gbP1.ResumeLayout(false);
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.DataGridView gvTable;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.GroupBox gbP1;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn9;
    private System.Windows.Forms.ComboBox cobProviders;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn10;
    private System.Windows.Forms.DataGridViewCheckBoxColumn cPrint;
    private System.Windows.Forms.DataGridViewTextBoxColumn cDate;
    private System.Windows.Forms.DataGridViewTextBoxColumn cStatus;
    private System.Windows.Forms.DataGridViewTextBoxColumn cLen;
    private System.Windows.Forms.DataGridViewTextBoxColumn cReasonLetter;
    private System.Windows.Forms.DataGridViewTextBoxColumn cReasonName;
    private System.Windows.Forms.DataGridViewTextBoxColumn cReport;
    private System.Windows.Forms.DataGridViewTextBoxColumn cReportDate;
    private System.Windows.Forms.DataGridViewTextBoxColumn cLetterDate;
    private System.Windows.Forms.DataGridViewTextBoxColumn cLetter;
    private System.Windows.Forms.Button button3;
  }
}
