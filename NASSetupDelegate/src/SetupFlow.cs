/*
 * Runs a wizard of setup pages as a static state machine and writes configuration files from the
 * chosen database settings. Each page reports the user's Next, Back or Cancel to ProcessSetupFlow.
 * That method reads CURRENT_SETUP_STAGE to know which page is open, hides it, and shows the page
 * picked by the button and by the mode Program parsed. It then copies the recorded next or
 * previous stage into CURRENT_SETUP_STAGE. ValidateCredentials keeps the SQL settings that opened
 * a connection in sudoSQLInfo, which CreateDBConfigFile reads later, so validation has to succeed
 * first.
 */
using System;
using System.Text;
using DatabaseConInfoSetup;
using System.IO;
using System.Windows.Forms;
using BLPSecurityUtil;
using System.Xml;
namespace NASSetupDelegate
{
    public class SetupFlow
    {
        /// <summary>
        /// The stage fields hold SetupScreens values as plain ints; 0 matches no member, so while
        /// the current stage is 0 ProcessSetupFlow hides no page.
        /// </summary>
        public static int PREVIOUS_SETUP_STAGE = 0;//0 for no previous screen
        public static int CURRENT_SETUP_STAGE = 0;//0 for no current screen
        public static int NEXT_SETUP_STAGE = 0;//0 for no next screen
        /// <summary>
        /// Created once per process, so each run writes a different GUID into MachineID.xml and
        /// passes that same value when encrypting DBConfig.cfg; the two files share a value only
        /// when written in the same run.
        /// </summary>
        public static Guid guidNAS = Guid.NewGuid();

        /// <summary>
        /// Public because Program.Main passes this page to Application.Run, which makes it the main
        /// form; hiding it keeps the message loop running, while closing it or calling
        /// Application.Exit ends the run.
        /// </summary>
        public static InstallDatabase frmInstallDatabaseForm = new InstallDatabase();
        private static ServerCredentials frmServerCredentials = new ServerCredentials();
        private static CreateDatabase frmCreateDatabase = new CreateDatabase();
        private static DatabaseInformtion frmdatabaseInformation = new DatabaseInformtion();
        private static InstallationStatus frmInstallationStatus = new InstallationStatus();
        private static ServiceInstaller frmServiceInstaller = new ServiceInstaller();

        /// <summary>
        /// Declared so that the pages above are created at SetupFlow's first use, after Main has read
        /// the install path (ServiceInstaller's constructor reads it) and set up visual styles;
        /// without it the runtime may create them before Main runs.
        /// </summary>
        static SetupFlow()
        {
        }

        /// <summary>
        /// Null until ValidateCredentials succeeds; a failed test leaves it holding the settings of
        /// the last successful one.
        /// </summary>
        public static BLMDBConSQL sudoSQLInfo = null;

        /// <summary>
        /// Members after the first take the next integers, so etypOracle is 2 and etypMSAccess is
        /// 7.
        /// </summary>
        public enum TELLENOREnumDBType : int
        {
            etypMSSQLServer2000 = 1,
            etypOracle,
            etypMySQL,
            etypMSDE,
            etypMSSQLServer2005,
            etypMSSQLServer70,
            etypMSAccess,
        }

        /// <summary>
        /// Numbered from 0, so Successful is 0 and ErrorExecutingScript is 5.
        /// </summary>
        public enum TELLENOREnumDBInstallationStatus : int
        {
            Successful = 0,
            Aborted,
            Error,
            DatabaseAlreadyExist,
            ScriptFileNotFound,
            ErrorExecutingScript
        }

        /// <summary>
        /// The values 1 to 7 are what the stage fields store; ProcessSetupFlow turns the stored int
        /// back into one of these.
        /// </summary>
        public enum SetupScreens : int
        {
            InstallDatabase = 1,
            ServerCredentials,
            CreateDatabase,
            InstallationStatus,
            DatabaseInformation,
            ServiceInstaller,
            EndInstallation
        }

        public enum SetupAction : int
        {
            Next = 1,
            Back,
            Cancel,
            Start
        }

