using System.Drawing;
using System.Windows.Forms;
using Nexus.Controls;

namespace Nexus
{
    partial class Settings
    {
        private System.ComponentModel.IContainer components = null;
        private SettingsModel _model;

        public Settings()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.components = new System.ComponentModel.Container();
            this.errorProvider = new ErrorProvider(this.components);
            this.folderDialog = new FolderBrowserDialog();
            this.dsTapConfig = new TapRatioConfig();
            this.tabControl = new TabControl { Location = new Point(8, 8), Size = new Size(704, 452) };
            this.okBtn = new Button { Text = "&OK", Location = new Point(556, 470), Size = new Size(75, 23) };
            this.cancelBtn = new Button { Text = "&Cancel", Location = new Point(637, 470), Size = new Size(75, 23), CausesValidation = false };
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            this.errorProvider.ContainerControl = this;

            // System
            this.systemTabPage = Page("System");
            this.webServerTextBox = new TextBox();
            this.DBTextBox = new TextBox();
            this.GUIDTextBox = new TextBox();
            this.txtInstanceNumber = new Int32TextBox();
            this.label50 = new Label();
            this.txtLevel2TimerInterval = new DecimalTextBox();
            this.label49 = new Label();
            this.chbEnableHarmonicsBlock = new CheckBox();
            this.ckbAutoDownday = new CheckBox();
            this.txtAutoDownDayMinutes = new Int32TextBox { Enabled = false };
            this.lblTotalMinutesAutoDownday = new Label();
            this.autoStartCheckBox = new CheckBox();
            this.useOPCCheckBox = new CheckBox();
            this.ckbNexusInputsEnabled = new CheckBox();
            this.ckb_RMDS_Enabled = new CheckBox();
            this.ckbAlertSystem = new CheckBox();
            this.ckbSystemIsPX1 = new CheckBox();
            this.ckbDebugMode = new CheckBox();
            Field(this.systemTabPage, "Web services server:", this.webServerTextBox, 10, 12, 330);
            Field(this.systemTabPage, "DB connection string:", this.DBTextBox, 10, 40, 330);
            Field(this.systemTabPage, "Furnace GUID:", this.GUIDTextBox, 10, 68, 250);
            Field(this.systemTabPage, "Instance number:", this.txtInstanceNumber, 10, 96, 60);
            Place(this.systemTabPage, this.label50, 10, 127, 0, "Level 2 interval (min):");
            Place(this.systemTabPage, this.txtLevel2TimerInterval, 160, 124, 60);
            Place(this.systemTabPage, this.label49, 10, 155, 0, "Nexus harmonics block:");
            Place(this.systemTabPage, this.chbEnableHarmonicsBlock, 160, 152, 0, "Enabled");
            Place(this.systemTabPage, this.ckbAutoDownday, 10, 180, 0, "Auto down day after");
            Place(this.systemTabPage, this.txtAutoDownDayMinutes, 160, 180, 60);
            Place(this.systemTabPage, this.lblTotalMinutesAutoDownday, 226, 183, 0, "total minutes");
            Place(this.systemTabPage, this.autoStartCheckBox, 520, 12, 0, "Auto start");
            Place(this.systemTabPage, this.useOPCCheckBox, 520, 38, 0, "Use OPC Server");
            Place(this.systemTabPage, this.ckbNexusInputsEnabled, 520, 64, 0, "Nexus inputs enabled");
            Place(this.systemTabPage, this.ckb_RMDS_Enabled, 520, 90, 0, "RMDS enabled");
            Place(this.systemTabPage, this.ckbAlertSystem, 520, 116, 0, "Alert system");
            Place(this.systemTabPage, this.ckbSystemIsPX1, 520, 142, 0, "System is PX1");
            Place(this.systemTabPage, this.ckbDebugMode, 520, 168, 0, "Debug mode");
            this.ckbDebugMode.Visible = false;
            this.GUIDTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.GUIDTextBox_Validating);
            this.txtInstanceNumber.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);
            this.txtLevel2TimerInterval.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.txtAutoDownDayMinutes.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);
            this.ckbAutoDownday.CheckedChanged += new System.EventHandler(this.ckbAutoDownday_CheckedChanged);
            this.ckbAlertSystem.CheckedChanged += new System.EventHandler(this.ckbAlertSystem_CheckedChanged);

            // Proxy
            this.proxyTabPage = Page("Proxy");
            this.useExplorerCheckBox = new CheckBox();
            this.proxyURITextBox = new TextBox();
            this.proxyDomainTextBox = new TextBox();
            this.proxyUserNameTextBox = new TextBox();
            this.proxyPasswordTextBox = new TextBox { UseSystemPasswordChar = true };
            this.proxyConfirmPasswordTextBox = new TextBox { UseSystemPasswordChar = true };
            Place(this.proxyTabPage, this.useExplorerCheckBox, 10, 12, 0, "Use Internet Explorer settings");
            Field(this.proxyTabPage, "Proxy URI:", this.proxyURITextBox, 10, 40, 330);
            Field(this.proxyTabPage, "Domain:", this.proxyDomainTextBox, 10, 68);
            Field(this.proxyTabPage, "User name:", this.proxyUserNameTextBox, 10, 96);
            Field(this.proxyTabPage, "Password:", this.proxyPasswordTextBox, 10, 124);
            Field(this.proxyTabPage, "Confirm password:", this.proxyConfirmPasswordTextBox, 10, 152);
            this.useExplorerCheckBox.CheckedChanged += new System.EventHandler(this.useExplorerCheckBox_CheckedChanged);
            this.proxyConfirmPasswordTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.proxyConfirmPasswordTextBox_Validating);

            // Measurement: power meter, flicker and calibration
            this.pmTabPage = Page("Measurement");
            this.cboMeterProvider = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            this.cboMeterModel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            this.lblRestartMessage = new Label { ForeColor = Color.Red, Visible = false };
            this.pmIPAddressTextBox = new TextBox();
            this.pmPortTextBox = new Int32TextBox();
            this.stationAddressTextBox = new Int32TextBox();
            this.txtInternalModbusPort = new Int32TextBox();
            this.groupBox5 = new GroupBox { Text = "Flicker", Location = new Point(10, 230), Size = new Size(320, 50) };
            this.chbEnableFlicker = new CheckBox();
            this.chkEnableCalibration = new CheckBox();
            this.txtFactorIa = new DecimalTextBox();
            this.txtFactorIb = new DecimalTextBox();
            this.txtFactorIc = new DecimalTextBox();
            this.txtFactorVlna = new DecimalTextBox();
            this.txtFactorVlnb = new DecimalTextBox();
            this.txtFactorVlnc = new DecimalTextBox();
            this.btnFactorClear = new Button { Size = new Size(90, 23) };
            Field(this.pmTabPage, "Meter provider:", this.cboMeterProvider, 10, 12, 170, 130);
            Field(this.pmTabPage, "Meter model:", this.cboMeterModel, 10, 40, 170, 130);
            Place(this.pmTabPage, this.lblRestartMessage, 10, 68, 0, "Restart Nexus to use the new meter.");
            Field(this.pmTabPage, "IP address:", this.pmIPAddressTextBox, 10, 92, 120, 130);
            Field(this.pmTabPage, "Port:", this.pmPortTextBox, 10, 120, 60, 130);
            Field(this.pmTabPage, "Station address:", this.stationAddressTextBox, 10, 148, 60, 130);
            Field(this.pmTabPage, "Internal Modbus port:", this.txtInternalModbusPort, 10, 176, 60, 130);
            this.pmTabPage.Controls.Add(this.groupBox5);
            Place(this.groupBox5, this.chbEnableFlicker, 10, 20, 0, "Enable flicker");
            Place(this.pmTabPage, this.chkEnableCalibration, 380, 12, 0, "Enable calibration");
            Field(this.pmTabPage, "Factor Ia:", this.txtFactorIa, 380, 40, 80, 90);
            Field(this.pmTabPage, "Factor Ib:", this.txtFactorIb, 380, 68, 80, 90);
            Field(this.pmTabPage, "Factor Ic:", this.txtFactorIc, 380, 96, 80, 90);
            Field(this.pmTabPage, "Factor Vln a:", this.txtFactorVlna, 380, 124, 80, 90);
            Field(this.pmTabPage, "Factor Vln b:", this.txtFactorVlnb, 380, 152, 80, 90);
            Field(this.pmTabPage, "Factor Vln c:", this.txtFactorVlnc, 380, 180, 80, 90);
            Place(this.pmTabPage, this.btnFactorClear, 470, 208, 0, "Reset to 1");
            this.cboMeterProvider.SelectedValueChanged += new System.EventHandler(this.cboMeterProvider_SelectedIndexChanged);
            this.cboMeterModel.SelectedIndexChanged += new System.EventHandler(this.cboMeterModel_SelectedIndexChanged);
            this.pmIPAddressTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.pmIPAddressTextBox_Validating);
            this.pmPortTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.pmPortTextBox_Validating);
            this.stationAddressTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.stationAddressTextBox_Validating);
            this.txtInternalModbusPort.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);
            this.chkEnableCalibration.CheckedChanged += new System.EventHandler(this.chkEnableCalibration_CheckedChanged);
            this.txtFactorIa.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorIa_Validating);
            this.txtFactorIb.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorIb_Validating);
            this.txtFactorIc.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorIc_Validating);
            this.txtFactorVlna.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorVlna_Validating);
            this.txtFactorVlnb.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorVlnb_Validating);
            this.txtFactorVlnc.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorVlnc_Validating);
            this.btnFactorClear.Click += new System.EventHandler(this.btnFactorClear_Click);

            // Furnace
            this.furnaceTabPage = Page("Furnace");
            this.shiftComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            this.shiftComboBox.Items.AddRange(new object[] { "1", "2", "3" });
            this.shiftTextBox1 = new DecimalTextBox();
            this.shiftTextBox2 = new DecimalTextBox();
            this.shiftTextBox3 = new DecimalTextBox();
            this.lanceO2TextBox = new DecimalTextBox();
            this.burnerGasTextBox = new DecimalTextBox();
            this.pressureTextBox = new Int32TextBox();
            this.txtShellId = new Int32TextBox();
            this.isConSteelCheckBox = new CheckBox();
            this.nexusEOHCheckBox = new CheckBox();
            this.negateClampsCheckBox = new CheckBox();
            this.ckbInternalWatchdog = new CheckBox();
            this.chbTwinShellFurnace = new CheckBox();
            this.chbLMFFurnace = new CheckBox();
            Field(this.furnaceTabPage, "Number of shifts:", this.shiftComboBox, 10, 12, 60);
            Field(this.furnaceTabPage, "Shift 1 start hour:", this.shiftTextBox1, 10, 40, 60);
            Field(this.furnaceTabPage, "Shift 2 start hour:", this.shiftTextBox2, 10, 68, 60);
            Field(this.furnaceTabPage, "Shift 3 start hour:", this.shiftTextBox3, 10, 96, 60);
            Field(this.furnaceTabPage, "Lance O2:", this.lanceO2TextBox, 10, 124, 80);
            Field(this.furnaceTabPage, "Burner gas:", this.burnerGasTextBox, 10, 152, 80);
            Field(this.furnaceTabPage, "Pressure:", this.pressureTextBox, 10, 180, 80);
            Field(this.furnaceTabPage, "Shell id:", this.txtShellId, 10, 208, 60);
            Place(this.furnaceTabPage, this.isConSteelCheckBox, 380, 12, 0, "ConSteel furnace");
            Place(this.furnaceTabPage, this.nexusEOHCheckBox, 380, 38, 0, "Use Nexus end of heat");
            Place(this.furnaceTabPage, this.negateClampsCheckBox, 380, 64, 0, "Negate clamps");
            Place(this.furnaceTabPage, this.ckbInternalWatchdog, 380, 90, 0, "Internal watchdog");
            Place(this.furnaceTabPage, this.chbTwinShellFurnace, 380, 116, 0, "Twin shell furnace");
            Place(this.furnaceTabPage, this.chbLMFFurnace, 380, 142, 0, "LMF furnace");
            this.shiftComboBox.SelectedIndexChanged += new System.EventHandler(this.shiftComboBox_SelectedIndexChanged);
            this.shiftTextBox1.Validating += new System.ComponentModel.CancelEventHandler(this.shiftTextBox_Validating);
            this.shiftTextBox2.Validating += new System.ComponentModel.CancelEventHandler(this.shiftTextBox_Validating);
            this.shiftTextBox3.Validating += new System.ComponentModel.CancelEventHandler(this.shiftTextBox_Validating);
            this.lanceO2TextBox.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.burnerGasTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.pressureTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);
            this.txtShellId.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);

            // Electric: limits and the tap table (TapConfig.xml)
            this.electricTabPage = Page("Electric");
            this.shortCircuitRTextBox = new DecimalTextBox();
            this.armDistanceTextBox = new DecimalTextBox();
            this.overCurrPercentTextBox = new DecimalTextBox();
            this.overCurrTimeTextBox = new Int32TextBox();
            this.txtOverloadPercent = new DecimalTextBox();
            this.gridTapConfig = new DataGridView { Location = new Point(10, 152), Size = new Size(676, 236) };
            this.btnRefresh = new Button { Size = new Size(150, 23) };
            this.exportTapRatioButton = new Button { Size = new Size(150, 23) };
            Field(this.electricTabPage, "Short circuit resistance:", this.shortCircuitRTextBox, 10, 12, 80);
            Field(this.electricTabPage, "Arm distance:", this.armDistanceTextBox, 10, 40, 80);
            Field(this.electricTabPage, "Over current (%):", this.overCurrPercentTextBox, 10, 68, 80);
            Field(this.electricTabPage, "Over current time (s):", this.overCurrTimeTextBox, 10, 96, 80);
            Field(this.electricTabPage, "Overload (%):", this.txtOverloadPercent, 10, 124, 80);
            this.electricTabPage.Controls.Add(this.gridTapConfig);
            Place(this.electricTabPage, this.btnRefresh, 380, 10, 0, "Import TapConfig.xml");
            Place(this.electricTabPage, this.exportTapRatioButton, 380, 38, 0, "Export TapConfig.xml");
            this.shortCircuitRTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.armDistanceTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.overCurrPercentTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.overCurrTimeTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);
            this.txtOverloadPercent.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            this.exportTapRatioButton.Click += new System.EventHandler(this.exportTapRatioButton_Click);

            // DC furnace
            this.dcConfigTab = Page("DC");
            this.ckbFurnaceIsDC = new CheckBox();
            this.pnlDCSettings = new Panel { Location = new Point(10, 40), Size = new Size(400, 150), Visible = false, Enabled = false };
            this.txtSecIACtoDCRatio = new DecimalTextBox();
            this.txtDCCaveInHighCurrent = new DecimalTextBox();
            this.txtDCCaveInHighMVAR = new DecimalTextBox();
            this.txtDCSinglePhasingHighCurrent = new DecimalTextBox();
            this.txtDCSinglePhasingLowPower = new DecimalTextBox();
            Place(this.dcConfigTab, this.ckbFurnaceIsDC, 10, 12, 0, "Furnace is DC");
            this.dcConfigTab.Controls.Add(this.pnlDCSettings);
            Field(this.pnlDCSettings, "Sec I AC to DC ratio:", this.txtSecIACtoDCRatio, 0, 0, 80, 180);
            Field(this.pnlDCSettings, "Cave-in high current:", this.txtDCCaveInHighCurrent, 0, 28, 80, 180);
            Field(this.pnlDCSettings, "Cave-in high MVAR:", this.txtDCCaveInHighMVAR, 0, 56, 80, 180);
            Field(this.pnlDCSettings, "Single phasing high current:", this.txtDCSinglePhasingHighCurrent, 0, 84, 80, 180);
            Field(this.pnlDCSettings, "Single phasing low power:", this.txtDCSinglePhasingLowPower, 0, 112, 80, 180);
            this.ckbFurnaceIsDC.CheckedChanged += new System.EventHandler(this.ckbFurnaceIsDC_CheckedChanged);
            this.txtSecIACtoDCRatio.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.txtDCCaveInHighCurrent.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.txtDCCaveInHighMVAR.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.txtDCSinglePhasingHighCurrent.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.txtDCSinglePhasingLowPower.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);

            // Heat stages
            this.heatStageTabPage = Page("Stages");
            this.heatStageGrid = new DataGridView { Dock = DockStyle.Fill };
            this.heatStageTabPage.Controls.Add(this.heatStageGrid);

            // RPH upload: five watched folders
            this.rphTabPage = Page("RPH Upload");
            this.chbAutoSync = new CheckBox();
            Place(this.rphTabPage, this.chbAutoSync, 10, 12, 0, "Auto sync");
            Place(this.rphTabPage, new Label(), 10, 42, 0, "Folder");
            Place(this.rphTabPage, new Label(), 380, 42, 0, "Extension");
            Place(this.rphTabPage, new Label(), 450, 42, 0, "Type");
            Place(this.rphTabPage, new Label(), 530, 42, 0, "Interval");
            this.txtPath1 = new TextBox(); this.txtPath2 = new TextBox(); this.txtPath3 = new TextBox(); this.txtPath4 = new TextBox(); this.txtPath5 = new TextBox();
            this.txtExt1 = new TextBox(); this.txtExt2 = new TextBox(); this.txtExt3 = new TextBox(); this.txtExt4 = new TextBox(); this.txtExt5 = new TextBox();
            this.cmbFsw1Type = new ComboBox(); this.cmbFsw2Type = new ComboBox(); this.cmbFsw3Type = new ComboBox(); this.cmbFsw4Type = new ComboBox(); this.cmbFsw5Type = new ComboBox();
            this.txtInterval1 = new Int32TextBox(); this.txtInterval2 = new Int32TextBox(); this.txtInterval3 = new Int32TextBox(); this.txtInterval4 = new Int32TextBox(); this.txtInterval5 = new Int32TextBox();
            this.button1 = new Button(); this.button2 = new Button(); this.button3 = new Button(); this.button4 = new Button(); this.button5 = new Button();
            FolderRow(this.txtPath1, this.button1, this.txtExt1, this.cmbFsw1Type, this.txtInterval1, 62);
            FolderRow(this.txtPath2, this.button2, this.txtExt2, this.cmbFsw2Type, this.txtInterval2, 90);
            FolderRow(this.txtPath3, this.button3, this.txtExt3, this.cmbFsw3Type, this.txtInterval3, 118);
            FolderRow(this.txtPath4, this.button4, this.txtExt4, this.cmbFsw4Type, this.txtInterval4, 146);
            FolderRow(this.txtPath5, this.button5, this.txtExt5, this.cmbFsw5Type, this.txtInterval5, 174);
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.button3.Click += new System.EventHandler(this.button3_Click);
            this.button4.Click += new System.EventHandler(this.button4_Click);
            this.button5.Click += new System.EventHandler(this.button5_Click);
            this.rphTabPage.Click += new System.EventHandler(this.rphTabPage_Click);

            // RabbitMQ temperature sensors
            this.rabbitTempsTabPage = Page("Sensors");
            this.ckbRabbitEnabled = new CheckBox();
            this.txtRabbitIP = new TextBox();
            this.txtRabbitPort = new Int32TextBox();
            this.grdSensorVariables = new DataGridView { Location = new Point(10, 96), Size = new Size(676, 292) };
            Place(this.rabbitTempsTabPage, this.ckbRabbitEnabled, 10, 12, 0, "RabbitMQ enabled");
            Field(this.rabbitTempsTabPage, "RabbitMQ IP address:", this.txtRabbitIP, 10, 40, 120);
            Field(this.rabbitTempsTabPage, "RabbitMQ port:", this.txtRabbitPort, 10, 68, 60);
            this.rabbitTempsTabPage.Controls.Add(this.grdSensorVariables);
            this.txtRabbitPort.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);

            // Energy meters
            this.metersTabPage = Page("Meters");
            this.chbEnergyMetersEnabled = new CheckBox();
            this.txtEnergyMetersInterval = new Int32TextBox();
            this.grdMeterAddresses = new DataGridView { Location = new Point(10, 68), Size = new Size(676, 320) };
            Place(this.metersTabPage, this.chbEnergyMetersEnabled, 10, 12, 0, "Energy meters enabled");
            Field(this.metersTabPage, "Read interval (s):", this.txtEnergyMetersInterval, 10, 40, 60);
            this.metersTabPage.Controls.Add(this.grdMeterAddresses);
            this.txtEnergyMetersInterval.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);

            // CSV output
            this.csvTabPage = Page("CSV");
            this.chkRawOutput = new CheckBox();
            this.chkEventOutput = new CheckBox();
            this.chkHeatOutput = new CheckBox();
            this.lblOutputLocationCSV = new Label { BorderStyle = BorderStyle.Fixed3D, Height = 20 };
            this.btnOutputCSV = new Button();
            this.rbDelimiterComma = new RadioButton();
            this.rbDelimiterSemicolon = new RadioButton();
            Place(this.csvTabPage, this.chkRawOutput, 10, 12, 0, "Raw output");
            Place(this.csvTabPage, this.chkEventOutput, 10, 38, 0, "Event output");
            Place(this.csvTabPage, this.chkHeatOutput, 10, 64, 0, "Heat output");
            Place(this.csvTabPage, new Label(), 10, 97, 0, "Output folder:");
            Place(this.csvTabPage, this.lblOutputLocationCSV, 160, 94, 400);
            Place(this.csvTabPage, this.btnOutputCSV, 566, 92, 0, "Browse...");
            Place(this.csvTabPage, new Label(), 10, 127, 0, "Delimiter:");
            Place(this.csvTabPage, this.rbDelimiterComma, 160, 124, 0, "Comma (,)");
            Place(this.csvTabPage, this.rbDelimiterSemicolon, 280, 124, 0, "Semicolon (;)");
            this.chkRawOutput.CheckedChanged += new System.EventHandler(this.chkRawOutput_CheckedChanged);
            this.chkEventOutput.CheckedChanged += new System.EventHandler(this.chkEventOutput_CheckedChanged);
            this.chkHeatOutput.CheckedChanged += new System.EventHandler(this.chkHeatOutput_CheckedChanged);
            this.btnOutputCSV.Click += new System.EventHandler(this.btnOutputCSV_Click);

            // Mail
            this.mailTapPage = Page("Mail");
            this.ckbMailEnableServices = new CheckBox();
            this.cmbMailProtocol = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", ValueMember = "Value" };
            this.txtMailServerAddress = new TextBox();
            this.txtMailServerPort = new Int32TextBox();
            this.cmbMailEncryptConnection = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", ValueMember = "Value" };
            this.ckbMailRequiresAuthentication = new CheckBox();
            this.txtMailServerUsername = new TextBox();
            this.txtMailServerPassword = new TextBox { UseSystemPasswordChar = true };
            this.txtMailServerPassword2 = new TextBox { UseSystemPasswordChar = true };
            this.ckbMailSecurePasswordAuthentication = new CheckBox();
            this.txtMailSenderName = new TextBox();
            this.txtMailSenderAddress = new TextBox();
            this.txtMailRecipientAddress = new TextBox();
            this.cmbMailFrequency = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", ValueMember = "Value" };
            this.txtMailMaxSize = new DecimalTextBox();
            this.ckbMailSaveFiles = new CheckBox();
            this.txtMailDeliveryPath = new TextBox();
            this.outputFiles_btnFolderLocation = new Button();
            Place(this.mailTapPage, this.ckbMailEnableServices, 10, 12, 0, "Send data by mail");
            Field(this.mailTapPage, "Protocol:", this.cmbMailProtocol, 10, 40, 100, 130);
            Field(this.mailTapPage, "Server address:", this.txtMailServerAddress, 10, 68, 180, 130);
            Field(this.mailTapPage, "Server port:", this.txtMailServerPort, 10, 96, 60, 130);
            Field(this.mailTapPage, "Encrypted connection:", this.cmbMailEncryptConnection, 10, 124, 100, 130);
            Place(this.mailTapPage, this.ckbMailRequiresAuthentication, 10, 152, 0, "Server requires authentication");
            Field(this.mailTapPage, "User name:", this.txtMailServerUsername, 10, 180, 180, 130);
            Field(this.mailTapPage, "Password:", this.txtMailServerPassword, 10, 208, 180, 130);
            Field(this.mailTapPage, "Confirm password:", this.txtMailServerPassword2, 10, 236, 180, 130);
            Place(this.mailTapPage, this.ckbMailSecurePasswordAuthentication, 10, 264, 0, "Secure password authentication");
            Field(this.mailTapPage, "Sender name:", this.txtMailSenderName, 350, 40, 200, 130);
            Field(this.mailTapPage, "Sender address:", this.txtMailSenderAddress, 350, 68, 200, 130);
            Field(this.mailTapPage, "Recipient address:", this.txtMailRecipientAddress, 350, 96, 200, 130);
            Field(this.mailTapPage, "Send frequency:", this.cmbMailFrequency, 350, 124, 130, 130);
            Field(this.mailTapPage, "Max size (MB):", this.txtMailMaxSize, 350, 152, 60, 130);
            Place(this.mailTapPage, this.ckbMailSaveFiles, 350, 180, 0, "Save mails to a folder");
            Field(this.mailTapPage, "Delivery folder:", this.txtMailDeliveryPath, 350, 208, 170, 130);
            Place(this.mailTapPage, this.outputFiles_btnFolderLocation, 652, 207, 30, "...");
            this.txtMailServerPort.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);
            this.txtMailMaxSize.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.outputFiles_btnFolderLocation.Click += new System.EventHandler(this.outputFiles_btnFolderLocation_Click);

            // Camera photos
            this.camaraTabPage = Page("Camera");
            this.camara_ckbAutoSync = new CheckBox();
            this.camara_txtCamaraPath1 = new TextBox(); this.camara_txtCamaraPath2 = new TextBox(); this.camara_txtCamaraPath3 = new TextBox(); this.camara_txtCamaraPath4 = new TextBox(); this.camara_txtCamaraPath5 = new TextBox();
            this.camara_txtInterval = new DecimalTextBox();
            this.camara_txtDiskQuota = new DecimalTextBox();
            Place(this.camaraTabPage, this.camara_ckbAutoSync, 10, 12, 0, "Upload camera photos");
            TextBox[] camaraPaths = { this.camara_txtCamaraPath1, this.camara_txtCamaraPath2, this.camara_txtCamaraPath3, this.camara_txtCamaraPath4, this.camara_txtCamaraPath5 };
            for (int i = 0; i < camaraPaths.Length; i++)
            {
                Field(this.camaraTabPage, "Camera folder " + (i + 1) + ":", camaraPaths[i], 10, 40 + 28 * i, 400);
                var browse = new Button { Tag = i + 1 };
                Place(this.camaraTabPage, browse, 566, 39 + 28 * i, 30, "...");
                browse.Click += new System.EventHandler(this.camara_btnFolderLocation_Click);
            }
            Field(this.camaraTabPage, "Scan interval (s):", this.camara_txtInterval, 10, 184, 60);
            Field(this.camaraTabPage, "Max space in folder (MB):", this.camara_txtDiskQuota, 10, 212, 60);
            this.camara_txtInterval.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);
            this.camara_txtDiskQuota.Validating += new System.ComponentModel.CancelEventHandler(this.float_Validating);

            this.tabControl.TabPages.AddRange(new TabPage[] {
                this.systemTabPage, this.proxyTabPage, this.pmTabPage, this.furnaceTabPage, this.electricTabPage, this.dcConfigTab, this.heatStageTabPage,
                this.rphTabPage, this.rabbitTempsTabPage, this.metersTabPage, this.csvTabPage, this.mailTapPage, this.camaraTabPage });

            this.AcceptButton = this.okBtn;
            this.CancelButton = this.cancelBtn;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(720, 502);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.cancelBtn);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.Settings_Load);
            this.KeyDown += new KeyEventHandler(this.Settings_KeyDown);
            this.ResumeLayout(false);
        }

        private static TabPage Page(string text)
        {
            return new TabPage(text) { Padding = new Padding(3), UseVisualStyleBackColor = true };
        }

        /// <summary>Puts a control on its parent; width 0 sizes it to its text.</summary>
        private static void Place(Control parent, Control control, int x, int y, int width, string text = null)
        {
            if (text != null)
                control.Text = text;
            if (width > 0)
                control.Width = width;
            else
                control.AutoSize = true;
            control.Location = new Point(x, y);
            parent.Controls.Add(control);
        }

        /// <summary>A caption label at (x, y) and the field labelWidth to its right.</summary>
        private static void Field(Control parent, string caption, Control field, int x, int y, int width = 160, int labelWidth = 150)
        {
            Place(parent, new Label(), x, y + 3, 0, caption);
            Place(parent, field, x + labelWidth, y, width);
        }

        private void FolderRow(TextBox path, Button browse, TextBox ext, ComboBox type, TextBox interval, int y)
        {
            type.DropDownStyle = ComboBoxStyle.DropDownList;
            type.Items.AddRange(new object[] { "0", "1", "2" });
            Place(this.rphTabPage, path, 10, y, 330);
            Place(this.rphTabPage, browse, 342, y - 1, 30, "...");
            Place(this.rphTabPage, ext, 380, y, 60);
            Place(this.rphTabPage, type, 450, y, 70);
            Place(this.rphTabPage, interval, 530, y, 50);
            interval.Validating += new System.ComponentModel.CancelEventHandler(this.int_Validating);
        }

        #endregion

        private TabControl tabControl;
        private TabPage systemTabPage, proxyTabPage, pmTabPage, furnaceTabPage, electricTabPage, dcConfigTab, heatStageTabPage,
            rphTabPage, rabbitTempsTabPage, metersTabPage, csvTabPage, mailTapPage, camaraTabPage;
        private Button okBtn, cancelBtn, btnFactorClear, btnRefresh, exportTapRatioButton, btnOutputCSV, outputFiles_btnFolderLocation,
            button1, button2, button3, button4, button5;
        private ErrorProvider errorProvider;
        private FolderBrowserDialog folderDialog;
        private TapRatioConfig dsTapConfig;
        private DataGridView gridTapConfig, heatStageGrid, grdSensorVariables, grdMeterAddresses;
        private GroupBox groupBox5;
        private Panel pnlDCSettings;
        private Label label49, label50, lblOutputLocationCSV, lblRestartMessage, lblTotalMinutesAutoDownday;
        private RadioButton rbDelimiterComma, rbDelimiterSemicolon;
        private ComboBox cboMeterProvider, cboMeterModel, shiftComboBox, cmbMailProtocol, cmbMailEncryptConnection, cmbMailFrequency,
            cmbFsw1Type, cmbFsw2Type, cmbFsw3Type, cmbFsw4Type, cmbFsw5Type;
        private CheckBox autoStartCheckBox, useOPCCheckBox, ckbNexusInputsEnabled, chbEnableHarmonicsBlock, ckb_RMDS_Enabled, ckbAutoDownday,
            ckbAlertSystem, ckbSystemIsPX1, ckbDebugMode, useExplorerCheckBox, chbEnableFlicker, chkEnableCalibration, isConSteelCheckBox,
            nexusEOHCheckBox, negateClampsCheckBox, ckbInternalWatchdog, chbTwinShellFurnace, chbLMFFurnace, ckbFurnaceIsDC, chbAutoSync,
            ckbRabbitEnabled, chbEnergyMetersEnabled, chkRawOutput, chkEventOutput, chkHeatOutput, ckbMailEnableServices,
            ckbMailRequiresAuthentication, ckbMailSecurePasswordAuthentication, ckbMailSaveFiles, camara_ckbAutoSync;
        private TextBox webServerTextBox, DBTextBox, GUIDTextBox, proxyURITextBox, proxyDomainTextBox, proxyUserNameTextBox,
            proxyPasswordTextBox, proxyConfirmPasswordTextBox, pmIPAddressTextBox, txtRabbitIP,
            txtPath1, txtPath2, txtPath3, txtPath4, txtPath5, txtExt1, txtExt2, txtExt3, txtExt4, txtExt5,
            txtMailServerAddress, txtMailServerUsername, txtMailServerPassword, txtMailServerPassword2, txtMailSenderName,
            txtMailSenderAddress, txtMailRecipientAddress, txtMailDeliveryPath,
            camara_txtCamaraPath1, camara_txtCamaraPath2, camara_txtCamaraPath3, camara_txtCamaraPath4, camara_txtCamaraPath5;
        private Int32TextBox txtInstanceNumber, txtAutoDownDayMinutes, pmPortTextBox, stationAddressTextBox, txtInternalModbusPort,
            pressureTextBox, txtShellId, overCurrTimeTextBox, txtInterval1, txtInterval2, txtInterval3, txtInterval4, txtInterval5,
            txtRabbitPort, txtEnergyMetersInterval, txtMailServerPort;
        private DecimalTextBox txtLevel2TimerInterval, txtFactorIa, txtFactorIb, txtFactorIc, txtFactorVlna, txtFactorVlnb, txtFactorVlnc,
            shiftTextBox1, shiftTextBox2, shiftTextBox3, lanceO2TextBox, burnerGasTextBox, shortCircuitRTextBox, armDistanceTextBox,
            overCurrPercentTextBox, txtOverloadPercent, txtSecIACtoDCRatio, txtDCCaveInHighCurrent, txtDCCaveInHighMVAR,
            txtDCSinglePhasingHighCurrent, txtDCSinglePhasingLowPower, txtMailMaxSize, camara_txtInterval, camara_txtDiskQuota;
    }
}
