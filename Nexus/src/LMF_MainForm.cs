/*
 * Builds a fixed Windows Forms window that places ten LMF_Ladle controls in two rows of five, 136
 * pixels apart, above a ListBox named events. Each ladle starts with HeatNumber -1 and its own
 * LadleNumber "1" to "10". The form only creates and positions these controls.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Utility;
using NexusClient;
using MessageCore;


namespace Nexus
{
	public class LMF_MainForm : System.Windows.Forms.Form
	{
	
	  private LMF_Ladle LMF_Ladle1;
	  private LMF_Ladle LMF_Ladle2;
	  private LMF_Ladle LMF_Ladle3;
	  private LMF_Ladle LMF_Ladle4;
	  private LMF_Ladle LMF_Ladle5;
	  private LMF_Ladle LMF_Ladle6;
	  private LMF_Ladle LMF_Ladle7;
	  private LMF_Ladle LMF_Ladle8;
	  /// <summary>
	  /// The events list sits below both ladle rows at y=240 and is 656 pixels wide, almost the
	  /// full 672-pixel client width.
	  /// </summary>
	  private System.Windows.Forms.ListBox events;
		private LMF_Ladle LMF_Ladle9;
		private LMF_Ladle LMF_Ladle10;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LMF_MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.LMF_Ladle1 = new LMF_Ladle();
			this.LMF_Ladle2 = new LMF_Ladle();
			this.LMF_Ladle3 = new LMF_Ladle();
			this.LMF_Ladle4 = new LMF_Ladle();
			this.LMF_Ladle5 = new LMF_Ladle();
			this.LMF_Ladle6 = new LMF_Ladle();
			this.LMF_Ladle7 = new LMF_Ladle();
			this.LMF_Ladle8 = new LMF_Ladle();
			this.events = new System.Windows.Forms.ListBox();
			this.LMF_Ladle9 = new LMF_Ladle();
			this.LMF_Ladle10 = new LMF_Ladle();
			this.SuspendLayout();
			// 
			// LMF_Ladle1
			// 
			this.LMF_Ladle1.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle1.HeatNumber = -1;
			this.LMF_Ladle1.LadleNumber = "1";
			this.LMF_Ladle1.Location = new System.Drawing.Point(0, 0);
			this.LMF_Ladle1.Name = "LMF_Ladle1";
			this.LMF_Ladle1.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle1.TabIndex = 0;
			// 
			// LMF_Ladle2
			// 
			this.LMF_Ladle2.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle2.HeatNumber = -1;
			this.LMF_Ladle2.LadleNumber = "2";
			this.LMF_Ladle2.Location = new System.Drawing.Point(136, 0);
			this.LMF_Ladle2.Name = "LMF_Ladle2";
			this.LMF_Ladle2.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle2.TabIndex = 1;
			// 
			// LMF_Ladle3
			// 
			this.LMF_Ladle3.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle3.HeatNumber = -1;
			this.LMF_Ladle3.LadleNumber = "3";
			this.LMF_Ladle3.Location = new System.Drawing.Point(272, 0);
			this.LMF_Ladle3.Name = "LMF_Ladle3";
			this.LMF_Ladle3.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle3.TabIndex = 2;
			// 
			// LMF_Ladle4
			// 
			this.LMF_Ladle4.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle4.HeatNumber = -1;
			this.LMF_Ladle4.LadleNumber = "4";
			this.LMF_Ladle4.Location = new System.Drawing.Point(408, 0);
			this.LMF_Ladle4.Name = "LMF_Ladle4";
			this.LMF_Ladle4.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle4.TabIndex = 3;
			// 
			// LMF_Ladle5
			// 
			this.LMF_Ladle5.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle5.HeatNumber = -1;
			this.LMF_Ladle5.LadleNumber = "5";
			this.LMF_Ladle5.Location = new System.Drawing.Point(544, 0);
			this.LMF_Ladle5.Name = "LMF_Ladle5";
			this.LMF_Ladle5.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle5.TabIndex = 4;
			// 
			// LMF_Ladle6
			// 
			this.LMF_Ladle6.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle6.HeatNumber = -1;
			this.LMF_Ladle6.LadleNumber = "6";
			this.LMF_Ladle6.Location = new System.Drawing.Point(0, 120);
			this.LMF_Ladle6.Name = "LMF_Ladle6";
			this.LMF_Ladle6.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle6.TabIndex = 5;
			// 
			// LMF_Ladle7
			// 
			this.LMF_Ladle7.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle7.HeatNumber = -1;
			this.LMF_Ladle7.LadleNumber = "7";
			this.LMF_Ladle7.Location = new System.Drawing.Point(136, 120);
			this.LMF_Ladle7.Name = "LMF_Ladle7";
			this.LMF_Ladle7.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle7.TabIndex = 6;
			// 
			// LMF_Ladle8
			// 
			this.LMF_Ladle8.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle8.HeatNumber = -1;
			this.LMF_Ladle8.LadleNumber = "8";
			this.LMF_Ladle8.Location = new System.Drawing.Point(272, 120);
			this.LMF_Ladle8.Name = "LMF_Ladle8";
			this.LMF_Ladle8.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle8.TabIndex = 7;
			// 
			// events
			// 
			this.events.Location = new System.Drawing.Point(8, 240);
			this.events.Name = "events";
			this.events.Size = new System.Drawing.Size(656, 238);
			this.events.TabIndex = 0;
			// 
			// LMF_Ladle9
			// 
			this.LMF_Ladle9.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle9.HeatNumber = -1;
			this.LMF_Ladle9.LadleNumber = "9";
			this.LMF_Ladle9.Location = new System.Drawing.Point(408, 120);
			this.LMF_Ladle9.Name = "LMF_Ladle9";
			this.LMF_Ladle9.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle9.TabIndex = 8;
			// 
			// LMF_Ladle10
			// 
			this.LMF_Ladle10.Font = new Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMF_Ladle10.HeatNumber = -1;
			this.LMF_Ladle10.LadleNumber = "10";
			this.LMF_Ladle10.Location = new System.Drawing.Point(544, 120);
			this.LMF_Ladle10.Name = "LMF_Ladle10";
			this.LMF_Ladle10.Size = new System.Drawing.Size(128, 112);
			this.LMF_Ladle10.TabIndex = 9;
			// 
			// LMF_MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(672, 491);
			this.Controls.Add(this.LMF_Ladle10);
			this.Controls.Add(this.LMF_Ladle9);
			this.Controls.Add(this.events);
			this.Controls.Add(this.LMF_Ladle8);
			this.Controls.Add(this.LMF_Ladle7);
			this.Controls.Add(this.LMF_Ladle6);
			this.Controls.Add(this.LMF_Ladle5);
			this.Controls.Add(this.LMF_Ladle4);
			this.Controls.Add(this.LMF_Ladle3);
			this.Controls.Add(this.LMF_Ladle2);
			this.Controls.Add(this.LMF_Ladle1);
			this.Name = "LMF_MainForm";
			this.Text = "LMF Main";
			this.ResumeLayout(false);

		}
		#endregion

	}
}
