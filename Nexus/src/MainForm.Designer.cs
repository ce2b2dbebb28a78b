namespace Nexus
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.mnuEngine = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuStart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuStop = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuConfigure = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSelectVariables = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuInternalModbus = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuScale = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuReadValues = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLMF = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlStatus = new System.Windows.Forms.TableLayoutPanel();
            this.lblLongestDelayCurrent = new System.Windows.Forms.Label();
            this.lblLongestDelayMax = new System.Windows.Forms.Label();
            this.lblLongestDelayMaxTimestamp = new System.Windows.Forms.Label();
            this.lblGeneralScanTime = new System.Windows.Forms.Label();
            this.lblSampleLostCurrent = new System.Windows.Forms.Label();
            this.lblSampleLostPX1Current = new System.Windows.Forms.Label();
            this.chkNetworkQuality = new System.Windows.Forms.CheckBox();
            this.chkAutoScroll = new System.Windows.Forms.CheckBox();
            this.lstDiagnostics = new System.Windows.Forms.ListBox();
            this.menuStrip.SuspendLayout();
            this.pnlStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuEngine, this.mnuConfigure });
            this.mnuEngine.Text = "&Engine";
            this.mnuEngine.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuStart, this.mnuStop });
            this.mnuStart.Text = "&Start";
            this.mnuStart.Click += new System.EventHandler(this.mnuStart_Click);
            this.mnuStop.Text = "S&top";
            this.mnuStop.Click += new System.EventHandler(this.mnuStop_Click);
            this.mnuConfigure.Text = "&Configure";
            this.mnuConfigure.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuSettings, this.mnuSelectVariables, this.mnuInternalModbus, this.mnuScale, this.mnuReadValues, this.mnuLMF });
            this.mnuSettings.Text = "&Settings...";
            this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
            this.mnuSelectVariables.Text = "Select &variables...";
            this.mnuSelectVariables.Click += new System.EventHandler(this.mnuSelectVariables_Click);
            this.mnuInternalModbus.Text = "&Internal Modbus map...";
            this.mnuInternalModbus.Click += new System.EventHandler(this.mnuInternalModbus_Click);
            this.mnuScale.Text = "S&cale...";
            this.mnuScale.Click += new System.EventHandler(this.mnuScale_Click);
            this.mnuReadValues.Text = "&Read values";
            this.mnuReadValues.Click += new System.EventHandler(this.mnuReadValues_Click);
            this.mnuLMF.Text = "&LMF ladles";
            this.mnuLMF.Click += new System.EventHandler(this.mnuLMF_Click);
            // 
            // pnlStatus: a caption and a value for each network-quality figure
            // 
            this.pnlStatus.ColumnCount = 4;
            this.pnlStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlStatus.Height = 96;
            this.AddStatus("Longest delay (s):", this.lblLongestDelayCurrent, 0, 0);
            this.AddStatus("Longest delay max (s):", this.lblLongestDelayMax, 2, 0);
            this.AddStatus("Longest delay at:", this.lblLongestDelayMaxTimestamp, 0, 1);
            this.AddStatus("Scan time (s):", this.lblGeneralScanTime, 2, 1);
            this.AddStatus("Samples lost:", this.lblSampleLostCurrent, 0, 2);
            this.AddStatus("Samples lost PX1:", this.lblSampleLostPX1Current, 2, 2);
            this.chkNetworkQuality.Text = "Network quality";
            this.chkNetworkQuality.AutoSize = true;
            this.chkNetworkQuality.Checked = true;
            this.chkNetworkQuality.CheckedChanged += new System.EventHandler(this.chkNetworkQuality_CheckedChanged);
            this.pnlStatus.Controls.Add(this.chkNetworkQuality, 0, 3);
            this.chkAutoScroll.Text = "Auto scroll";
            this.chkAutoScroll.AutoSize = true;
            this.chkAutoScroll.CheckedChanged += new System.EventHandler(this.chkAutoScroll_CheckedChanged);
            this.pnlStatus.Controls.Add(this.chkAutoScroll, 2, 3);
            // 
            // lstDiagnostics
            // 
            this.lstDiagnostics.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstDiagnostics.HorizontalScrollbar = true;
            this.lstDiagnostics.IntegralHeight = false;
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.lstDiagnostics);
            this.Controls.Add(this.pnlStatus);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Text = "Nexus";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.menuStrip.ResumeLayout(false);
            this.pnlStatus.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void AddStatus(string caption, System.Windows.Forms.Label value, int column, int row)
        {
            this.pnlStatus.Controls.Add(new System.Windows.Forms.Label { Text = caption, AutoSize = true }, column, row);
            value.AutoSize = true;
            this.pnlStatus.Controls.Add(value, column + 1, row);
        }

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem mnuEngine;
        private System.Windows.Forms.ToolStripMenuItem mnuStart;
        private System.Windows.Forms.ToolStripMenuItem mnuStop;
        private System.Windows.Forms.ToolStripMenuItem mnuConfigure;
        private System.Windows.Forms.ToolStripMenuItem mnuSettings;
        private System.Windows.Forms.ToolStripMenuItem mnuSelectVariables;
        private System.Windows.Forms.ToolStripMenuItem mnuInternalModbus;
        private System.Windows.Forms.ToolStripMenuItem mnuScale;
        private System.Windows.Forms.ToolStripMenuItem mnuReadValues;
        private System.Windows.Forms.ToolStripMenuItem mnuLMF;
        private System.Windows.Forms.TableLayoutPanel pnlStatus;
        private System.Windows.Forms.Label lblLongestDelayCurrent;
        private System.Windows.Forms.Label lblLongestDelayMax;
        private System.Windows.Forms.Label lblLongestDelayMaxTimestamp;
        private System.Windows.Forms.Label lblGeneralScanTime;
        private System.Windows.Forms.Label lblSampleLostCurrent;
        private System.Windows.Forms.Label lblSampleLostPX1Current;
        private System.Windows.Forms.CheckBox chkNetworkQuality;
        private System.Windows.Forms.CheckBox chkAutoScroll;
        private System.Windows.Forms.ListBox lstDiagnostics;
    }
}
