namespace JALLETEC
{
    partial class frmMain
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the controls, lays them out and wires their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblDateAndTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblWebsite = new System.Windows.Forms.ToolStripStatusLabel();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
            this.cmbComPort = new System.Windows.Forms.ComboBox();
            this.cmbBaudRate = new System.Windows.Forms.ComboBox();
            this.cmbParity = new System.Windows.Forms.ComboBox();
            this.txtDataBits = new System.Windows.Forms.TextBox();
            this.txtStopBit = new System.Windows.Forms.TextBox();
            this.txtCsvAyraci = new System.Windows.Forms.TextBox();
            this.txtNumberOfTry = new System.Windows.Forms.TextBox();
            this.txtWaitTime = new System.Windows.Forms.TextBox();
            this.picLanguages = new System.Windows.Forms.PictureBox();
            this.picExit = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.chkApplicationReset = new System.Windows.Forms.CheckBox();
            this.chkSendNke = new System.Windows.Forms.CheckBox();
            this.chkMultiTelegram = new System.Windows.Forms.CheckBox();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridControl2 = new DevExpress.XtraGrid.GridControl();
            this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.rchHexKod = new System.Windows.Forms.RichTextBox();
            this.lblSayacSayisi = new System.Windows.Forms.Label();
            this.lblButonStatus = new System.Windows.Forms.Label();
            this.lblStatusIdle = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton2 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton3 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton4 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton5 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton6 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton7 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton8 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton9 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton10 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton11 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton12 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton13 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton14 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton15 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton16 = new DevExpress.XtraEditors.SimpleButton();
            this.picCalis = new DevExpress.XtraEditors.SimpleButton();
            this.picBosta = new DevExpress.XtraEditors.SimpleButton();
            this.ekleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sonaEkleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readSlave = new System.Windows.Forms.ToolStripMenuItem();
            this.readPrimaryAddrToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSlaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearSlavesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sNDNKEToAddrToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sNDNKEToAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.applicationResetToAddrToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.applicationResetToAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAddrViaIDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setIDViaAddrToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1.SuspendLayout();
            this.panelControl1.SuspendLayout();
            this.panelControl2.SuspendLayout();
            this.panelControl3.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLanguages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picExit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl2)).BeginInit();
            this.SuspendLayout();
            // statusStrip1
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.lblStatus, this.lblDateAndTime, this.lblWebsite });
            this.statusStrip1.Name = "statusStrip1";
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Spring = true;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblDateAndTime.Name = "lblDateAndTime";
            this.lblWebsite.IsLink = true;
            this.lblWebsite.Name = "lblWebsite";
            this.lblWebsite.Click += new System.EventHandler(this.lblWebsite_Click);
            this.lblWebsite.MouseEnter += new System.EventHandler(this.lblWebsite_MouseEnter);
            // panelControl1
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(1280, 120);
            this.panelControl1.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.label1, this.cmbComPort, this.simpleButton1, this.label2, this.cmbBaudRate, this.label3, this.cmbParity,
                this.label4, this.txtDataBits, this.label5, this.txtStopBit, this.simpleButton2, this.picLanguages, this.picExit,
                this.label8, this.txtNumberOfTry, this.label9, this.txtWaitTime, this.label7, this.txtCsvAyraci,
                this.chkApplicationReset, this.chkSendNke, this.chkMultiTelegram, this.label6, this.lblSayacSayisi,
                this.simpleButton3, this.simpleButton4, this.simpleButton5, this.simpleButton8, this.simpleButton9, this.simpleButton10,
                this.simpleButton11, this.simpleButton6, this.simpleButton7, this.picCalis, this.lblButonStatus, this.picBosta, this.lblStatusIdle });
            // label1
            this.label1.Location = new System.Drawing.Point(10, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 15);
            this.label1.Text = "COM Port:";
            this.label1.AutoSize = true;
            // cmbComPort
            this.cmbComPort.Location = new System.Drawing.Point(80, 8);
            this.cmbComPort.Name = "cmbComPort";
            this.cmbComPort.Size = new System.Drawing.Size(130, 23);
            this.cmbComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // simpleButton1
            this.simpleButton1.Location = new System.Drawing.Point(215, 6);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(110, 27);
            this.simpleButton1.Text = "Refresh Ports";
            this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
            // label2
            this.label2.Location = new System.Drawing.Point(335, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 15);
            this.label2.Text = "Baud Rate:";
            this.label2.AutoSize = true;
            // cmbBaudRate
            this.cmbBaudRate.Location = new System.Drawing.Point(405, 8);
            this.cmbBaudRate.Name = "cmbBaudRate";
            this.cmbBaudRate.Size = new System.Drawing.Size(90, 23);
            this.cmbBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaudRate.Items.AddRange(new object[] { "300", "2400", "4800", "9600", "19200", "38400" });
            // label3
            this.label3.Location = new System.Drawing.Point(505, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 15);
            this.label3.Text = "Parity:";
            this.label3.AutoSize = true;
            // cmbParity
            this.cmbParity.Location = new System.Drawing.Point(555, 8);
            this.cmbParity.Name = "cmbParity";
            this.cmbParity.Size = new System.Drawing.Size(80, 23);
            this.cmbParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbParity.Items.AddRange(new object[] { "Even", "None", "Odd" });
            // label4
            this.label4.Location = new System.Drawing.Point(645, 12);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 15);
            this.label4.Text = "Data Bits:";
            this.label4.AutoSize = true;
            // txtDataBits
            this.txtDataBits.Location = new System.Drawing.Point(710, 8);
            this.txtDataBits.Name = "txtDataBits";
            this.txtDataBits.Size = new System.Drawing.Size(35, 23);
            this.txtDataBits.Text = "8";
            // label5
            this.label5.Location = new System.Drawing.Point(755, 12);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(60, 15);
            this.label5.Text = "Stop Bit:";
            this.label5.AutoSize = true;
            // txtStopBit
            this.txtStopBit.Location = new System.Drawing.Point(815, 8);
            this.txtStopBit.Name = "txtStopBit";
            this.txtStopBit.Size = new System.Drawing.Size(35, 23);
            this.txtStopBit.Text = "1";
            // simpleButton2
            this.simpleButton2.Location = new System.Drawing.Point(860, 6);
            this.simpleButton2.Name = "simpleButton2";
            this.simpleButton2.Size = new System.Drawing.Size(100, 27);
            this.simpleButton2.Text = "Test Port";
            this.simpleButton2.Click += new System.EventHandler(this.simpleButton2_Click);
            // picLanguages
            this.picLanguages.Location = new System.Drawing.Point(1180, 6);
            this.picLanguages.Name = "picLanguages";
            this.picLanguages.Size = new System.Drawing.Size(40, 40);
            this.picLanguages.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.picLanguages.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picLanguages.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLanguages.TabStop = false;
            this.picLanguages.Click += new System.EventHandler(this.picLanguages_Click);
            // picExit
            this.picExit.Location = new System.Drawing.Point(1230, 6);
            this.picExit.Name = "picExit";
            this.picExit.Size = new System.Drawing.Size(40, 40);
            this.picExit.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.picExit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picExit.Image = global::JALLETEC.Properties.Resources.exit;
            this.picExit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picExit.TabStop = false;
            this.picExit.Click += new System.EventHandler(this.picExit_Click);
            // label8
            this.label8.Location = new System.Drawing.Point(10, 48);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(105, 15);
            this.label8.Text = "Number of Tries:";
            this.label8.AutoSize = true;
            // txtNumberOfTry
            this.txtNumberOfTry.Location = new System.Drawing.Point(120, 44);
            this.txtNumberOfTry.Name = "txtNumberOfTry";
            this.txtNumberOfTry.Size = new System.Drawing.Size(50, 23);
            this.txtNumberOfTry.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNumberOfTry_KeyPress);
            this.txtNumberOfTry.TextChanged += new System.EventHandler(this.txtNumberOfTry_TextChanged);
            // label9
            this.label9.Location = new System.Drawing.Point(180, 48);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(100, 15);
            this.label9.Text = "Wait Time (ms):";
            this.label9.AutoSize = true;
            // txtWaitTime
            this.txtWaitTime.Location = new System.Drawing.Point(285, 44);
            this.txtWaitTime.Name = "txtWaitTime";
            this.txtWaitTime.Size = new System.Drawing.Size(60, 23);
            this.txtWaitTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtWaitTime_KeyPress);
            this.txtWaitTime.TextChanged += new System.EventHandler(this.txtWaitTime_TextChanged);
            // label7
            this.label7.Location = new System.Drawing.Point(355, 48);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(95, 15);
            this.label7.Text = "CSV Separator:";
            this.label7.AutoSize = true;
            // txtCsvAyraci
            this.txtCsvAyraci.Location = new System.Drawing.Point(455, 44);
            this.txtCsvAyraci.Name = "txtCsvAyraci";
            this.txtCsvAyraci.Size = new System.Drawing.Size(30, 23);
            this.txtCsvAyraci.Text = ";";
            // chkApplicationReset
            this.chkApplicationReset.Location = new System.Drawing.Point(500, 44);
            this.chkApplicationReset.Name = "chkApplicationReset";
            this.chkApplicationReset.Size = new System.Drawing.Size(150, 24);
            this.chkApplicationReset.Text = "Application Reset";
            this.chkApplicationReset.BackColor = System.Drawing.Color.Khaki;
            this.chkApplicationReset.CheckedChanged += new System.EventHandler(this.chkApplicationReset_CheckedChanged);
            // chkSendNke
            this.chkSendNke.Location = new System.Drawing.Point(655, 44);
            this.chkSendNke.Name = "chkSendNke";
            this.chkSendNke.Size = new System.Drawing.Size(130, 24);
            this.chkSendNke.Text = "Send SND_NKE";
            this.chkSendNke.BackColor = System.Drawing.Color.Khaki;
            this.chkSendNke.CheckedChanged += new System.EventHandler(this.chkSendNke_CheckedChanged);
            // chkMultiTelegram
            this.chkMultiTelegram.Location = new System.Drawing.Point(790, 44);
            this.chkMultiTelegram.Name = "chkMultiTelegram";
            this.chkMultiTelegram.Size = new System.Drawing.Size(130, 24);
            this.chkMultiTelegram.Text = "Multi Telegram";
            this.chkMultiTelegram.BackColor = System.Drawing.Color.Khaki;
            this.chkMultiTelegram.CheckedChanged += new System.EventHandler(this.chkMultiTelegram_CheckedChanged);
            // label6
            this.label6.Location = new System.Drawing.Point(935, 48);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(50, 15);
            this.label6.Text = "Meters:";
            this.label6.AutoSize = true;
            // lblSayacSayisi
            this.lblSayacSayisi.Location = new System.Drawing.Point(990, 48);
            this.lblSayacSayisi.Name = "lblSayacSayisi";
            this.lblSayacSayisi.Size = new System.Drawing.Size(15, 15);
            this.lblSayacSayisi.Text = "0";
            this.lblSayacSayisi.AutoSize = true;
            // simpleButton3
            this.simpleButton3.Location = new System.Drawing.Point(10, 80);
            this.simpleButton3.Name = "simpleButton3";
            this.simpleButton3.Size = new System.Drawing.Size(100, 30);
            this.simpleButton3.Text = "Read All";
            this.simpleButton3.Click += new System.EventHandler(this.simpleButton3_Click);
            // simpleButton4
            this.simpleButton4.Location = new System.Drawing.Point(115, 80);
            this.simpleButton4.Name = "simpleButton4";
            this.simpleButton4.Size = new System.Drawing.Size(140, 30);
            this.simpleButton4.Text = "Search (Open Port)";
            this.simpleButton4.Click += new System.EventHandler(this.simpleButton4_Click);
            // simpleButton5
            this.simpleButton5.Location = new System.Drawing.Point(260, 80);
            this.simpleButton5.Name = "simpleButton5";
            this.simpleButton5.Size = new System.Drawing.Size(130, 30);
            this.simpleButton5.Text = "Wildcard Search";
            this.simpleButton5.Click += new System.EventHandler(this.simpleButton5_Click);
            // simpleButton8
            this.simpleButton8.Location = new System.Drawing.Point(395, 80);
            this.simpleButton8.Name = "simpleButton8";
            this.simpleButton8.Size = new System.Drawing.Size(80, 30);
            this.simpleButton8.Text = "Cancel";
            this.simpleButton8.Click += new System.EventHandler(this.simpleButton8_Click);
            // simpleButton9
            this.simpleButton9.Location = new System.Drawing.Point(480, 80);
            this.simpleButton9.Name = "simpleButton9";
            this.simpleButton9.Size = new System.Drawing.Size(120, 30);
            this.simpleButton9.Text = "Load List (CSV)";
            this.simpleButton9.Click += new System.EventHandler(this.simpleButton9_Click);
            // simpleButton10
            this.simpleButton10.Location = new System.Drawing.Point(605, 80);
            this.simpleButton10.Name = "simpleButton10";
            this.simpleButton10.Size = new System.Drawing.Size(120, 30);
            this.simpleButton10.Text = "Save List (CSV)";
            this.simpleButton10.Click += new System.EventHandler(this.simpleButton10_Click);
            // simpleButton11
            this.simpleButton11.Location = new System.Drawing.Point(730, 80);
            this.simpleButton11.Name = "simpleButton11";
            this.simpleButton11.Size = new System.Drawing.Size(140, 30);
            this.simpleButton11.Text = "Remove Duplicates";
            this.simpleButton11.Click += new System.EventHandler(this.simpleButton11_Click);
            // simpleButton6
            this.simpleButton6.Location = new System.Drawing.Point(875, 80);
            this.simpleButton6.Name = "simpleButton6";
            this.simpleButton6.Size = new System.Drawing.Size(90, 30);
            this.simpleButton6.Text = "Not in use";
            this.simpleButton6.Enabled = false;
            // simpleButton7
            this.simpleButton7.Location = new System.Drawing.Point(970, 80);
            this.simpleButton7.Name = "simpleButton7";
            this.simpleButton7.Size = new System.Drawing.Size(90, 30);
            this.simpleButton7.Text = "Not in use";
            this.simpleButton7.Enabled = false;
            // picCalis
            this.picCalis.Location = new System.Drawing.Point(1070, 84);
            this.picCalis.Name = "picCalis";
            this.picCalis.Size = new System.Drawing.Size(22, 22);
            this.picCalis.BackColor = System.Drawing.Color.ForestGreen;
            this.picCalis.Enabled = false;
            // lblButonStatus
            this.lblButonStatus.Location = new System.Drawing.Point(1095, 88);
            this.lblButonStatus.Name = "lblButonStatus";
            this.lblButonStatus.Size = new System.Drawing.Size(55, 15);
            this.lblButonStatus.Text = "Working";
            this.lblButonStatus.AutoSize = true;
            // picBosta
            this.picBosta.Location = new System.Drawing.Point(1155, 84);
            this.picBosta.Name = "picBosta";
            this.picBosta.Size = new System.Drawing.Size(22, 22);
            this.picBosta.BackColor = System.Drawing.Color.Khaki;
            this.picBosta.Enabled = false;
            // lblStatusIdle
            this.lblStatusIdle.Location = new System.Drawing.Point(1180, 88);
            this.lblStatusIdle.Name = "lblStatusIdle";
            this.lblStatusIdle.Size = new System.Drawing.Size(30, 15);
            this.lblStatusIdle.Text = "Idle";
            this.lblStatusIdle.AutoSize = true;
            // contextMenuStrip1
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.ekleToolStripMenuItem, this.sonaEkleToolStripMenuItem, this.readSlave, this.readPrimaryAddrToolStripMenuItem, this.deleteSlaveToolStripMenuItem, this.clearSlavesToolStripMenuItem, this.sNDNKEToAddrToolStripMenuItem, this.sNDNKEToAllToolStripMenuItem, this.applicationResetToAddrToolStripMenuItem, this.applicationResetToAllToolStripMenuItem, this.setAddrViaIDToolStripMenuItem, this.setIDViaAddrToolStripMenuItem });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.ekleToolStripMenuItem.Name = "ekleToolStripMenuItem";
            this.ekleToolStripMenuItem.Text = "Insert Meter Above";
            this.ekleToolStripMenuItem.Click += new System.EventHandler(this.ekleToolStripMenuItem_Click);
            this.sonaEkleToolStripMenuItem.Name = "sonaEkleToolStripMenuItem";
            this.sonaEkleToolStripMenuItem.Text = "Add Meter at End";
            this.sonaEkleToolStripMenuItem.Click += new System.EventHandler(this.sonaEkleToolStripMenuItem_Click);
            this.readSlave.Name = "readSlave";
            this.readSlave.Text = "Read Selected Meters";
            this.readSlave.Click += new System.EventHandler(this.readSlave_Click);
            this.readPrimaryAddrToolStripMenuItem.Name = "readPrimaryAddrToolStripMenuItem";
            this.readPrimaryAddrToolStripMenuItem.Text = "Read Selected by Primary Address";
            this.readPrimaryAddrToolStripMenuItem.Click += new System.EventHandler(this.readPrimaryAddrToolStripMenuItem_Click);
            this.deleteSlaveToolStripMenuItem.Name = "deleteSlaveToolStripMenuItem";
            this.deleteSlaveToolStripMenuItem.Text = "Delete Selected Meters";
            this.deleteSlaveToolStripMenuItem.Click += new System.EventHandler(this.deleteSlaveToolStripMenuItem_Click);
            this.clearSlavesToolStripMenuItem.Name = "clearSlavesToolStripMenuItem";
            this.clearSlavesToolStripMenuItem.Text = "Clear List";
            this.clearSlavesToolStripMenuItem.Click += new System.EventHandler(this.clearSlavesToolStripMenuItem_Click);
            this.sNDNKEToAddrToolStripMenuItem.Name = "sNDNKEToAddrToolStripMenuItem";
            this.sNDNKEToAddrToolStripMenuItem.Text = "SND_NKE to Selected";
            this.sNDNKEToAddrToolStripMenuItem.Click += new System.EventHandler(this.sNDNKEToAddrToolStripMenuItem_Click);
            this.sNDNKEToAllToolStripMenuItem.Name = "sNDNKEToAllToolStripMenuItem";
            this.sNDNKEToAllToolStripMenuItem.Text = "SND_NKE to All (Broadcast)";
            this.sNDNKEToAllToolStripMenuItem.Click += new System.EventHandler(this.sNDNKEToAllToolStripMenuItem_Click);
            this.applicationResetToAddrToolStripMenuItem.Name = "applicationResetToAddrToolStripMenuItem";
            this.applicationResetToAddrToolStripMenuItem.Text = "Application Reset to Selected";
            this.applicationResetToAddrToolStripMenuItem.Click += new System.EventHandler(this.applicationResetToAddrToolStripMenuItem_Click);
            this.applicationResetToAllToolStripMenuItem.Name = "applicationResetToAllToolStripMenuItem";
            this.applicationResetToAllToolStripMenuItem.Text = "Application Reset to All (Broadcast)";
            this.applicationResetToAllToolStripMenuItem.Click += new System.EventHandler(this.applicationResetToAllToolStripMenuItem_Click);
            this.setAddrViaIDToolStripMenuItem.Name = "setAddrViaIDToolStripMenuItem";
            this.setAddrViaIDToolStripMenuItem.Text = "Set Primary Address via ID";
            this.setAddrViaIDToolStripMenuItem.Click += new System.EventHandler(this.setAddrViaIDToolStripMenuItem_Click);
            this.setIDViaAddrToolStripMenuItem.Name = "setIDViaAddrToolStripMenuItem";
            this.setIDViaAddrToolStripMenuItem.Text = "Set ID via Primary Address";
            this.setIDViaAddrToolStripMenuItem.Click += new System.EventHandler(this.setIDViaAddrToolStripMenuItem_Click);
            // gridControl1
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridView1.PopupMenuShowing += this.gridView1_PopupMenuShowing;
            // panelControl2
            this.panelControl2.Controls.Add(this.simpleButton12);
            this.panelControl2.Controls.Add(this.simpleButton13);
            this.panelControl2.Controls.Add(this.simpleButton14);
            this.panelControl2.Controls.Add(this.gridControl2);
            this.panelControl2.Controls.Add(this.panelControl3);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(1280, 290);
            // simpleButton12
            this.simpleButton12.Location = new System.Drawing.Point(5, 5);
            this.simpleButton12.Name = "simpleButton12";
            this.simpleButton12.Size = new System.Drawing.Size(190, 28);
            this.simpleButton12.Text = "Load Serial Numbers (CSV)";
            this.simpleButton12.Click += new System.EventHandler(this.simpleButton12_Click);
            // simpleButton13
            this.simpleButton13.Location = new System.Drawing.Point(200, 5);
            this.simpleButton13.Name = "simpleButton13";
            this.simpleButton13.Size = new System.Drawing.Size(150, 28);
            this.simpleButton13.Text = "Save Results (CSV)";
            this.simpleButton13.Click += new System.EventHandler(this.simpleButton13_Click);
            // simpleButton14
            this.simpleButton14.Location = new System.Drawing.Point(355, 5);
            this.simpleButton14.Name = "simpleButton14";
            this.simpleButton14.Size = new System.Drawing.Size(120, 28);
            this.simpleButton14.Text = "Clear Results";
            this.simpleButton14.Click += new System.EventHandler(this.simpleButton14_Click);
            // gridControl2
            this.gridControl2.Location = new System.Drawing.Point(5, 38);
            this.gridControl2.Name = "gridControl2";
            this.gridControl2.Size = new System.Drawing.Size(830, 245);
            this.gridControl2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gridControl2.MainView = this.gridView2;
            // panelControl3
            this.panelControl3.Controls.Add(this.simpleButton15);
            this.panelControl3.Controls.Add(this.simpleButton16);
            this.panelControl3.Controls.Add(this.rchHexKod);
            this.panelControl3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelControl3.Name = "panelControl3";
            this.panelControl3.Size = new System.Drawing.Size(440, 290);
            // simpleButton15
            this.simpleButton15.Location = new System.Drawing.Point(5, 5);
            this.simpleButton15.Name = "simpleButton15";
            this.simpleButton15.Size = new System.Drawing.Size(120, 28);
            this.simpleButton15.Text = "Clear HEX Log";
            this.simpleButton15.Click += new System.EventHandler(this.simpleButton15_Click);
            // simpleButton16
            this.simpleButton16.Location = new System.Drawing.Point(130, 5);
            this.simpleButton16.Name = "simpleButton16";
            this.simpleButton16.Size = new System.Drawing.Size(120, 28);
            this.simpleButton16.Text = "Copy HEX Log";
            this.simpleButton16.Click += new System.EventHandler(this.simpleButton16_Click);
            // rchHexKod
            this.rchHexKod.Location = new System.Drawing.Point(5, 38);
            this.rchHexKod.Name = "rchHexKod";
            this.rchHexKod.Size = new System.Drawing.Size(430, 245);
            this.rchHexKod.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.rchHexKod.Font = new System.Drawing.Font("Courier New", 9F);
            // toolTip1
            this.toolTip1.SetToolTip(this.picLanguages, "Switch language");
            this.toolTip1.SetToolTip(this.picExit, "Exit");
            // frmMain
            this.ClientSize = new System.Drawing.Size(1280, 800);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.panelControl2);
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Q-Metering M-bus Readout";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            this.panelControl2.ResumeLayout(false);
            this.panelControl3.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picLanguages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picExit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
