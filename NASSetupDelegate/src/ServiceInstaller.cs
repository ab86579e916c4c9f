/*
 * A wizard page that registers a Windows service for the executable in the install path's Bin
 * folder, or changes the settings of one already registered. The constructor fixes the executable
 * path from Program.strNASInstallPath. Load hooks the Navigation events, records the stage, fills
 * in the service name and enables Back unless the database form's rdbtnYes is checked. Next runs
 * ValidateServiceSettings, then InstallService, which fills a TELLENORServiceInfo and calls
 * PELNETOServiceInstaller, then exits the application.
 */
using System;
using System.Drawing;
using System.Security.Principal;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using BLPServiceInstaller;

namespace NASSetupDelegate
{
	public class ServiceInstaller : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private NASSetupDelegate.Navigation			navigation1;
		private NASSetupDelegate.SetupHeader		setupHeader1;
		private System.Windows.Forms.GroupBox		grpbLogOn;
		private System.Windows.Forms.TextBox		txtConfirmPassword;
		private System.Windows.Forms.Label			label5;
		private System.Windows.Forms.TextBox		txtPassword;
		private System.Windows.Forms.Label			label4;
		private System.Windows.Forms.TextBox		txtThisAccount;
		private System.Windows.Forms.RadioButton	rdbThisAccount;
		private System.Windows.Forms.RadioButton	rdbLocalSystem;
		private System.Windows.Forms.GroupBox		grpbGeneral;
		private System.Windows.Forms.TextBox		txtDisplayName;
		private System.Windows.Forms.Label			label3;
		private System.Windows.Forms.TextBox		txtServiceName;
		private System.Windows.Forms.Label			label2;
		/// <summary>
		/// Full path of the service executable, set once in the constructor and used both as the
		/// service's executable and in the installed-service check.
		/// </summary>
		private string mstrExecutablePath=string.Empty;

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
			this.grpbLogOn = new System.Windows.Forms.GroupBox();
			this.txtConfirmPassword = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.txtThisAccount = new System.Windows.Forms.TextBox();
			this.rdbThisAccount = new System.Windows.Forms.RadioButton();
			this.rdbLocalSystem = new System.Windows.Forms.RadioButton();
			this.grpbGeneral = new System.Windows.Forms.GroupBox();
			this.txtDisplayName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtServiceName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.setupHeader1 = new SetupHeader();
			this.navigation1 = new Navigation();
			this.grpbLogOn.SuspendLayout();
			this.grpbGeneral.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpbLogOn
			// 
			this.grpbLogOn.Controls.Add(this.txtConfirmPassword);
			this.grpbLogOn.Controls.Add(this.label5);
			this.grpbLogOn.Controls.Add(this.txtPassword);
			this.grpbLogOn.Controls.Add(this.label4);
			this.grpbLogOn.Controls.Add(this.txtThisAccount);
			this.grpbLogOn.Controls.Add(this.rdbThisAccount);
			this.grpbLogOn.Controls.Add(this.rdbLocalSystem);
			this.grpbLogOn.Location = new System.Drawing.Point(13, 198);
			this.grpbLogOn.Name = "grpbLogOn";
			this.grpbLogOn.Size = new System.Drawing.Size(496, 168);
			this.grpbLogOn.TabIndex = 9;
			this.grpbLogOn.TabStop = false;
			this.grpbLogOn.Text = "Log On As";
			// 
			// txtConfirmPassword
			// 
			this.txtConfirmPassword.Enabled = false;
			this.txtConfirmPassword.Location = new System.Drawing.Point(152, 120);
			this.txtConfirmPassword.Name = "txtConfirmPassword";
			this.txtConfirmPassword.PasswordChar = '*';
			this.txtConfirmPassword.Size = new System.Drawing.Size(256, 20);
			this.txtConfirmPassword.TabIndex = 9;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(32, 120);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(104, 23);
			this.label5.TabIndex = 8;
			this.label5.Text = "Confirm Password:";
			// 
			// txtPassword
			// 
			this.txtPassword.Enabled = false;
			this.txtPassword.Location = new System.Drawing.Point(152, 88);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(256, 20);
			this.txtPassword.TabIndex = 7;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(32, 88);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 23);
			this.label4.TabIndex = 6;
			this.label4.Text = "Password:";
			// 
			// txtThisAccount
			// 
			this.txtThisAccount.Enabled = false;
			this.txtThisAccount.Location = new System.Drawing.Point(152, 56);
			this.txtThisAccount.Name = "txtThisAccount";
			this.txtThisAccount.Size = new System.Drawing.Size(256, 20);
			this.txtThisAccount.TabIndex = 4;
			// 
			// rdbThisAccount
			// 
			this.rdbThisAccount.Location = new System.Drawing.Point(16, 56);
			this.rdbThisAccount.Name = "rdbThisAccount";
			this.rdbThisAccount.Size = new System.Drawing.Size(104, 24);
			this.rdbThisAccount.TabIndex = 3;
			this.rdbThisAccount.Text = "&This Acount:";
			this.rdbThisAccount.CheckedChanged += new System.EventHandler(this.rdbThisAccount_CheckedChanged);
			// 
			// rdbLocalSystem
			// 
			this.rdbLocalSystem.Checked = true;
			this.rdbLocalSystem.Location = new System.Drawing.Point(16, 24);
			this.rdbLocalSystem.Name = "rdbLocalSystem";
			this.rdbLocalSystem.Size = new System.Drawing.Size(160, 24);
			this.rdbLocalSystem.TabIndex = 1;
			this.rdbLocalSystem.TabStop = true;
			this.rdbLocalSystem.Text = "&Local System Acount";
			// 
			// grpbGeneral
			// 
			this.grpbGeneral.Controls.Add(this.txtDisplayName);
			this.grpbGeneral.Controls.Add(this.label3);
			this.grpbGeneral.Controls.Add(this.txtServiceName);
			this.grpbGeneral.Controls.Add(this.label2);
			this.grpbGeneral.Location = new System.Drawing.Point(13, 110);
			this.grpbGeneral.Name = "grpbGeneral";
			this.grpbGeneral.Size = new System.Drawing.Size(496, 88);
			this.grpbGeneral.TabIndex = 8;
			this.grpbGeneral.TabStop = false;
			this.grpbGeneral.Text = "General";
			// 
			// txtDisplayName
			// 
			this.txtDisplayName.Location = new System.Drawing.Point(152, 56);
			this.txtDisplayName.MaxLength = 256;
			this.txtDisplayName.Name = "txtDisplayName";
			this.txtDisplayName.ReadOnly = true;
			this.txtDisplayName.Size = new System.Drawing.Size(256, 20);
			this.txtDisplayName.TabIndex = 6;
			this.txtDisplayName.Text = "LT Auditor+ NAS Service";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 23);
			this.label3.TabIndex = 5;
			this.label3.Text = "Display Name:";
			// 
			// txtServiceName
			// 
			this.txtServiceName.Location = new System.Drawing.Point(152, 24);
			this.txtServiceName.MaxLength = 256;
			this.txtServiceName.Name = "txtServiceName";
			this.txtServiceName.ReadOnly = true;
			this.txtServiceName.Size = new System.Drawing.Size(256, 20);
			this.txtServiceName.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Service Name:";
			// 
			// setupHeader1
			// 
			this.setupHeader1.BackColor = System.Drawing.Color.White;
			this.setupHeader1.Location = new System.Drawing.Point(-4, -1);
			this.setupHeader1.Name = "setupHeader1";
			this.setupHeader1.Size = new System.Drawing.Size(534, 104);
			this.setupHeader1.TabIndex = 1;
			// 
			// navigation1
			// 
			this.navigation1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.navigation1.Location = new System.Drawing.Point(-2, 386);
			this.navigation1.Name = "navigation1";
			this.navigation1.Size = new System.Drawing.Size(528, 48);
			this.navigation1.TabIndex = 0;
			// 
			// ServiceInstaller
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(526, 429);
			this.Controls.Add(this.grpbLogOn);
			this.Controls.Add(this.grpbGeneral);
			this.Controls.Add(this.setupHeader1);
			this.Controls.Add(this.navigation1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServiceInstaller";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LT Auditor+ NAS Setup";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.ServiceInstaller_Load);
			this.grpbLogOn.ResumeLayout(false);
			this.grpbLogOn.PerformLayout();
			this.grpbGeneral.ResumeLayout(false);
			this.grpbGeneral.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
		
		public ServiceInstaller()
		{
			InitializeComponent();
			// Plain concatenation: an install path of C:\X gives C:\X\Bin\BLPNASFilerService.exe.
			mstrExecutablePath = Program.strNASInstallPath + @"\Bin\BLPNASFilerService.exe";
		}

		private void ServiceInstaller_Load(object sender, System.EventArgs e)
		{

			navigation1.NextClicked			+= new NASSetupDelegate.Navigation.NextClickedHandler(NextClicked);
			navigation1.BackClicked			+= new NASSetupDelegate.Navigation.BackClickedHandler(BackClicked);
			navigation1.Cancelclicked		+= new NASSetupDelegate.Navigation.CancelClickedHandler(CancelClicked);

			SetupFlow.CURRENT_SETUP_STAGE = Convert.ToInt32(SetupFlow.SetupScreens.ServiceInstaller);

			setupHeader1.lblTitle.Text		= "Install LT Auditor+ NAS Service Component";
			setupHeader1.lblSubTitle.Text	= "Please provide service account under which service will run.";

			// The name box is read-only, so this assignment is what the empty-name check in
			// ValidateServiceSettings actually tests.
			txtServiceName.Text = "LTA_NAS_Service";
			// Reads another form through SetupFlow.frmInstallDatabaseForm, which must already be
			// set when this page loads.
			if(SetupFlow.frmInstallDatabaseForm.rdbtnYes.Checked==true)
			{
                navigation1.btnBack.Enabled = false;
			}
            else
            {
                navigation1.btnBack.Enabled = true;
            }
		}

		/// <summary>
		/// A failed check of the page's settings keeps the page open. Past the checks, the setup
		/// exits whether or not installation succeeded. Only this path clears bIsCancelSetup, and
		/// Cancel leaves it unchanged.
		/// </summary>
		private void NextClicked()
		{
			if(!ValidateServiceSettings())
				return;
			InstallService();
			Program.bIsCancelSetup = false;
			Application.Exit();
		}

		private void BackClicked()
		{
			SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Back);
		}

		private void CancelClicked()
		{
			Application.Exit();
		}
				
		/// <summary>
		/// Chooses one of three paths. In Edit mode it modifies the settings and returns without
		/// any message. If the service is already installed, it asks before modifying, and Cancel
		/// returns silently. Otherwise it installs under a wait cursor. A nonzero return code is
		/// turned into system error text through Win32Exception and shown; zero counts as success.
		/// Exceptions appear in a message box, and finally restores the default cursor on every
		/// path, including the early returns.
		/// </summary>
		private void InstallService()
		{
			PELNETOServiceInstaller				loservice		= new PELNETOServiceInstaller();
			int								lintRetVal		= 0;
			string							lstrMessage		= "";

			try
			{
				TELLENORServiceInfo loserviceinfo	= new TELLENORServiceInfo();

				loserviceinfo.ExecutablePath				= mstrExecutablePath.Trim();
				loserviceinfo.ServiceName					= txtServiceName.Text;
				loserviceinfo.ServiceDisplayName			= txtDisplayName.Text;
				loserviceinfo.IsLocalSystemAccount			= rdbLocalSystem.Checked;

				// With Local System selected, the account and password stay at whatever
				// TELLENORServiceInfo holds by default.
				if(rdbThisAccount.Checked)
				{
					loserviceinfo.ServiceAccount			= txtThisAccount.Text;
					loserviceinfo.Password					= txtPassword.Text;
				}
				
				if(Program.lintInstallationMode == (int)Program.ENInstaltionModes.Edit)
				{
					lintRetVal = loservice.ModifyServiceSettings(loserviceinfo);
					return;
				}

				if(loservice.CheckServiceInstalled(mstrExecutablePath, txtServiceName.Text))
				{
					if(MessageBox.Show(this, "This service is allready installed on this machine." + Environment.NewLine +
						"Click OK to change the service settings.",
                        "LT Auditor+", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
					{
						lintRetVal	= loservice.ModifyServiceSettings(loserviceinfo);
						lstrMessage = new Win32Exception(lintRetVal).Message;
					}
					else
						return;
				}
				else
				{
					Cursor.Current	= Cursors.WaitCursor;
					lintRetVal		= loservice.InstallService(loserviceinfo);
					lstrMessage		= new Win32Exception(lintRetVal).Message;
				}
				
				if(lintRetVal == 0)
				{
                    if (Program.lintInstallationMode != (int)Program.ENInstaltionModes.Edit)
                    {
                        MessageBox.Show("The '" + txtServiceName.Text + "' service registered successfully.",
                        "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
				}
				else
				{
					MessageBox.Show("The '" + txtServiceName.Text + "' service failed to start:" + Environment.NewLine + lstrMessage);
				}
			}
			catch(Exception loConcernException)
			{
				MessageBox.Show(loConcernException.Message);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Stops at the first failure with a message and focus. Fields are compared to "" exactly,
		/// so whitespace-only values pass here, unlike on the database page. Account fields are
		/// checked only for This Account, ending with an IsValidSID lookup on the trimmed account
		/// name.
		/// </summary>
		private bool ValidateServiceSettings() 
		{
			if(txtServiceName.Text.Equals(""))
			{
				MessageBox.Show("Please enter Service Name.");
				txtServiceName.Focus();
				return false;
			}

			if(txtDisplayName.Text.Equals(""))
			{
				MessageBox.Show("Please enter Service Display Name.");
				txtDisplayName.Focus();
				return false;
			}

			if(rdbThisAccount.Checked)
			{
				if(txtThisAccount.Text.Equals(""))
				{
					MessageBox.Show("Please enter Service Account Name.");
					txtThisAccount.Focus();
					return false;
				}

				if(txtPassword.Text.Equals(""))
				{
					MessageBox.Show("Please enter Password for service account.");
					txtPassword.Focus();
					return false;
				}

				// Ordinal, case-sensitive comparison, so "Pass" and "pass" count as a mismatch.
				if(!txtPassword.Text.Equals(txtConfirmPassword.Text))
				{
					MessageBox.Show("Confirm password mismatch.");
					txtConfirmPassword.Focus();
					return false;
				}
				
				BLBLSAOperation loLSA = new BLBLSAOperation();
				if(!loLSA.IsValidSID(txtThisAccount.Text.Trim()))
				{
					MessageBox.Show("Invalid account name.");
					txtThisAccount.Focus();
					return false;
				}
				
			}

			

			return true;
		}

		/// <summary>
		/// Both radio buttons share one group, so selecting Local System unchecks This Account and
		/// raises this handler too, which disables the three boxes again.
		/// </summary>
		private void rdbThisAccount_CheckedChanged(object sender, System.EventArgs e)
		{
			txtThisAccount.Enabled			= rdbThisAccount.Checked;
			txtPassword.Enabled				= rdbThisAccount.Checked;
			txtConfirmPassword.Enabled		= rdbThisAccount.Checked;
		}
	}
}
