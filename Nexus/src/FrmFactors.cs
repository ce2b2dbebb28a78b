/*
 * Lets the user edit per-phase multiplication factors for currents Ia, Ib, Ic and voltages Vlna,
 * Vlnb, Vlnc, plus optional expected readings, all held on
 * SharedSettings.Instance.ActiveSettingsModel. Load copies the model into the text boxes, then
 * Apply or Ok parse them back and ask the owner FrmActualRead to refresh its grid and save.
 * Calibrate runs backgroundWorker, which turns each expected reading into a factor through
 * ExecuteFactor.CalibrateFactor and writes it into the matching factor box. Meanwhile a one-second
 * timer keeps starting backgroundWorkerRealTimeData, which shows the latest raw values from
 * ExecuteFactor.FactorsBuffer beside adjusted values from the owner.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Nexus
{
    /// <summary>
    /// Nexus form class
    /// </summary>
    public partial class FrmFactors : Form
    {
        /// <summary>
        /// Initialize an instance of the form
        /// </summary>
        public FrmFactors()
        {
            // Creates the controls and wires the click, validating, worker and timer handlers used
            // below, so it must run before any control field is touched.
            InitializeComponent();
        }

        /// <summary>
        /// Puts every factor box back to 1 and removes their error icons. The button has
        /// CausesValidation off, so it still works while a box holds text that failed validation.
        /// </summary>
        private void btnFactorClear_Click(object sender, EventArgs e)
        {
            txtFactorIa.Text = "1";
            txtFactorIb.Text = "1";
            txtFactorIc.Text = "1";
            txtFactorVlna.Text = "1";
            txtFactorVlnb.Text = "1";
            txtFactorVlnc.Text = "1";
            errorProvider.SetError(txtFactorIa, "");
            errorProvider.SetError(txtFactorIb, "");
            errorProvider.SetError(txtFactorIc, "");
            errorProvider.SetError(txtFactorVlna, "");
            errorProvider.SetError(txtFactorVlnb, "");
            errorProvider.SetError(txtFactorVlnc, "");
            errorProvider.Clear();
        }

        /// <summary>
        /// Writes the boxes into the model and has the owner reformat its grid and save, leaving
        /// the dialog open. The explicit cast throws InvalidCastException if Owner is another form
        /// type, and a null Owner fails on the first call.
        /// </summary>
        private void btnFactorApply_Click(object sender, EventArgs e)
        {
            SetFactors();
            var form = (FrmActualRead)Owner;
            form.UpdateGridFormat();
            form.SaveSettings();
        }

        /// <summary>
        /// Copies all twelve boxes into the active settings model. Factors are parsed with 1f
        /// passed as the fallback value; expected values use the nullable variant, so the model can
        /// hold no expected reading, which Load shows again as an empty box. The voltage boxes are
        /// read even when disabled, so on a non-wye hookup Apply stores the 1 that Load put there.
        /// </summary>
        private void SetFactors()
        {
            //factors
            Extensions.TryParse(txtFactorIa.Text, out float factorIa, float.TryParse, 1f);
            SharedSettings.Instance.ActiveSettingsModel.FactorIa = factorIa;
            Extensions.TryParse(txtFactorIb.Text, out float factorIb, float.TryParse, 1f);
            SharedSettings.Instance.ActiveSettingsModel.FactorIb = factorIb;
            Extensions.TryParse(txtFactorIc.Text, out float factorIc, float.TryParse, 1f);
            SharedSettings.Instance.ActiveSettingsModel.FactorIc = factorIc;
            Extensions.TryParse(txtFactorVlna.Text, out float factorVlna, float.TryParse, 1f);
            SharedSettings.Instance.ActiveSettingsModel.FactorVlna = factorVlna;
            Extensions.TryParse(txtFactorVlnb.Text, out float factorVlnb, float.TryParse, 1f);
            SharedSettings.Instance.ActiveSettingsModel.FactorVlnb = factorVlnb;
            Extensions.TryParse(txtFactorVlnc.Text, out float factorVlnc, float.TryParse, 1f);
            SharedSettings.Instance.ActiveSettingsModel.FactorVlnc = factorVlnc;

            //expected
            Extensions.TryParseNullable(txtExpectedIa.Text, out float? expectedIa, float.TryParse);
            SharedSettings.Instance.ActiveSettingsModel.ExpectedIa = expectedIa;
            Extensions.TryParseNullable(txtExpectedIb.Text, out float? expectedIb, float.TryParse);
            SharedSettings.Instance.ActiveSettingsModel.ExpectedIb = expectedIb;
            Extensions.TryParseNullable(txtExpectedIc.Text, out float? expectedIc, float.TryParse);
            SharedSettings.Instance.ActiveSettingsModel.ExpectedIc = expectedIc;
            Extensions.TryParseNullable(txtExpectedVlna.Text, out float? expectedVlna, float.TryParse);
            SharedSettings.Instance.ActiveSettingsModel.ExpectedVlna = expectedVlna;
            Extensions.TryParseNullable(txtExpectedVlnb.Text, out float? expectedVlnb, float.TryParse);
            SharedSettings.Instance.ActiveSettingsModel.ExpectedVlnb = expectedVlnb;
            Extensions.TryParseNullable(txtExpectedVlnc.Text, out float? expectedVlnc, float.TryParse);
            SharedSettings.Instance.ActiveSettingsModel.ExpectedVlnc = expectedVlnc;
        }

        /// <summary>
        /// Same save path as Apply; setting DialogResult afterwards closes the modal dialog with
        /// OK. This button is also the form's AcceptButton, so Enter takes this path.
        /// </summary>
        private void btnFactorOk_Click(object sender, EventArgs e)
        {
            SetFactors();
            var form = (FrmActualRead)Owner;
            form.UpdateGridFormat();
            form.SaveSettings();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Starts the real-time polling before filling the boxes, then loads the model values.
        /// Voltage factors and expected voltages go into locals first because the hookup check may
        /// replace them before display.
        /// </summary>
        private void FrmFactors_Load(object sender, EventArgs e)
        {
            //enable real time data collection
            timer1.Start();

            //figure out hookup
            var (hookupSetting, hookupName) = ((FrmActualRead)Owner).GetHookupSetting();
            // A null setting shows only the name; otherwise both are joined, so setting 3 with
            // name X displays "3 - X".
            lblHookup.Text = hookupSetting == null ? hookupName : $"{hookupSetting} - {hookupName}";

            //set factors to current values
            txtFactorIa.Text = SharedSettings.Instance.ActiveSettingsModel.FactorIa.ToString(CultureInfo.CurrentCulture);
            txtFactorIb.Text = SharedSettings.Instance.ActiveSettingsModel.FactorIb.ToString(CultureInfo.CurrentCulture);
            txtFactorIc.Text = SharedSettings.Instance.ActiveSettingsModel.FactorIc.ToString(CultureInfo.CurrentCulture);

            float factorVlna = SharedSettings.Instance.ActiveSettingsModel.FactorVlna;
            float factorVlnb = SharedSettings.Instance.ActiveSettingsModel.FactorVlnb;
            float factorVlnc = SharedSettings.Instance.ActiveSettingsModel.FactorVlnc;

            // set expected Ia, Ib, and Ic
            if (SharedSettings.Instance.ActiveSettingsModel.ExpectedIa != null)
            {
                txtExpectedIa.Text = SharedSettings.Instance.ActiveSettingsModel.ExpectedIa.Value.ToString(CultureInfo.CurrentCulture);
            }
            if (SharedSettings.Instance.ActiveSettingsModel.ExpectedIb != null)
            {
                txtExpectedIb.Text = SharedSettings.Instance.ActiveSettingsModel.ExpectedIb.Value.ToString(CultureInfo.CurrentCulture);
            }
            if (SharedSettings.Instance.ActiveSettingsModel.ExpectedIc != null)
            {
                txtExpectedIc.Text = SharedSettings.Instance.ActiveSettingsModel.ExpectedIc.Value.ToString(CultureInfo.CurrentCulture);
            }

            var expectedVlna = SharedSettings.Instance.ActiveSettingsModel.ExpectedVlna;
            var expectedVlnb = SharedSettings.Instance.ActiveSettingsModel.ExpectedVlnb;
            var expectedVlnc = SharedSettings.Instance.ActiveSettingsModel.ExpectedVlnc;

            // Voltage inputs is only available when the system is a wye
            if (hookupSetting > 0)
            {
                // Any positive hookup setting disables the six voltage boxes. A null setting
                // compares false with 0, so it keeps voltage input enabled.
                txtFactorVlna.Enabled = false;
                txtFactorVlnb.Enabled = false;
                txtFactorVlnc.Enabled = false;

                txtExpectedVlna.Enabled = false;
                txtExpectedVlnb.Enabled = false;
                txtExpectedVlnc.Enabled = false;

                // Only the displayed values are forced to 1 and empty; the model keeps its stored
                // voltage values until Apply or Ok writes these boxes back.
                factorVlna = 1;
                factorVlnb = 1;
                factorVlnc = 1;

                expectedVlna = null;
                expectedVlnb = null;
                expectedVlnc = null;
            }
            txtFactorVlna.Text = factorVlna.ToString(CultureInfo.CurrentCulture);
            txtFactorVlnb.Text = factorVlnb.ToString(CultureInfo.CurrentCulture);
            txtFactorVlnc.Text = factorVlnc.ToString(CultureInfo.CurrentCulture);

            // Set expected Vlna, Vlnb, and Vlnc
            txtExpectedVlna.Text = expectedVlna.HasValue ? expectedVlna.Value.ToString(CultureInfo.CurrentCulture) : "";
            txtExpectedVlnb.Text = expectedVlnb.HasValue ? expectedVlnb.Value.ToString(CultureInfo.CurrentCulture) : "";
            txtExpectedVlnc.Text = expectedVlnc.HasValue ? expectedVlnc.Value.ToString(CultureInfo.CurrentCulture) : "";
        }

        /// <summary>
        /// Also reached through Esc as the CancelButton; CausesValidation is off, so the dialog
        /// closes even while a box is invalid.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Buttons are disabled before the worker starts so Calibrate cannot be pressed again while
        /// it runs, since RunWorkerAsync throws when the worker is already busy.
        /// backgroundWorker_RunWorkerCompleted undoes both steps.
        /// </summary>
        private void btnCalibrate_Click(object sender, EventArgs e)
        {
            EnableControls(false);
            lblCalibrating.Visible = true;
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Enable or disable the form's buttons.
        /// </summary>
        /// <param name="enabled"><see cref="bool"/> value, true or false</param>
        private void EnableControls(bool enabled)
        {
            // Only the buttons are toggled; the text boxes stay editable during calibration while
            // the worker reads them.
            btnCalibrate.Enabled = enabled;
            btnClearExpected.Enabled = enabled;
            btnCancel.Enabled = enabled;
            btnFactorApply.Enabled = enabled;
            btnFactorClear.Enabled = enabled;
            btnFactorOk.Enabled = enabled;
        }

        /// <summary>
        /// Runs on a thread-pool thread and calibrates the six phases in a fixed order; the strings
        /// passed are the keys ExecuteFactor uses for each quantity.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var form = (FrmActualRead)Owner;

            UpdateFactor(form, txtExpectedIa, txtFactorIa, "Ia");
            UpdateFactor(form, txtExpectedIb, txtFactorIb, "Ib");
            UpdateFactor(form, txtExpectedIc, txtFactorIc, "Ic");
            UpdateFactor(form, txtExpectedVlna, txtFactorVlna, "Vlna");
            UpdateFactor(form, txtExpectedVlnb, txtFactorVlnb, "Vlnb");
            UpdateFactor(form, txtExpectedVlnc, txtFactorVlnc, "Vlnc");
        }

        /// <summary>
        /// A blank expected box yields factor 1, so calibration replaces any manual factor with "1"
        /// for every phase left empty, including the disabled voltage boxes. Otherwise the text is
        /// parsed with 1f as fallback and CalibrateFactor returns the new factor. The result is
        /// written through ThreadHelper.SetText because this runs off the UI thread.
        /// </summary>
        private void UpdateFactor(Form frmActualRead, Control expectedTextBox, Control factorTextBox, string factor)
        {
            var expectedResultText = expectedTextBox.Text;
            var expectedFactor = 1f;
            if (!string.IsNullOrEmpty(expectedResultText))
            {
                Extensions.TryParse(expectedResultText, out float expectedResult, float.TryParse, 1f);
                expectedFactor = ExecuteFactor.CalibrateFactor(factor, expectedResult);
            }
            ThreadHelper.SetText(frmActualRead, factorTextBox, expectedFactor.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends. e.Error is not read, so a failure during
        /// calibration only hides the label and re-enables the buttons.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lblCalibrating.Visible = false;
            EnableControls(true);
        }

        /// <summary>
        /// Only empties the boxes; the model keeps its expected values until Apply or Ok stores the
        /// blanks.
        /// </summary>
        private void btnClearExpected_Click(object sender, EventArgs e)
        {
            txtExpectedIa.Text = "";
            txtExpectedIb.Text = "";
            txtExpectedIc.Text = "";
            txtExpectedVlna.Text = "";
            txtExpectedVlnb.Text = "";
            txtExpectedVlnc.Text = "";
        }

        /// <summary>
        /// Fills the Raw column from the newest FactorsBuffer entry and the Adjusted column from
        /// the owner's dictionary. The three line-to-line voltages have raw labels only, and a key
        /// absent from the dictionary leaves its adjusted label empty.
        /// </summary>
        private void backgroundWorkerRealTimeData_DoWork(object sender, DoWorkEventArgs e)
        {
            var form = (FrmActualRead)Owner;
            var dict = form.GetRealTimeData();
            // Write Raw data
            ThreadHelper.SetText(this, lblIaRaw, GetFactorBuffer("Ia"));
            ThreadHelper.SetText(this, lblIbRaw, GetFactorBuffer("Ib"));
            ThreadHelper.SetText(this, lblIcRaw, GetFactorBuffer("Ic"));
            ThreadHelper.SetText(this, lblVlnaRaw, GetFactorBuffer("Vlna"));
            ThreadHelper.SetText(this, lblVlnbRaw, GetFactorBuffer("Vlnb"));
            ThreadHelper.SetText(this, lblVlncRaw, GetFactorBuffer("Vlnc"));
            ThreadHelper.SetText(this, lblVllabRaw, GetFactorBuffer("Vllab"));
            ThreadHelper.SetText(this, lblVllbcRaw, GetFactorBuffer("Vllbc"));
            ThreadHelper.SetText(this, lblVllcaRaw, GetFactorBuffer("Vllca"));

            // Write Adjusted data
            ThreadHelper.SetText(this, lblIaAdjusted, !dict.ContainsKey("Ia") ? "" : GetFormattedValue(dict["Ia"]));
            ThreadHelper.SetText(this, lblIbAdjusted, !dict.ContainsKey("Ib") ? "" : GetFormattedValue(dict["Ib"]));
            ThreadHelper.SetText(this, lblIcAdjusted, !dict.ContainsKey("Ic") ? "" : GetFormattedValue(dict["Ic"]));
            ThreadHelper.SetText(this, lblVlnaAdjusted, !dict.ContainsKey("Vlna") ? "" : GetFormattedValue(dict["Vlna"]));
            ThreadHelper.SetText(this, lblVlnbAdjusted, !dict.ContainsKey("Vlnb") ? "" : GetFormattedValue(dict["Vlnb"]));
            ThreadHelper.SetText(this, lblVlncAdjusted, !dict.ContainsKey("Vlnc") ? "" : GetFormattedValue(dict["Vlnc"]));
        }

        /// <summary>
        /// Returns an empty string when the buffer for this key is empty or its newest entry is
        /// null; otherwise formats that newest entry.
        /// </summary>
        private string GetFactorBuffer(string factor)
        {
            var formattedValue = "";
            if (!ExecuteFactor.FactorsBuffer[factor].IsEmpty)
            {
                if (ExecuteFactor.FactorsBuffer[factor].Back() != null)
                {
                    var value = ExecuteFactor.FactorsBuffer[factor].Back();
                    formattedValue = GetFormattedValue(value);
                }
            }
            return formattedValue;
        }

        /// <summary>
        /// Null gives an empty string and exactly zero gives "0"; any other value uses N4 in the
        /// current culture, so 1234.5 shows as "1,234.5000" with en-US settings.
        /// </summary>
        private string GetFormattedValue(float? value)
        {
            string formattedValue = "";
            if (value != null)
            {
                formattedValue = value == 0f ? "0" : $"{value:N4}";
            }
            return formattedValue;
        }

        /// <summary>
        /// Skips the tick while the previous read is still running, so at most one real-time read
        /// is in flight, started about once per second.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!backgroundWorkerRealTimeData.IsBusy)
            {
                backgroundWorkerRealTimeData.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Stops new reads from being scheduled after the dialog closes; a read already in progress
        /// is not cancelled.
        /// </summary>
        private void FrmFactors_FormClosed(object sender, FormClosedEventArgs e)
        {
            timer1.Stop();
        }

        #region Validation
        /// <summary>
        /// All twelve validating handlers pass the same arguments to Helper.ValidateFloat, which
        /// reports problems through the shared errorProvider.
        /// </summary>
        private void txtFactorIa_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtFactorIb_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtFactorIc_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtFactorVlna_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtFactorVlnb_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtFactorVlnc_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtExpectedIa_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }
        private void txtExpectedIb_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtExpectedIc_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtExpectedVlna_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtExpectedVlnb_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }

        private void txtExpectedVlnc_Validating(object sender, CancelEventArgs e)
        {
            Helper.ValidateFloat(sender, e, errorProvider, true);
        }
        #endregion
    }
}
