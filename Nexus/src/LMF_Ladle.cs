/*
 * Shows a ladle number and heat number in a small bordered WinForms user control, with a
 * link-style label that warns when the heat number text is "-1".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Nexus
{
    public class LMF_Ladle : System.Windows.Forms.UserControl
    {
        private Label lblLadle;
        private Button button1;
        private Label lblHeatNumber;
        private Label label1;
        private Label label2;
        private Label label3;
        private Panel panel1;
        private System.ComponentModel.Container components = null;

        public LMF_Ladle()
        {
            InitializeComponent();
        }

        public string LadleNumber
        {
            get { return lblLadle.Text; }
            set { lblLadle.Text = value; }
        }

        public int HeatNumber
        {
            // Empty label text reads as -1. Any other non-numeric text makes Convert.ToInt32 throw
            // FormatException.
            get {	return lblHeatNumber.Text.Length > 0 ? Convert.ToInt32(lblHeatNumber.Text) : -1;}
            set {

				try
				{
					Convert.ToInt32(value);
					// Stores the int as its decimal string, so setting -1 displays "-1".
					lblHeatNumber.Text = value.ToString();
				}
				catch
				{
					lblHeatNumber.Text = "-1";
				}
			}
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.lblLadle = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.lblHeatNumber = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // lblLadle
            // 
            this.lblLadle.Location = new System.Drawing.Point(64, 8);
            this.lblLadle.Name = "lblLadle";
            this.lblLadle.Size = new System.Drawing.Size(48, 23);
            this.lblLadle.TabIndex = 0;
            this.lblLadle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(24, 80);
            this.button1.Name = "button1";
            this.button1.TabIndex = 1;
            this.button1.Text = "End Of Heat";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblHeatNumber
            // 
            this.lblHeatNumber.Location = new System.Drawing.Point(64, 32);
            this.lblHeatNumber.Name = "lblHeatNumber";
            this.lblHeatNumber.Size = new System.Drawing.Size(48, 23);
            this.lblHeatNumber.TabIndex = 2;
            this.lblHeatNumber.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 23);
            this.label1.TabIndex = 4;
            this.label1.Text = "Heat: ";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Ladle: ";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label3.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.Blue;
            this.label3.Location = new System.Drawing.Point(16, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(96, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = ">Details<";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(127, 111);
            this.panel1.TabIndex = 6;
            // 
            // LMF_Ladle
            // 
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblHeatNumber);
            this.Controls.Add(this.lblLadle);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "LMF_Ladle";
            this.Size = new System.Drawing.Size(128, 112);
            this.ResumeLayout(false);

        }

        private void button1_Click(object sender, System.EventArgs e)
        {
        }

        private void label3_Click(object sender, System.EventArgs e)
        {
	        // The message appears only when the text is exactly "-1". An empty label or any other
	        // number does nothing.
	        if((lblHeatNumber.Text.Length > 0) && (lblHeatNumber.Text == "-1"))
	        {
		        MessageBox.Show("No Heat in Laddle: " + lblLadle.Text);
	        }
        }
    }
}
