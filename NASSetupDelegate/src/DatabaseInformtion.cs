/*
 * A setup-wizard page that collects SQL Server connection details, checks them, and moves the
 * wizard forward or back. On load it sets the shared header text, hooks the Navigation control's
 * Next, Back and Cancel events, and records this page as SetupFlow.CURRENT_SETUP_STAGE. The Test
 * Connection button and Next both run IsCredentialValid. That method validates the fields first,
 * then passes a filled BLMDBConSQL to SetupFlow.ValidateCredentials. Outside Edit installation
 * mode, Next then has SetupFlow write the machine-ID XML and the database config file before
 * advancing.
 */
using System;
using System.Drawing;
using System.Security.Principal;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace NASSetupDelegate
{
	public class DatabaseInformtion : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private NASSetupDelegate.SetupHeader	setupHeader1;
		private NASSetupDelegate.Navigation		navigation1;
		private System.Windows.Forms.GroupBox grpSqlServerConnectionInformation;
		private System.Windows.Forms.RadioButton rdNTSecurity;
		private System.Windows.Forms.RadioButton rdSQLSecurity;
		private System.Windows.Forms.TextBox txtSQLDBName;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblSQLDBName;
		private System.Windows.Forms.Label lblSQLPassword;
		private System.Windows.Forms.Label lblSQLUserName;
		private System.Windows.Forms.Label lblServerName;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnTestConnectionSQL;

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
            this.grpSqlServerConnectionInformation = new System.Windows.Forms.GroupBox();
            this.rdNTSecurity = new System.Windows.Forms.RadioButton();
            this.rdSQLSecurity = new System.Windows.Forms.RadioButton();
            this.txtSQLDBName = new System.Windows.Forms.TextBox();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblSQLDBName = new System.Windows.Forms.Label();
            this.lblSQLPassword = new System.Windows.Forms.Label();
            this.lblSQLUserName = new System.Windows.Forms.Label();
            this.lblServerName = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnTestConnectionSQL = new System.Windows.Forms.Button();
            this.setupHeader1 = new SetupHeader();
            this.navigation1 = new Navigation();
            this.grpSqlServerConnectionInformation.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpSqlServerConnectionInformation
            // 
            this.grpSqlServerConnectionInformation.Controls.Add(this.rdNTSecurity);
            this.grpSqlServerConnectionInformation.Controls.Add(this.rdSQLSecurity);
            this.grpSqlServerConnectionInformation.Controls.Add(this.txtSQLDBName);
            this.grpSqlServerConnectionInformation.Controls.Add(this.txtServer);
            this.grpSqlServerConnectionInformation.Controls.Add(this.txtPassword);
            this.grpSqlServerConnectionInformation.Controls.Add(this.txtUser);
            this.grpSqlServerConnectionInformation.Controls.Add(this.lblSQLDBName);
            this.grpSqlServerConnectionInformation.Controls.Add(this.lblSQLPassword);
            this.grpSqlServerConnectionInformation.Controls.Add(this.lblSQLUserName);
            this.grpSqlServerConnectionInformation.Controls.Add(this.lblServerName);
            this.grpSqlServerConnectionInformation.Controls.Add(this.groupBox1);
            this.grpSqlServerConnectionInformation.Controls.Add(this.btnTestConnectionSQL);
            this.grpSqlServerConnectionInformation.Location = new System.Drawing.Point(7, 123);
            this.grpSqlServerConnectionInformation.Name = "grpSqlServerConnectionInformation";
            this.grpSqlServerConnectionInformation.Size = new System.Drawing.Size(512, 216);
            this.grpSqlServerConnectionInformation.TabIndex = 16;
            this.grpSqlServerConnectionInformation.TabStop = false;
            this.grpSqlServerConnectionInformation.Text = "Database Connection Information";
            // 
            // rdNTSecurity
            // 
            this.rdNTSecurity.Location = new System.Drawing.Point(24, 80);
            this.rdNTSecurity.Name = "rdNTSecurity";
            this.rdNTSecurity.Size = new System.Drawing.Size(136, 16);
            this.rdNTSecurity.TabIndex = 10;
            this.rdNTSecurity.Text = "NT Integrated Security";
            // 
            // rdSQLSecurity
            // 
            this.rdSQLSecurity.Checked = true;
            this.rdSQLSecurity.Location = new System.Drawing.Point(24, 96);
            this.rdSQLSecurity.Name = "rdSQLSecurity";
            this.rdSQLSecurity.Size = new System.Drawing.Size(160, 24);
            this.rdSQLSecurity.TabIndex = 9;
            this.rdSQLSecurity.TabStop = true;
            this.rdSQLSecurity.Text = "User Name and Password";
            // 
            // txtSQLDBName
            // 
            this.txtSQLDBName.Location = new System.Drawing.Point(139, 56);
            this.txtSQLDBName.Name = "txtSQLDBName";
            this.txtSQLDBName.Size = new System.Drawing.Size(264, 20);
            this.txtSQLDBName.TabIndex = 3;
            // 
            // txtServer
            // 
            this.txtServer.Location = new System.Drawing.Point(139, 24);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(352, 20);
            this.txtServer.TabIndex = 1;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(139, 152);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(264, 20);
            this.txtPassword.TabIndex = 7;
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(139, 120);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(264, 20);
            this.txtUser.TabIndex = 5;
            // 
            // lblSQLDBName
            // 
            this.lblSQLDBName.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSQLDBName.Location = new System.Drawing.Point(20, 56);
            this.lblSQLDBName.Name = "lblSQLDBName";
            this.lblSQLDBName.Size = new System.Drawing.Size(115, 16);
            this.lblSQLDBName.TabIndex = 2;
            this.lblSQLDBName.Text = "Database Name:";
            // 
            // lblSQLPassword
            // 
            this.lblSQLPassword.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSQLPassword.Location = new System.Drawing.Point(20, 152);
            this.lblSQLPassword.Name = "lblSQLPassword";
            this.lblSQLPassword.Size = new System.Drawing.Size(115, 16);
            this.lblSQLPassword.TabIndex = 6;
            this.lblSQLPassword.Text = "Password:";
            // 
            // lblSQLUserName
            // 
            this.lblSQLUserName.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSQLUserName.Location = new System.Drawing.Point(20, 120);
            this.lblSQLUserName.Name = "lblSQLUserName";
            this.lblSQLUserName.Size = new System.Drawing.Size(115, 16);
            this.lblSQLUserName.TabIndex = 4;
            this.lblSQLUserName.Text = "User Name:";
            // 
            // lblServerName
            // 
            this.lblServerName.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServerName.Location = new System.Drawing.Point(20, 24);
            this.lblServerName.Name = "lblServerName";
            this.lblServerName.Size = new System.Drawing.Size(115, 16);
            this.lblServerName.TabIndex = 0;
            this.lblServerName.Text = "SQL Server:";
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(8, 96);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(496, 88);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            // 
            // btnTestConnectionSQL
            // 
            this.btnTestConnectionSQL.Location = new System.Drawing.Point(140, 188);
            this.btnTestConnectionSQL.Name = "btnTestConnectionSQL";
            this.btnTestConnectionSQL.Size = new System.Drawing.Size(98, 23);
            this.btnTestConnectionSQL.TabIndex = 9;
            this.btnTestConnectionSQL.Text = "Test Connection";
            this.btnTestConnectionSQL.Click += new System.EventHandler(this.btnTestConnectionSQL_Click);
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
            // DatabaseInformtion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(526, 429);
            this.Controls.Add(this.grpSqlServerConnectionInformation);
            this.Controls.Add(this.setupHeader1);
            this.Controls.Add(this.navigation1);
            this.Name = "DatabaseInformtion";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LT Auditor+ NAS Setup";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.DatabaseInformtion_Load);
            this.grpSqlServerConnectionInformation.ResumeLayout(false);
            this.grpSqlServerConnectionInformation.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
		
		public DatabaseInformtion()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Checks the required fields in order and stops at the first empty one, with an error box
		/// and focus on that box. The server name is always required; user name and password are
		/// required only when SQL security is selected. Each value is trimmed first, so
		/// whitespace-only input counts as empty.
		/// </summary>
		private bool ValidateFields()
		{
			if(txtServer.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter server name.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);	
				txtServer.Focus();
				return false;
			}

			if(rdSQLSecurity.Checked)
			{
				if(txtUser.Text.Trim().Length == 0)
				{
					MessageBox.Show("Please enter user name.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);	
					txtUser.Focus();
					return false;
				}

				if(txtPassword.Text.Trim().Length == 0)
				{
					MessageBox.Show("Please enter password.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);	
					txtPassword.Focus();
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns false when the field checks fail, when SetupFlow.ValidateCredentials returns
		/// false, or on any exception, which is swallowed, so callers cannot tell these cases
		/// apart.
		/// </summary>
		private bool IsCredentialValid()
		{
			DatabaseConInfoSetup.BLMDBConSQL loconobj = new DatabaseConInfoSetup.BLMDBConSQL();

			try
			{
				if(!ValidateFields())
					return false;

				loconobj.ServerName = txtServer.Text.Trim();

				if(this.rdNTSecurity.Checked)
					loconobj.ConnectionType = DatabaseConInfoSetup.BLMDBConSQL.enumConType.enmTrusted;
				else
					loconobj.ConnectionType = DatabaseConInfoSetup.BLMDBConSQL.enumConType.enmSQL;
			
				// User name and password are copied even for a trusted connection, where the field
				// checks did not require them.
				loconobj.UserName = this.txtUser.Text.Trim();
				loconobj.Password = this.txtPassword.Text.Trim();
				loconobj.DatabaseName = txtSQLDBName.Text.Trim();

				if(SetupFlow.ValidateCredentials(loconobj))
					return true;

				return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				loconobj = null;
			}
		}

		private void btnTestConnectionSQL_Click(object sender, System.EventArgs e)
		{
			if(IsCredentialValid())
				MessageBox.Show("Connected successfully.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void DatabaseInformtion_Load(object sender, System.EventArgs e)
		{
			setupHeader1.lblTitle.Text		= "Provide Database Connection Information";
			setupHeader1.lblSubTitle.Text	= "Database will host LT Auditor+ NAS Data";

			navigation1.NextClicked			+= new NASSetupDelegate.Navigation.NextClickedHandler(NextClicked);
			navigation1.BackClicked			+= new NASSetupDelegate.Navigation.BackClickedHandler(BackClicked);
			navigation1.Cancelclicked		+= new NASSetupDelegate.Navigation.CancelClickedHandler(CancelClicked);

			SetupFlow.CURRENT_SETUP_STAGE = Convert.ToInt32(SetupFlow.SetupScreens.DatabaseInformation);
		}

		private void NextClicked()
		{
			if(IsCredentialValid())
			{
				// The configuration files are written only after the credentials pass; in Edit
				// mode this step is skipped and the flow advances directly.
				if (Program.lintInstallationMode != (int)Program.ENInstaltionModes.Edit)
				{
					SetupFlow.CreateMachineIDXML();
					SetupFlow.CreateDBConfigFile();
				}
					
				SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Next);
			}
		}

		private void BackClicked()
		{
			SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Back);
		}

		private void CancelClicked()
		{
			Application.Exit();
		}
	}
}
