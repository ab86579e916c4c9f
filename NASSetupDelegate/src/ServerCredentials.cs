/*
 * Collects a SQL Server name and login, checks them, and moves the wizard on. On Load the page
 * sets its header texts, subscribes to the navigation events and writes its own screen into
 * SetupFlow.CURRENT_SETUP_STAGE. On Next, IsCredentialValid runs ValidateFields and then fills a
 * BLMDBConSQL aimed at the master database. It passes that object to
 * SetupFlow.ValidateCredentials, and the wizard advances only on a true result. Back and Cancel go
 * straight to SetupFlow.ProcessSetupFlow without any check.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NASSetupDelegate
{
	/// <summary>
	/// Wizard page that collects the SQL Server and the login under which the new database is
	/// created. On Next the login is checked against the server's master database.
	/// </summary>
	public class ServerCredentials : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private NASSetupDelegate.SetupHeader	setupHeader1;
		private NASSetupDelegate.Navigation		navigation1;
		private System.Windows.Forms.GroupBox grpSqlServerConnectionInformation;
		private System.Windows.Forms.RadioButton rdNTSecurity;
		private System.Windows.Forms.RadioButton rdSQLSecurity;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblSQLPassword;
		private System.Windows.Forms.Label lblSQLUserName;
		private System.Windows.Forms.Label lblServerName;
		private System.Windows.Forms.GroupBox groupBox1;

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
			this.txtServer = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.lblSQLPassword = new System.Windows.Forms.Label();
			this.lblSQLUserName = new System.Windows.Forms.Label();
			this.lblServerName = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.setupHeader1 = new SetupHeader();
			this.navigation1 = new Navigation();
			this.grpSqlServerConnectionInformation.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpSqlServerConnectionInformation
			// 
			this.grpSqlServerConnectionInformation.Controls.Add(this.rdNTSecurity);
			this.grpSqlServerConnectionInformation.Controls.Add(this.rdSQLSecurity);
			this.grpSqlServerConnectionInformation.Controls.Add(this.txtServer);
			this.grpSqlServerConnectionInformation.Controls.Add(this.txtPassword);
			this.grpSqlServerConnectionInformation.Controls.Add(this.txtUser);
			this.grpSqlServerConnectionInformation.Controls.Add(this.lblSQLPassword);
			this.grpSqlServerConnectionInformation.Controls.Add(this.lblSQLUserName);
			this.grpSqlServerConnectionInformation.Controls.Add(this.lblServerName);
			this.grpSqlServerConnectionInformation.Controls.Add(this.groupBox1);
			this.grpSqlServerConnectionInformation.Location = new System.Drawing.Point(7, 123);
			this.grpSqlServerConnectionInformation.Name = "grpSqlServerConnectionInformation";
			this.grpSqlServerConnectionInformation.Size = new System.Drawing.Size(512, 176);
			this.grpSqlServerConnectionInformation.TabIndex = 16;
			this.grpSqlServerConnectionInformation.TabStop = false;
			this.grpSqlServerConnectionInformation.Text = "SQL Server Connection Information";
			// 
			// rdNTSecurity
			// 
			this.rdNTSecurity.Location = new System.Drawing.Point(24, 56);
			this.rdNTSecurity.Name = "rdNTSecurity";
			this.rdNTSecurity.Size = new System.Drawing.Size(136, 16);
			this.rdNTSecurity.TabIndex = 10;
			this.rdNTSecurity.Text = "NT Integrated Security";
			// 
			// rdSQLSecurity
			// 
			this.rdSQLSecurity.Checked = true;
			this.rdSQLSecurity.Location = new System.Drawing.Point(24, 72);
			this.rdSQLSecurity.Name = "rdSQLSecurity";
			this.rdSQLSecurity.Size = new System.Drawing.Size(160, 24);
			this.rdSQLSecurity.TabIndex = 9;
			this.rdSQLSecurity.TabStop = true;
			this.rdSQLSecurity.Text = "User Name and Password";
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
			this.txtPassword.Location = new System.Drawing.Point(139, 128);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(264, 20);
			this.txtPassword.TabIndex = 7;
			// 
			// txtUser
			// 
			this.txtUser.Location = new System.Drawing.Point(139, 96);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(264, 20);
			this.txtUser.TabIndex = 5;
			// 
			// lblSQLPassword
			// 
			this.lblSQLPassword.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblSQLPassword.Location = new System.Drawing.Point(20, 128);
			this.lblSQLPassword.Name = "lblSQLPassword";
			this.lblSQLPassword.Size = new System.Drawing.Size(115, 16);
			this.lblSQLPassword.TabIndex = 6;
			this.lblSQLPassword.Text = "Password:";
			// 
			// lblSQLUserName
			// 
			this.lblSQLUserName.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblSQLUserName.Location = new System.Drawing.Point(20, 96);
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
			this.groupBox1.Location = new System.Drawing.Point(8, 72);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(496, 88);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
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
			// ServerCredentials
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(526, 429);
			this.Controls.Add(this.grpSqlServerConnectionInformation);
			this.Controls.Add(this.setupHeader1);
			this.Controls.Add(this.navigation1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServerCredentials";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LT Auditor+ NAS Setup";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.ServerCredentials_Load);
			this.grpSqlServerConnectionInformation.ResumeLayout(false);
			this.grpSqlServerConnectionInformation.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public ServerCredentials()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The same checks, in the same order and with the same messages, as the database
		/// information page: server, then user and password under SQL security.
		/// </summary>
		private bool ValidateFields()
		{
			// Because of the Trim, a server name made only of spaces counts as empty.
			if(txtServer.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter server name.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);	
				txtServer.Focus();
				return false;
			}

			// Under NT Integrated Security the user and password are not checked.
			// IsCredentialValid still copies whatever text the two boxes hold.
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
		/// Every field of the connection is set: the configuration file writes each one as text.
		/// The login is checked against master, since the new database does not exist yet.
		/// </summary>
		private bool IsCredentialValid()
		{
			DatabaseConInfoSetup.BLMDBConSQL loconobj = new DatabaseConInfoSetup.BLMDBConSQL();

			// An exception thrown here, including one from ValidateCredentials, makes the method
			// return false. No message is shown for it, so the page stays where it is without
			// telling the user why.
			try
			{
				if(!ValidateFields())
					return false;

				loconobj.ServerName = txtServer.Text.Trim();

				if(this.rdNTSecurity.Checked)
					loconobj.ConnectionType = DatabaseConInfoSetup.BLMDBConSQL.enumConType.enmTrusted;
				else
					loconobj.ConnectionType = DatabaseConInfoSetup.BLMDBConSQL.enumConType.enmSQL;

				loconobj.UserName = this.txtUser.Text.Trim();
				// The password is trimmed as well, so leading or trailing spaces are removed
				// before the login is checked.
				loconobj.Password = this.txtPassword.Text.Trim();
				loconobj.DatabaseName = "master";

				return SetupFlow.ValidateCredentials(loconobj);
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

		private void ServerCredentials_Load(object sender, System.EventArgs e)
		{
			setupHeader1.lblTitle.Text		= "Provide SQL Server Credentials";
			setupHeader1.lblSubTitle.Text	= "The LT Auditor+ NAS database will be created on this server with this login";

			navigation1.NextClicked			+= new NASSetupDelegate.Navigation.NextClickedHandler(NextClicked);
			navigation1.BackClicked			+= new NASSetupDelegate.Navigation.BackClickedHandler(BackClicked);
			navigation1.Cancelclicked		+= new NASSetupDelegate.Navigation.CancelClickedHandler(CancelClicked);

			// Sets the shared static stage to this screen when the page loads, which happens
			// before any of its buttons can be clicked.
			SetupFlow.CURRENT_SETUP_STAGE = Convert.ToInt32(SetupFlow.SetupScreens.ServerCredentials);
		}

		private void NextClicked()
		{
			// A failed check keeps the user on this page. ValidateFields shows its own messages,
			// but a false result from ValidateCredentials shows none here.
			if(IsCredentialValid())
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