        /// <summary>
        ///  Function to process Setup Flow.
        /// </summary>
        /// <param name="setupAction"></param>
        public static void ProcessSetupFlow(SetupAction setupAction)
        {
            // Enum.Parse accepts a numeric string even when no member has that value, so the
            // initial "0" parses without error and matches none of the cases below.
            SetupScreens currentScreen = (SetupScreens)Enum.Parse(typeof(SetupScreens), CURRENT_SETUP_STAGE.ToString());
            switch (currentScreen)
            {
                case SetupScreens.InstallDatabase:

                    if (setupAction == SetupAction.Next)
                    {
                        frmInstallDatabaseForm.Hide();

                        // Yes in Upgrade mode goes to database information; Yes in any other mode,
                        // including Edit, goes to server credentials. No in Upgrade mode ends
                        // setup as a success; No in any other mode goes to database information.
                        if (frmInstallDatabaseForm.rdbtnYes.Checked == true)
                        {
                            if (Program.lintInstallationMode == (int)Program.ENInstaltionModes.Upgrade)
                            {
                                NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.DatabaseInformation);
                                frmdatabaseInformation.Show();
                            }
                            else
                            {
                                NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.ServerCredentials);
                                frmServerCredentials.Show();
                            }
                        }
                        else
                        {
                            //Exit the application if upgrade tool is launched.
                            if (Program.lintInstallationMode == (int)Program.ENInstaltionModes.Upgrade)
                            {
                                // Set before exiting so Main returns 0 instead of -1: declining
                                // this step in upgrade mode counts as a finished setup, unlike
                                // Cancel, which leaves the flag true.
                                Program.bIsCancelSetup = false;
                                Application.Exit();
                            }
                            else
                            {
                                NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.DatabaseInformation);
                                frmdatabaseInformation.Show();
                            }
                        }
                    }

                    else if (setupAction == SetupAction.Cancel)
                    {
                        Application.Exit();
                    }
                    break;

                case SetupScreens.ServerCredentials:
                    // This page and the ones below are hidden before the action is checked, unlike
                    // InstallDatabase above, which hides its page only on Next.
                    frmServerCredentials.Hide();

