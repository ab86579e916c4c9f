using System;
using System.Windows.Forms;
using System.Windows;
using System.IO;

namespace NASSetupDelegate
{
    public static class Program
    {
        /// <summary>
        /// Any value other than 1 is treated as a fresh install by SetupFlow.
        /// </summary>
        public static int lintInstallationMode = 0; // 0 used for fresh installation , 1 for Upgrading the tool.
        /// <summary>
        /// Starts as true so every exit path returns -1 unless the upgrade "No" path clears it.
        /// </summary>
        public static bool bIsCancelSetup = true; // true while setup is cancelled, false when setup is not cancelled.
        public static string strNASInstallPath = string.Empty; // Path to which NAS is installed,  Passed as argument.
        /// <summary>
        /// The values of the mode argument. Edit keeps the existing configuration files and changes
        /// the settings of an installed service.
        /// </summary>
        public enum ENInstaltionModes : int
        {
            Fresh = 0,
            Upgrade = 1,
            Edit = 2
        }
        private static string ApplicationDirectory
        {
            get { return Directory.GetParent(System.Windows.Forms.Application.ExecutablePath).FullName; }
        }

        /// <summary>
        /// Function to Launch NAS Setup Delegate.
        /// </summary>
        /// <param name="args">Command line Arguments. arg[0] - Specifies whether Fresh Installation or Upgrade - 0 for fresh 1 for Upgrade. arg[1] - NAS installation path.</param>
        [STAThread]
        public static int Main(string[] args)
        {
            // Two arguments are required: the mode and the install path.
            if (args == null || args.Length < 2)
            {
                System.Windows.Forms.MessageBox.Show(" Wrong number of parameters.Requires one parameter to identify whether fresh installation or upgrade installation.", "LT Auditor+ NAS");
                return -1;
            }
            // int.Parse throws on non-numeric input, which ends the process before any form is
            // shown.
            lintInstallationMode = int.Parse(args[0]);
            strNASInstallPath = args[1];

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // The message loop runs until Application.Exit. Hiding this form does not end it,
            // because it is the main form.
            System.Windows.Forms.Application.Run(SetupFlow.frmInstallDatabaseForm);
            if (bIsCancelSetup == false)
                return 0;
            else
                return -1;
        }
    }
}
