namespace Nexus
{
    partial class FrmFactors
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
            this.components = new System.ComponentModel.Container();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnFactorOk = new System.Windows.Forms.Button();
            this.btnFactorApply = new System.Windows.Forms.Button();
            this.btnFactorClear = new System.Windows.Forms.Button();
            this.txtFactorVlnc = new System.Windows.Forms.TextBox();
            this.label66 = new System.Windows.Forms.Label();
            this.txtFactorVlnb = new System.Windows.Forms.TextBox();
            this.label67 = new System.Windows.Forms.Label();
            this.txtFactorVlna = new System.Windows.Forms.TextBox();
            this.label68 = new System.Windows.Forms.Label();
            this.txtFactorIc = new System.Windows.Forms.TextBox();
            this.label65 = new System.Windows.Forms.Label();
            this.txtFactorIb = new System.Windows.Forms.TextBox();
            this.label64 = new System.Windows.Forms.Label();
            this.txtFactorIa = new System.Windows.Forms.TextBox();
            this.label63 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnClearExpected = new System.Windows.Forms.Button();
            this.lblCalibrating = new System.Windows.Forms.Label();
            this.btnCalibrate = new System.Windows.Forms.Button();
            this.txtExpectedVlnc = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtExpectedVlnb = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtExpectedVlna = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtExpectedIc = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtExpectedIb = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtExpectedIa = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.label8 = new System.Windows.Forms.Label();
            this.lblHookup = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblVllcaRaw = new System.Windows.Forms.Label();
            this.lblVllbcRaw = new System.Windows.Forms.Label();
            this.lblVllabRaw = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.lblVlncAdjusted = new System.Windows.Forms.Label();
            this.lblVlnbAdjusted = new System.Windows.Forms.Label();
            this.lblVlnaAdjusted = new System.Windows.Forms.Label();
            this.lblIcAdjusted = new System.Windows.Forms.Label();
            this.lblIbAdjusted = new System.Windows.Forms.Label();
            this.lblIaAdjusted = new System.Windows.Forms.Label();
            this.lblVlncRaw = new System.Windows.Forms.Label();
            this.lblVlnbRaw = new System.Windows.Forms.Label();
            this.lblVlnaRaw = new System.Windows.Forms.Label();
            this.lblIcRaw = new System.Windows.Forms.Label();
            this.lblIbRaw = new System.Windows.Forms.Label();
            this.lblIaRaw = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.backgroundWorkerRealTimeData = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.groupBox8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.btnCancel);
            this.groupBox8.Controls.Add(this.btnFactorOk);
            this.groupBox8.Controls.Add(this.btnFactorApply);
            this.groupBox8.Controls.Add(this.btnFactorClear);
            this.groupBox8.Controls.Add(this.txtFactorVlnc);
            this.groupBox8.Controls.Add(this.label66);
            this.groupBox8.Controls.Add(this.txtFactorVlnb);
            this.groupBox8.Controls.Add(this.label67);
            this.groupBox8.Controls.Add(this.txtFactorVlna);
            this.groupBox8.Controls.Add(this.label68);
            this.groupBox8.Controls.Add(this.txtFactorIc);
            this.groupBox8.Controls.Add(this.label65);
            this.groupBox8.Controls.Add(this.txtFactorIb);
            this.groupBox8.Controls.Add(this.label64);
            this.groupBox8.Controls.Add(this.txtFactorIa);
            this.groupBox8.Controls.Add(this.label63);
            this.groupBox8.Location = new System.Drawing.Point(243, 12);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(215, 272);
            this.groupBox8.TabIndex = 12;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Adjust factor";
            // 
            // btnCancel
            // 
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(48, 239);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(63, 23);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnFactorOk
            // 
            this.btnFactorOk.Location = new System.Drawing.Point(118, 239);
            this.btnFactorOk.Name = "btnFactorOk";
            this.btnFactorOk.Size = new System.Drawing.Size(63, 23);
            this.btnFactorOk.TabIndex = 14;
            this.btnFactorOk.Text = "Ok";
            this.btnFactorOk.UseVisualStyleBackColor = true;
            this.btnFactorOk.Click += new System.EventHandler(this.btnFactorOk_Click);
            // 
            // btnFactorApply
            // 
            this.btnFactorApply.Location = new System.Drawing.Point(118, 210);
            this.btnFactorApply.Name = "btnFactorApply";
            this.btnFactorApply.Size = new System.Drawing.Size(63, 23);
            this.btnFactorApply.TabIndex = 13;
            this.btnFactorApply.Text = "Apply";
            this.btnFactorApply.UseVisualStyleBackColor = true;
            this.btnFactorApply.Click += new System.EventHandler(this.btnFactorApply_Click);
            // 
            // btnFactorClear
            // 
            this.btnFactorClear.CausesValidation = false;
            this.btnFactorClear.Location = new System.Drawing.Point(49, 210);
            this.btnFactorClear.Name = "btnFactorClear";
            this.btnFactorClear.Size = new System.Drawing.Size(63, 23);
            this.btnFactorClear.TabIndex = 12;
            this.btnFactorClear.Text = "Clear";
            this.btnFactorClear.UseVisualStyleBackColor = true;
            this.btnFactorClear.Click += new System.EventHandler(this.btnFactorClear_Click);
            // 
            // txtFactorVlnc
            // 
            this.txtFactorVlnc.Location = new System.Drawing.Point(79, 165);
            this.txtFactorVlnc.Name = "txtFactorVlnc";
            this.txtFactorVlnc.Size = new System.Drawing.Size(75, 20);
            this.txtFactorVlnc.TabIndex = 11;
            this.txtFactorVlnc.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtFactorVlnc.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorVlnc_Validating);
            // 
            // label66
            // 
            this.label66.AutoSize = true;
            this.label66.Location = new System.Drawing.Point(36, 165);
            this.label66.Name = "label66";
            this.label66.Size = new System.Drawing.Size(31, 13);
            this.label66.TabIndex = 10;
            this.label66.Text = "Vlnc:";
            // 
            // txtFactorVlnb
            // 
            this.txtFactorVlnb.Location = new System.Drawing.Point(79, 140);
            this.txtFactorVlnb.Name = "txtFactorVlnb";
            this.txtFactorVlnb.Size = new System.Drawing.Size(75, 20);
            this.txtFactorVlnb.TabIndex = 9;
            this.txtFactorVlnb.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtFactorVlnb.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorVlnb_Validating);
            // 
            // label67
            // 
            this.label67.AutoSize = true;
            this.label67.Location = new System.Drawing.Point(36, 140);
            this.label67.Name = "label67";
            this.label67.Size = new System.Drawing.Size(31, 13);
            this.label67.TabIndex = 8;
            this.label67.Text = "Vlnb:";
            // 
            // txtFactorVlna
            // 
            this.txtFactorVlna.Location = new System.Drawing.Point(79, 115);
            this.txtFactorVlna.Name = "txtFactorVlna";
            this.txtFactorVlna.Size = new System.Drawing.Size(75, 20);
            this.txtFactorVlna.TabIndex = 7;
            this.txtFactorVlna.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtFactorVlna.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorVlna_Validating);
            // 
            // label68
            // 
            this.label68.AutoSize = true;
            this.label68.Location = new System.Drawing.Point(36, 115);
            this.label68.Name = "label68";
            this.label68.Size = new System.Drawing.Size(31, 13);
            this.label68.TabIndex = 6;
            this.label68.Text = "Vlna:";
            // 
            // txtFactorIc
            // 
            this.txtFactorIc.Location = new System.Drawing.Point(79, 90);
            this.txtFactorIc.Name = "txtFactorIc";
            this.txtFactorIc.Size = new System.Drawing.Size(75, 20);
            this.txtFactorIc.TabIndex = 5;
            this.txtFactorIc.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtFactorIc.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorIc_Validating);
            // 
            // label65
            // 
            this.label65.AutoSize = true;
            this.label65.Location = new System.Drawing.Point(50, 90);
            this.label65.Name = "label65";
            this.label65.Size = new System.Drawing.Size(19, 13);
            this.label65.TabIndex = 4;
            this.label65.Text = "Ic:";
            // 
            // txtFactorIb
            // 
            this.txtFactorIb.Location = new System.Drawing.Point(79, 65);
            this.txtFactorIb.Name = "txtFactorIb";
            this.txtFactorIb.Size = new System.Drawing.Size(75, 20);
            this.txtFactorIb.TabIndex = 3;
            this.txtFactorIb.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtFactorIb.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorIb_Validating);
            // 
            // label64
            // 
            this.label64.AutoSize = true;
            this.label64.Location = new System.Drawing.Point(50, 65);
            this.label64.Name = "label64";
            this.label64.Size = new System.Drawing.Size(19, 13);
            this.label64.TabIndex = 2;
            this.label64.Text = "Ib:";
            // 
            // txtFactorIa
            // 
            this.txtFactorIa.Location = new System.Drawing.Point(79, 40);
            this.txtFactorIa.Name = "txtFactorIa";
            this.txtFactorIa.Size = new System.Drawing.Size(75, 20);
            this.txtFactorIa.TabIndex = 1;
            this.txtFactorIa.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtFactorIa.Validating += new System.ComponentModel.CancelEventHandler(this.txtFactorIa_Validating);
            // 
            // label63
            // 
            this.label63.AutoSize = true;
            this.label63.Location = new System.Drawing.Point(50, 40);
            this.label63.Name = "label63";
            this.label63.Size = new System.Drawing.Size(19, 13);
            this.label63.TabIndex = 0;
            this.label63.Text = "Ia:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Nexus.Properties.Resources.help;
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(428, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 24);
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            this.toolTip.SetToolTip(this.pictureBox1, "The set variables and their related subset will be factored by multiplying them with their specified value.");
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::Nexus.Properties.Resources.help;
            this.pictureBox2.InitialImage = null;
            this.pictureBox2.Location = new System.Drawing.Point(198, 6);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(24, 24);
            this.pictureBox2.TabIndex = 13;
            this.pictureBox2.TabStop = false;
            this.toolTip.SetToolTip(this.pictureBox2, "Input the expected result to calculate its factor.");
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnClearExpected);
            this.groupBox1.Controls.Add(this.lblCalibrating);
            this.groupBox1.Controls.Add(this.btnCalibrate);
            this.groupBox1.Controls.Add(this.txtExpectedVlnc);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtExpectedVlnb);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtExpectedVlna);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.txtExpectedIc);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.txtExpectedIb);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.txtExpectedIa);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(215, 272);
            this.groupBox1.TabIndex = 16;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Expected";
            // 
            // btnClearExpected
            // 
            this.btnClearExpected.CausesValidation = false;
            this.btnClearExpected.Location = new System.Drawing.Point(47, 210);
            this.btnClearExpected.Name = "btnClearExpected";
            this.btnClearExpected.Size = new System.Drawing.Size(63, 23);
            this.btnClearExpected.TabIndex = 16;
            this.btnClearExpected.Text = "Clear";
            this.btnClearExpected.UseVisualStyleBackColor = true;
            this.btnClearExpected.Click += new System.EventHandler(this.btnClearExpected_Click);
            // 
            // lblCalibrating
            // 
            this.lblCalibrating.AutoSize = true;
            this.lblCalibrating.ForeColor = System.Drawing.Color.Red;
            this.lblCalibrating.Location = new System.Drawing.Point(53, 246);
            this.lblCalibrating.Name = "lblCalibrating";
            this.lblCalibrating.Size = new System.Drawing.Size(118, 13);
            this.lblCalibrating.TabIndex = 15;
            this.lblCalibrating.Text = "Calibrating, please wait.";
            this.lblCalibrating.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblCalibrating.Visible = false;
            // 
            // btnCalibrate
            // 
            this.btnCalibrate.Location = new System.Drawing.Point(117, 210);
            this.btnCalibrate.Name = "btnCalibrate";
            this.btnCalibrate.Size = new System.Drawing.Size(63, 23);
            this.btnCalibrate.TabIndex = 14;
            this.btnCalibrate.Text = "Calibrate";
            this.btnCalibrate.UseVisualStyleBackColor = true;
            this.btnCalibrate.Click += new System.EventHandler(this.btnCalibrate_Click);
            // 
            // txtExpectedVlnc
            // 
            this.txtExpectedVlnc.Location = new System.Drawing.Point(78, 165);
            this.txtExpectedVlnc.Name = "txtExpectedVlnc";
            this.txtExpectedVlnc.Size = new System.Drawing.Size(75, 20);
            this.txtExpectedVlnc.TabIndex = 11;
            this.txtExpectedVlnc.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtExpectedVlnc.Validating += new System.ComponentModel.CancelEventHandler(this.txtExpectedVlnc_Validating);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(35, 165);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Vlnc:";
            // 
            // txtExpectedVlnb
            // 
            this.txtExpectedVlnb.Location = new System.Drawing.Point(78, 140);
            this.txtExpectedVlnb.Name = "txtExpectedVlnb";
            this.txtExpectedVlnb.Size = new System.Drawing.Size(75, 20);
            this.txtExpectedVlnb.TabIndex = 9;
            this.txtExpectedVlnb.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtExpectedVlnb.Validating += new System.ComponentModel.CancelEventHandler(this.txtExpectedVlnb_Validating);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(35, 140);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(31, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Vlnb:";
            // 
            // txtExpectedVlna
            // 
            this.txtExpectedVlna.Location = new System.Drawing.Point(78, 115);
            this.txtExpectedVlna.Name = "txtExpectedVlna";
            this.txtExpectedVlna.Size = new System.Drawing.Size(75, 20);
            this.txtExpectedVlna.TabIndex = 7;
            this.txtExpectedVlna.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtExpectedVlna.Validating += new System.ComponentModel.CancelEventHandler(this.txtExpectedVlna_Validating);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(35, 115);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(31, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Vlna:";
            // 
            // txtExpectedIc
            // 
            this.txtExpectedIc.Location = new System.Drawing.Point(78, 90);
            this.txtExpectedIc.Name = "txtExpectedIc";
            this.txtExpectedIc.Size = new System.Drawing.Size(75, 20);
            this.txtExpectedIc.TabIndex = 5;
            this.txtExpectedIc.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtExpectedIc.Validating += new System.ComponentModel.CancelEventHandler(this.txtExpectedIc_Validating);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(49, 90);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(19, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Ic:";
            // 
            // txtExpectedIb
            // 
            this.txtExpectedIb.Location = new System.Drawing.Point(78, 65);
            this.txtExpectedIb.Name = "txtExpectedIb";
            this.txtExpectedIb.Size = new System.Drawing.Size(75, 20);
            this.txtExpectedIb.TabIndex = 3;
            this.txtExpectedIb.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtExpectedIb.Validating += new System.ComponentModel.CancelEventHandler(this.txtExpectedIb_Validating);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(49, 65);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(19, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Ib:";
            // 
            // txtExpectedIa
            // 
            this.txtExpectedIa.Location = new System.Drawing.Point(78, 40);
            this.txtExpectedIa.Name = "txtExpectedIa";
            this.txtExpectedIa.Size = new System.Drawing.Size(75, 20);
            this.txtExpectedIa.TabIndex = 1;
            this.txtExpectedIa.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtExpectedIa.Validating += new System.ComponentModel.CancelEventHandler(this.txtExpectedIa_Validating);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(49, 40);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(19, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "Ia:";
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ForeColor = System.Drawing.Color.Red;
            this.label8.Location = new System.Drawing.Point(255, 318);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(117, 13);
            this.label8.TabIndex = 18;
            this.label8.Text = "Current hookup setting:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblHookup
            // 
            this.lblHookup.AutoSize = true;
            this.lblHookup.ForeColor = System.Drawing.Color.Red;
            this.lblHookup.Location = new System.Drawing.Point(378, 318);
            this.lblHookup.Name = "lblHookup";
            this.lblHookup.Size = new System.Drawing.Size(63, 13);
            this.lblHookup.TabIndex = 19;
            this.lblHookup.Text = "Unavailable";
            this.lblHookup.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label7
            // 
            this.label7.ForeColor = System.Drawing.Color.Red;
            this.label7.Location = new System.Drawing.Point(13, 293);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(679, 21);
            this.label7.TabIndex = 17;
            this.label7.Text = "Voltage factors are only available when wiring type is Wye.";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblVllcaRaw);
            this.groupBox2.Controls.Add(this.lblVllbcRaw);
            this.groupBox2.Controls.Add(this.lblVllabRaw);
            this.groupBox2.Controls.Add(this.label23);
            this.groupBox2.Controls.Add(this.label24);
            this.groupBox2.Controls.Add(this.label25);
            this.groupBox2.Controls.Add(this.lblVlncAdjusted);
            this.groupBox2.Controls.Add(this.lblVlnbAdjusted);
            this.groupBox2.Controls.Add(this.lblVlnaAdjusted);
            this.groupBox2.Controls.Add(this.lblIcAdjusted);
            this.groupBox2.Controls.Add(this.lblIbAdjusted);
            this.groupBox2.Controls.Add(this.lblIaAdjusted);
            this.groupBox2.Controls.Add(this.lblVlncRaw);
            this.groupBox2.Controls.Add(this.lblVlnbRaw);
            this.groupBox2.Controls.Add(this.lblVlnaRaw);
            this.groupBox2.Controls.Add(this.lblIcRaw);
            this.groupBox2.Controls.Add(this.lblIbRaw);
            this.groupBox2.Controls.Add(this.lblIaRaw);
            this.groupBox2.Controls.Add(this.label16);
            this.groupBox2.Controls.Add(this.label15);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.label14);
            this.groupBox2.Location = new System.Drawing.Point(476, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(215, 272);
            this.groupBox2.TabIndex = 16;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Real-time data";
            // 
            // lblVllcaRaw
            // 
            this.lblVllcaRaw.Location = new System.Drawing.Point(62, 240);
            this.lblVllcaRaw.Name = "lblVllcaRaw";
            this.lblVllcaRaw.Size = new System.Drawing.Size(69, 17);
            this.lblVllcaRaw.TabIndex = 39;
            this.lblVllcaRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblVllbcRaw
            // 
            this.lblVllbcRaw.Location = new System.Drawing.Point(62, 215);
            this.lblVllbcRaw.Name = "lblVllbcRaw";
            this.lblVllbcRaw.Size = new System.Drawing.Size(69, 17);
            this.lblVllbcRaw.TabIndex = 38;
            this.lblVllbcRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblVllabRaw
            // 
            this.lblVllabRaw.Location = new System.Drawing.Point(62, 190);
            this.lblVllabRaw.Name = "lblVllabRaw";
            this.lblVllabRaw.Size = new System.Drawing.Size(69, 17);
            this.lblVllabRaw.TabIndex = 37;
            this.lblVllabRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(20, 240);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(33, 13);
            this.label23.TabIndex = 36;
            this.label23.Text = "Vllca:";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(20, 215);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(33, 13);
            this.label24.TabIndex = 35;
            this.label24.Text = "Vllbc:";
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(20, 190);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(33, 13);
            this.label25.TabIndex = 34;
            this.label25.Text = "Vllab:";
            // 
            // lblVlncAdjusted
            // 
            this.lblVlncAdjusted.Location = new System.Drawing.Point(138, 165);
            this.lblVlncAdjusted.Name = "lblVlncAdjusted";
            this.lblVlncAdjusted.Size = new System.Drawing.Size(69, 17);
            this.lblVlncAdjusted.TabIndex = 33;
            this.lblVlncAdjusted.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblVlnbAdjusted
            // 
            this.lblVlnbAdjusted.Location = new System.Drawing.Point(138, 140);
            this.lblVlnbAdjusted.Name = "lblVlnbAdjusted";
            this.lblVlnbAdjusted.Size = new System.Drawing.Size(69, 17);
            this.lblVlnbAdjusted.TabIndex = 32;
            this.lblVlnbAdjusted.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblVlnaAdjusted
            // 
            this.lblVlnaAdjusted.Location = new System.Drawing.Point(138, 115);
            this.lblVlnaAdjusted.Name = "lblVlnaAdjusted";
            this.lblVlnaAdjusted.Size = new System.Drawing.Size(69, 17);
            this.lblVlnaAdjusted.TabIndex = 31;
            this.lblVlnaAdjusted.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblIcAdjusted
            // 
            this.lblIcAdjusted.Location = new System.Drawing.Point(138, 90);
            this.lblIcAdjusted.Name = "lblIcAdjusted";
            this.lblIcAdjusted.Size = new System.Drawing.Size(69, 17);
            this.lblIcAdjusted.TabIndex = 30;
            this.lblIcAdjusted.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblIbAdjusted
            // 
            this.lblIbAdjusted.Location = new System.Drawing.Point(138, 65);
            this.lblIbAdjusted.Name = "lblIbAdjusted";
            this.lblIbAdjusted.Size = new System.Drawing.Size(69, 17);
            this.lblIbAdjusted.TabIndex = 29;
            this.lblIbAdjusted.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblIaAdjusted
            // 
            this.lblIaAdjusted.Location = new System.Drawing.Point(138, 40);
            this.lblIaAdjusted.Name = "lblIaAdjusted";
            this.lblIaAdjusted.Size = new System.Drawing.Size(69, 17);
            this.lblIaAdjusted.TabIndex = 28;
            this.lblIaAdjusted.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblVlncRaw
            // 
            this.lblVlncRaw.Location = new System.Drawing.Point(62, 165);
            this.lblVlncRaw.Name = "lblVlncRaw";
            this.lblVlncRaw.Size = new System.Drawing.Size(69, 17);
            this.lblVlncRaw.TabIndex = 27;
            this.lblVlncRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblVlnbRaw
            // 
            this.lblVlnbRaw.Location = new System.Drawing.Point(62, 140);
            this.lblVlnbRaw.Name = "lblVlnbRaw";
            this.lblVlnbRaw.Size = new System.Drawing.Size(69, 17);
            this.lblVlnbRaw.TabIndex = 26;
            this.lblVlnbRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblVlnaRaw
            // 
            this.lblVlnaRaw.Location = new System.Drawing.Point(62, 115);
            this.lblVlnaRaw.Name = "lblVlnaRaw";
            this.lblVlnaRaw.Size = new System.Drawing.Size(69, 17);
            this.lblVlnaRaw.TabIndex = 25;
            this.lblVlnaRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblIcRaw
            // 
            this.lblIcRaw.Location = new System.Drawing.Point(62, 90);
            this.lblIcRaw.Name = "lblIcRaw";
            this.lblIcRaw.Size = new System.Drawing.Size(69, 17);
            this.lblIcRaw.TabIndex = 24;
            this.lblIcRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblIbRaw
            // 
            this.lblIbRaw.Location = new System.Drawing.Point(62, 65);
            this.lblIbRaw.Name = "lblIbRaw";
            this.lblIbRaw.Size = new System.Drawing.Size(69, 17);
            this.lblIbRaw.TabIndex = 23;
            this.lblIbRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblIaRaw
            // 
            this.lblIaRaw.Location = new System.Drawing.Point(62, 40);
            this.lblIaRaw.Name = "lblIaRaw";
            this.lblIaRaw.Size = new System.Drawing.Size(69, 17);
            this.lblIaRaw.TabIndex = 22;
            this.lblIaRaw.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(138, 16);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(69, 17);
            this.label16.TabIndex = 21;
            this.label16.Text = "Adjusted";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(62, 16);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(69, 17);
            this.label15.TabIndex = 20;
            this.label15.Text = "Raw";
            this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(20, 165);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(31, 13);
            this.label9.TabIndex = 10;
            this.label9.Text = "Vlnc:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(20, 140);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(31, 13);
            this.label10.TabIndex = 8;
            this.label10.Text = "Vlnb:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(20, 115);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(31, 13);
            this.label11.TabIndex = 6;
            this.label11.Text = "Vlna:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(34, 90);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(19, 13);
            this.label12.TabIndex = 4;
            this.label12.Text = "Ic:";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(34, 65);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(19, 13);
            this.label13.TabIndex = 2;
            this.label13.Text = "Ib:";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(34, 40);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(19, 13);
            this.label14.TabIndex = 0;
            this.label14.Text = "Ia:";
            // 
            // backgroundWorkerRealTimeData
            // 
            this.backgroundWorkerRealTimeData.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerRealTimeData_DoWork);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FrmFactors
            // 
            this.AcceptButton = this.btnFactorOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(702, 341);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.lblHookup);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox8);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmFactors";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Phase calibration";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmFactors_FormClosed);
            this.Load += new System.EventHandler(this.FrmFactors_Load);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.Button btnFactorApply;
        private System.Windows.Forms.Button btnFactorClear;
        private System.Windows.Forms.TextBox txtFactorVlnc;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.TextBox txtFactorVlnb;
        private System.Windows.Forms.Label label67;
        private System.Windows.Forms.TextBox txtFactorVlna;
        private System.Windows.Forms.Label label68;
        private System.Windows.Forms.TextBox txtFactorIc;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.TextBox txtFactorIb;
        private System.Windows.Forms.Label label64;
        private System.Windows.Forms.TextBox txtFactorIa;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button btnFactorOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Button btnCalibrate;
        private System.Windows.Forms.TextBox txtExpectedVlnc;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtExpectedVlnb;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtExpectedVlna;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtExpectedIc;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtExpectedIb;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtExpectedIa;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblCalibrating;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private System.Windows.Forms.Button btnClearExpected;
        private System.Windows.Forms.Label lblHookup;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblVlncAdjusted;
        private System.Windows.Forms.Label lblVlnbAdjusted;
        private System.Windows.Forms.Label lblVlnaAdjusted;
        private System.Windows.Forms.Label lblIcAdjusted;
        private System.Windows.Forms.Label lblIbAdjusted;
        private System.Windows.Forms.Label lblIaAdjusted;
        private System.Windows.Forms.Label lblVlncRaw;
        private System.Windows.Forms.Label lblVlnbRaw;
        private System.Windows.Forms.Label lblVlnaRaw;
        private System.Windows.Forms.Label lblIcRaw;
        private System.Windows.Forms.Label lblIbRaw;
        private System.Windows.Forms.Label lblIaRaw;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.ComponentModel.BackgroundWorker backgroundWorkerRealTimeData;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label lblVllcaRaw;
        private System.Windows.Forms.Label lblVllbcRaw;
        private System.Windows.Forms.Label lblVllabRaw;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label25;
    }
}
