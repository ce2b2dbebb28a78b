/*
 * A modal dialog that shows a variable name and a scale in a decimal text box. The caller sets the
 * name and ScaleValue, shows the dialog, and reads ScaleValue back after OK. OK closes the dialog
 * only when the text parses as a float in the current culture.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Nexus.Controls;

namespace Nexus
{
    /// <summary>
    /// Dialog that edits the scale of one variable (opened by Scale on a double-click).
    /// </summary>
    public class Edit : Form
    {
        private Label lblVariable;
        private Label lblName;
        private Label lblScale;
        private DecimalTextBox txtScale;
        private Button okBtn;
        private Button cancelBtn;

        public Edit()
        {
            InitializeComponent();
        }

        /// <summary>Shows the name of the variable being edited.</summary>
        public void SetNameValue(string name)
        {
            lblName.Text = name;
        }

        /// <summary>The scale in the text box, read and written with the current culture.</summary>
        public float ScaleValue
        {
            // Throws FormatException for text that is not a number. okBtn_Click checks for that
            // before the dialog can close with OK.
            get { return float.Parse(txtScale.Text, CultureInfo.CurrentCulture); }
            // Never in exponent form, which the decimal text box refuses.
            set { txtScale.Text = value.ToString("0.##########", CultureInfo.CurrentCulture); }
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            if (!float.TryParse(txtScale.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out float _))
            {
                MessageBox.Show(this, "Please type a number.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Keeps the dialog open after the message so the user can correct the value.
                DialogResult = DialogResult.None;
                return;
            }
            // Setting DialogResult on a modal form closes it and returns OK to the caller.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            lblVariable = new Label { Text = "Variable:", AutoSize = true, Location = new Point(12, 15) };
            lblName = new Label { AutoSize = false, Location = new Point(70, 15), Size = new Size(290, 30) };
            lblScale = new Label { Text = "Scale:", AutoSize = true, Location = new Point(12, 53) };
            txtScale = new DecimalTextBox { Location = new Point(70, 50), Size = new Size(120, 20), TabIndex = 0 };
            okBtn = new Button { Text = "&OK", Location = new Point(204, 86), Size = new Size(75, 23), TabIndex = 1 };
            cancelBtn = new Button { Text = "&Cancel", Location = new Point(285, 86), Size = new Size(75, 23), TabIndex = 2, DialogResult = DialogResult.Cancel };
            okBtn.Click += new EventHandler(okBtn_Click);

            AcceptButton = okBtn;
            CancelButton = cancelBtn;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(372, 121);
            Controls.AddRange(new Control[] { lblVariable, lblName, lblScale, txtScale, okBtn, cancelBtn });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Edit Scale";
            ResumeLayout(false);
        }
    }
}
