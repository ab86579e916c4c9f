/*
 * Load only sets the header texts, attaches the buttons and records the stage; the database work
 * runs from VisibleChanged. VisibleChanged picks the path by Program.lintInstallationMode. An
 * upgrade calls RunScript directly with SetupFlow.sudoSQLInfo. A fresh install calls
 * CreateNewDatabase, which creates the database over a copy of those details pointed at master and
 * then calls RunScript with the original details. Both paths report each step through
 * AddStatusLine and return a TELLENOREnumDBInstallationStatus. Each step opens and closes its own
 * BLBDBInfoConfig connection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using DatabaseConInfoSetup;

namespace NASSetupDelegate
{
	/// <summary>
	/// Wizard page that does the database work each time it is shown and reports every step in
	/// txtStatus. Fresh install: creates the new database, runs NASDatabase.sql on it and writes
	/// MachineID.xml and DBConfig.cfg. Upgrade: runs NASUpgrade.sql on the database the database
	/// information page named. Next is enabled only after success.
	/// </summary>
	public class InstallationStatus : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private NASSetupDelegate.SetupHeader	setupHeader1;
		private NASSetupDelegate.Navigation		navigation1;
		private System.Windows.Forms.GroupBox	grpStatus;
		public System.Windows.Forms.TextBox		txtStatus;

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
			this.grpStatus = new System.Windows.Forms.GroupBox();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.setupHeader1 = new SetupHeader();
			this.navigation1 = new Navigation();
			this.grpStatus.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpStatus
			// 
			this.grpStatus.Controls.Add(this.txtStatus);
			this.grpStatus.Location = new System.Drawing.Point(7, 123);
			this.grpStatus.Name = "grpStatus";
			this.grpStatus.Size = new System.Drawing.Size(512, 248);
			this.grpStatus.TabIndex = 16;
			this.grpStatus.TabStop = false;
			this.grpStatus.Text = "Status";
			// 
			// txtStatus
			// 
			this.txtStatus.Location = new System.Drawing.Point(12, 24);
			this.txtStatus.Multiline = true;
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.ReadOnly = true;
			this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtStatus.Size = new System.Drawing.Size(488, 208);
			this.txtStatus.TabIndex = 0;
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
			// InstallationStatus
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(526, 429);
			this.Controls.Add(this.grpStatus);
			this.Controls.Add(this.setupHeader1);
			this.Controls.Add(this.navigation1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InstallationStatus";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LT Auditor+ NAS Setup";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.InstallationStatus_Load);
			this.VisibleChanged += new System.EventHandler(this.InstallationStatus_VisibleChanged);
			this.grpStatus.ResumeLayout(false);
			this.grpStatus.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public InstallationStatus()
		{
			InitializeComponent();
		}

		private void InstallationStatus_Load(object sender, System.EventArgs e)
		{
			if(Program.lintInstallationMode == (int)Program.ENInstaltionModes.Upgrade)
				setupHeader1.lblTitle.Text	= "Upgrading LT Auditor+ NAS Database";
			else
				setupHeader1.lblTitle.Text	= "Installing LT Auditor+ NAS Database";
			setupHeader1.lblSubTitle.Text	= "Database will host LT Auditor+ NAS Data";

			navigation1.NextClicked			+= new NASSetupDelegate.Navigation.NextClickedHandler(NextClicked);
			navigation1.BackClicked			+= new NASSetupDelegate.Navigation.BackClickedHandler(BackClicked);
			navigation1.Cancelclicked		+= new NASSetupDelegate.Navigation.CancelClickedHandler(CancelClicked);

			SetupFlow.CURRENT_SETUP_STAGE = Convert.ToInt32(SetupFlow.SetupScreens.InstallationStatus);
		}

		/// <summary>
		/// Load runs only once, but SetupFlow shows this page again after each visit to the page
		/// before it, so the work starts whenever the page becomes visible.
		/// </summary>
		private void InstallationStatus_VisibleChanged(object sender, System.EventArgs e)
		{
			// VisibleChanged also fires when the page is hidden. Returning here keeps the work
			// from running again as the page is left.
			if(!this.Visible)
				return;

			SetupFlow.TELLENOREnumDBInstallationStatus lenmStatus;

			// Next is turned off before the work starts, so the user cannot move on while it runs.
			// It is turned back on at the end only for Successful.
			navigation1.btnNext.Enabled = false;
			// The wait cursor is restored in finally, so it does not stay if an exception escapes
			// either call.
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				if(Program.lintInstallationMode == (int)Program.ENInstaltionModes.Upgrade)
					lenmStatus = RunScript(SetupFlow.sudoSQLInfo, Program.strNASInstallPath + "\\Database\\NASUpgrade.sql");
				else
					lenmStatus = CreateNewDatabase();
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

			// The enum's ToString gives the member name, for example "Successful" or
			// "ErrorExecutingScript".
			AddStatusLine("Database installation status: " + lenmStatus.ToString());
			navigation1.btnNext.Enabled = (lenmStatus == SetupFlow.TELLENOREnumDBInstallationStatus.Successful);
		}

		/// <summary>
		/// CREATE DATABASE runs over a connection to master; the script then runs over a new
		/// connection to the new database, so that its objects are created there. The configuration
		/// files are written only after both succeeded.
		/// </summary>
		private SetupFlow.TELLENOREnumDBInstallationStatus CreateNewDatabase()
		{
			string			lstrScriptPath	= Program.strNASInstallPath + "\\Database\\NASDatabase.sql";
			BLMDBConSQL		loMasterInfo	= new BLMDBConSQL();
			BLBDBInfoConfig	ldbDBconfig		= new BLBDBInfoConfig();

			// The script file is checked before anything is created. A missing file therefore
			// returns ScriptFileNotFound and leaves the server untouched.
			if(!File.Exists(lstrScriptPath))
			{
				AddStatusLine("Script file not found: " + lstrScriptPath);
				return SetupFlow.TELLENOREnumDBInstallationStatus.ScriptFileNotFound;
			}

			loMasterInfo.ServerName		= SetupFlow.sudoSQLInfo.ServerName;
			loMasterInfo.ConnectionType	= SetupFlow.sudoSQLInfo.ConnectionType;
			loMasterInfo.UserName		= SetupFlow.sudoSQLInfo.UserName;
			loMasterInfo.Password		= SetupFlow.sudoSQLInfo.Password;
			// All details but the database are taken from the page before; connecting to master
			// lets CREATE DATABASE run before the new database exists.
			loMasterInfo.DatabaseName	= "master";

			AddStatusLine("Creating database '" + SetupFlow.sudoSQLInfo.DatabaseName + "' on server '" + loMasterInfo.ServerName + "'...");
			try
			{
				ldbDBconfig.OpenConnection(loMasterInfo);
				ldbDBconfig.CreateDatabase(SetupFlow.sudoSQLInfo.DatabaseName);
			}
			catch(SqlException lexcep)
			{
				// The server's message is shown first. Then error 1801 maps to
				// DatabaseAlreadyExist and any other SQL error maps to Error.
				AddStatusLine(lexcep.Message);
				// 1801: SQL Server's number for "Database already exists".
				if(lexcep.Number == 1801)
					return SetupFlow.TELLENOREnumDBInstallationStatus.DatabaseAlreadyExist;
				return SetupFlow.TELLENOREnumDBInstallationStatus.Error;
			}
			catch(Exception lexcep)
			{
				AddStatusLine(lexcep.Message);
				return SetupFlow.TELLENOREnumDBInstallationStatus.Error;
			}
			finally
			{
				// The finally closes the master connection on success and after either catch
				// returns.
				ldbDBconfig.CloseConnection();
			}
			AddStatusLine("Database created.");

			// If the script fails, the database created above stays on the server and the script's
			// status is returned.
			SetupFlow.TELLENOREnumDBInstallationStatus lenmStatus = RunScript(SetupFlow.sudoSQLInfo, lstrScriptPath);
			if(lenmStatus == SetupFlow.TELLENOREnumDBInstallationStatus.Successful)
			{
				// The configuration files are written only on the fresh-install path. The upgrade
				// path in VisibleChanged calls RunScript alone.
				SetupFlow.CreateMachineIDXML();
				SetupFlow.CreateDBConfigFile();
				AddStatusLine("Configuration files written to '" + Program.strNASInstallPath + "\\Config'.");
			}
			return lenmStatus;
		}

		/// <summary>
		/// Runs the script file on the database of the connection given.
		/// </summary>
		private SetupFlow.TELLENOREnumDBInstallationStatus RunScript(BLMDBConSQL pudoSQLInfo, string pstrScriptPath)
		{
			BLBDBInfoConfig ldbDBconfig = new BLBDBInfoConfig();

			if(!File.Exists(pstrScriptPath))
			{
				AddStatusLine("Script file not found: " + pstrScriptPath);
				return SetupFlow.TELLENOREnumDBInstallationStatus.ScriptFileNotFound;
			}

			AddStatusLine("Running script '" + pstrScriptPath + "' on database '" + pudoSQLInfo.DatabaseName + "'...");
			try
			{
				// A failed open returns Error, not ErrorExecutingScript, so the status shows which
				// step failed. Because it returns here, CloseConnection below is reached only
				// after a successful open.
				ldbDBconfig.OpenConnection(pudoSQLInfo);
			}
			catch(Exception lexcep)
			{
				AddStatusLine(lexcep.Message);
				return SetupFlow.TELLENOREnumDBInstallationStatus.Error;
			}

			try
			{
				ldbDBconfig.ExtecuteDBScript(pstrScriptPath);
				AddStatusLine("Script executed.");
				return SetupFlow.TELLENOREnumDBInstallationStatus.Successful;
			}
			catch(Exception lexcep)
			{
				AddStatusLine(lexcep.Message);
				return SetupFlow.TELLENOREnumDBInstallationStatus.ErrorExecutingScript;
			}
			finally
			{
				ldbDBconfig.CloseConnection();
			}
		}

		private void AddStatusLine(string pstrLine)
		{
			txtStatus.AppendText(pstrLine + Environment.NewLine);
			// The work runs on the UI thread inside the event handler. Update repaints the box at
			// once, so each line shows as its step finishes rather than all together at the end.
			txtStatus.Update();
		}

		private void NextClicked()
		{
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
