/*
 * Moves configuration values between the settings model held in _model and the controls of a
 * tabbed settings dialog. On load, Settings_Load builds the mail dropdown tables and then copies
 * each group of model values into its tab's controls, writing numbers as current-culture text. On
 * OK, okBtn_Click runs its checks, parses the controls back into the model and closes the form
 * with DialogResult.OK. A failed check shows a message and sets DialogResult.None so the form
 * stays open; the folder and password checks also switch to the relevant tab. The proxy password
 * is kept only in encrypted form, and the save and load paths use the same key and IV.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Nexus
{
    /// <summary>
    /// Summary description for Settings.
    /// </summary>
    public partial class Settings : System.Windows.Forms.Form
    {
        #region Events

        /// <summary>
        /// Copies every control back into _model and then closes the dialog. The checks run in this
        /// order: CSV folder, proxy passwords, encryption round trip, mail passwords. They are not
        /// all done before writing begins, so by the time the mail password comparison runs, every
        /// field above it is already in _model. Parse and Convert calls throw on text they cannot
        /// read, and any fields assigned before that point stay assigned.
        /// </summary>
        private void okBtn_Click(object sender, EventArgs e)
        {
            // Check CSV output has a destination folder when enabled.
            if (!this.ValidateCSVOutput())
            {
                // Show Output CSV tab if we don't have a destination directory.
                tabControl.SelectedTab = csvTabPage;
                MessageBox.Show(
                    "Please choose a CSV output folder.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                // Setting None here keeps the modal form open after the return, so the user can
                // fix the folder on the CSV tab.
                this.DialogResult = DialogResult.None;
                return;
            }

            // This flag is saved before the proxy branch, so it is kept even when a proxy check
            // below stops the save.
            this._model.UseExplorerSettings = this.useExplorerCheckBox.Checked;

            // Proxy credentials are read only when the explorer settings are not used. When the
            // box is checked, the model keeps its earlier user name, domain, URI and encrypted
            // password.
            if (!this.useExplorerCheckBox.Checked)
            {
                // Validate
                if (this.proxyConfirmPasswordTextBox.Text != this.proxyPasswordTextBox.Text)
                {
                    tabControl.SelectedTab = proxyTabPage;
                    MessageBox.Show("Proxy passwords don't match");
                    this.DialogResult = DialogResult.None;
                    return;
                }

                // LoadProxy must use the same 24-byte key and 8-byte IV. If the two differ, a
                // password saved here can no longer be decrypted for display there.
                byte[] chave = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
                byte[] iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

                var cipherDES = new StringTripleDES(chave, iv);

                string cleanText = this.proxyPasswordTextBox.Text;
                string encryptedtext = cipherDES.Encrypt(cleanText);

                // Decrypting straight after encrypting and comparing the result with the typed
                // text confirms that LoadProxy can show this password again. On a mismatch,
                // nothing from the proxy tab is stored.
                if (string.Compare(cipherDES.Decrypt(encryptedtext), cleanText) != 0)
                {
                    MessageBox.Show("Internal Error encrypting the password. Contact technical support");
                    this.DialogResult = DialogResult.None;
                    return;
                }

                // The model receives only the cipher text. LoadProxy turns it back into plain text
                // with the matching key and IV.
                this._model.Password = encryptedtext;
                this._model.UserName = this.proxyUserNameTextBox.Text;
                this._model.Domain = this.proxyDomainTextBox.Text;
                this._model.ProxyURI = this.proxyURITextBox.Text;

            }

            // The combo index is zero-based, while NoShifts counts shifts. Index 2 stores 3, and
            // LoadFurnace subtracts 1 to get index 2 back. With no selection the index is -1 and 0
            // is stored.
            this._model.NoShifts = (byte)(this.shiftComboBox.SelectedIndex + 1);

            // All three shift values are parsed regardless of NoShifts, so each of the three boxes
            // needs numeric text in the current culture's format, the same format LoadFurnace
            // writes.
            this._model.Shift[0] = Single.Parse(shiftTextBox1.Text, CultureInfo.CurrentCulture);

            this._model.Shift[1] = Single.Parse(shiftTextBox2.Text, CultureInfo.CurrentCulture);

            this._model.Shift[2] = Single.Parse(shiftTextBox3.Text, CultureInfo.CurrentCulture);

            // IPAddress.Parse throws FormatException on text it cannot read as an address, which
            // ends the save here.
            this._model.PMIPAddress = System.Net.IPAddress.Parse(this.pmIPAddressTextBox.Text);

            this._model.PMPort = Int32.Parse(this.pmPortTextBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture);

            // Byte.Parse accepts only 0 to 255. Text such as "300" throws OverflowException.
            this._model.PMMBStationAddress = Byte.Parse(this.stationAddressTextBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture);


            this._model.AutoStart = this.autoStartCheckBox.Checked;

            this._model.WebServicesServerName = this.webServerTextBox.Text;

            this._model.DBConnectionString = this.DBTextBox.Text;

            this._model.UseOPC = useOPCCheckBox.Checked;

            // The Guid constructor throws FormatException when the text is not in a GUID format.
            this._model.FurnaceIdGUID = new System.Guid(this.GUIDTextBox.Text);

            this._model.LanceO2 = Single.Parse(lanceO2TextBox.Text, CultureInfo.CurrentCulture);

            this._model.BurnerGas = Single.Parse(burnerGasTextBox.Text, CultureInfo.CurrentCulture);

            this._model.ShortCircuitRes = Single.Parse(shortCircuitRTextBox.Text, CultureInfo.CurrentCulture);

            this._model.ArmDistance = Single.Parse(armDistanceTextBox.Text, CultureInfo.CurrentCulture);

            this._model.OverCurrentPercent = Single.Parse(overCurrPercentTextBox.Text, CultureInfo.CurrentCulture);

            this._model.OverCurrentTime = Int32.Parse(overCurrTimeTextBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture);

            this._model.Pressure = Int32.Parse(pressureTextBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture);

            // These casts hand back the objects bound to the grids. Each cast assumes the grid's
            // DataSource still holds that type and throws InvalidCastException if it does not.
            this._model.TapRatios = (TapRatioConfig)this.gridTapConfig.DataSource;
            this._model.HeatStage = (System.Data.DataSet)this.heatStageGrid.DataSource;

            this._model.SensorVariables = (AM_TemperatureSensor_VariablesDS)this.grdSensorVariables.DataSource;
            this._model.EnergyMeters = (EnergyMeters)this.grdMeterAddresses.DataSource;

            // Can use CoNSteel calc
            this._model.IsConSteel = this.isConSteelCheckBox.Checked;

            // Use Nexus EOH calc
            this._model.UseNexusEOH = this.nexusEOHCheckBox.Checked;

            // Adjust energy signs
            this._model.NegateClamps = this.negateClampsCheckBox.Checked;

            //Auto Sync Arcline
            this._model.AutoSync = this.chbAutoSync.Checked;
            this._model.Path1 = this.txtPath1.Text;
            this._model.Path2 = this.txtPath2.Text;
            this._model.Path3 = this.txtPath3.Text;
            this._model.Path4 = this.txtPath4.Text;
            this._model.Path5 = this.txtPath5.Text;
            this._model.Ext1 = this.txtExt1.Text;
            this._model.Ext2 = this.txtExt2.Text;
            this._model.Ext3 = this.txtExt3.Text;
            this._model.Ext4 = this.txtExt4.Text;
            this._model.Ext5 = this.txtExt5.Text;
            // SelectedIndex is stored as it is, so -1 means nothing was chosen. LoadRPHUpload
            // assigns these numbers back as indices.
            this._model.TypeFsw1 = this.cmbFsw1Type.SelectedIndex;
            this._model.TypeFsw2 = this.cmbFsw2Type.SelectedIndex;
            this._model.TypeFsw3 = this.cmbFsw3Type.SelectedIndex;
            this._model.TypeFsw4 = this.cmbFsw4Type.SelectedIndex;
            this._model.TypeFsw5 = this.cmbFsw5Type.SelectedIndex;
            // int.Parse without a culture uses the current culture. When loading fails,
            // LoadRPHUpload puts "1" in these boxes, which parses to 1.
            this._model.FSWInterval1 = int.Parse(this.txtInterval1.Text);
            this._model.FSWInterval2 = int.Parse(this.txtInterval2.Text);
            this._model.FSWInterval3 = int.Parse(this.txtInterval3.Text);
            this._model.FSWInterval4 = int.Parse(this.txtInterval4.Text);
            this._model.FSWInterval5 = int.Parse(this.txtInterval5.Text);


            // RMDS settings
            this._model.RMDS_Enabled = this.ckb_RMDS_Enabled.Checked;
            this._model.Auto_DownDay = this.ckbAutoDownday.Checked;
            this._model.Auto_DownDayMinutes = int.Parse(this.txtAutoDownDayMinutes.Text);

            // Furnace is DC
            this._model.IsDCFurnace = this.ckbFurnaceIsDC.Checked;

            // DC parameters are read only when the DC box is checked; otherwise the model keeps
            // its previous DC values. This mirrors Settings_Load, which calls LoadDC only for a
            // checked box.
            if (this.ckbFurnaceIsDC.Checked)
            {
                this._model.SecIACtoDCRatio = Single.Parse(this.txtSecIACtoDCRatio.Text, CultureInfo.CurrentCulture);
                this._model.DCCaveInHighCurrent = Single.Parse(this.txtDCCaveInHighCurrent.Text, CultureInfo.CurrentCulture);
                this._model.DCCaveInHighMVAR = Single.Parse(this.txtDCCaveInHighMVAR.Text, CultureInfo.CurrentCulture);
                this._model.DCSinglePhasingHighCurrent = Single.Parse(this.txtDCSinglePhasingHighCurrent.Text, CultureInfo.CurrentCulture);
                this._model.DCSinglePhasingLowPower = Single.Parse(this.txtDCSinglePhasingLowPower.Text, CultureInfo.CurrentCulture);
            }


            this._model.InternalWatchdog = this.ckbInternalWatchdog.Checked;
            this._model.OverloadPercent = Single.Parse(this.txtOverloadPercent.Text, CultureInfo.CurrentCulture);
            this._model.RabbitEnabled = this.ckbRabbitEnabled.Checked;
            this._model.RabbitIPAddress = this.txtRabbitIP.Text;
            this._model.RabbitPort = int.Parse(this.txtRabbitPort.Text);
            this._model.EnergyMetersEnabled = this.chbEnergyMetersEnabled.Checked;
            // The interval is parsed with InvariantCulture, while Load_RMDS writes it with
            // ToString(). A plain digit string such as the fallback "30" reads back as 30 either
            // way.
            this._model.EnergyMetersInterval = Int32.Parse(this.txtEnergyMetersInterval.Text, CultureInfo.InvariantCulture);
            this._model.NexusInputsEnabled = this.ckbNexusInputsEnabled.Checked;
            this._model.NexusHarmonicsBlock  = this.chbEnableHarmonicsBlock.Checked;
            this._model.TwinShellFurnace = this.chbTwinShellFurnace.Checked;
            this._model.ShellId = Convert.ToInt32(txtShellId.Text, CultureInfo.InvariantCulture);
            this._model.EnableFlicker = this.chbEnableFlicker.Checked;
            this._model.LMFEnabled = this.chbLMFFurnace.Checked;
            this._model.CSVOutputFolder = this.lblOutputLocationCSV.Text;
            this._model.InstanceNumber = Convert.ToInt32(this.txtInstanceNumber.Text, CultureInfo.InvariantCulture);

            // Mail Settings
            if (this.txtMailServerPassword.Text != this.txtMailServerPassword2.Text)
            {
                // This comparison runs after all the fields above are already in _model. A
                // mismatch therefore leaves those new values in the model while the dialog stays
                // open on the mail tab.
                tabControl.SelectedTab = mailTapPage;

                MessageBox.Show("Mail passwords doesn't match");
                this.DialogResult = DialogResult.None;
                return;
            }

            this._model.MailDataSentEnabled = this.ckbMailEnableServices.Checked;
            this._model.MailProtocol = Convert.ToInt32(this.cmbMailProtocol.SelectedValue);
            this._model.MailServerAddress = this.txtMailServerAddress.Text;
            this._model.MailServerPort = Convert.ToInt32(this.txtMailServerPort.Text);
            this._model.MailEncryptationType = Convert.ToInt32(this.cmbMailEncryptConnection.SelectedValue);
            this._model.MailRequireAuthentication = this.ckbMailRequiresAuthentication.Checked;
            this._model.MailUsername = this.txtMailServerUsername.Text;
            // Unlike the proxy password, this one goes into the model as typed.
            this._model.MailPassword = this.txtMailServerPassword.Text;
            this._model.MailRequireSecurePasswordAuthentication = this.ckbMailSecurePasswordAuthentication.Checked;
            this._model.MailSenderName = this.txtMailSenderName.Text;
            this._model.MailFurnaceEmailAddress = this.txtMailSenderAddress.Text;
            this._model.MailFrequency = Convert.ToInt32(this.cmbMailFrequency.SelectedValue);
            // The size is parsed with the current culture, the same culture Load_Mail uses to
            // write it.
            this._model.MailMaxSize = Convert.ToDouble(this.txtMailMaxSize.Text, CultureInfo.CurrentCulture);
            this._model.MailReceiptAddress = this.txtMailRecipientAddress.Text;

            this._model.Level2IntervalTimer = Convert.ToSingle(this.txtLevel2TimerInterval.Text, CultureInfo.CurrentCulture);

            this._model.SystemIsAlert = this.ckbAlertSystem.Checked;
            this._model.SystemIsPX1 = this.ckbSystemIsPX1.Checked;

            this._model.CamaraPath1 = this.camara_txtCamaraPath1.Text;
            this._model.CamaraPath2 = this.camara_txtCamaraPath2.Text;
            this._model.CamaraPath3 = this.camara_txtCamaraPath3.Text;
            this._model.CamaraPath4 = this.camara_txtCamaraPath4.Text;
            this._model.CamaraPath5 = this.camara_txtCamaraPath5.Text;
            this._model.CamaraUploadEnabled = this.camara_ckbAutoSync.Checked;
            // Convert.ToSingle(string) uses the current culture, which matches the ToString()
            // calls in Load_CamaraPhotos.
            this._model.CamaraScanFolderIntervalSeconds = Convert.ToSingle(camara_txtInterval.Text);
            this._model.CamaraMaxSpaceInFolderMB = Convert.ToSingle(camara_txtDiskQuota.Text);

            // This requires a selected item of type MeterModel. With no selection the cast gives
            // null, and reading Id throws NullReferenceException.
            var currentMeterModel = (Nexus.Models.MeterModel)(this.cboMeterModel.SelectedItem);
            this._model.PMMeterModel = currentMeterModel.Id;

            this._model.MailSaveEmails = ckbMailSaveFiles.Checked;
            this._model.MailDeliveryPath = txtMailDeliveryPath.Text;

            this._model.InternalModbusPort = Convert.ToInt32(txtInternalModbusPort.Text);

            this._model.DebugMode = ckbDebugMode.Checked;

            // Unlike the Parse calls above, these go through Extensions.TryParse with
            // float.TryParse as the parser and 1f as an extra argument. faux is reused as the out
            // target for all six factors, so each value is copied to the model before the next
            // call overwrites it.
            float faux;
            Extensions.TryParse<float>(txtFactorIa.Text, out faux, float.TryParse, 1f);
            this._model.FactorIa = faux;
            Extensions.TryParse<float>(txtFactorIb.Text, out faux, float.TryParse, 1f);
            this._model.FactorIb = faux;
            Extensions.TryParse<float>(txtFactorIc.Text, out faux, float.TryParse, 1f);
            this._model.FactorIc = faux;
            Extensions.TryParse<float>(txtFactorVlna.Text, out faux, float.TryParse, 1f);
            this._model.FactorVlna = faux;
            Extensions.TryParse<float>(txtFactorVlnb.Text, out faux, float.TryParse, 1f);
            this._model.FactorVlnb = faux;
            Extensions.TryParse<float>(txtFactorVlnc.Text, out faux, float.TryParse, 1f);
            this._model.FactorVlnc = faux;

            this._model.EnableCalibration = this.chkEnableCalibration.Checked;

            this._model.EnableRawOutput = this.chkRawOutput.Checked;
            this._model.EnableEventOutput = this.chkEventOutput.Checked;
            this._model.EnableHeatOutput = this.chkHeatOutput.Checked;
            // Any state other than the semicolon button saves a comma. Load_CSV likewise selects
            // comma for any stored delimiter other than ";".
            this._model.OutputDelimiter = this.rbDelimiterSemicolon.Checked ? ";" : ",";

            // Reached only when every check has passed. Setting OK closes the modal dialog and
            // reports acceptance to the caller.
            this.DialogResult = DialogResult.OK;
        }

        private void Settings_Load(object sender, EventArgs e)
        {
            // On an alert system the flag is forced on in the model and its checkbox is hidden, so
            // the user cannot clear it. okBtn_Click then writes back the hidden box, which is
            // still checked.
            if (RMDSValidator.Instance.IsAlertSystem)
            {
                this._model.SystemIsAlert = true;
                this.ckbAlertSystem.Visible = false;
            }

            // The debug box is shown only when debug mode is already on; otherwise its visibility
            // is left unchanged. okBtn_Click saves its Checked state in both cases.
            if (this._model.DebugMode)
            {
                this.ckbDebugMode.Visible = true;
                this.ckbDebugMode.Checked = true;
            }

            this.CreateMailSettingsDisplayData();
            this.LoadSystemType();
            this.LoadFurnace();
            this.LoadPowerMeasurement();
            this.LoadSystem();
            this.LoadTables();
            this.LoadProxy();
            this.LoadRPHUpload();
            this.Load_RMDS();
            this.Load_CSV();
            this.Load_Mail();
            this.Load_CamaraPhotos();

            // LoadDC fills the DC text boxes only for a DC furnace; otherwise they keep their
            // current text. If the user checks the box afterwards, okBtn_Click parses those boxes
            // as they stand.
            if (this.ckbFurnaceIsDC.Checked)
            {
                this.LoadDC();
            }
        }

        /// <summary>
        /// Copies the camera upload settings into their controls. The two numbers are written with
        /// ToString() in the current culture, and okBtn_Click reads them back with
        /// Convert.ToSingle.
        /// </summary>
        private void Load_CamaraPhotos()
        {
            camara_txtCamaraPath1.Text = this._model.CamaraPath1;
            camara_txtCamaraPath2.Text = this._model.CamaraPath2;
            camara_txtCamaraPath3.Text = this._model.CamaraPath3;
            camara_txtCamaraPath4.Text = this._model.CamaraPath4;
            camara_txtCamaraPath5.Text = this._model.CamaraPath5;
            camara_ckbAutoSync.Checked = this._model.CamaraUploadEnabled;
            camara_txtDiskQuota.Text = this._model.CamaraMaxSpaceInFolderMB.ToString();
            camara_txtInterval.Text = this._model.CamaraScanFolderIntervalSeconds.ToString();
        }

        private void LoadSystemType()
        {
            this.ckbAlertSystem.Checked = this._model.SystemIsAlert;
            this.ckbSystemIsPX1.Checked = this._model.SystemIsPX1;

            // Runs after both system type boxes are set from the model, so it sees the stored
            // state, including the alert flag that Settings_Load may have forced on.
            this.AlertItemsDisplay();
        }

        /// <summary>
        /// Builds three Name/Value tables and binds them to the mail frequency, protocol and
        /// encryption combos. The Value column holds what the model stores: frequency 0 ("Every
        /// Heat") to 5 ("Every 6 hour"), protocol 0 for SMTP only, and encryption 0 for None, 1 for
        /// SSL and 2 for TLS. This must run before Load_Mail, which selects items by these values.
        /// Renumbering a Value changes what saved settings mean.
        /// </summary>
        private void CreateMailSettingsDisplayData()
        {
            DataTable possibleMailSendFrequency = new DataTable("PossibleMailSettings");
            possibleMailSendFrequency.Columns.Add("Name", Type.GetType("System.String"));
            possibleMailSendFrequency.Columns.Add("Value", Type.GetType("System.Int32"));

            DataRow rNew = possibleMailSendFrequency.NewRow();

            rNew["Name"] = "Every Heat";
            rNew["Value"] = 0;
            possibleMailSendFrequency.Rows.Add(rNew);

            rNew = possibleMailSendFrequency.NewRow();

            rNew["Name"] = "Every 30 minutes";
            rNew["Value"] = 1;
            possibleMailSendFrequency.Rows.Add(rNew);

            rNew = possibleMailSendFrequency.NewRow();

            rNew["Name"] = "Every 1 hour";
            rNew["Value"] = 2;
            possibleMailSendFrequency.Rows.Add(rNew);

            rNew = possibleMailSendFrequency.NewRow();

            rNew["Name"] = "Every 2 hour";
            rNew["Value"] = 3;
            possibleMailSendFrequency.Rows.Add(rNew);

            rNew = possibleMailSendFrequency.NewRow();

            rNew["Name"] = "Every 4 hour";
            rNew["Value"] = 4;
            possibleMailSendFrequency.Rows.Add(rNew);

            rNew = possibleMailSendFrequency.NewRow();

            rNew["Name"] = "Every 6 hour";
            rNew["Value"] = 5;
            possibleMailSendFrequency.Rows.Add(rNew);

            cmbMailFrequency.DataSource = possibleMailSendFrequency;

            DataTable possibleMailProtocols = new DataTable();
            possibleMailProtocols.Columns.Add("Name", Type.GetType("System.String"));
            possibleMailProtocols.Columns.Add("Value", Type.GetType("System.Int32"));
            DataRow rProtocol = possibleMailProtocols.NewRow();

            rProtocol["Name"] = "SMTP";
            rProtocol["Value"] = 0;
            possibleMailProtocols.Rows.Add(rProtocol);
            cmbMailProtocol.DataSource = possibleMailProtocols;

            DataTable possibleEncryptations = new DataTable();
            possibleEncryptations.Columns.Add("Name", Type.GetType("System.String"));
            possibleEncryptations.Columns.Add("Value", Type.GetType("System.Int32"));
            DataRow rEncryption = possibleEncryptations.NewRow();

            rEncryption["Name"] = "None";
            rEncryption["Value"] = 0;
            possibleEncryptations.Rows.Add(rEncryption);

            rEncryption = possibleEncryptations.NewRow();

            rEncryption["Name"] = "SSL";
            rEncryption["Value"] = 1;
            possibleEncryptations.Rows.Add(rEncryption);

            rEncryption = possibleEncryptations.NewRow();

            rEncryption["Name"] = "TLS";
            rEncryption["Value"] = 2;
            possibleEncryptations.Rows.Add(rEncryption);

            cmbMailEncryptConnection.DataSource = possibleEncryptations;
        }

        /// <summary>
        /// For each mail combo, scans the bound items and selects the first whose Value equals the
        /// stored number. For example, a MailFrequency of 3 selects "Every 2 hour". If nothing
        /// matches, the selection is left as the binding set it.
        /// </summary>
        private void Load_Mail()
        {
            ckbMailEnableServices.Checked = this._model.MailDataSentEnabled;

            for (int i = 0; i < (cmbMailProtocol.Items.Count); i++)
            {
                // Items from a DataTable source are DataRowView, and this type test guards the
                // cast that follows.
                if (cmbMailProtocol.Items[i].GetType().Equals(typeof(DataRowView)) &&
                    Convert.ToInt32(((DataRowView)(cmbMailProtocol.Items[i]))["Value"], CultureInfo.InvariantCulture) == this._model.MailProtocol)
                {
                    cmbMailProtocol.SelectedItem = cmbMailProtocol.Items[i];

                    break;
                }
            }

            this.txtMailServerAddress.Text = this._model.MailServerAddress;
            this.txtMailServerPort.Text = this._model.MailServerPort.ToString();

            for (int i = 0; i < (cmbMailEncryptConnection.Items.Count); i++)
            {
                if (cmbMailEncryptConnection.Items[i].GetType().Equals(typeof(DataRowView)) &&
                    Convert.ToInt32(((DataRowView)(cmbMailEncryptConnection.Items[i]))["Value"], CultureInfo.InvariantCulture) == this._model.MailEncryptationType)
                {
                    cmbMailEncryptConnection.SelectedItem = cmbMailEncryptConnection.Items[i];

                    break;
                }
            }

            this.ckbMailRequiresAuthentication.Checked = this._model.MailRequireAuthentication;
            this.txtMailServerUsername.Text = this._model.MailUsername;
            // Both password boxes get the stored password, so the match check in okBtn_Click
            // passes when the user leaves them untouched.
            this.txtMailServerPassword.Text = this._model.MailPassword;
            this.txtMailServerPassword2.Text = this._model.MailPassword;
            this.ckbMailSecurePasswordAuthentication.Checked = this._model.MailRequireSecurePasswordAuthentication;

            this.txtMailSenderName.Text = this._model.MailSenderName;
            this.txtMailSenderAddress.Text = this._model.MailFurnaceEmailAddress;

            for (int i = 0; i < (cmbMailFrequency.Items.Count); i++)
            {
                if (cmbMailFrequency.Items[i].GetType().Equals(typeof(DataRowView)) &&
                    Convert.ToInt32(((DataRowView)(cmbMailFrequency.Items[i]))["Value"], CultureInfo.InvariantCulture) == this._model.MailFrequency)
                {
                    cmbMailFrequency.SelectedItem = cmbMailFrequency.Items[i];

                    break;
                }
            }

            this.txtMailMaxSize.Text = this._model.MailMaxSize.ToString(CultureInfo.CurrentCulture);
            this.txtMailRecipientAddress.Text = this._model.MailReceiptAddress;

            this.txtMailDeliveryPath.Text = this._model.MailDeliveryPath;
            this.ckbMailSaveFiles.Checked = this._model.MailSaveEmails;
        }

        private void Load_CSV()
        {
            this.lblOutputLocationCSV.Text = this._model.CSVOutputFolder;
            this.chkRawOutput.Checked = this._model.EnableRawOutput;
            this.chkEventOutput.Checked = this._model.EnableEventOutput;
            this.chkHeatOutput.Checked = this._model.EnableHeatOutput;

            // Any stored value other than ";", including null, selects comma. A stored "|"
            // therefore comes back as "," on the next save.
            if (this._model.OutputDelimiter == ";")
            {
                this.rbDelimiterSemicolon.Checked = true;
            }
            else
            {
                this.rbDelimiterComma.Checked = true;
            }
        }

        /// <summary>
        /// Each group of model reads sits in its own try, so a failure in one group does not stop
        /// the others. The fallbacks are RMDS off, an energy meter interval of "30", energy meters
        /// off and the harmonics block on. The Level2 timer, auto down day and Rabbit groups leave
        /// their controls unchanged. In a two-line group, a throw on the first line skips the
        /// second.
        /// </summary>
        private void Load_RMDS()
        {
            try
            {
                this.ckb_RMDS_Enabled.Checked = this._model.RMDS_Enabled;
            }
            catch
            {
                this.ckb_RMDS_Enabled.Checked = false;
            }

            try
            {
                txtLevel2TimerInterval.Text = this._model.Level2IntervalTimer.ToString();
            }
            catch
            {
            }

            try
            {
                this.ckbAutoDownday.Checked = this._model.Auto_DownDay;
                this.txtAutoDownDayMinutes.Text = this._model.Auto_DownDayMinutes.ToString();
            }
            catch
            {
            }

            try
            {
                this.ckbRabbitEnabled.Checked = this._model.RabbitEnabled;
                this.txtRabbitIP.Text = this._model.RabbitIPAddress;
                this.txtRabbitPort.Text = this._model.RabbitPort.ToString();
            }
            catch
            {
            }

            try
            {
                txtEnergyMetersInterval.Text = this._model.EnergyMetersInterval.ToString();
            }
            catch
            {
                txtEnergyMetersInterval.Text = "30";
            }

            try
            {
                this.chbEnergyMetersEnabled.Checked = this._model.EnergyMetersEnabled;
            }
            catch
            {
                this.chbEnergyMetersEnabled.Checked = false;
            }

            try
            {
                chbEnableHarmonicsBlock.Checked = this._model.NexusHarmonicsBlock;
            }
            catch
            {
                chbEnableHarmonicsBlock.Checked = true;
            }
        }

        /// <summary>
        /// Each of the five DC values is in its own try, so one that fails leaves only its own box
        /// unchanged while the rest are still filled. The current-culture text written here is what
        /// okBtn_Click parses back.
        /// </summary>
        private void LoadDC()
        {
            try
            {
                this.txtSecIACtoDCRatio.Text = this._model.SecIACtoDCRatio.ToString(CultureInfo.CurrentCulture);
            }
            catch
            {
            }

            try
            {
                this.txtDCCaveInHighCurrent.Text = this._model.DCCaveInHighCurrent.ToString(CultureInfo.CurrentCulture);
            }
            catch
            {
            }

            try
            {
                this.txtDCCaveInHighMVAR.Text = this._model.DCCaveInHighMVAR.ToString(CultureInfo.CurrentCulture);
            }
            catch
            {
            }

            try
            {
                this.txtDCSinglePhasingHighCurrent.Text = this._model.DCSinglePhasingHighCurrent.ToString(CultureInfo.CurrentCulture);
            }
            catch
            {
            }

            try
            {
                this.txtDCSinglePhasingLowPower.Text = this._model.DCSinglePhasingLowPower.ToString(CultureInfo.CurrentCulture);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The whole group shares one try. Any exception jumps to the catch, for example a TypeFsw3
        /// beyond cmbFsw3Type's item count, where SelectedIndex throws ArgumentOutOfRangeException.
        /// The catch unchecks auto sync, clears every path and extension, and sets each interval to
        /// "1". It does not reset the combo indices, so cmbFsw1Type and cmbFsw2Type keep the values
        /// set before the throw.
        /// </summary>
        private void LoadRPHUpload()
        {
            try
            {
                this.chbAutoSync.Checked = _model.AutoSync;
                this.txtPath1.Text = _model.Path1;
                this.txtPath2.Text = _model.Path2;
                this.txtPath3.Text = _model.Path3;
                this.txtPath4.Text = _model.Path4;
                this.txtPath5.Text = _model.Path5;
                this.txtExt1.Text = _model.Ext1;
                this.txtExt2.Text = _model.Ext2;
                this.txtExt3.Text = _model.Ext3;
                this.txtExt4.Text = _model.Ext4;
                this.txtExt5.Text = _model.Ext5;
                this.cmbFsw1Type.SelectedIndex = _model.TypeFsw1;
                this.cmbFsw2Type.SelectedIndex = _model.TypeFsw2;
                this.cmbFsw3Type.SelectedIndex = _model.TypeFsw3;
                this.cmbFsw4Type.SelectedIndex = _model.TypeFsw4;
                this.cmbFsw5Type.SelectedIndex = _model.TypeFsw5;
                this.txtInterval1.Text = _model.FSWInterval1.ToString();
                this.txtInterval2.Text = _model.FSWInterval2.ToString();
                this.txtInterval3.Text = _model.FSWInterval3.ToString();
                this.txtInterval4.Text = _model.FSWInterval4.ToString();
                this.txtInterval5.Text = _model.FSWInterval5.ToString();
            }
            catch
            {
                this.chbAutoSync.Checked = false;
                this.txtPath1.Text = "";
                this.txtPath2.Text = "";
                this.txtPath3.Text = "";
                this.txtPath4.Text = "";
                this.txtPath5.Text = "";
                this.txtExt1.Text = "";
                this.txtExt2.Text = "";
                this.txtExt3.Text = "";
                this.txtExt4.Text = "";
                this.txtExt5.Text = "";
                this.txtInterval1.Text = "1";
                this.txtInterval2.Text = "1";
                this.txtInterval3.Text = "1";
                this.txtInterval4.Text = "1";
                this.txtInterval5.Text = "1";
            }
        }

        /// <summary>
        /// Decrypts the stored proxy password with the same key and IV that okBtn_Click encrypts
        /// with. The plain text goes into both password boxes so the match check passes. When
        /// StringHelper.IsNullOrEmpty reports the stored value as empty, no decryption is tried and
        /// both boxes are blank.
        /// </summary>
        private void LoadProxy()
        {
            useExplorerCheckBox.Checked = _model.UseExplorerSettings;

            string plain;

            if (!StringHelper.IsNullOrEmpty(_model.Password))
            {
                byte[] chave = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
                byte[] iv = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

                var cipherDES = new StringTripleDES(chave, iv);

                plain = cipherDES.Decrypt(_model.Password);
            }
            else
            {
                plain = String.Empty;
            }

            proxyConfirmPasswordTextBox.Text = plain;
            proxyPasswordTextBox.Text = plain;
            proxyURITextBox.Text = _model.ProxyURI;
            proxyDomainTextBox.Text = _model.Domain;
            proxyUserNameTextBox.Text = _model.UserName;
        }

        private void LoadFurnace()
        {
            // This reverses the +1 in okBtn_Click: 3 shifts gives index 2, while a stored 0 gives
            // -1, which leaves the combo with no selection.
            this.shiftComboBox.SelectedIndex = this._model.NoShifts - 1;
            this.shiftTextBox1.Text = this._model.Shift[0].ToString(CultureInfo.CurrentCulture);
            this.shiftTextBox2.Text = this._model.Shift[1].ToString(CultureInfo.CurrentCulture);
            this.shiftTextBox3.Text = this._model.Shift[2].ToString(CultureInfo.CurrentCulture);

            this.lanceO2TextBox.Text = this._model.LanceO2.ToString(CultureInfo.CurrentCulture);
            this.burnerGasTextBox.Text = this._model.BurnerGas.ToString(CultureInfo.CurrentCulture);
            this.shortCircuitRTextBox.Text = this._model.ShortCircuitRes.ToString(CultureInfo.CurrentCulture);
            this.armDistanceTextBox.Text = this._model.ArmDistance.ToString(CultureInfo.CurrentCulture);
            this.overCurrPercentTextBox.Text = this._model.OverCurrentPercent.ToString(CultureInfo.CurrentCulture);
            this.overCurrTimeTextBox.Text = this._model.OverCurrentTime.ToString(CultureInfo.CurrentCulture);
            this.pressureTextBox.Text = this._model.Pressure.ToString(CultureInfo.CurrentCulture);
            this.isConSteelCheckBox.Checked = this._model.IsConSteel;
            this.nexusEOHCheckBox.Checked = this._model.UseNexusEOH;
            this.negateClampsCheckBox.Checked = this._model.NegateClamps;
            // Settings_Load reads this box after LoadFurnace returns to decide whether to call
            // LoadDC.
            this.ckbFurnaceIsDC.Checked = this._model.IsDCFurnace;

            this.ckbInternalWatchdog.Checked = this._model.InternalWatchdog;
            this.txtOverloadPercent.Text = this._model.OverloadPercent.ToString(CultureInfo.CurrentCulture);
            this.chbTwinShellFurnace.Checked = this._model.TwinShellFurnace;
            this.txtShellId.Text = this._model.ShellId.ToString(CultureInfo.CurrentCulture);
            this.chbLMFFurnace.Checked = this._model.LMFEnabled;
        }

        /// <summary>
        /// Works out the meter model in three steps. FillProviderModels returns the provider.
        /// FirstOrDefault then picks the first Helper.MeterList entry for that provider, or null if
        /// there is none. FillMeterModels receives that entry together with the stored PMMeterModel
        /// and returns a meter model that may be null.
        /// </summary>
        private void LoadPowerMeasurement()
        {
            var company = this.FillProviderModels();

            var strategy = Helper.MeterList.FirstOrDefault(x => x.Provider == company);

            var meterModel = this.FillMeterModels(strategy, this._model.PMMeterModel);

            this.pmIPAddressTextBox.Text = this._model.PMIPAddress.ToString();
            this.pmPortTextBox.Text = this._model.PMPort.ToString(CultureInfo.CurrentCulture);
            this.stationAddressTextBox.Text = this._model.PMMBStationAddress.ToString(CultureInfo.CurrentCulture);
            // The flicker box is checked if the model enables flicker or the meter forces it. The
            // box is editable only when the meter allows flicker. For example, a meter with
            // ForceFlicker true and EnableFlicker false shows the box checked and disabled, so
            // okBtn_Click saves true. A null meter model disables both the box and groupBox5.
            this.chbEnableFlicker.Checked = this._model.EnableFlicker || (meterModel != null && meterModel.ForceFlicker);
            this.chbEnableFlicker.Enabled = meterModel != null && meterModel.EnableFlicker ? true : false;
            this.groupBox5.Enabled = meterModel != null && (meterModel.EnableFlicker || meterModel.ForceFlicker) ? true : false;
            this.txtInternalModbusPort.Text = this._model.InternalModbusPort.ToString(CultureInfo.CurrentCulture);

            this.txtFactorIa.Text = this._model.FactorIa.ToString(CultureInfo.CurrentCulture);
            this.txtFactorIb.Text = this._model.FactorIb.ToString(CultureInfo.CurrentCulture);
            this.txtFactorIc.Text = this._model.FactorIc.ToString(CultureInfo.CurrentCulture);
            this.txtFactorVlna.Text = this._model.FactorVlna.ToString(CultureInfo.CurrentCulture);
            this.txtFactorVlnb.Text = this._model.FactorVlnb.ToString(CultureInfo.CurrentCulture);
            this.txtFactorVlnc.Text = this._model.FactorVlnc.ToString(CultureInfo.CurrentCulture);
            this.chkEnableCalibration.Checked = this._model.EnableCalibration;

            // Called with the stored flag only after all six factor boxes and the calibration
            // checkbox are filled.
            this.EnableCalibration(_model.EnableCalibration);
        }
        #endregion
    }
}
