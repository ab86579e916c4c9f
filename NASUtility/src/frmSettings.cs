/*
 * Drives the settings form, moving values from its fields to BLBDBInfoConfig and back. The
 * constructor fixes the DBConfig.cfg path, and Load fills the connection fields from that file; it
 * calls LoadSettings only if Utility.TestConnection reaches that database. LoadSettings refills
 * the filer list, the shared path rows and the common settings, and every successful save or
 * delete calls it again. Add and Edit share one editor group: each fills it and sets mblnIsUpdate
 * and mlngIndividualSetID, which ReadFilerEditor and btnSaveFiler_Click use to build and store a
 * Settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrateVio;

namespace NASUtility
{
	/// <summary>
	/// Settings editor of LT Auditor+ NAS. It edits the database connection (DBConfig.cfg), the
	/// filers the service audits with their shared paths, and the common settings, all through
	/// BrateVio's BLBDBInfoConfig; the filers and the common settings are loaded from the database
	/// when the form opens.
	/// </summary>
	public class frmSettings : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel pnlHeader;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblSubTitle;
		private System.Windows.Forms.TabControl tabSettings;
		private System.Windows.Forms.TabPage tabDatabase;
		private System.Windows.Forms.TabPage tabFilers;
		private System.Windows.Forms.TabPage tabCommon;
		private System.Windows.Forms.GroupBox grpDatabase;
		private System.Windows.Forms.Label lblServerName;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.Label lblSQLDBName;
		private System.Windows.Forms.TextBox txtSQLDBName;
		private System.Windows.Forms.RadioButton rdNTSecurity;
		private System.Windows.Forms.RadioButton rdSQLSecurity;
		private System.Windows.Forms.Label lblSQLUserName;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblSQLPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button btnTestConnection;
		private System.Windows.Forms.Button btnSaveDatabase;
		private System.Windows.Forms.ListView lstFilers;
		private System.Windows.Forms.ColumnHeader colFilerType;
		private System.Windows.Forms.ColumnHeader colIPAddress;
		private System.Windows.Forms.ColumnHeader colMachineName;
		private System.Windows.Forms.ColumnHeader colVersion;
		private System.Windows.Forms.Button btnAddFiler;
		private System.Windows.Forms.Button btnEditFiler;
		private System.Windows.Forms.Button btnDeleteFiler;
		private System.Windows.Forms.GroupBox grpFiler;
		private System.Windows.Forms.Label lblFilerType;
		private System.Windows.Forms.ComboBox cmbFilerType;
		private System.Windows.Forms.Label lblIPAddress;
		private System.Windows.Forms.TextBox txtIPAddress;
		private System.Windows.Forms.Label lblMachineName;
		private System.Windows.Forms.TextBox txtMachineName;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.TextBox txtMajorVersion;
		private System.Windows.Forms.Label lblVersionDot;
		private System.Windows.Forms.TextBox txtMinorVersion;
		private System.Windows.Forms.Label lblFilerUserName;
		private System.Windows.Forms.TextBox txtFilerUserName;
		private System.Windows.Forms.Label lblFilerPassword;
		private System.Windows.Forms.TextBox txtFilerPassword;
		private System.Windows.Forms.Label lblEvtLogPath;
		private System.Windows.Forms.TextBox txtEvtLogPath;
		private System.Windows.Forms.Label lblMatchTimeDiff;
		private System.Windows.Forms.TextBox txtMatchTimeDiff;
		private System.Windows.Forms.Label lblEventReaderDelay;
		private System.Windows.Forms.TextBox txtEventReaderDelay;
		private System.Windows.Forms.Label lblDaysToKeepEvtFiles;
		private System.Windows.Forms.TextBox txtDaysToKeepEvtFiles;
		private System.Windows.Forms.Label lblReaderSleep;
		private System.Windows.Forms.TextBox txtReaderSleep;
		private System.Windows.Forms.Label lblReaderLoopSleep;
		private System.Windows.Forms.TextBox txtReaderLoopSleep;
		private System.Windows.Forms.Label lblSharedPaths;
		private System.Windows.Forms.DataGridView dgvSharedPaths;
		private System.Windows.Forms.DataGridViewTextBoxColumn colSharedPath;
		private System.Windows.Forms.DataGridViewTextBoxColumn colMountPoint;
		private System.Windows.Forms.Button btnTestFiler;
		private System.Windows.Forms.Button btnSaveFiler;
		private System.Windows.Forms.Button btnCancelFiler;
		private System.Windows.Forms.GroupBox grpCommon;
		private System.Windows.Forms.CheckBox chkLogForService;
		private System.Windows.Forms.CheckBox chkLogForEVT;
		private System.Windows.Forms.CheckBox chkLogForWatcher;
		private System.Windows.Forms.CheckBox chkLogForDB;
		private System.Windows.Forms.Label lblLogLifeCycle;
		private System.Windows.Forms.TextBox txtLogLifeCycle;
		private System.Windows.Forms.Label lblArchiveUnmatched;
		private System.Windows.Forms.TextBox txtArchiveUnmatched;
		private System.Windows.Forms.Label lblDeleteUnmatched;
		private System.Windows.Forms.TextBox txtDeleteUnmatched;
		private System.Windows.Forms.Label lblEvtLogReaderThreshold;
		private System.Windows.Forms.TextBox txtEvtLogReaderThreshold;
		private System.Windows.Forms.Label lblFileWatcherThreshold;
		private System.Windows.Forms.TextBox txtFileWatcherThreshold;
		private System.Windows.Forms.Button btnSaveCommon;
		private System.Windows.Forms.Button btnClose;

		/// <summary>
		/// Set through IsSetup before the form loads; Load and rdNTSecurity_CheckedChanged read it
		/// to keep the connection fields disabled.
		/// </summary>
		private bool mblnIsSetup;
		/// <summary>
		/// DBConfig.cfg of this installation: the Config folder beside the folder of the exe, the
		/// file the setup wizard writes and the service reads.
		/// </summary>
		internal string mstrDBConfigFilePath;
		/// <summary>
		/// LoadSettings fills it in the same order as lstFilers' rows, so GetSelectedFiler can
		/// index it with the selected row; btnSaveCommon_Click writes its first entry.
		/// </summary>
		private List<Settings> mlstFilers = new List<Settings>();
		/// <summary>Shared-path rows of all filers as GetNASLocalSettings gives them: {set ID, shared path, mount point}.</summary>
		private ArrayList marrSharedPaths = new ArrayList();
		/// <summary>Filer system ID (as text) to its name, from the database.</summary>
		private Dictionary<string, string> mdicFilerSystems = new Dictionary<string, string>();
		/// <summary>true while the filer editor holds a filer read from the database, false for a new one.</summary>
		private bool mblnIsUpdate;
		/// <summary>
		/// 0 after Add and the filer's set ID after Edit; ReadFilerEditor copies it into the
		/// settings and into every shared path row.
		/// </summary>
		private long mlngIndividualSetID;

		/// <summary>
		/// Disposes the designer components only when called from Dispose(), not from the
		/// finalizer.
		/// </summary>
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
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblSubTitle = new System.Windows.Forms.Label();
            this.tabSettings = new System.Windows.Forms.TabControl();
            this.tabDatabase = new System.Windows.Forms.TabPage();
            this.tabFilers = new System.Windows.Forms.TabPage();
            this.tabCommon = new System.Windows.Forms.TabPage();
            this.grpDatabase = new System.Windows.Forms.GroupBox();
            this.lblServerName = new System.Windows.Forms.Label();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.lblSQLDBName = new System.Windows.Forms.Label();
            this.txtSQLDBName = new System.Windows.Forms.TextBox();
            this.rdNTSecurity = new System.Windows.Forms.RadioButton();
            this.rdSQLSecurity = new System.Windows.Forms.RadioButton();
            this.lblSQLUserName = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblSQLPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.btnSaveDatabase = new System.Windows.Forms.Button();
            this.lstFilers = new System.Windows.Forms.ListView();
            this.colFilerType = new System.Windows.Forms.ColumnHeader();
            this.colIPAddress = new System.Windows.Forms.ColumnHeader();
            this.colMachineName = new System.Windows.Forms.ColumnHeader();
            this.colVersion = new System.Windows.Forms.ColumnHeader();
            this.btnAddFiler = new System.Windows.Forms.Button();
            this.btnEditFiler = new System.Windows.Forms.Button();
            this.btnDeleteFiler = new System.Windows.Forms.Button();
            this.grpFiler = new System.Windows.Forms.GroupBox();
            this.lblFilerType = new System.Windows.Forms.Label();
            this.cmbFilerType = new System.Windows.Forms.ComboBox();
            this.lblIPAddress = new System.Windows.Forms.Label();
            this.txtIPAddress = new System.Windows.Forms.TextBox();
            this.lblMachineName = new System.Windows.Forms.Label();
            this.txtMachineName = new System.Windows.Forms.TextBox();
            this.lblVersion = new System.Windows.Forms.Label();
            this.txtMajorVersion = new System.Windows.Forms.TextBox();
            this.lblVersionDot = new System.Windows.Forms.Label();
            this.txtMinorVersion = new System.Windows.Forms.TextBox();
            this.lblFilerUserName = new System.Windows.Forms.Label();
            this.txtFilerUserName = new System.Windows.Forms.TextBox();
            this.lblFilerPassword = new System.Windows.Forms.Label();
            this.txtFilerPassword = new System.Windows.Forms.TextBox();
            this.lblEvtLogPath = new System.Windows.Forms.Label();
            this.txtEvtLogPath = new System.Windows.Forms.TextBox();
            this.lblMatchTimeDiff = new System.Windows.Forms.Label();
            this.txtMatchTimeDiff = new System.Windows.Forms.TextBox();
            this.lblEventReaderDelay = new System.Windows.Forms.Label();
            this.txtEventReaderDelay = new System.Windows.Forms.TextBox();
            this.lblDaysToKeepEvtFiles = new System.Windows.Forms.Label();
            this.txtDaysToKeepEvtFiles = new System.Windows.Forms.TextBox();
            this.lblReaderSleep = new System.Windows.Forms.Label();
            this.txtReaderSleep = new System.Windows.Forms.TextBox();
            this.lblReaderLoopSleep = new System.Windows.Forms.Label();
            this.txtReaderLoopSleep = new System.Windows.Forms.TextBox();
            this.lblSharedPaths = new System.Windows.Forms.Label();
            this.dgvSharedPaths = new System.Windows.Forms.DataGridView();
            this.colSharedPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMountPoint = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnTestFiler = new System.Windows.Forms.Button();
            this.btnSaveFiler = new System.Windows.Forms.Button();
            this.btnCancelFiler = new System.Windows.Forms.Button();
            this.grpCommon = new System.Windows.Forms.GroupBox();
            this.chkLogForService = new System.Windows.Forms.CheckBox();
            this.chkLogForEVT = new System.Windows.Forms.CheckBox();
            this.chkLogForWatcher = new System.Windows.Forms.CheckBox();
            this.chkLogForDB = new System.Windows.Forms.CheckBox();
            this.lblLogLifeCycle = new System.Windows.Forms.Label();
            this.txtLogLifeCycle = new System.Windows.Forms.TextBox();
            this.lblArchiveUnmatched = new System.Windows.Forms.Label();
            this.txtArchiveUnmatched = new System.Windows.Forms.TextBox();
            this.lblDeleteUnmatched = new System.Windows.Forms.Label();
            this.txtDeleteUnmatched = new System.Windows.Forms.TextBox();
            this.lblEvtLogReaderThreshold = new System.Windows.Forms.Label();
            this.txtEvtLogReaderThreshold = new System.Windows.Forms.TextBox();
            this.lblFileWatcherThreshold = new System.Windows.Forms.Label();
            this.txtFileWatcherThreshold = new System.Windows.Forms.TextBox();
            this.btnSaveCommon = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.pnlHeader.SuspendLayout();
            this.tabSettings.SuspendLayout();
            this.tabDatabase.SuspendLayout();
            this.tabFilers.SuspendLayout();
            this.tabCommon.SuspendLayout();
            this.grpDatabase.SuspendLayout();
            this.grpFiler.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSharedPaths)).BeginInit();
            this.grpCommon.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackColor = System.Drawing.Color.White;
            this.pnlHeader.Controls.Add(this.lblTitle);
            this.pnlHeader.Controls.Add(this.lblSubTitle);
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(680, 64);
            this.pnlHeader.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(16, 12);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(640, 18);
            this.lblTitle.TabIndex = 0;
            // 
            // lblSubTitle
            // 
            this.lblSubTitle.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSubTitle.Location = new System.Drawing.Point(32, 36);
            this.lblSubTitle.Name = "lblSubTitle";
            this.lblSubTitle.Size = new System.Drawing.Size(624, 16);
            this.lblSubTitle.TabIndex = 1;
            // 
            // tabSettings
            // 
            this.tabSettings.Controls.Add(this.tabDatabase);
            this.tabSettings.Controls.Add(this.tabFilers);
            this.tabSettings.Controls.Add(this.tabCommon);
            this.tabSettings.Location = new System.Drawing.Point(8, 72);
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.SelectedIndex = 0;
            this.tabSettings.Size = new System.Drawing.Size(664, 484);
            this.tabSettings.TabIndex = 1;
            // 
            // tabDatabase
            // 
            this.tabDatabase.Controls.Add(this.grpDatabase);
            this.tabDatabase.Location = new System.Drawing.Point(4, 22);
            this.tabDatabase.Name = "tabDatabase";
            this.tabDatabase.Size = new System.Drawing.Size(656, 458);
            this.tabDatabase.TabIndex = 0;
            this.tabDatabase.Text = "Database";
            // 
            // grpDatabase
            // 
            this.grpDatabase.Controls.Add(this.lblServerName);
            this.grpDatabase.Controls.Add(this.txtServer);
            this.grpDatabase.Controls.Add(this.lblSQLDBName);
            this.grpDatabase.Controls.Add(this.txtSQLDBName);
            this.grpDatabase.Controls.Add(this.rdNTSecurity);
            this.grpDatabase.Controls.Add(this.rdSQLSecurity);
            this.grpDatabase.Controls.Add(this.lblSQLUserName);
            this.grpDatabase.Controls.Add(this.txtUser);
            this.grpDatabase.Controls.Add(this.lblSQLPassword);
            this.grpDatabase.Controls.Add(this.txtPassword);
            this.grpDatabase.Controls.Add(this.btnTestConnection);
            this.grpDatabase.Controls.Add(this.btnSaveDatabase);
            this.grpDatabase.Location = new System.Drawing.Point(8, 8);
            this.grpDatabase.Name = "grpDatabase";
            this.grpDatabase.Size = new System.Drawing.Size(640, 232);
            this.grpDatabase.TabIndex = 0;
            this.grpDatabase.TabStop = false;
            this.grpDatabase.Text = "Database Connection Information";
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
            // txtServer
            // 
            this.txtServer.Location = new System.Drawing.Point(139, 24);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(352, 20);
            this.txtServer.TabIndex = 1;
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
            // txtSQLDBName
            // 
            this.txtSQLDBName.Location = new System.Drawing.Point(139, 56);
            this.txtSQLDBName.Name = "txtSQLDBName";
            this.txtSQLDBName.Size = new System.Drawing.Size(264, 20);
            this.txtSQLDBName.TabIndex = 3;
            // 
            // rdNTSecurity
            // 
            this.rdNTSecurity.Location = new System.Drawing.Point(24, 88);
            this.rdNTSecurity.Name = "rdNTSecurity";
            this.rdNTSecurity.Size = new System.Drawing.Size(220, 20);
            this.rdNTSecurity.TabIndex = 4;
            this.rdNTSecurity.Text = "Windows Authentication";
            this.rdNTSecurity.CheckedChanged += new System.EventHandler(this.rdNTSecurity_CheckedChanged);
            // 
            // rdSQLSecurity
            // 
            this.rdSQLSecurity.Checked = true;
            this.rdSQLSecurity.Location = new System.Drawing.Point(24, 108);
            this.rdSQLSecurity.Name = "rdSQLSecurity";
            this.rdSQLSecurity.Size = new System.Drawing.Size(220, 20);
            this.rdSQLSecurity.TabIndex = 5;
            this.rdSQLSecurity.TabStop = true;
            this.rdSQLSecurity.Text = "SQL Server Authentication";
            // 
            // lblSQLUserName
            // 
            this.lblSQLUserName.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSQLUserName.Location = new System.Drawing.Point(20, 136);
            this.lblSQLUserName.Name = "lblSQLUserName";
            this.lblSQLUserName.Size = new System.Drawing.Size(115, 16);
            this.lblSQLUserName.TabIndex = 6;
            this.lblSQLUserName.Text = "User Name:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(139, 136);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(264, 20);
            this.txtUser.TabIndex = 7;
            // 
            // lblSQLPassword
            // 
            this.lblSQLPassword.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSQLPassword.Location = new System.Drawing.Point(20, 168);
            this.lblSQLPassword.Name = "lblSQLPassword";
            this.lblSQLPassword.Size = new System.Drawing.Size(115, 16);
            this.lblSQLPassword.TabIndex = 8;
            this.lblSQLPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(139, 168);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(264, 20);
            this.txtPassword.TabIndex = 9;
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.Location = new System.Drawing.Point(139, 200);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new System.Drawing.Size(110, 23);
            this.btnTestConnection.TabIndex = 10;
            this.btnTestConnection.Text = "Test Connection";
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // btnSaveDatabase
            // 
            this.btnSaveDatabase.Location = new System.Drawing.Point(255, 200);
            this.btnSaveDatabase.Name = "btnSaveDatabase";
            this.btnSaveDatabase.Size = new System.Drawing.Size(80, 23);
            this.btnSaveDatabase.TabIndex = 11;
            this.btnSaveDatabase.Text = "Save";
            this.btnSaveDatabase.Click += new System.EventHandler(this.btnSaveDatabase_Click);
            // 
            // tabFilers
            // 
            this.tabFilers.Controls.Add(this.lstFilers);
            this.tabFilers.Controls.Add(this.btnAddFiler);
            this.tabFilers.Controls.Add(this.btnEditFiler);
            this.tabFilers.Controls.Add(this.btnDeleteFiler);
            this.tabFilers.Controls.Add(this.grpFiler);
            this.tabFilers.Location = new System.Drawing.Point(4, 22);
            this.tabFilers.Name = "tabFilers";
            this.tabFilers.Size = new System.Drawing.Size(656, 458);
            this.tabFilers.TabIndex = 1;
            this.tabFilers.Text = "Filers";
            // 
            // lstFilers
            // 
            this.lstFilers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFilerType,
            this.colIPAddress,
            this.colMachineName,
            this.colVersion});
            this.lstFilers.FullRowSelect = true;
            this.lstFilers.HideSelection = false;
            this.lstFilers.Location = new System.Drawing.Point(8, 8);
            this.lstFilers.MultiSelect = false;
            this.lstFilers.Name = "lstFilers";
            this.lstFilers.Size = new System.Drawing.Size(544, 100);
            this.lstFilers.TabIndex = 0;
            this.lstFilers.View = System.Windows.Forms.View.Details;
            this.lstFilers.DoubleClick += new System.EventHandler(this.btnEditFiler_Click);
            // 
            // colFilerType
            // 
            this.colFilerType.Text = "Filer Type";
            this.colFilerType.Width = 100;
            // 
            // colIPAddress
            // 
            this.colIPAddress.Text = "IP Address";
            this.colIPAddress.Width = 130;
            // 
            // colMachineName
            // 
            this.colMachineName.Text = "Machine Name";
            this.colMachineName.Width = 180;
            // 
            // colVersion
            // 
            this.colVersion.Text = "ONTAPI Version";
            this.colVersion.Width = 110;
            // 
            // btnAddFiler
            // 
            this.btnAddFiler.Location = new System.Drawing.Point(560, 8);
            this.btnAddFiler.Name = "btnAddFiler";
            this.btnAddFiler.Size = new System.Drawing.Size(88, 23);
            this.btnAddFiler.TabIndex = 1;
            this.btnAddFiler.Text = "Add";
            this.btnAddFiler.Click += new System.EventHandler(this.btnAddFiler_Click);
            // 
            // btnEditFiler
            // 
            this.btnEditFiler.Location = new System.Drawing.Point(560, 36);
            this.btnEditFiler.Name = "btnEditFiler";
            this.btnEditFiler.Size = new System.Drawing.Size(88, 23);
            this.btnEditFiler.TabIndex = 2;
            this.btnEditFiler.Text = "Edit";
            this.btnEditFiler.Click += new System.EventHandler(this.btnEditFiler_Click);
            // 
            // btnDeleteFiler
            // 
            this.btnDeleteFiler.Location = new System.Drawing.Point(560, 64);
            this.btnDeleteFiler.Name = "btnDeleteFiler";
            this.btnDeleteFiler.Size = new System.Drawing.Size(88, 23);
            this.btnDeleteFiler.TabIndex = 3;
            this.btnDeleteFiler.Text = "Delete";
            this.btnDeleteFiler.Click += new System.EventHandler(this.btnDeleteFiler_Click);
            // 
            // grpFiler
            // 
            this.grpFiler.Controls.Add(this.lblFilerType);
            this.grpFiler.Controls.Add(this.cmbFilerType);
            this.grpFiler.Controls.Add(this.lblIPAddress);
            this.grpFiler.Controls.Add(this.txtIPAddress);
            this.grpFiler.Controls.Add(this.lblMachineName);
            this.grpFiler.Controls.Add(this.txtMachineName);
            this.grpFiler.Controls.Add(this.lblVersion);
            this.grpFiler.Controls.Add(this.txtMajorVersion);
            this.grpFiler.Controls.Add(this.lblVersionDot);
            this.grpFiler.Controls.Add(this.txtMinorVersion);
            this.grpFiler.Controls.Add(this.lblFilerUserName);
            this.grpFiler.Controls.Add(this.txtFilerUserName);
            this.grpFiler.Controls.Add(this.lblFilerPassword);
            this.grpFiler.Controls.Add(this.txtFilerPassword);
            this.grpFiler.Controls.Add(this.lblEvtLogPath);
            this.grpFiler.Controls.Add(this.txtEvtLogPath);
            this.grpFiler.Controls.Add(this.lblMatchTimeDiff);
            this.grpFiler.Controls.Add(this.txtMatchTimeDiff);
            this.grpFiler.Controls.Add(this.lblEventReaderDelay);
            this.grpFiler.Controls.Add(this.txtEventReaderDelay);
            this.grpFiler.Controls.Add(this.lblDaysToKeepEvtFiles);
            this.grpFiler.Controls.Add(this.txtDaysToKeepEvtFiles);
            this.grpFiler.Controls.Add(this.lblReaderSleep);
            this.grpFiler.Controls.Add(this.txtReaderSleep);
            this.grpFiler.Controls.Add(this.lblReaderLoopSleep);
            this.grpFiler.Controls.Add(this.txtReaderLoopSleep);
            this.grpFiler.Controls.Add(this.lblSharedPaths);
            this.grpFiler.Controls.Add(this.dgvSharedPaths);
            this.grpFiler.Controls.Add(this.btnTestFiler);
            this.grpFiler.Controls.Add(this.btnSaveFiler);
            this.grpFiler.Controls.Add(this.btnCancelFiler);
            this.grpFiler.Enabled = false;
            this.grpFiler.Location = new System.Drawing.Point(8, 116);
            this.grpFiler.Name = "grpFiler";
            this.grpFiler.Size = new System.Drawing.Size(640, 334);
            this.grpFiler.TabIndex = 4;
            this.grpFiler.TabStop = false;
            this.grpFiler.Text = "Filer Settings";
            // 
            // lblFilerType
            // 
            this.lblFilerType.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilerType.Location = new System.Drawing.Point(12, 24);
            this.lblFilerType.Name = "lblFilerType";
            this.lblFilerType.Size = new System.Drawing.Size(130, 16);
            this.lblFilerType.TabIndex = 0;
            this.lblFilerType.Text = "Filer Type:";
            // 
            // cmbFilerType
            // 
            this.cmbFilerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFilerType.Location = new System.Drawing.Point(146, 22);
            this.cmbFilerType.Name = "cmbFilerType";
            this.cmbFilerType.Size = new System.Drawing.Size(160, 21);
            this.cmbFilerType.TabIndex = 1;
            // 
            // lblIPAddress
            // 
            this.lblIPAddress.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIPAddress.Location = new System.Drawing.Point(12, 50);
            this.lblIPAddress.Name = "lblIPAddress";
            this.lblIPAddress.Size = new System.Drawing.Size(130, 16);
            this.lblIPAddress.TabIndex = 2;
            this.lblIPAddress.Text = "IP Address:";
            // 
            // txtIPAddress
            // 
            this.txtIPAddress.Location = new System.Drawing.Point(146, 48);
            this.txtIPAddress.Name = "txtIPAddress";
            this.txtIPAddress.Size = new System.Drawing.Size(160, 20);
            this.txtIPAddress.TabIndex = 3;
            // 
            // lblMachineName
            // 
            this.lblMachineName.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMachineName.Location = new System.Drawing.Point(12, 76);
            this.lblMachineName.Name = "lblMachineName";
            this.lblMachineName.Size = new System.Drawing.Size(130, 16);
            this.lblMachineName.TabIndex = 4;
            this.lblMachineName.Text = "Machine Name:";
            // 
            // txtMachineName
            // 
            this.txtMachineName.Location = new System.Drawing.Point(146, 74);
            this.txtMachineName.Name = "txtMachineName";
            this.txtMachineName.Size = new System.Drawing.Size(160, 20);
            this.txtMachineName.TabIndex = 5;
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(12, 102);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(130, 16);
            this.lblVersion.TabIndex = 6;
            this.lblVersion.Text = "ONTAPI Version:";
            // 
            // txtMajorVersion
            // 
            this.txtMajorVersion.Location = new System.Drawing.Point(146, 100);
            this.txtMajorVersion.Name = "txtMajorVersion";
            this.txtMajorVersion.Size = new System.Drawing.Size(40, 20);
            this.txtMajorVersion.TabIndex = 7;
            // 
            // lblVersionDot
            // 
            this.lblVersionDot.Location = new System.Drawing.Point(190, 104);
            this.lblVersionDot.Name = "lblVersionDot";
            this.lblVersionDot.Size = new System.Drawing.Size(8, 16);
            this.lblVersionDot.TabIndex = 8;
            this.lblVersionDot.Text = ".";
            // 
            // txtMinorVersion
            // 
            this.txtMinorVersion.Location = new System.Drawing.Point(200, 100);
            this.txtMinorVersion.Name = "txtMinorVersion";
            this.txtMinorVersion.Size = new System.Drawing.Size(40, 20);
            this.txtMinorVersion.TabIndex = 9;
            // 
            // lblFilerUserName
            // 
            this.lblFilerUserName.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilerUserName.Location = new System.Drawing.Point(12, 128);
            this.lblFilerUserName.Name = "lblFilerUserName";
            this.lblFilerUserName.Size = new System.Drawing.Size(130, 16);
            this.lblFilerUserName.TabIndex = 10;
            this.lblFilerUserName.Text = "User Name:";
            // 
            // txtFilerUserName
            // 
            this.txtFilerUserName.Location = new System.Drawing.Point(146, 126);
            this.txtFilerUserName.Name = "txtFilerUserName";
            this.txtFilerUserName.Size = new System.Drawing.Size(160, 20);
            this.txtFilerUserName.TabIndex = 11;
            // 
            // lblFilerPassword
            // 
            this.lblFilerPassword.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilerPassword.Location = new System.Drawing.Point(12, 154);
            this.lblFilerPassword.Name = "lblFilerPassword";
            this.lblFilerPassword.Size = new System.Drawing.Size(130, 16);
            this.lblFilerPassword.TabIndex = 12;
            this.lblFilerPassword.Text = "Password:";
            // 
            // txtFilerPassword
            // 
            this.txtFilerPassword.Location = new System.Drawing.Point(146, 152);
            this.txtFilerPassword.Name = "txtFilerPassword";
            this.txtFilerPassword.PasswordChar = '*';
            this.txtFilerPassword.Size = new System.Drawing.Size(160, 20);
            this.txtFilerPassword.TabIndex = 13;
            // 
            // lblEvtLogPath
            // 
            this.lblEvtLogPath.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEvtLogPath.Location = new System.Drawing.Point(12, 180);
            this.lblEvtLogPath.Name = "lblEvtLogPath";
            this.lblEvtLogPath.Size = new System.Drawing.Size(130, 16);
            this.lblEvtLogPath.TabIndex = 14;
            this.lblEvtLogPath.Text = "Evt Log Path:";
            // 
            // txtEvtLogPath
            // 
            this.txtEvtLogPath.Location = new System.Drawing.Point(146, 178);
            this.txtEvtLogPath.Name = "txtEvtLogPath";
            this.txtEvtLogPath.Size = new System.Drawing.Size(160, 20);
            this.txtEvtLogPath.TabIndex = 15;
            // 
            // lblMatchTimeDiff
            // 
            this.lblMatchTimeDiff.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMatchTimeDiff.Location = new System.Drawing.Point(322, 24);
            this.lblMatchTimeDiff.Name = "lblMatchTimeDiff";
            this.lblMatchTimeDiff.Size = new System.Drawing.Size(226, 16);
            this.lblMatchTimeDiff.TabIndex = 16;
            this.lblMatchTimeDiff.Text = "Match Time Difference:";
            // 
            // txtMatchTimeDiff
            // 
            this.txtMatchTimeDiff.Location = new System.Drawing.Point(552, 22);
            this.txtMatchTimeDiff.Name = "txtMatchTimeDiff";
            this.txtMatchTimeDiff.Size = new System.Drawing.Size(72, 20);
            this.txtMatchTimeDiff.TabIndex = 17;
            // 
            // lblEventReaderDelay
            // 
            this.lblEventReaderDelay.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEventReaderDelay.Location = new System.Drawing.Point(322, 50);
            this.lblEventReaderDelay.Name = "lblEventReaderDelay";
            this.lblEventReaderDelay.Size = new System.Drawing.Size(226, 16);
            this.lblEventReaderDelay.TabIndex = 18;
            this.lblEventReaderDelay.Text = "Event Reader Delay:";
            // 
            // txtEventReaderDelay
            // 
            this.txtEventReaderDelay.Location = new System.Drawing.Point(552, 48);
            this.txtEventReaderDelay.Name = "txtEventReaderDelay";
            this.txtEventReaderDelay.Size = new System.Drawing.Size(72, 20);
            this.txtEventReaderDelay.TabIndex = 19;
            // 
            // lblDaysToKeepEvtFiles
            // 
            this.lblDaysToKeepEvtFiles.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDaysToKeepEvtFiles.Location = new System.Drawing.Point(322, 76);
            this.lblDaysToKeepEvtFiles.Name = "lblDaysToKeepEvtFiles";
            this.lblDaysToKeepEvtFiles.Size = new System.Drawing.Size(226, 16);
            this.lblDaysToKeepEvtFiles.TabIndex = 20;
            this.lblDaysToKeepEvtFiles.Text = "Days To Keep Evt Files:";
            // 
            // txtDaysToKeepEvtFiles
            // 
            this.txtDaysToKeepEvtFiles.Location = new System.Drawing.Point(552, 74);
            this.txtDaysToKeepEvtFiles.Name = "txtDaysToKeepEvtFiles";
            this.txtDaysToKeepEvtFiles.Size = new System.Drawing.Size(72, 20);
            this.txtDaysToKeepEvtFiles.TabIndex = 21;
            // 
            // lblReaderSleep
            // 
            this.lblReaderSleep.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReaderSleep.Location = new System.Drawing.Point(322, 102);
            this.lblReaderSleep.Name = "lblReaderSleep";
            this.lblReaderSleep.Size = new System.Drawing.Size(226, 16);
            this.lblReaderSleep.TabIndex = 22;
            this.lblReaderSleep.Text = "Reader Sleep Interval (ms):";
            // 
            // txtReaderSleep
            // 
            this.txtReaderSleep.Location = new System.Drawing.Point(552, 100);
            this.txtReaderSleep.Name = "txtReaderSleep";
            this.txtReaderSleep.Size = new System.Drawing.Size(72, 20);
            this.txtReaderSleep.TabIndex = 23;
            // 
            // lblReaderLoopSleep
            // 
            this.lblReaderLoopSleep.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReaderLoopSleep.Location = new System.Drawing.Point(322, 128);
            this.lblReaderLoopSleep.Name = "lblReaderLoopSleep";
            this.lblReaderLoopSleep.Size = new System.Drawing.Size(226, 16);
            this.lblReaderLoopSleep.TabIndex = 24;
            this.lblReaderLoopSleep.Text = "Reader Loop Sleep Interval (ms):";
            // 
            // txtReaderLoopSleep
            // 
            this.txtReaderLoopSleep.Location = new System.Drawing.Point(552, 126);
            this.txtReaderLoopSleep.Name = "txtReaderLoopSleep";
            this.txtReaderLoopSleep.Size = new System.Drawing.Size(72, 20);
            this.txtReaderLoopSleep.TabIndex = 25;
            // 
            // lblSharedPaths
            // 
            this.lblSharedPaths.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSharedPaths.Location = new System.Drawing.Point(12, 208);
            this.lblSharedPaths.Name = "lblSharedPaths";
            this.lblSharedPaths.Size = new System.Drawing.Size(300, 16);
            this.lblSharedPaths.TabIndex = 26;
            this.lblSharedPaths.Text = "Shared Paths and Mount Points:";
            // 
            // dgvSharedPaths
            // 
            this.dgvSharedPaths.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSharedPath,
            this.colMountPoint});
            this.dgvSharedPaths.Location = new System.Drawing.Point(12, 226);
            this.dgvSharedPaths.Name = "dgvSharedPaths";
            this.dgvSharedPaths.RowHeadersWidth = 24;
            this.dgvSharedPaths.Size = new System.Drawing.Size(612, 70);
            this.dgvSharedPaths.TabIndex = 27;
            // 
            // colSharedPath
            // 
            this.colSharedPath.HeaderText = "Shared Path";
            this.colSharedPath.Name = "colSharedPath";
            this.colSharedPath.Width = 300;
            // 
            // colMountPoint
            // 
            this.colMountPoint.HeaderText = "Mount Point";
            this.colMountPoint.Name = "colMountPoint";
            this.colMountPoint.Width = 284;
            // 
            // btnTestFiler
            // 
            this.btnTestFiler.Location = new System.Drawing.Point(146, 302);
            this.btnTestFiler.Name = "btnTestFiler";
            this.btnTestFiler.Size = new System.Drawing.Size(88, 23);
            this.btnTestFiler.TabIndex = 28;
            this.btnTestFiler.Text = "Test Filer";
            this.btnTestFiler.Click += new System.EventHandler(this.btnTestFiler_Click);
            // 
            // btnSaveFiler
            // 
            this.btnSaveFiler.Location = new System.Drawing.Point(240, 302);
            this.btnSaveFiler.Name = "btnSaveFiler";
            this.btnSaveFiler.Size = new System.Drawing.Size(80, 23);
            this.btnSaveFiler.TabIndex = 29;
            this.btnSaveFiler.Text = "Save";
            this.btnSaveFiler.Click += new System.EventHandler(this.btnSaveFiler_Click);
            // 
            // btnCancelFiler
            // 
            this.btnCancelFiler.Location = new System.Drawing.Point(326, 302);
            this.btnCancelFiler.Name = "btnCancelFiler";
            this.btnCancelFiler.Size = new System.Drawing.Size(80, 23);
            this.btnCancelFiler.TabIndex = 30;
            this.btnCancelFiler.Text = "Cancel";
            this.btnCancelFiler.Click += new System.EventHandler(this.btnCancelFiler_Click);
            // 
            // tabCommon
            // 
            this.tabCommon.Controls.Add(this.grpCommon);
            this.tabCommon.Location = new System.Drawing.Point(4, 22);
            this.tabCommon.Name = "tabCommon";
            this.tabCommon.Size = new System.Drawing.Size(656, 458);
            this.tabCommon.TabIndex = 2;
            this.tabCommon.Text = "Common Settings";
            // 
            // grpCommon
            // 
            this.grpCommon.Controls.Add(this.chkLogForService);
            this.grpCommon.Controls.Add(this.chkLogForEVT);
            this.grpCommon.Controls.Add(this.chkLogForWatcher);
            this.grpCommon.Controls.Add(this.chkLogForDB);
            this.grpCommon.Controls.Add(this.lblLogLifeCycle);
            this.grpCommon.Controls.Add(this.txtLogLifeCycle);
            this.grpCommon.Controls.Add(this.lblArchiveUnmatched);
            this.grpCommon.Controls.Add(this.txtArchiveUnmatched);
            this.grpCommon.Controls.Add(this.lblDeleteUnmatched);
            this.grpCommon.Controls.Add(this.txtDeleteUnmatched);
            this.grpCommon.Controls.Add(this.lblEvtLogReaderThreshold);
            this.grpCommon.Controls.Add(this.txtEvtLogReaderThreshold);
            this.grpCommon.Controls.Add(this.lblFileWatcherThreshold);
            this.grpCommon.Controls.Add(this.txtFileWatcherThreshold);
            this.grpCommon.Controls.Add(this.btnSaveCommon);
            this.grpCommon.Location = new System.Drawing.Point(8, 8);
            this.grpCommon.Name = "grpCommon";
            this.grpCommon.Size = new System.Drawing.Size(640, 300);
            this.grpCommon.TabIndex = 0;
            this.grpCommon.TabStop = false;
            this.grpCommon.Text = "Common Settings";
            // 
            // chkLogForService
            // 
            this.chkLogForService.Location = new System.Drawing.Point(20, 24);
            this.chkLogForService.Name = "chkLogForService";
            this.chkLogForService.Size = new System.Drawing.Size(300, 20);
            this.chkLogForService.TabIndex = 0;
            this.chkLogForService.Text = "Trace log of the service";
            // 
            // chkLogForEVT
            // 
            this.chkLogForEVT.Location = new System.Drawing.Point(20, 48);
            this.chkLogForEVT.Name = "chkLogForEVT";
            this.chkLogForEVT.Size = new System.Drawing.Size(300, 20);
            this.chkLogForEVT.TabIndex = 1;
            this.chkLogForEVT.Text = "Trace log of the evt log reader";
            // 
            // chkLogForWatcher
            // 
            this.chkLogForWatcher.Location = new System.Drawing.Point(20, 72);
            this.chkLogForWatcher.Name = "chkLogForWatcher";
            this.chkLogForWatcher.Size = new System.Drawing.Size(300, 20);
            this.chkLogForWatcher.TabIndex = 2;
            this.chkLogForWatcher.Text = "Trace log of the file watcher";
            // 
            // chkLogForDB
            // 
            this.chkLogForDB.Location = new System.Drawing.Point(20, 96);
            this.chkLogForDB.Name = "chkLogForDB";
            this.chkLogForDB.Size = new System.Drawing.Size(300, 20);
            this.chkLogForDB.TabIndex = 3;
            this.chkLogForDB.Text = "Trace log of the database access";
            // 
            // lblLogLifeCycle
            // 
            this.lblLogLifeCycle.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLogLifeCycle.Location = new System.Drawing.Point(20, 130);
            this.lblLogLifeCycle.Name = "lblLogLifeCycle";
            this.lblLogLifeCycle.Size = new System.Drawing.Size(236, 16);
            this.lblLogLifeCycle.TabIndex = 4;
            this.lblLogLifeCycle.Text = "Log Life Cycle:";
            // 
            // txtLogLifeCycle
            // 
            this.txtLogLifeCycle.Location = new System.Drawing.Point(260, 128);
            this.txtLogLifeCycle.Name = "txtLogLifeCycle";
            this.txtLogLifeCycle.Size = new System.Drawing.Size(80, 20);
            this.txtLogLifeCycle.TabIndex = 5;
            // 
            // lblArchiveUnmatched
            // 
            this.lblArchiveUnmatched.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblArchiveUnmatched.Location = new System.Drawing.Point(20, 156);
            this.lblArchiveUnmatched.Name = "lblArchiveUnmatched";
            this.lblArchiveUnmatched.Size = new System.Drawing.Size(236, 16);
            this.lblArchiveUnmatched.TabIndex = 6;
            this.lblArchiveUnmatched.Text = "Archive Unmatched Interval:";
            // 
            // txtArchiveUnmatched
            // 
            this.txtArchiveUnmatched.Location = new System.Drawing.Point(260, 154);
            this.txtArchiveUnmatched.Name = "txtArchiveUnmatched";
            this.txtArchiveUnmatched.Size = new System.Drawing.Size(80, 20);
            this.txtArchiveUnmatched.TabIndex = 7;
            // 
            // lblDeleteUnmatched
            // 
            this.lblDeleteUnmatched.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDeleteUnmatched.Location = new System.Drawing.Point(20, 182);
            this.lblDeleteUnmatched.Name = "lblDeleteUnmatched";
            this.lblDeleteUnmatched.Size = new System.Drawing.Size(236, 16);
            this.lblDeleteUnmatched.TabIndex = 8;
            this.lblDeleteUnmatched.Text = "Delete Unmatched Interval:";
            // 
            // txtDeleteUnmatched
            // 
            this.txtDeleteUnmatched.Location = new System.Drawing.Point(260, 180);
            this.txtDeleteUnmatched.Name = "txtDeleteUnmatched";
            this.txtDeleteUnmatched.Size = new System.Drawing.Size(80, 20);
            this.txtDeleteUnmatched.TabIndex = 9;
            // 
            // lblEvtLogReaderThreshold
            // 
            this.lblEvtLogReaderThreshold.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEvtLogReaderThreshold.Location = new System.Drawing.Point(20, 208);
            this.lblEvtLogReaderThreshold.Name = "lblEvtLogReaderThreshold";
            this.lblEvtLogReaderThreshold.Size = new System.Drawing.Size(236, 16);
            this.lblEvtLogReaderThreshold.TabIndex = 10;
            this.lblEvtLogReaderThreshold.Text = "Evt Log Reader Threshold:";
            // 
            // txtEvtLogReaderThreshold
            // 
            this.txtEvtLogReaderThreshold.Location = new System.Drawing.Point(260, 206);
            this.txtEvtLogReaderThreshold.Name = "txtEvtLogReaderThreshold";
            this.txtEvtLogReaderThreshold.Size = new System.Drawing.Size(80, 20);
            this.txtEvtLogReaderThreshold.TabIndex = 11;
            // 
            // lblFileWatcherThreshold
            // 
            this.lblFileWatcherThreshold.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFileWatcherThreshold.Location = new System.Drawing.Point(20, 234);
            this.lblFileWatcherThreshold.Name = "lblFileWatcherThreshold";
            this.lblFileWatcherThreshold.Size = new System.Drawing.Size(236, 16);
            this.lblFileWatcherThreshold.TabIndex = 12;
            this.lblFileWatcherThreshold.Text = "File Watcher Threshold:";
            // 
            // txtFileWatcherThreshold
            // 
            this.txtFileWatcherThreshold.Location = new System.Drawing.Point(260, 232);
            this.txtFileWatcherThreshold.Name = "txtFileWatcherThreshold";
            this.txtFileWatcherThreshold.Size = new System.Drawing.Size(80, 20);
            this.txtFileWatcherThreshold.TabIndex = 13;
            // 
            // btnSaveCommon
            // 
            this.btnSaveCommon.Location = new System.Drawing.Point(260, 264);
            this.btnSaveCommon.Name = "btnSaveCommon";
            this.btnSaveCommon.Size = new System.Drawing.Size(80, 23);
            this.btnSaveCommon.TabIndex = 14;
            this.btnSaveCommon.Text = "Save";
            this.btnSaveCommon.Click += new System.EventHandler(this.btnSaveCommon_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(592, 564);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(680, 596);
            this.Controls.Add(this.pnlHeader);
            this.Controls.Add(this.tabSettings);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "frmSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LT Auditor+ NAS Settings";
            this.Load += new System.EventHandler(this.frmSettings_Load);
            this.pnlHeader.ResumeLayout(false);
            this.grpDatabase.ResumeLayout(false);
            this.grpDatabase.PerformLayout();
            this.grpFiler.ResumeLayout(false);
            this.grpFiler.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSharedPaths)).EndInit();
            this.grpCommon.ResumeLayout(false);
            this.grpCommon.PerformLayout();
            this.tabDatabase.ResumeLayout(false);
            this.tabFilers.ResumeLayout(false);
            this.tabCommon.ResumeLayout(false);
            this.tabSettings.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		public frmSettings()
		{
			InitializeComponent();

			// The install root is the parent of the exe's folder, as for the service:
			// "C:\App\Bin" gives "C:\App\Config\DBConfig.cfg".
			string lstrAppPath = Application.StartupPath;
			// Keeps everything before the last separator, which drops the exe's own folder, and
			// then appends the Config folder with a backslash.
			mstrDBConfigFilePath = lstrAppPath.Substring(0, lstrAppPath.LastIndexOf(Path.DirectorySeparatorChar)) + "\\Config\\DBConfig.cfg";
		}

		/// <summary>
		/// true when the setup started the form (NASUtility.exe true): the setup has just written
		/// the database connection, so it is shown read-only and only the filers and the common
		/// settings are edited.
		/// </summary>
		public bool IsSetup
		{
			get { return mblnIsSetup; }
			set { mblnIsSetup = value; }
		}

		private void frmSettings_Load(object sender, System.EventArgs e)
		{
			lblTitle.Text		= "LT Auditor+ NAS Settings";
			lblSubTitle.Text	= "The database connection, the filers to audit and the settings they share";

			// Test Connection stays enabled even in setup mode, so the connection the setup wrote
			// can still be checked.
			foreach (Control lctlControl in grpDatabase.Controls)
			{
				if (lctlControl != btnTestConnection)
					lctlControl.Enabled = !mblnIsSetup;
			}

			// ReadFile keeps the connection in BLBDBInfoConfig for every later database call.
			BLMDBConSQL ludoDBConInfo = BLBDBInfoConfig.ReadFile(mstrDBConfigFilePath, false);
			txtServer.Text = ludoDBConInfo.ServerName;
			txtSQLDBName.Text = ludoDBConInfo.DatabaseName;
			txtUser.Text = ludoDBConInfo.UserName;
			txtPassword.Text = ludoDBConInfo.Password;
			// enmTrusted checks the Windows option and any other value checks the SQL Server one.
			// A change of rdNTSecurity.Checked raises its CheckedChanged event, which sets whether
			// the user fields are enabled.
			rdNTSecurity.Checked = (ludoDBConInfo.ConnectionType == BLMDBConSQL.enumConType.enmTrusted);
			rdSQLSecurity.Checked = !rdNTSecurity.Checked;

			// Without a database that answers, the library would report the failure once per call.
			if (new Utility().TestConnection(GetDatabaseSettings()))
				LoadSettings();
			else
				MessageBox.Show("Could not connect to the database. Please check the database connection information and save it.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		#region Database connection
		/// <summary>
		/// Raised both when Windows authentication is picked and when it is left. The user and
		/// password fields are usable only for SQL Server authentication outside setup mode.
		/// </summary>
		private void rdNTSecurity_CheckedChanged(object sender, System.EventArgs e)
		{
			txtUser.Enabled = !rdNTSecurity.Checked && !mblnIsSetup;
			txtPassword.Enabled = txtUser.Enabled;
		}

		/// <summary>
		/// The connection fields in the shape Utility.TestConnection takes (ConnectionType 1 = Windows,
		/// 2 = SQL Server authentication, the values of BLMDBConSQL.enumConType).
		/// </summary>
		private Settings GetDatabaseSettings()
		{
			Settings lobjSettings = new Settings();
			lobjSettings.ServerName = txtServer.Text.Trim();
			lobjSettings.DBName = txtSQLDBName.Text.Trim();
			lobjSettings.ConnectionType = (short)(rdNTSecurity.Checked ? BLMDBConSQL.enumConType.enmTrusted : BLMDBConSQL.enumConType.enmSQL);
			lobjSettings.UserName = txtUser.Text.Trim();
			// The password is taken as typed, spaces included, while the other fields are trimmed.
			lobjSettings.Password = txtPassword.Text;
			return lobjSettings;
		}

		/// <summary>
		/// Checks the fields in display order and stops at the first empty one, focusing it. A user
		/// name is needed only for SQL Server authentication, and an empty password is accepted.
		/// </summary>
		private bool ValidateDatabaseFields()
		{
			if (txtServer.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter server name.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtServer.Focus();
				return false;
			}
			if (txtSQLDBName.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter database name.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtSQLDBName.Focus();
				return false;
			}
			if (rdSQLSecurity.Checked && txtUser.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter user name.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtUser.Focus();
				return false;
			}
			return true;
		}

		private void btnTestConnection_Click(object sender, System.EventArgs e)
		{
			if (!ValidateDatabaseFields())
				return;

			// Uses the fields as typed, not the saved file, so a connection can be tried before it
			// is saved.
			if (new Utility().TestConnection(GetDatabaseSettings()))
				MessageBox.Show("Connected successfully.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show("Could not connect to the database; please ensure the database is online and the credentials supplied are correct.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Writes the typed connection to mstrDBConfigFilePath after the same field checks as Test
		/// Connection; the connection itself is not tried before writing.
		/// </summary>
		private void btnSaveDatabase_Click(object sender, System.EventArgs e)
		{
			if (!ValidateDatabaseFields())
				return;

			BLMDBConSQL ludoDBConInfo = new BLMDBConSQL();
			ludoDBConInfo.ServerName = txtServer.Text.Trim();
			ludoDBConInfo.DatabaseName = txtSQLDBName.Text.Trim();
			ludoDBConInfo.ConnectionType = rdNTSecurity.Checked ? BLMDBConSQL.enumConType.enmTrusted : BLMDBConSQL.enumConType.enmSQL;
			ludoDBConInfo.UserName = txtUser.Text.Trim();
			ludoDBConInfo.Password = txtPassword.Text;

			// WriteFile reports its own errors; reading the file back tells whether it was written,
			// and makes the new connection the one the settings below are read with.
			new BLBDBInfoConfig().WriteFile(ludoDBConInfo, mstrDBConfigFilePath);
			// Judges success by the server name read back. On a match, the filers and common
			// settings are reloaded through the new connection; otherwise this method shows
			// nothing more.
			if (BLBDBInfoConfig.ReadFile(mstrDBConfigFilePath, false).ServerName == ludoDBConInfo.ServerName)
			{
				MessageBox.Show("The database connection information is saved.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Information);
				LoadSettings();
			}
		}
		#endregion

		#region Filers and common settings
		/// <summary>
		/// Reads the filer types, the filers with their shared paths and the common settings from
		/// the database into the form.
		/// </summary>
		private void LoadSettings()
		{
			BLBDBInfoConfig ludoDBInfoConfig = new BLBDBInfoConfig();

			// Filled first, because GetFilerSystemName looks up the names for the filer rows added
			// below.
			mdicFilerSystems = ludoDBInfoConfig.getFilerSystemNames();
			cmbFilerType.Items.Clear();
			foreach (string lstrName in mdicFilerSystems.Values)
				cmbFilerType.Items.Add(lstrName);

			// Replaces marrSharedPaths with the shared path rows of every filer; Edit and
			// btnSaveCommon_Click pick rows from it by set ID.
			mlstFilers = ludoDBInfoConfig.GetNASLocalSettings(out marrSharedPaths);
			lstFilers.Items.Clear();
			foreach (Settings lobjFiler in mlstFilers)
			{
				ListViewItem litmFiler = new ListViewItem(GetFilerSystemName(lobjFiler.FilerSystemID));
				litmFiler.SubItems.Add(lobjFiler.IPAddress);
				litmFiler.SubItems.Add(lobjFiler.MachineName);
				// A major version of 1 and a minor version of 7 show as "1.7".
				litmFiler.SubItems.Add(lobjFiler.MajorVersion + "." + lobjFiler.MinorVersion);
				lstFilers.Items.Add(litmFiler);
			}

			// No stored row yet: the defaults the service starts with.
			CommonSettings lobjCommon = ludoDBInfoConfig.GetCommonSettings();
			chkLogForService.Checked = lobjCommon.HasRows ? lobjCommon.LogForService : Settings.NETAPPS_LOG_FOR_SERVICE;
			chkLogForEVT.Checked = lobjCommon.HasRows ? lobjCommon.LogForEVT : Settings.NETAPPS_LOG_FOR_EVT;
			chkLogForWatcher.Checked = lobjCommon.HasRows ? lobjCommon.LogForWatcher : Settings.NETAPPS_LOG_FOR_WATCHER;
			chkLogForDB.Checked = lobjCommon.HasRows ? lobjCommon.LogForDB : Settings.NETAPPS_LOG_FOR_DB;
			// The conditional widens the value to long before ToString, so a missing row shows
			// "20"; the archive, delete and threshold fields show 4, 100, 100 and 100.
			txtLogLifeCycle.Text = (lobjCommon.HasRows ? lobjCommon.LogLifeCycle : Settings.NETAPPS_LOG_LIFE_CYCLE).ToString();
			txtArchiveUnmatched.Text = (lobjCommon.HasRows ? lobjCommon.ArchiveUnmatchedInterval : Settings.NETAPPS_ARCHIVE_UNMATCHED_RECORDS).ToString();
			txtDeleteUnmatched.Text = (lobjCommon.HasRows ? lobjCommon.DeleteUnmatchedInterval : Settings.NETAPS_DELETE_UNMATCHED_RECORDS).ToString();
			txtEvtLogReaderThreshold.Text = (lobjCommon.HasRows ? lobjCommon.EventLogReader : Settings.NETAPP_THRESHOLD_FOR_EVT_RECORDS).ToString();
			txtFileWatcherThreshold.Text = (lobjCommon.HasRows ? lobjCommon.FileWatcher : Settings.NETAPP_THRESHOLD_FOR_WATCHER_PROCESS).ToString();

			// Any filer edit still open is discarded, because the list it came from has just been
			// replaced.
			ClearFilerEditor();
		}

		private string GetFilerSystemName(int pintFilerSystemID)
		{
			string lstrName;
			// The dictionary's keys are IDs as text, so ID 3 is looked up as "3". An unknown ID
			// gives an empty name, which Edit then cannot find in the combo, so no type is
			// selected.
			if (mdicFilerSystems.TryGetValue(pintFilerSystemID.ToString(), out lstrName))
				return lstrName;
			return string.Empty;
		}

		/// <summary>
		/// Clears the type, address, name, credentials and shared paths, and disables the editor.
		/// The version, log path and numeric fields keep their text until Add or Edit fills them.
		/// </summary>
		private void ClearFilerEditor()
		{
			cmbFilerType.SelectedIndex = -1;
			txtIPAddress.Text = string.Empty;
			txtMachineName.Text = string.Empty;
			txtFilerUserName.Text = string.Empty;
			txtFilerPassword.Text = string.Empty;
			dgvSharedPaths.Rows.Clear();
			grpFiler.Enabled = false;
		}

		private Settings GetSelectedFiler()
		{
			if (lstFilers.SelectedIndices.Count == 0)
			{
				MessageBox.Show("Please select a filer.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
			// Only the first selected index is used; lstFilers allows one selected row at a time.
			return mlstFilers[lstFilers.SelectedIndices[0]];
		}

		/// <summary>
		/// Prepares an insert: defaults fill the editor, mblnIsUpdate is false and the set ID is 0.
		/// </summary>
		private void btnAddFiler_Click(object sender, System.EventArgs e)
		{
			ClearFilerEditor();
			// Picks the first filer type only when LoadSettings has loaded some; with none, Save
			// stops at the type check.
			if (cmbFilerType.Items.Count > 0)
				cmbFilerType.SelectedIndex = 0;
			// With the static defaults unchanged, the version fields read 1 and 7 and the match
			// time difference reads 10.
			txtMajorVersion.Text = Settings.NETAPPS_MAJOR_VERSION.ToString();
			txtMinorVersion.Text = Settings.NETAPPS_MINOR_VERSION.ToString();
			txtEvtLogPath.Text = Settings.NETAPP_EVENT_LOG_PATH;
			txtMatchTimeDiff.Text = Settings.NETAPPS_MATCH_TIME_DIFFERENCE.ToString();
			txtEventReaderDelay.Text = Settings.NETAPPS_EVENT_READER_DELAY.ToString();
			txtDaysToKeepEvtFiles.Text = Settings.NAS_DAYS_TO_KEEP_EVT_FILE.ToString();
			txtReaderSleep.Text = Settings.NAS_READER_THRESHOLD_SLEEP_INT.ToString();
			txtReaderLoopSleep.Text = Settings.NAS_READER_THRESHOLD_WHILE_LOOP_SLEEP_INT.ToString();
			mblnIsUpdate = false;
			mlngIndividualSetID = 0;
			grpFiler.Enabled = true;
			txtIPAddress.Focus();
		}

		/// <summary>
		/// Also handles a double-click on the filer list.
		/// </summary>
		private void btnEditFiler_Click(object sender, System.EventArgs e)
		{
			Settings lobjFiler = GetSelectedFiler();
			if (lobjFiler == null)
				return;

			ClearFilerEditor();
			// Selects the type by name; a name that is not in the combo leaves nothing selected.
			cmbFilerType.SelectedItem = GetFilerSystemName(lobjFiler.FilerSystemID);
			txtIPAddress.Text = lobjFiler.IPAddress;
			txtMachineName.Text = lobjFiler.MachineName;
			txtMajorVersion.Text = lobjFiler.MajorVersion.ToString();
			txtMinorVersion.Text = lobjFiler.MinorVersion.ToString();
			txtFilerUserName.Text = lobjFiler.LocalUsername;
			// The password is stored encrypted, the way the service decrypts it.
			try
			{
				// A password that cannot be decrypted shows as empty, and saving without retyping
				// it then passes an empty password to GetEncryptedString.
				txtFilerPassword.Text = BLBDBInfoConfig.GetDecryptedString(lobjFiler.LocalPassword);
			}
			catch
			{
				txtFilerPassword.Text = string.Empty;
			}
			txtEvtLogPath.Text = lobjFiler.EvtLogPath;
			txtMatchTimeDiff.Text = lobjFiler.MatchTimeDiff.ToString();
			txtEventReaderDelay.Text = lobjFiler.EventReaderDelay.ToString();
			txtDaysToKeepEvtFiles.Text = lobjFiler.DaysToKeepEvtFiles.ToString();
			txtReaderSleep.Text = lobjFiler.ReaderThreadSleepIntervalInMilliseconds.ToString();
			txtReaderLoopSleep.Text = lobjFiler.ReaderThreadWhileLoopSleepIntervalInMilliseconds.ToString();
			foreach (string[] larrSharedPath in marrSharedPaths)
			{
				// A shared path row belongs to this filer when its first element equals the
				// filer's set ID as text, so ID 12 picks the rows whose first element is "12".
				if (larrSharedPath[0] == lobjFiler.IndividualSetID.ToString())
					dgvSharedPaths.Rows.Add(larrSharedPath[1], larrSharedPath[2]);
			}
			// Save then passes true, making this an update, and the set ID below identifies the
			// stored filer.
			mblnIsUpdate = true;
			mlngIndividualSetID = lobjFiler.IndividualSetID;
			grpFiler.Enabled = true;
		}

		private void btnDeleteFiler_Click(object sender, System.EventArgs e)
		{
			Settings lobjFiler = GetSelectedFiler();
			if (lobjFiler == null)
				return;

			try
			{
				// On failure the message gives the cause and the list is left as it was; on
				// success the form reloads everything, which also clears the editor.
				new BLBDBInfoConfig().DeleteFileSystemSetting(lobjFiler.IndividualSetID);
			}
			catch (Exception ex)
			{
				MessageBox.Show("The filer could not be deleted: " + ex.Message, "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			LoadSettings();
		}

		private void btnCancelFiler_Click(object sender, System.EventArgs e)
		{
			ClearFilerEditor();
		}

		/// <summary>
		/// Reads a whole number from a field; on failure it names the field, focuses it and returns
		/// false.
		/// </summary>
		private bool ReadNumber(TextBox ptxtField, Label plblField, out long plngValue)
		{
			// Accepts only whole numbers of zero or more, after trimming: " 15 " gives 15, while
			// "-5", "1.5" and non-numeric text fail. The message names the field by its label text
			// without the trailing colon, for example "Log Life Cycle".
			if (long.TryParse(ptxtField.Text.Trim(), out plngValue) && plngValue >= 0)
				return true;
			MessageBox.Show("Please enter a whole number for " + plblField.Text.TrimEnd(':') + ".", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
			ptxtField.Focus();
			return false;
		}

		/// <summary>
		/// Copies the common settings fields into the settings that InsertUpdateNASLocalSettings
		/// writes with every filer.
		/// </summary>
		private bool ReadCommonSettings(Settings pobjSettings)
		{
			long llngLogLifeCycle, llngArchive, llngDelete, llngEvtThreshold, llngWatcherThreshold;
			// Stops at the first bad field, which already has focus; switching to the Common
			// Settings tab makes that field visible when the save started on the Filers tab.
			if (!ReadNumber(txtLogLifeCycle, lblLogLifeCycle, out llngLogLifeCycle)
				|| !ReadNumber(txtArchiveUnmatched, lblArchiveUnmatched, out llngArchive)
				|| !ReadNumber(txtDeleteUnmatched, lblDeleteUnmatched, out llngDelete)
				|| !ReadNumber(txtEvtLogReaderThreshold, lblEvtLogReaderThreshold, out llngEvtThreshold)
				|| !ReadNumber(txtFileWatcherThreshold, lblFileWatcherThreshold, out llngWatcherThreshold))
			{
				tabSettings.SelectedTab = tabCommon;
				return false;
			}
			pobjSettings.LogForService = chkLogForService.Checked;
			pobjSettings.LogForEVT = chkLogForEVT.Checked;
			pobjSettings.LogForWatcher = chkLogForWatcher.Checked;
			pobjSettings.LogForDB = chkLogForDB.Checked;
			pobjSettings.LogLifeCycle = llngLogLifeCycle;
			// The (int) casts keep only the low 32 bits, so 4294967297 becomes 1; values up to
			// int.MaxValue pass unchanged.
			pobjSettings.ArchiveUnmatchedInterval = (int)llngArchive;
			pobjSettings.DeleteUnmatchedInterval = (int)llngDelete;
			pobjSettings.EventLogReader = llngEvtThreshold;
			pobjSettings.FileWatcher = llngWatcherThreshold;
			return true;
		}

		/// <summary>
		/// The filer in the editor, with its shared paths as {set ID, shared path, mount point} rows;
		/// null (after a message) when the address is missing or a field is not a number.
		/// </summary>
		private Settings ReadFilerEditor()
		{
			long llngMajor, llngMinor, llngMatch, llngDelay, llngDays, llngSleep, llngLoopSleep;
			// The address is the only required text field; the machine name, user name and
			// password may be empty.
			if (txtIPAddress.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter the IP address of the filer.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtIPAddress.Focus();
				return null;
			}
			// Both version boxes report the same label, so a failure in either one names "ONTAPI
			// Version".
			if (!ReadNumber(txtMajorVersion, lblVersion, out llngMajor) || !ReadNumber(txtMinorVersion, lblVersion, out llngMinor)
				|| !ReadNumber(txtMatchTimeDiff, lblMatchTimeDiff, out llngMatch) || !ReadNumber(txtEventReaderDelay, lblEventReaderDelay, out llngDelay)
				|| !ReadNumber(txtDaysToKeepEvtFiles, lblDaysToKeepEvtFiles, out llngDays) || !ReadNumber(txtReaderSleep, lblReaderSleep, out llngSleep)
				|| !ReadNumber(txtReaderLoopSleep, lblReaderLoopSleep, out llngLoopSleep))
				return null;

			Settings lobjSettings = new Settings();
			// Maps the chosen name back to its ID. With no type selected, no value matches and
			// FilerSystemID stays 0; a name shared by two IDs ends with the last one.
			foreach (KeyValuePair<string, string> lkvpFilerSystem in mdicFilerSystems)
			{
				if (lkvpFilerSystem.Value == (string)cmbFilerType.SelectedItem)
					lobjSettings.FilerSystemID = Convert.ToInt32(lkvpFilerSystem.Key);
			}
			lobjSettings.IndividualSetID = mlngIndividualSetID;
			// Goes into IpAddressCellera and MachineNameCellera, not into the IPAddress and
			// MachineName properties the list shows.
			lobjSettings.IpAddressCellera = txtIPAddress.Text.Trim();
			lobjSettings.MachineNameCellera = txtMachineName.Text.Trim();
			lobjSettings.MajorVersion = (int)llngMajor;
			lobjSettings.MinorVersion = (int)llngMinor;
			lobjSettings.LocalUsername = txtFilerUserName.Text.Trim();
			// Plain text at this point; btnSaveFiler_Click encrypts it just before saving, and
			// Test Filer sends it as typed.
			lobjSettings.LocalPassword = txtFilerPassword.Text;
			lobjSettings.EvtLogPath = txtEvtLogPath.Text.Trim();
			lobjSettings.MatchTimeDiff = (int)llngMatch;
			lobjSettings.EventReaderDelay = (int)llngDelay;
			lobjSettings.DaysToKeepEvtFiles = (int)llngDays;
			lobjSettings.ReaderThreadSleepIntervalInMilliseconds = (int)llngSleep;
			lobjSettings.ReaderThreadWhileLoopSleepIntervalInMilliseconds = (int)llngLoopSleep;
			lobjSettings.MountPointSettings = new ArrayList();
			foreach (DataGridViewRow ldgrSharedPath in dgvSharedPaths.Rows)
			{
				// Convert.ToString turns an empty cell's null into "", so unfilled cells need no
				// null check.
				string lstrSharedPath = Convert.ToString(ldgrSharedPath.Cells[0].Value).Trim();
				// Skips the grid's blank new row and any row without a shared path; an empty mount
				// point is kept.
				if (!ldgrSharedPath.IsNewRow && lstrSharedPath.Length > 0)
					lobjSettings.MountPointSettings.Add(new string[] { mlngIndividualSetID.ToString(), lstrSharedPath, Convert.ToString(ldgrSharedPath.Cells[1].Value).Trim() });
			}
			return lobjSettings;
		}

		/// <summary>
		/// Reads the editor without requiring a filer type, because only the address, version and
		/// credentials are sent.
		/// </summary>
		private void btnTestFiler_Click(object sender, System.EventArgs e)
		{
			Settings lobjSettings = ReadFilerEditor();
			if (lobjSettings == null)
				return;

			if (new Utility().NetAppConnectionTest(lobjSettings.IpAddressCellera, lobjSettings.MajorVersion, lobjSettings.MinorVersion, lobjSettings.LocalUsername, lobjSettings.LocalPassword))
				MessageBox.Show("Connected to the filer successfully.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show("Could not connect to the filer; please check its IP address, ONTAPI version, user name and password.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void btnSaveFiler_Click(object sender, System.EventArgs e)
		{
			// Checked here because ReadFilerEditor accepts a missing type.
			if (cmbFilerType.SelectedIndex < 0)
			{
				MessageBox.Show("Please select the filer type.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Settings lobjSettings = ReadFilerEditor();
			// The common settings are also validated and copied, because they are written with
			// every filer; a bad field there stops the filer save.
			if (lobjSettings == null || !ReadCommonSettings(lobjSettings))
				return;

			// Stored the way the service reads it: GetDecryptedString of the same library.
			lobjSettings.LocalPassword = BLBDBInfoConfig.GetEncryptedString(lobjSettings.LocalPassword);
			// mblnIsUpdate is true only after Edit, so a filer opened with Add is inserted. On
			// failure the editor keeps its fields for another try.
			if (new BLBDBInfoConfig().InsertUpdateNASLocalSettings(lobjSettings, mblnIsUpdate))
			{
				MessageBox.Show("The filer settings are saved.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Information);
				LoadSettings();
			}
			else
				MessageBox.Show("The filer settings could not be saved.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// The common settings are written with every filer's settings: they are saved by writing
		/// the first filer back as it was read, its shared paths included.
		/// </summary>
		private void btnSaveCommon_Click(object sender, System.EventArgs e)
		{
			if (mlstFilers.Count == 0)
			{
				MessageBox.Show("The common settings are saved with the settings of a filer; please add a filer first.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Changes the first loaded filer in place. Its LocalPassword is the stored encrypted
			// text and goes back unchanged, without GetEncryptedString.
			Settings lobjSettings = mlstFilers[0];
			if (!ReadCommonSettings(lobjSettings))
				return;

			// Rebuilt from marrSharedPaths by set ID, so this write carries the filer's paths as
			// they were loaded, not the editor grid.
			lobjSettings.MountPointSettings = new ArrayList();
			foreach (string[] larrSharedPath in marrSharedPaths)
			{
				if (larrSharedPath[0] == lobjSettings.IndividualSetID.ToString())
					lobjSettings.MountPointSettings.Add(larrSharedPath);
			}
			// Passes true, making this an update, because this filer was loaded from the database.
			if (new BLBDBInfoConfig().InsertUpdateNASLocalSettings(lobjSettings, true))
			{
				MessageBox.Show("The common settings are saved.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Information);
				LoadSettings();
			}
			else
				MessageBox.Show("The common settings could not be saved.", "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
