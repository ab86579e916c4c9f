using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace Welvatec.LTAuditor.LogSender
{
	public class LogSender : ServiceBase
	{
		private System.ComponentModel.IContainer components;
		private PELNETOLaunchSubsys mPELNETOLaunchSubsys;
		private Thread mThreadLaunchSubsys;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "LogSender";
        }

        #endregion Component Designer generated code

        public LogSender()
		{
			this.InitializeComponent();
			this.mPELNETOLaunchSubsys = new PELNETOLaunchSubsys();
		}

		static void Main()
		{
			ServiceBase[] ServicesToRun = new ServiceBase[] { new LogSender() };
			// Run blocks until the service stops.
			ServiceBase.Run(ServicesToRun);
		}
        /// <summary>
        /// Starts the launch subsystem on its own thread
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            //path to the executable binary for the service.
            this.mPELNETOLaunchSubsys.AsmPath = Application.StartupPath;
            // AsmPath is set before the thread starts so Start can read it. Start runs on its own
            // thread so OnStart returns to the service controller without waiting for it.
            mThreadLaunchSubsys = new Thread(new ThreadStart(mPELNETOLaunchSubsys.Start));
            mThreadLaunchSubsys.Name = "LogSender";
            mThreadLaunchSubsys.Start();
        }

        protected override void OnStop()
        {
            try
            {
                try
                {
                    // Any exception from Stop is discarded so the stop still completes.
                    this.mPELNETOLaunchSubsys.Stop();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Cleared whether or not Stop threw. Only the constructor creates this instance,
                // and OnStart does not recreate it.
                this.mPELNETOLaunchSubsys = null;
            }
        }
	}
}
