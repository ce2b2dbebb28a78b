using System.Windows.Forms;

namespace Nexus
{
    public partial class FrmActualRead
    {
        private System.ComponentModel.IContainer components;
        private DataGridView grdAllValues;
        private Label lblSearchReadVariables;
        private TextBox txtSearchReadVariables;
        private Button btnClearReadVariables;
        private Button btnFactors;
        private ToolTip toolTip1;
        private PictureBox pictureBox1;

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
            components = new System.ComponentModel.Container();
            grdAllValues = new DataGridView();
            lblSearchReadVariables = new Label();
            txtSearchReadVariables = new TextBox();
            btnClearReadVariables = new Button();
            btnFactors = new Button();
            toolTip1 = new ToolTip(components);
            pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(grdAllValues)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // grdAllValues
            // 
            grdAllValues.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grdAllValues.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grdAllValues.Location = new System.Drawing.Point(12, 49);
            grdAllValues.Name = "grdAllValues";
            grdAllValues.Size = new System.Drawing.Size(646, 586);
            grdAllValues.TabIndex = 0;
            grdAllValues.DataError += grdAllValues_DataError;
            // 
            // lblSearchReadVariables
            // 
            lblSearchReadVariables.AutoSize = true;
            lblSearchReadVariables.Location = new System.Drawing.Point(10, 21);
            lblSearchReadVariables.Name = "lblSearchReadVariables";
            lblSearchReadVariables.Size = new System.Drawing.Size(44, 13);
            lblSearchReadVariables.TabIndex = 1;
            lblSearchReadVariables.Text = "Search:";
            // 
            // txtSearchReadVariables
            // 
            txtSearchReadVariables.Location = new System.Drawing.Point(60, 18);
            txtSearchReadVariables.Name = "txtSearchReadVariables";
            txtSearchReadVariables.Size = new System.Drawing.Size(165, 20);
            txtSearchReadVariables.TabIndex = 2;
            // 
            // btnClearReadVariables
            // 
            btnClearReadVariables.Location = new System.Drawing.Point(231, 17);
            btnClearReadVariables.Name = "btnClearReadVariables";
            btnClearReadVariables.Size = new System.Drawing.Size(43, 22);
            btnClearReadVariables.TabIndex = 3;
            btnClearReadVariables.Text = "Clear";
            btnClearReadVariables.UseVisualStyleBackColor = true;
            btnClearReadVariables.Click += btnClearReadVariables_Click;
            // 
            // btnFactors
            // 
            btnFactors.Location = new System.Drawing.Point(522, 16);
            btnFactors.Name = "btnFactors";
            btnFactors.Size = new System.Drawing.Size(106, 23);
            btnFactors.TabIndex = 4;
            btnFactors.Text = "Phase calibration";
            btnFactors.UseVisualStyleBackColor = true;
            btnFactors.Click += btnFactors_Click;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Properties.Resources.help;
            pictureBox1.InitialImage = null;
            pictureBox1.Location = new System.Drawing.Point(634, 16);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(24, 24);
            pictureBox1.TabIndex = 14;
            pictureBox1.TabStop = false;
            toolTip1.SetToolTip(pictureBox1, "To enable/disable phase calibration, go to settings > measurement.");
            // 
            // FrmActualRead
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(670, 647);
            Controls.Add(pictureBox1);
            Controls.Add(btnFactors);
            Controls.Add(btnClearReadVariables);
            Controls.Add(txtSearchReadVariables);
            Controls.Add(lblSearchReadVariables);
            Controls.Add(grdAllValues);
            Name = "FrmActualRead";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Read values";
            FormClosing += frmActualRead_FormClosing;
            ((System.ComponentModel.ISupportInitialize)(grdAllValues)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion
    }
}
