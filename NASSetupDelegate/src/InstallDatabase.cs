/*
 * On Load the page picks the texts for its header, question and two radio buttons from
 * Program.lintInstallationMode. It wires Next and Cancel to SetupFlow.ProcessSetupFlow and stores
 * its stage. Yes starts checked, so Next with no change takes the Yes path. The page never reads
 * the radio buttons itself; they are public, so code outside the form can.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NASSetupDelegate
{
	/// <summary>
	/// First wizard page and the application's main form. In a fresh install Yes creates a new
	/// database and No uses an existing one; in an upgrade Yes upgrades the existing database and No
	/// ends the setup. There is no page before it, so Back stays disabled.
	/// </summary>
	public class InstallDatabase : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private NASSetupDelegate.SetupHeader		setupHeader1;
		private NASSetupDelegate.Navigation			navigation1;
		private System.Windows.Forms.GroupBox		grpDatabase;
		private System.Windows.Forms.Label			lblQuestion;
		/// <summary>
		/// Public so that code outside the form can read which choice is checked.
		/// </summary>
		public System.Windows.Forms.RadioButton		rdbtnYes;
		public System.Windows.Forms.RadioButton		rdbtnNo;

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpDatabase = new System.Windows.Forms.GroupBox();
			this.lblQuestion = new System.Windows.Forms.Label();
			this.rdbtnYes = new System.Windows.Forms.RadioButton();
			this.rdbtnNo = new System.Windows.Forms.RadioButton();
			this.setupHeader1 = new SetupHeader();
			this.navigation1 = new Navigation();
			this.grpDatabase.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpDatabase
			// 
			this.grpDatabase.Controls.Add(this.lblQuestion);
			this.grpDatabase.Controls.Add(this.rdbtnYes);
			this.grpDatabase.Controls.Add(this.rdbtnNo);
			this.grpDatabase.Location = new System.Drawing.Point(7, 123);
			this.grpDatabase.Name = "grpDatabase";
			this.grpDatabase.Size = new System.Drawing.Size(512, 144);
			this.grpDatabase.TabIndex = 16;
			this.grpDatabase.TabStop = false;
			this.grpDatabase.Text = "Database";
			// 
			// lblQuestion
			// 
			this.lblQuestion.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblQuestion.Location = new System.Drawing.Point(20, 28);
			this.lblQuestion.Name = "lblQuestion";
			this.lblQuestion.Size = new System.Drawing.Size(476, 32);
			this.lblQuestion.TabIndex = 0;
			// 
			// rdbtnYes
			// 
			this.rdbtnYes.Checked = true;
			this.rdbtnYes.Location = new System.Drawing.Point(24, 68);
			this.rdbtnYes.Name = "rdbtnYes";
			this.rdbtnYes.Size = new System.Drawing.Size(460, 24);
			this.rdbtnYes.TabIndex = 1;
			this.rdbtnYes.TabStop = true;
			// 
			// rdbtnNo
			// 
			this.rdbtnNo.Location = new System.Drawing.Point(24, 100);
			this.rdbtnNo.Name = "rdbtnNo";
			this.rdbtnNo.Size = new System.Drawing.Size(460, 24);
			this.rdbtnNo.TabIndex = 2;
			// 
			// setupHeader1
			// 
			this.setupHeader1.BackColor = System.Drawing.Color.White;
			this.setupHeader1.Location = new System.Drawing.Point(-4, 0);
			this.setupHeader1.Name = "setupHeader1";
			this.setupHeader1.Size = new System.Drawing.Size(534, 104);
			this.setupHeader1.TabIndex = 15;
			// 
			// navigation1
			// 
			this.navigation1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.navigation1.Location = new System.Drawing.Point(-2, 386);
			this.navigation1.Name = "navigation1";
			this.navigation1.Size = new System.Drawing.Size(528, 48);
			this.navigation1.TabIndex = 14;
			// 
			// InstallDatabase
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(526, 429);
			this.Controls.Add(this.grpDatabase);
			this.Controls.Add(this.setupHeader1);
			this.Controls.Add(this.navigation1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InstallDatabase";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LT Auditor+ NAS Setup";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.InstallDatabase_Load);
			this.grpDatabase.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public InstallDatabase()
		{
			InitializeComponent();
		}

		private void InstallDatabase_Load(object sender, System.EventArgs e)
		{
			// Only the Upgrade value selects the upgrade texts; every other mode value gets the
			// fresh-install texts.
			if(Program.lintInstallationMode == (int)Program.ENInstaltionModes.Upgrade)
			{
				setupHeader1.lblTitle.Text		= "Upgrade LT Auditor+ NAS Database";
				setupHeader1.lblSubTitle.Text	= "The existing database can be upgraded to this version of LT Auditor+ NAS.";
				lblQuestion.Text				= "Do you want to upgrade the existing LT Auditor+ NAS database?";
				// The & before a letter makes it the access key, so Alt+Y selects this button and
				// Alt+N selects the other one.
				rdbtnYes.Text					= "&Yes, upgrade the existing database";
				rdbtnNo.Text					= "&No, do not upgrade the database";
			}
			else
			{
				setupHeader1.lblTitle.Text		= "Install LT Auditor+ NAS Database";
				setupHeader1.lblSubTitle.Text	= "Database will host LT Auditor+ NAS Data";
				lblQuestion.Text				= "Do you want to create a new LT Auditor+ NAS database?";
				rdbtnYes.Text					= "&Yes, create a new database";
				rdbtnNo.Text					= "&No, use an existing database";
			}

			// Only Next and Cancel are subscribed. No BackClicked handler is attached, so Back
			// does nothing even if it were enabled.
			navigation1.NextClicked			+= new NASSetupDelegate.Navigation.NextClickedHandler(NextClicked);
			navigation1.Cancelclicked		+= new NASSetupDelegate.Navigation.CancelClickedHandler(CancelClicked);
			navigation1.btnBack.Enabled		= false;

			SetupFlow.CURRENT_SETUP_STAGE = Convert.ToInt32(SetupFlow.SetupScreens.InstallDatabase);
		}

		private void NextClicked()
		{
			SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Next);
		}

		private void CancelClicked()
		{
			SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Cancel);
		}
	}
}
