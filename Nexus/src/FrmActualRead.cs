/*
 * Shows the values from the latest frame as a Name/Value grid that refreshes each time a frame
 * arrives. The constructor subscribes to the FrameReadHelper singleton's frame event, and the form
 * unsubscribes when it closes. ProcessFrames moves each frame onto the UI thread. The first frame
 * builds the rows and later frames update them in place by position. GridUpdate applies the search
 * filter and binds the grid once. UpdateGridFormat then reads the "Hookup" row and, when
 * calibration is enabled, colours the factor rows. Other code can read the hookup and the factor
 * values back through GetHookupSetting and GetRealTimeData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Nexus
{
    /// <summary>
    /// Form to display actual read value during communication test.
    /// </summary>
    public partial class FrmActualRead : Form
    {
        /// <summary>
        /// Cached delegates, so Invoke calls reuse one instance instead of converting a method
        /// group on every frame.
        /// </summary>
        private readonly MethodInvoker _gridUpdate;
        private readonly MethodInvoker _gridUpdateHighlightedFactors;
        private readonly DataTable _itemsToDisplay = new DataTable();
        /// <summary>
        /// True until GridUpdate first binds the grid; ProcessFrames uses it to choose between
        /// building rows and updating existing ones.
        /// </summary>
        private bool _firstScan = true;
        private readonly BindingSource _source = new BindingSource();
        /// <summary>
        /// Parsed from the "Hookup" row in UpdateGridFormat and null until then; a value of 0
        /// selects the Wye factor list.
        /// </summary>
        private short? Hookup { get; set; }
        /// <summary>
        /// The last filter text for which the colours were reapplied, so the highlighting is not
        /// redone on every frame.
        /// </summary>
        private string PreviousSearchValue { get; set; }

        private readonly Color _highlightColor = Color.FromArgb(0, 255, 0);
        private readonly Color _highlightColorDimmed = Color.FromArgb(145, 238, 157);
        private readonly Color _defaultColor = Color.FromArgb(255, 255, 255);

        /// <summary>
        /// The Phase calibration button follows the EnableCalibration setting only as it stands
        /// when the form is constructed.
        /// </summary>
        public FrmActualRead()
        {
            InitializeComponent();
            CreateDataStruct();
            FrameReadHelper.Instance.OnFrameRead += FrameReader_OnFrameRead;
            _gridUpdate = GridUpdate;
            _gridUpdateHighlightedFactors = GridUpdateHighlightedFactors;
            btnFactors.Enabled = SharedSettings.Instance.ActiveSettingsModel.EnableCalibration;
        }

        /// <summary>
        /// Both columns hold strings; later lookups match rows on the exact text in "Name".
        /// </summary>
        private void CreateDataStruct()
        {
            _itemsToDisplay.Columns.Add("Name", typeof(string));
            _itemsToDisplay.Columns.Add("Value", typeof(string));
        }

        private void FrameReader_OnFrameRead(object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if the event ever carries another EventArgs
            // type.
            ProcessFrames(((FrameReadHelperEventArgs)e).ItemRead);
        }

        private void ProcessFrames(Frame frame)
        {
            // Invoke blocks the reader thread until the UI thread has run the re-entrant call, and
            // the return stops the rest from running off the UI thread.
            if (grdAllValues.InvokeRequired)
            {
                grdAllValues.Invoke((MethodInvoker)(() => ProcessFrames(frame)));
                return;
            }
            // Row 0 always holds the timestamp, and row i (from 1) holds NameArray[i - 1]. This
            // fixed layout is what the update branch relies on.
            if (_firstScan)
            {
                var timeRow = _itemsToDisplay.NewRow();
                timeRow["Name"] = "Time Logged";
                timeRow["Value"] = frame.DateTime.ToString(CultureInfo.InvariantCulture);
                _itemsToDisplay.Rows.Add(timeRow);
                for (var i = 0; i < frame.NameArray.Count; i++)
                {
                    var row = _itemsToDisplay.NewRow();
                    row["Name"] = frame.NameArray[i];
                    // A null value leaves the cell as DBNull.
                    if (frame.ValueArray[i] != null)
                        row["Value"] = frame.ValueArray[i];
                    _itemsToDisplay.Rows.Add(row);
                }
            }
            else
            {
                // Values are matched by position, so each later frame must list the same variables
                // in the same order, with at least Rows.Count - 1 entries. A null value keeps the
                // previous reading.
                _itemsToDisplay.Rows[0]["Value"] = frame.DateTime.ToString(CultureInfo.InvariantCulture);
                for (var i = 1; i < _itemsToDisplay.Rows.Count; i++)
                {
                    if (frame.ValueArray[i - 1] != null)
                        _itemsToDisplay.Rows[i]["Value"] = frame.ValueArray[i - 1];
                }
            }

            if (grdAllValues.InvokeRequired)
                grdAllValues.Invoke(_gridUpdate);
            else
                _gridUpdate();
        }

        private void GridUpdate()
        {
            // The filter is applied only here, when a frame arrives, so typing in the search box
            // has no effect until the next frame.
            var currentSearchValue = txtSearchReadVariables.Text.Trim();

            if (!string.IsNullOrEmpty(currentSearchValue))
            {
                // The text is escaped so that user input cannot act as a wildcard or close the
                // quote. For example, "a%b" becomes "Name like '%a[%]b%'".
                _itemsToDisplay.DefaultView.RowFilter = "Name like '%" + EscapeLikeValue(currentSearchValue) + "%'";

                // The colours are reapplied only when the filter text changes, because the
                // filtered view produces a new set of grid rows.
                if (PreviousSearchValue != currentSearchValue)
                {
                    UpdateGridFormat();
                    PreviousSearchValue = currentSearchValue;
                }
            }
            else
            {
                // Clearing the filter reapplies the colours only if a search was active before,
                // which restores the rows that were hidden.
                if (_itemsToDisplay.DefaultView.RowFilter != string.Empty)
                {
                    _itemsToDisplay.DefaultView.RowFilter = string.Empty;
                    if (!string.IsNullOrEmpty(PreviousSearchValue))
                    {
                        UpdateGridFormat();
                        PreviousSearchValue = currentSearchValue;
                    }
                }
            }

            // Everything below runs once, on the first frame; after that the binding refreshes
            // through the DataView.
            if (!_firstScan)
                return;

            _source.DataSource = _itemsToDisplay.DefaultView;
            grdAllValues.DataSource = _source;
            grdAllValues.Columns[0].ReadOnly = true;
            grdAllValues.Columns[1].ReadOnly = true;
            // With the designer width of 646, these give column widths of 313 and 273.
            grdAllValues.Columns[0].Width = grdAllValues.Width / 2 - 10;
            grdAllValues.Columns[1].Width = grdAllValues.Width / 2 - 50;
            // Colouring must follow binding, because GridUpdateHighlightedFactors searches the
            // grid rows rather than the table.
            UpdateGridFormat();
            _firstScan = false;
        }

        /// <summary>
        /// Wraps the DataView LIKE wildcards and brackets in brackets and doubles single quotes, so
        /// "x'y" becomes "x''y".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            var escaped = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    escaped.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    escaped.Append("''");
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }

        private void frmActualRead_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Without this, the singleton would keep calling into the closed form.
            FrameReadHelper.Instance.OnFrameRead -= FrameReader_OnFrameRead;
        }

        private void btnClearReadVariables_Click(object sender, EventArgs e)
        {
            // Nothing refilters immediately; GridUpdate sees the empty text on the next frame.
            if (!string.IsNullOrEmpty(txtSearchReadVariables.Text))
                txtSearchReadVariables.Text = "";
        }

        /// <summary>
        /// Handling the event, even with an empty body, stops DataGridView from showing its default
        /// error dialog.
        /// </summary>
        private void grdAllValues_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            //do nothing
        }

        private void btnFactors_Click(object sender, EventArgs e)
        {
            using (var frmFactors = new FrmFactors())
                frmFactors.ShowDialog(this);
        }

        /// <summary>
        /// Throws if the owner is not a MainForm.
        /// </summary>
        public void SaveSettings()
        {
            // Save all setting
            ((MainForm)Owner).SaveSettings();
        }

        /// <summary>
        /// Reads "Hookup" from the table rather than the grid, so an active search filter cannot
        /// hide it. Text that is not numeric makes Convert.ToInt16 throw.
        /// </summary>
        public void UpdateGridFormat()
        {
            if (SharedSettings.Instance.ActiveSettingsModel.EnableCalibration)
            {
                var hookupValue = _itemsToDisplay.Rows.Cast<DataRow>()
                    .FirstOrDefault(r => r["Name"] != null && r["Name"].ToString().Equals("Hookup"))?["Value"];
                if (hookupValue != null && hookupValue != DBNull.Value)
                {
                    Hookup = Convert.ToInt16(hookupValue.ToString());
                    if (grdAllValues.InvokeRequired)
                        grdAllValues.Invoke(_gridUpdateHighlightedFactors);
                    else
                        _gridUpdateHighlightedFactors();
                }
            }
        }

        private void GridUpdateHighlightedFactors()
        {
            // A Hookup of 0 picks the Wye list; null or any other code picks the general list.
            var factorVariableList = Hookup?.Equals(0) ?? false
                ? SharedSettings.Instance.FactorVariableWyeList
                : SharedSettings.Instance.FactorVariableList;
           
            // Only visible grid rows are searched, so variables hidden by the filter stay
            // uncoloured until a filter change reapplies the colours.
            if (grdAllValues.Rows.Count > 0)
            {
                foreach (var variable in factorVariableList)
                {
                    var factorRow = grdAllValues.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Cells["Name"].Value != null && r.Cells["Name"].Value.ToString().Equals(variable));
                    if (factorRow != null)
                    {
                        var highlightColor = GetColor(variable);
                        foreach (DataGridViewCell cell in grdAllValues.Rows[factorRow.Index].Cells)
                            cell.Style.BackColor = highlightColor;
                    }
                }
            }
        }

        /// <summary>
        /// A phase current or voltage turns full green when its own factor passes Helper.Compare
        /// against 1. A derived quantity turns the dimmed colour when any factor it depends on
        /// passes, for example "kWb" when FactorIb or FactorVlnb does. Otherwise the colour is
        /// white. A case whose when clause fails simply does not match.
        /// </summary>
        private Color GetColor(string variable)
        {
            var color = _defaultColor;
            switch (variable)
            {
                case "Ia" when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIa, 1):
                case "Ib" when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIb, 1):
                case "Ic" when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIc, 1):
                case "Vlna" when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlna, 1):
                case "Vlnb" when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlnb, 1):
                case "Vlnc" when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlnc, 1):
                    color = _highlightColor;
                    break;
                case "kWa" or "kVARa" or "kVAa" or "RWattHourA" or "DWattHourA" 
                    when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIa, 1) 
                         || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlna, 1):
                case "kWb" or "kVARb" or "kVAb" or "RWattHourB" or "DWattHourB" 
                    when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIb, 1) 
                         || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlnb, 1):
                case "kWc" or "kVARc" or "kVAc" or "RWattHourC" or "DWattHourC" 
                    when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIc, 1) 
                         || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlnc, 1):
                case "Iavg" when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIa, 1) 
                                 || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIb, 1) 
                                 || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIc, 1):
                case "Vlnavg" when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlna, 1) 
                                   || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlnb, 1) 
                                   || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlnc, 1):
                case "kWtot" or "kVARtot" or "kVAtot" or "RWattHour" or "DWattHour"
                    when Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIa, 1) 
                         || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIb, 1) 
                         || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorIc, 1) 
                         || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlna, 1) 
                         || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlnb, 1) 
                         || Helper.Compare(SharedSettings.Instance.ActiveSettingsModel.FactorVlnc, 1):
                    color = _highlightColorDimmed;
                    break;
            }
            return color;
        }

        /// <summary>
        /// Reads the grid, not the table, so a filter that hides "Hookup" returns (null,
        /// "Unavailable"). The device name is looked up by meter model, then by code.
        /// </summary>
        public (short? HookupCode, string HookupDevice) GetHookupSetting()
        {
            short? hookupSettingCode = null;
            var hookupSettingDevice = "Unavailable";
            var hookupRow = grdAllValues.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Cells["Name"].Value != null && r.Cells["Name"].Value.ToString().Equals("Hookup"));
            if (hookupRow != null)
            {
                var valueCell = grdAllValues.Rows[hookupRow.Index].Cells[1];
                if (valueCell.Value != null && valueCell.Value != DBNull.Value)
                {
                    hookupSettingCode = Convert.ToInt16(valueCell.Value);
                    // Indexing throws if the model or the code is not in HookupDeviceList.
                    hookupSettingDevice = Helper.HookupDeviceList[SharedSettings.Instance.ActiveSettingsModel.PMMeterModel][(short) hookupSettingCode];
                }
            }
            return (hookupSettingCode, hookupSettingDevice);
        }

        /// <summary>
        /// Factors with no matching row are left out of the result. An empty or DBNull value maps
        /// to null, since DBNull's ToString is empty. Any other text that is not numeric throws.
        /// </summary>
        public Dictionary<string, float?> GetRealTimeData()
        {
            var realTimeData = new Dictionary<string, float?>();
            foreach (var factor in SharedSettings.Instance.FactorList)
            {
                var valueCell = _itemsToDisplay.Rows.Cast<DataRow>().FirstOrDefault(r => r["Name"] != null && r["Name"].ToString().Equals(factor))?["Value"];
                if (valueCell != null)
                {
                    float? value = null;
                    if (!string.IsNullOrEmpty(valueCell.ToString()))
                        value = Convert.ToSingle(valueCell);
                    // Add throws if FactorList repeats a name.
                    realTimeData.Add(factor, value);
                }
            }
            return realTimeData;
        }
    }
}
