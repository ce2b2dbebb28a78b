namespace Nexus {
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Nexus.Models;
    
    
    /// <summary>
    ///Summary description for Setting.
    ///</summary>
    public partial class Settings : System.Windows.Forms.Form {
        
        private GenericObjectModel FillProviderModels()
        {
            var collection = Helper.MeterList.Select(x => x.Provider).ToList();
            GenericObjectModel defaultProvider;
            if (String.IsNullOrEmpty(_model.PMMeterModel))
                defaultProvider = collection.FirstOrDefault(x => x.Default);
            else
            {
                var defaultProviderModels = Helper.MeterList.FirstOrDefault(x => x.Models.Exists(y => y.Id == _model.PMMeterModel));
                defaultProvider = defaultProviderModels != null ? defaultProviderModels.Provider : collection.FirstOrDefault(x => x.Default);
            }
            this.cboMeterProvider.SelectedValueChanged -= this.cboMeterProvider_SelectedIndexChanged;
            this.cboMeterProvider.DataSource = collection;
            this.cboMeterProvider.DisplayMember = "Name";
            this.cboMeterProvider.ValueMember = "Id";
            this.cboMeterProvider.SelectedItem = defaultProvider;
            this.cboMeterProvider.SelectedValueChanged += this.cboMeterProvider_SelectedIndexChanged;
            return defaultProvider;
        }

        private MeterModel FillMeterModels(MeterProviderModel selectedCompanyMeter, String id = null)
        {
            MeterModel defaultModel = null;
            if (selectedCompanyMeter != null)
            {
                if (id != null)
                    defaultModel = selectedCompanyMeter.Models.FirstOrDefault(x => x.Id == id);
                if(defaultModel == null)
                    defaultModel = (selectedCompanyMeter.Models.FirstOrDefault(x => x.Default)) ?? (selectedCompanyMeter.Models.FirstOrDefault());
                this.cboMeterModel.SelectedIndexChanged -= this.cboMeterModel_SelectedIndexChanged;
                this.cboMeterModel.DataSource = selectedCompanyMeter.Models; ;
                this.cboMeterModel.DisplayMember = "Name";
                this.cboMeterModel.ValueMember = "Id";
                this.cboMeterModel.SelectedItem = defaultModel;
                this.cboMeterModel.SelectedIndexChanged += this.cboMeterModel_SelectedIndexChanged;
            }

            return defaultModel;
        }

        /// <summary>
        /// Read the system settings.
        /// </summary>
        private void LoadSystem() {
            this.autoStartCheckBox.Checked = this._model.AutoStart;

            this.webServerTextBox.Text = this._model.WebServicesServerName;
            this.DBTextBox.Text = this._model.DBConnectionString;

            this.useOPCCheckBox.Checked = this._model.UseOPC;

            this.GUIDTextBox.Text = this._model.FurnaceIdGUID.ToString();
            this.txtInstanceNumber.Text = Model.InstanceNumber.ToString();
            this.ckbNexusInputsEnabled.Checked = this._model.NexusInputsEnabled;
        }

        private void LoadTables()
        {
            this.gridTapConfig.Enabled = true;
            this.gridTapConfig.DataSource = _model.TapRatios;
            this.gridTapConfig.DataMember = "TapConfig";
            this.heatStageGrid.DataSource = _model.HeatStage;
            this.heatStageGrid.DataMember = "Stages";
            this.grdSensorVariables.DataSource = _model.SensorVariables;
            this.grdSensorVariables.DataMember = "AM_TemperatureSensor_Variables";
            this.grdMeterAddresses.DataSource = _model.EnergyMeters;
            this.grdMeterAddresses.DataMember = "EnergyMeters_Addresses";
        }

        /// <summary>
        /// Import the Tap Ratios.
        /// </summary>
        private void ImportTapRatios() {
            try {
                dsTapConfig.Clear();
                dsTapConfig.ReadXml("TapConfig.xml", System.Data.XmlReadMode.ReadSchema);
                gridTapConfig.DataSource = dsTapConfig;
                gridTapConfig.DataMember = "TapConfig";
                dsTapConfig.AcceptChanges();


                this.errorProvider.SetError(this.gridTapConfig, "");
            }
            catch (System.IO.FileNotFoundException) {
                this.errorProvider.SetError(this.gridTapConfig, "Missing Tap Configuration File. A new file will be created.");
            }
            catch (System.Xml.XmlException) {
                this.errorProvider.SetError(this.gridTapConfig, "Corrupted Tap Configuration File. A new file will be created.");
            }
            catch (System.UnauthorizedAccessException e) {
                this.errorProvider.SetError(this.gridTapConfig, "You do not have READ access to this file. " + e.Message);
            }
            catch (System.Threading.ThreadInterruptedException) {
                throw;
            }
            catch (System.Exception e) {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "LoadTapRatios: " + e.ToString(), e));
                this.errorProvider.SetError(this.gridTapConfig, e.Message);
            }
        }

        /// <summary>
        /// Export the Tap Ratios.
        /// </summary>
        private void ExportTapRatios() {

            dsTapConfig = (TapRatioConfig)this.gridTapConfig.DataSource;
            try {
                if (!dsTapConfig.HasErrors) {
                    dsTapConfig.WriteXml("TapConfig.xml", System.Data.XmlWriteMode.WriteSchema);
                    dsTapConfig.AcceptChanges();                    
                    this.errorProvider.SetError(this.gridTapConfig, "");
                }
                else {
                    this.errorProvider.SetError(this.gridTapConfig, "Errors found.");
                }
            }
            catch (System.UnauthorizedAccessException e) {
                this.errorProvider.SetError(this.gridTapConfig, "Access denied. " + e.Message);
            }
            catch (System.Threading.ThreadInterruptedException) {
                throw;
            }
            catch (System.Exception e) {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, "SaveTapRatios: " + e.ToString(), e));
                this.errorProvider.SetError(this.gridTapConfig, e.Message);
            }
        }

        private void cancelBtn_Click(object sender, System.EventArgs e) {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        #region Validation Code
        private void pmIPAddressTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;
            
            if (StringHelper.IsNullOrEmpty(pmIPAddressTextBox.Text)) {
                errorProvider.SetError(control, "Please type a valid IP Address");
                e.Cancel = true;
                return;
            }
            try {
                System.Net.IPAddress.Parse(pmIPAddressTextBox.Text);
            }
            catch (System.FormatException) {
                errorProvider.SetError(control, "Invalid IP Address");
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
            this.errorProvider.SetError(control, "");
            return;
        }

        private void stationAddressTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;
            
            ushort output;
            try {
                output = ushort.Parse(control.Text, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (System.FormatException) {
                this.errorProvider.SetError(control, "Please type a valid number");
                e.Cancel = true;
                return;
            }
            catch (System.OverflowException) {
                this.errorProvider.SetError(control, "The value must be between 1 - 255");
                e.Cancel = true;
                return;
            }

            if( output < 1 || output > 255){
                this.errorProvider.SetError(control, "The value must be between 1 - 255");
                e.Cancel = true;
                return;
            }

            this.errorProvider.SetError(control, "");
            e.Cancel = false;            
        }

        private void shiftTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;


            float output;
            try {
                output = float.Parse(control.Text, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (System.FormatException) {
                ///The client data is not valid
                this.errorProvider.SetError(control, "Please type a valid shift hour");
                e.Cancel = true;
                return;
            }
            catch (System.OverflowException) {
                this.errorProvider.SetError(control, "The shift hour must be greater than or equal to 0 and less than 24");
                e.Cancel = true;
                return;
            }

            if (output < 0 || output >= 24) {
                this.errorProvider.SetError(control, "The shift must be greater than or equal to 0 and less than 24");
                e.Cancel = true;
                return;
            }

            this.errorProvider.SetError(control, "");
            e.Cancel = false;
        }

        private void pmPortTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;

            int output;
            try {
                output = int.Parse(control.Text, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (System.FormatException) {
                this.errorProvider.SetError(control, "Please type a valid number");
                e.Cancel = true;
                return;
            }
            catch (System.OverflowException) {
                this.errorProvider.SetError(control, "Number too large");
                e.Cancel = true;
                return;
            }

            this.errorProvider.SetError(control, "");
            e.Cancel = false;
        }

        #endregion
        
        private void shiftComboBox_SelectedIndexChanged(object sender, System.EventArgs e) {
            switch (shiftComboBox.SelectedIndex + 1) {
                case 1:
                    this.shiftTextBox1.Enabled = true;
                    this.shiftTextBox2.Enabled = false;
                    this.shiftTextBox3.Enabled = false;
                    break;

                case 2:
                    this.shiftTextBox1.Enabled = true;
                    this.shiftTextBox2.Enabled = true;
                    this.shiftTextBox3.Enabled = false;
                    break;

                case 3:
                    this.shiftTextBox1.Enabled = true;
                    this.shiftTextBox2.Enabled = true;
                    this.shiftTextBox3.Enabled = true;
                    break;
                default:
                    throw new NexusException("Invalid group Size");
            }
        }
        #region Tap Ratios
        private void btnRefresh_Click(object sender, System.EventArgs e) {
            this.ImportTapRatios();
        }
        private void GUIDTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {

            Guid output;
            bool parsed = false;
            try {
                output = new Guid(this.GUIDTextBox.Text);
                if (StringComparer.InvariantCultureIgnoreCase.Compare(output.ToString(), GUIDTextBox.Text) == 0)
                    parsed = true;
            }
            catch {
            }
            if (parsed) {
                this.errorProvider.SetError(this.GUIDTextBox, "");
                e.Cancel = false;
            }
            else {
                this.errorProvider.SetError(this.GUIDTextBox, "Please enter a valid GUID.\nYou have to obtain the correct GUID for this furnace.\nFormat is dddddddd-dddd-dddd-dddd-dddddddddddd");
                e.Cancel = true;
            }
        }

        private void exportTapRatioButton_Click(object sender, System.EventArgs e) {
            this.ExportTapRatios();
        }
        #endregion
        #region Server
        private void int_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;
            int output;
            try {
                string text = control.Text;
                text = text.Trim();
                if (StringHelper.IsNullOrEmpty(text)) {
                    control.Text = "0";
                    text = "0";
                }
                output = int.Parse(text, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (System.FormatException) {
                this.errorProvider.SetError(control, "Please type a valid number");
                e.Cancel = true;
                return;
            }
            catch (System.OverflowException) {
                this.errorProvider.SetError(control, "Number too large");
                e.Cancel = true;
                return;
            }

            this.errorProvider.SetError(control, "");
            e.Cancel = false;
        }

        private void float_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;
            float output;
            try {
                string text = control.Text;
                text = text.Trim();
                if (StringHelper.IsNullOrEmpty(text)) {
                    control.Text = "0";
                    text = "0";
                }
                output = float.Parse(text, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (System.FormatException) {
                errorProvider.SetError(control, "Please type a valid number");
                e.Cancel = true;
                return;
            }
            catch (System.OverflowException) {
                errorProvider.SetError(control, "Number too large");
                e.Cancel = true;
                return;
            }

            this.errorProvider.SetError(control, "");
            e.Cancel = false;
        }

        #endregion
        private void proxyConfirmPasswordTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            if (this.proxyConfirmPasswordTextBox.Text != this.proxyPasswordTextBox.Text) {
                this.errorProvider.SetError(this.proxyConfirmPasswordTextBox, "Paswords don't match");
            }
            else {
                this.errorProvider.SetError(this.proxyConfirmPasswordTextBox, "");
            }
        }

        private void useExplorerCheckBox_CheckedChanged(object sender, System.EventArgs e) {
            if (((System.Windows.Forms.CheckBox)sender).Checked) {
                this.proxyConfirmPasswordTextBox.Enabled = false;
                this.proxyPasswordTextBox.Enabled = false;
                this.proxyURITextBox.Enabled = false;
                this.proxyDomainTextBox.Enabled = false;
                this.proxyUserNameTextBox.Enabled = false;
            }
            else {
                this.proxyConfirmPasswordTextBox.Enabled = true;
                this.proxyPasswordTextBox.Enabled = true;
                this.proxyURITextBox.Enabled = true;
                this.proxyDomainTextBox.Enabled = true;
                this.proxyUserNameTextBox.Enabled = true;
            }
        }
        private void setPath(string path, TextBox text)
        {
            if(path != null)
            {
                text.Text = path;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (folderDialog.ShowDialog() == DialogResult.OK)
            setPath(folderDialog.SelectedPath, this.txtPath1);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            if (folderDialog.ShowDialog() == DialogResult.OK)
            setPath(folderDialog.SelectedPath, this.txtPath2);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            if (folderDialog.ShowDialog() == DialogResult.OK)
            setPath(folderDialog.SelectedPath, this.txtPath3);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            if (folderDialog.ShowDialog() == DialogResult.OK)
            setPath(folderDialog.SelectedPath, this.txtPath4);
        }

        private void button5_Click(object sender, EventArgs e)
        {
            if (folderDialog.ShowDialog() == DialogResult.OK)
            setPath(folderDialog.SelectedPath, this.txtPath5);    
        }

        private void rphTabPage_Click(object sender, EventArgs e)
        {

        }

        public SettingsModel Model
        {
            get { return this._model; }
            set { this._model = value; }
        }

        private void ckbAutoDownday_CheckedChanged(object sender, EventArgs e)
        {
            MethodInvoker changeEnabled = (() => this.txtAutoDownDayMinutes.Enabled = ckbAutoDownday.Checked);
            if (this.txtAutoDownDayMinutes.InvokeRequired)
                this.txtAutoDownDayMinutes.Invoke(changeEnabled);
            else
                changeEnabled.Invoke();
        }

        private void ckbFurnaceIsDC_CheckedChanged(object sender, EventArgs e)
        {
            MethodInvoker changeEnabled = (() =>
            {
                this.pnlDCSettings.Visible = ckbFurnaceIsDC.Checked;
                this.pnlDCSettings.Enabled = ckbFurnaceIsDC.Checked;
            });
            if (this.pnlDCSettings.InvokeRequired)
                this.pnlDCSettings.Invoke(changeEnabled);
            else
                changeEnabled.Invoke();
        }

        private void btnOutputCSV_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        this.lblOutputLocationCSV.Text = folderBrowserDialog.SelectedPath;
                        this.errorProvider.SetError(this.lblOutputLocationCSV, "");
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void ckbAlertSystem_CheckedChanged(object sender, EventArgs e)
        {
            this.AlertItemsDisplay();
        }

        private void AlertItemsDisplay()
        {
            if (this.ckbAlertSystem.Checked)
            {
                if (this.tabControl.TabPages.Contains(this.pmTabPage))
                    this.tabControl.TabPages.Remove(this.pmTabPage);
                if (this.tabControl.TabPages.Contains(this.furnaceTabPage))
                    this.tabControl.TabPages.Remove(this.furnaceTabPage);
                if (this.tabControl.TabPages.Contains(this.electricTabPage))
                    this.tabControl.TabPages.Remove(this.electricTabPage);
                if (this.tabControl.TabPages.Contains(this.heatStageTabPage))
                    this.tabControl.TabPages.Remove(this.heatStageTabPage);
                if (this.tabControl.TabPages.Contains(this.rphTabPage))
                    this.tabControl.TabPages.Remove(this.rphTabPage);
                if (this.tabControl.TabPages.Contains(this.rabbitTempsTabPage))
                    this.tabControl.TabPages.Remove(this.rabbitTempsTabPage);
                if (this.tabControl.TabPages.Contains(this.dcConfigTab))
                    this.tabControl.TabPages.Remove(this.dcConfigTab);
                if (this.tabControl.TabPages.Contains(this.metersTabPage))
                    this.tabControl.TabPages.Remove(this.metersTabPage);
                if (this.tabControl.TabPages.Contains(this.csvTabPage))
                    this.tabControl.TabPages.Remove(this.csvTabPage);
            }
            else
            {
                if (!this.tabControl.TabPages.Contains(this.pmTabPage))
                    this.tabControl.TabPages.Add(this.pmTabPage);
                if (!this.tabControl.TabPages.Contains(this.furnaceTabPage))
                    this.tabControl.TabPages.Add(this.furnaceTabPage);
                if (!this.tabControl.TabPages.Contains(this.electricTabPage))
                    this.tabControl.TabPages.Add(this.electricTabPage);
                if (!this.tabControl.TabPages.Contains(this.heatStageTabPage))
                    this.tabControl.TabPages.Add(this.heatStageTabPage);
                if (!this.tabControl.TabPages.Contains(this.rphTabPage))
                    this.tabControl.TabPages.Add(this.rphTabPage);
                if (!this.tabControl.TabPages.Contains(this.rabbitTempsTabPage))
                    this.tabControl.TabPages.Add(this.rabbitTempsTabPage);
                if (!this.tabControl.TabPages.Contains(this.dcConfigTab))
                    this.tabControl.TabPages.Add(this.dcConfigTab);
                if (!this.tabControl.TabPages.Contains(this.metersTabPage))
                    this.tabControl.TabPages.Add(this.metersTabPage);
                if (!this.tabControl.TabPages.Contains(this.csvTabPage))
                    this.tabControl.TabPages.Add(this.csvTabPage);
            }

            if (this.ckbAlertSystem.Checked && this.webServerTextBox.Text.Contains("wsvc") && !this.webServerTextBox.Text.Contains("alertwsvc"))
            {
                this.webServerTextBox.Text = this.webServerTextBox.Text.Replace("wsvc", "alertwsvc");
            }
            else if (!this.ckbAlertSystem.Checked && this.webServerTextBox.Text.Contains("alert"))
            {
                this.webServerTextBox.Text = this.webServerTextBox.Text.Replace("alertwsvc", "wsvc");
            }

            this.ckbAutoDownday.Visible = !this.ckbAlertSystem.Checked;
            this.txtAutoDownDayMinutes.Visible = !this.ckbAlertSystem.Checked;
            this.lblTotalMinutesAutoDownday.Visible = !this.ckbAlertSystem.Checked;
            this.ckb_RMDS_Enabled.Visible = !this.ckbAlertSystem.Checked;
            this.label50.Visible = !this.ckbAlertSystem.Checked;
            this.txtLevel2TimerInterval.Visible = !this.ckbAlertSystem.Checked;
            this.ckbNexusInputsEnabled.Visible = !this.ckbAlertSystem.Checked;
            this.chbEnableHarmonicsBlock.Visible = !this.ckbAlertSystem.Checked;
            this.label49.Visible = !this.ckbAlertSystem.Checked;
        }

        private void camara_btnFolderLocation_Click(object sender, EventArgs e)
        {
            if (sender is System.Windows.Forms.Button)
            {
                String nexusPath = System.AppDomain.CurrentDomain.BaseDirectory;
                String path = String.Empty;
                int index = Convert.ToInt32((sender as System.Windows.Forms.Button).Tag);

                switch (index)
                {
                    case 1:
                        path = this.camara_txtCamaraPath1.Text;
                        break;
                    case 2:
                        path = this.camara_txtCamaraPath2.Text;
                        break;
                    case 3:
                        path = this.camara_txtCamaraPath3.Text;
                        break;
                    case 4:
                        path = this.camara_txtCamaraPath4.Text;
                        break;
                    case 5:
                        path = this.camara_txtCamaraPath5.Text;
                        break;
                }

                path = path.Trim().Length > 0 ? path.Trim() : nexusPath;

                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                        dialog.SelectedPath = path;
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        switch (index)
                        {
                            case 1:
                                this.camara_txtCamaraPath1.Text = dialog.SelectedPath;
                                break;
                            case 2:
                                this.camara_txtCamaraPath2.Text = dialog.SelectedPath;
                                break;
                            case 3:
                                this.camara_txtCamaraPath3.Text = dialog.SelectedPath;
                                break;
                            case 4:
                                this.camara_txtCamaraPath4.Text = dialog.SelectedPath;
                                break;
                            case 5:
                                this.camara_txtCamaraPath5.Text = dialog.SelectedPath;
                                break;
                        }
                    }
                }
            }
        }

        private void outputFiles_btnFolderLocation_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = this.txtMailDeliveryPath.Text;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.txtMailDeliveryPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void Settings_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.Shift && e.KeyCode == Keys.D && ckbDebugMode.Visible == false)
            {
                this.ckbDebugMode.Visible = true;
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Debug mode setting is now visible."));
            }
        }

        private void cboMeterProvider_SelectedIndexChanged(object sender, EventArgs e)
        {
            GenericObjectModel provider = (GenericObjectModel) ((ComboBox) sender).SelectedItem;
            if (provider != null)
            {
                String id = provider.Id;
                var company = Helper.MeterList.FirstOrDefault(x => x.Provider.Id == id);
                this.FillMeterModels(company);
                this.lblRestartMessage.Visible = true;
            }
        }

        private void cboMeterModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            MeterModel model = (MeterModel)((ComboBox)sender).SelectedItem;
            if (model != null)
            {
                //Flicker gruop block
                this.groupBox5.Enabled = model.EnableFlicker || model.ForceFlicker;
                this.chbEnableFlicker.Enabled = model.EnableFlicker;
                this.chbEnableFlicker.Checked = model.ForceFlicker;

                //Mostrar mensaje de reiniciar.
                this.lblRestartMessage.Visible = true;
            }
        }

        private void txtFactorIa_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, this.errorProvider, true);
        }

        private void txtFactorIb_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, this.errorProvider, true);
        }

        private void txtFactorIc_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, this.errorProvider, true);
        }

        private void txtFactorVlna_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, this.errorProvider, true);
        }

        private void txtFactorVlnb_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, this.errorProvider, true);
        }

        private void txtFactorVlnc_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, this.errorProvider, true);
        }

        private void btnFactorClear_Click(object sender, EventArgs e)
        {
            this.txtFactorIa.Text = "1";
            this.txtFactorIb.Text = "1";
            this.txtFactorIc.Text = "1";
            this.txtFactorVlna.Text = "1";
            this.txtFactorVlnb.Text = "1";
            this.txtFactorVlnc.Text = "1";
        }

        private void chkEnableCalibration_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            EnableCalibration(chk.Checked);
        }

        private void EnableCalibration(bool enable)
        {
            this.txtFactorIa.Enabled = enable;
            this.txtFactorIb.Enabled = enable;
            this.txtFactorIc.Enabled = enable;
            this.txtFactorVlna.Enabled = enable;
            this.txtFactorVlnb.Enabled = enable;
            this.txtFactorVlnc.Enabled = enable;
            this.btnFactorClear.Enabled = enable;
        }

        /// <summary>Valida el folder del output de CSVs.
        /// </summary>
        /// <returns></returns>
        private Boolean ValidateCSVOutput()
        {
            Boolean output = true;

            if (this.chkRawOutput.Checked || this.chkEventOutput.Checked || this.chkHeatOutput.Checked)
            {
                if (String.IsNullOrEmpty(this.lblOutputLocationCSV.Text))
                {
                    output = false;
                    errorProvider.SetError(this.lblOutputLocationCSV, "Please choose a folder.");
                }
            }
            else
            {
                errorProvider.SetError(this.lblOutputLocationCSV, "");
            }

            return output;
        }

        private void chkRawOutput_CheckedChanged(object sender, EventArgs e)
        {
            this.ValidateCSVOutput();
        }

        private void chkEventOutput_CheckedChanged(object sender, EventArgs e)
        {
            this.ValidateCSVOutput();
        }

        private void chkHeatOutput_CheckedChanged(object sender, EventArgs e)
        {
            this.ValidateCSVOutput();
        }
    }
}