                    if (setupAction == SetupAction.Next)
                    {
                        NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.CreateDatabase);
                        frmCreateDatabase.Show();
                    }
                    else if (setupAction == SetupAction.Back)
                    {
                        // Each Back branch sets PREVIOUS_SETUP_STAGE itself, so repeated Back
                        // presses still move one page at a time even though only one previous
                        // value is kept.
                        PREVIOUS_SETUP_STAGE = Convert.ToInt32(SetupScreens.InstallDatabase);
                        frmInstallDatabaseForm.Show();
                    }
                    else if (setupAction == SetupAction.Cancel)
                    {
                        Application.Exit();
                    }
                    break;

                case SetupScreens.CreateDatabase:

                    frmCreateDatabase.Hide();

                    if (setupAction == SetupAction.Next)
                    {
                        NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.InstallationStatus);
                        // Cleared before each showing so that text from an earlier visit is gone
                        // when the page opens again.
                        frmInstallationStatus.txtStatus.Clear();
                        frmInstallationStatus.Show();
                    }
                    else if (setupAction == SetupAction.Back)
                    {
                        PREVIOUS_SETUP_STAGE = Convert.ToInt32(SetupScreens.ServerCredentials);
                        frmServerCredentials.Show();
                    }
                    else if (setupAction == SetupAction.Cancel)
                    {
                        Application.Exit();
                    }
                    break;

                case SetupScreens.InstallationStatus:
                    frmInstallationStatus.Hide();

                    if (setupAction == SetupAction.Next)
                    {
                        NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.ServiceInstaller);
                        frmServiceInstaller.Show();
                    }
                    else if (setupAction == SetupAction.Back)
                    {
                        // In upgrade mode the page before this one is database information.
                        if (Program.lintInstallationMode == (int)Program.ENInstaltionModes.Upgrade)
                        {
                            PREVIOUS_SETUP_STAGE = Convert.ToInt32(SetupScreens.DatabaseInformation);
                            frmdatabaseInformation.Show();
                        }
                        else
                        {
                            PREVIOUS_SETUP_STAGE = Convert.ToInt32(SetupScreens.CreateDatabase);
                            frmCreateDatabase.Show();
                        }
                    }
                    else if (setupAction == SetupAction.Cancel)
                    {
                        Application.Exit();
                    }
                    break;

                case SetupScreens.DatabaseInformation:

                    frmdatabaseInformation.Hide();

                    if (setupAction == SetupAction.Next)
                    {
                        // In Upgrade mode this page leads to the status page; in other modes it
                        // goes straight to the service installer.
                        if (Program.lintInstallationMode == (int)Program.ENInstaltionModes.Upgrade)
                        {
                            NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.InstallationStatus);
                            frmInstallationStatus.txtStatus.Clear();
                            frmInstallationStatus.Show();
                        }
                        else
                        {
                            NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.ServiceInstaller);
                            frmServiceInstaller.Show();
                        }
                    }
                    else if (setupAction == SetupAction.Back)
                    {
                        PREVIOUS_SETUP_STAGE = Convert.ToInt32(SetupScreens.InstallDatabase);
                        frmInstallDatabaseForm.Show();
                    }
                    else if (setupAction == SetupAction.Cancel)
                    {
                        Application.Exit();
                    }
                    break;

                case SetupScreens.ServiceInstaller:
                    frmServiceInstaller.Hide();
                    if (setupAction == SetupAction.Next)
                    {
                        // No page is shown for EndInstallation: the stage becomes EndInstallation,
                        // and the next call to this method exits the application.
                        NEXT_SETUP_STAGE = Convert.ToInt32(SetupScreens.EndInstallation);
                    }
                    else if (setupAction == SetupAction.Back)
                    {
                        PREVIOUS_SETUP_STAGE = Convert.ToInt32(SetupScreens.DatabaseInformation);
                        frmdatabaseInformation.Show();
                    }
                    else if (setupAction == SetupAction.Cancel)
                    {
                        Application.Exit();
                    }
                    break;

                case SetupScreens.EndInstallation:
                    // Any action received at this stage exits, and bIsCancelSetup is not changed
                    // here.
                    Application.Exit();
                    break;
            }
            //Set values to CURRENT_SETUP_STAGE according to setup Action.
            if (setupAction == SetupAction.Next)
            {
                // Copied only after the switch, so the case above is chosen from the page that was
                // open; Cancel and Start leave the stage as it was.
                CURRENT_SETUP_STAGE = NEXT_SETUP_STAGE;
            }
            else if (setupAction == SetupAction.Back)
            {
                CURRENT_SETUP_STAGE = PREVIOUS_SETUP_STAGE;
            }

            if (setupAction == SetupAction.Start)
            {
                // Start only shows the first page and changes no stage field.
                frmInstallDatabaseForm.Show();
            }
        }


        /// <summary>
        ///  Function to Validate entered credentials.
        /// </summary>
        /// <param name="pudoSQLInfo">object of type MDBConSQL</param>
        /// <returns></returns>
        public static bool ValidateCredentials(BLMDBConSQL pudoSQLInfo)
        {
            BLBDBInfoConfig ldbDBconfig = new BLBDBInfoConfig();
            try
            {
                // Opening the connection is the credential test: any exception it throws is shown
                // and reported as false. The settings are stored only after it returns.
                ldbDBconfig.OpenConnection(pudoSQLInfo);
                sudoSQLInfo = pudoSQLInfo;
                return true;
            }
            catch (Exception lexcep)
            {
                MessageBox.Show(lexcep.Message, "LT Auditor+ NAS", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // Runs on both outcomes, so the test connection is closed whether or not opening
                // it succeeded.
                ldbDBconfig.CloseConnection();
            }
        }

        /// <summary>
        /// Function to create BLP Machine ID file
        /// </summary>
        public static void CreateMachineIDXML()
        {
            // The Config folder under the install path must already exist; otherwise the
            // StreamWriter constructor throws and the error is only shown in a message box.
            string lstrMachineIDPath = Program.strNASInstallPath + "\\Config\\MachineID.xml";
            StreamWriter writer = null;
            try
            {
                if (File.Exists(lstrMachineIDPath))
                {
                    File.Delete(lstrMachineIDPath);
                }
                // The file was just deleted, so append mode here creates a new file rather than
                // adding to old content.
                writer = new StreamWriter(lstrMachineIDPath, true);
                writer.WriteLine("<Configuration>");
                writer.WriteLine("<MachineID>");
                writer.Write("<Guid>");
                // Guid.ToString gives the 36-character hyphenated form without braces, so braces
                // are added to make a value shaped like {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
                writer.Write("{" + guidNAS.ToString() + "}");
                writer.WriteLine("</Guid>");
                writer.WriteLine("</MachineID>");
                writer.WriteLine("</Configuration>");

            }
            catch (Exception exception)
            {
                // Errors are shown but not rethrown, and the method returns nothing, so a caller
                // cannot tell whether the file was written.
                MessageBox.Show(exception.Message, "LT Auditor+ NAS");
            }
            finally
            {
                //Flush the text
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
                writer = null;
            }
        }


        /// <summary>
        /// Function to create DBConfig.cfg file
        /// </summary>
        public static void CreateDBConfigFile()
        {
            // Reads sudoSQLInfo, so ValidateCredentials must have succeeded first; if it is still
            // null, reading ServerName throws and the catch shows the error. By then any old
            // DBConfig.cfg has already been deleted.
            string lstrDBConfigPath = Program.strNASInstallPath + "\\Config\\DBConfig.cfg";
            StringBuilder lbuildDBContent = new StringBuilder();
            try
            {
                if (File.Exists(lstrDBConfigPath))
                {
                    File.Delete(lstrDBConfigPath);
                }

                //Append configuration content
                lbuildDBContent.AppendLine("<MSSQL>");

                //Servername
                lbuildDBContent.Append("<ServerName>");
                // SecurityElement.Escape replaces <, >, &, double quote and apostrophe with
                // entities, so a value such as a&b is written as a&amp;b and LoadXml below can
                // still parse the text.
                lbuildDBContent.Append(System.Security.SecurityElement.Escape(sudoSQLInfo.ServerName));
                lbuildDBContent.AppendLine("</ServerName>");

                //DatabaseName
                lbuildDBContent.Append("<Database>");
                lbuildDBContent.Append(System.Security.SecurityElement.Escape(sudoSQLInfo.DatabaseName));
                lbuildDBContent.AppendLine("</Database>");

                //ConnectionType
                lbuildDBContent.Append("<ConnectionType>");
                lbuildDBContent.Append(sudoSQLInfo.ConnectionType.ToString());
                lbuildDBContent.AppendLine("</ConnectionType>");

                //UserName
                lbuildDBContent.Append("<UserName>");
                lbuildDBContent.Append(System.Security.SecurityElement.Escape(sudoSQLInfo.UserName));
                lbuildDBContent.AppendLine("</UserName>");

                //Password
                lbuildDBContent.Append("<Password>");
                lbuildDBContent.Append(System.Security.SecurityElement.Escape(sudoSQLInfo.Password));
                lbuildDBContent.AppendLine("</Password>");

                lbuildDBContent.AppendLine("</MSSQL>");

                XmlDocument larrXMLDoc = new XmlDocument();

                // Parsing the built text checks that it is well-formed XML before EncryptFile
                // receives it; a parse error is caught below and no new file is written.
                larrXMLDoc.LoadXml(lbuildDBContent.ToString());
                // guidNAS is passed with the document and target path, so this file is tied to the
                // GUID that CreateMachineIDXML writes in the same run.
                PELNETORijndaelProvider.EncryptFile(larrXMLDoc, lstrDBConfigPath, guidNAS);
            }
            catch (Exception exception)
            {
                // As in CreateMachineIDXML, an error ends in a message box and the caller gets no
                // result.
                MessageBox.Show(exception.Message, "LT Auditor+ NAS");
            }
        }
    }
}
