/*
 * The page takes a database name from its text box and rejects a blank one. It stores the trimmed
 * name and hands Next, Back and Cancel to SetupFlow.ProcessSetupFlow. Handlers and the stage
 * number are set in Load.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NASSetupDelegate
{
	/// <summary>
	/// Wizard page that asks for the name of the database to create on the server given before. The
	/// name goes into SetupFlow.sudoSQLInfo, where the installation status page reads it.
	/// </summary>
	public class CreateDatabase : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private NASSetupDelegate.SetupHeader	setupHeader1;
		private NASSetupDelegate.Navigation		navigation1;
		private System.Windows.Forms.GroupBox	grpNewDatabase;
		private System.Windows.Forms.Label		lblSQLDBName;
		private System.Windows.Forms.TextBox	txtSQLDBName;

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
			this.grpNewDatabase = new System.Windows.Forms.GroupBox();
			this.lblSQLDBName = new System.Windows.Forms.Label();
			this.txtSQLDBName = new System.Windows.Forms.TextBox();
			this.setupHeader1 = new SetupHeader();
			this.navigation1 = new Navigation();
			this.grpNewDatabase.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpNewDatabase
			// 
			this.grpNewDatabase.Controls.Add(this.lblSQLDBName);
			this.grpNewDatabase.Controls.Add(this.txtSQLDBName);
			this.grpNewDatabase.Location = new System.Drawing.Point(7, 123);
			this.grpNewDatabase.Name = "grpNewDatabase";
			this.grpNewDatabase.Size = new System.Drawing.Size(512, 72);
			this.grpNewDatabase.TabIndex = 16;
			this.grpNewDatabase.TabStop = false;
			this.grpNewDatabase.Text = "New Database";
			// 
			// lblSQLDBName
			// 
			this.lblSQLDBName.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblSQLDBName.Location = new System.Drawing.Point(20, 32);
			this.lblSQLDBName.Name = "lblSQLDBName";
			this.lblSQLDBName.Size = new System.Drawing.Size(115, 16);
			this.lblSQLDBName.TabIndex = 0;
			this.lblSQLDBName.Text = "Database Name:";
			// 
			// txtSQLDBName
			// 
			this.txtSQLDBName.Location = new System.Drawing.Point(139, 32);
			this.txtSQLDBName.MaxLength = 128;
			this.txtSQLDBName.Name = "txtSQLDBName";
			this.txtSQLDBName.Size = new System.Drawing.Size(264, 20);
			this.txtSQLDBName.TabIndex = 1;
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
			// CreateDatabase
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(526, 429);
			this.Controls.Add(this.grpNewDatabase);
			this.Controls.Add(this.setupHeader1);
			this.Controls.Add(this.navigation1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateDatabase";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LT Auditor+ NAS Setup";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.CreateDatabase_Load);
			this.grpNewDatabase.ResumeLayout(false);
			this.grpNewDatabase.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public CreateDatabase()
		{
			InitializeComponent();
		}

		private void CreateDatabase_Load(object sender, System.EventArgs e)
		{
			setupHeader1.lblTitle.Text		= "Create LT Auditor+ NAS Database";
			setupHeader1.lblSubTitle.Text	= "Provide the name of the new database that will host LT Auditor+ NAS Data";

			// The handlers are attached in Load rather than in the constructor. Load fires once
			// per form instance, so each click reaches each handler once.
			navigation1.NextClicked			+= new NASSetupDelegate.Navigation.NextClickedHandler(NextClicked);
			navigation1.BackClicked			+= new NASSetupDelegate.Navigation.BackClickedHandler(BackClicked);
			navigation1.Cancelclicked		+= new NASSetupDelegate.Navigation.CancelClickedHandler(CancelClicked);

			// The shared SetupFlow stage is set to this page's screen value when the page first
			// loads.
			SetupFlow.CURRENT_SETUP_STAGE = Convert.ToInt32(SetupFlow.SetupScreens.CreateDatabase);
		}

		private void NextClicked()
		{
			// Trimming makes a name of only spaces count as empty, so "   " is refused. Focus goes
			// back to the box so the user can retype. MaxLength caps input at 128 characters.
			if(txtSQLDBName.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter database name.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtSQLDBName.Focus();
				return;
			}

			// The store happens only after the check, so SetupFlow never receives a blank name
			// from this page. Surrounding spaces are dropped: "  Audit " is stored as "Audit".
			SetupFlow.sudoSQLInfo.DatabaseName = txtSQLDBName.Text.Trim();
			SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Next);
		}

		private void BackClicked()
		{
			SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Back);
		}

		private void CancelClicked()
		{
			SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Cancel);
		}
	}
}
