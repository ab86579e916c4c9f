using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace BLPServiceInstaller
{
	/// <summary>
	/// Registers and changes a Windows service through the service manager's command line, sc. Each
	/// call returns the Win32 code that sc ends with: 0 on success, e.g. 1073 when the service
	/// already exists, 1060 when it is not installed.
	/// </summary>
	public class PELNETOServiceInstaller
	{
		private const string SC_COMMAND = "sc";

		/// <summary>
		/// Creates the service, started automatically, under Local System or the account given.
		/// </summary>
		public int InstallService(TELLENORServiceInfo pudoServiceInfo)
		{
			return RunServiceControl("create " + Quote(pudoServiceInfo.ServiceName) + ServiceSettings(pudoServiceInfo));
		}

		/// <summary>
		/// Sets the executable, display name, start type and account of an installed service.
		/// </summary>
		public int ModifyServiceSettings(TELLENORServiceInfo pudoServiceInfo)
		{
			return RunServiceControl("config " + Quote(pudoServiceInfo.ServiceName) + ServiceSettings(pudoServiceInfo));
		}

		/// <summary>
		/// True when the service manager knows a service of this name, whichever executable it runs.
		/// </summary>
		public bool CheckServiceInstalled(string pstrExecutablePath, string pstrServiceName)
		{
			return RunServiceControl("qc " + Quote(pstrServiceName)) == 0;
		}

		/// <summary>
		/// The settings in sc's own argument style ("option= value"). Local System is sc's default
		/// account, written out so that a change back to it takes effect too.
		/// </summary>
		private string ServiceSettings(TELLENORServiceInfo pudoServiceInfo)
		{
			string lstrSettings = " binPath= " + Quote(pudoServiceInfo.ExecutablePath)
				+ " DisplayName= " + Quote(pudoServiceInfo.ServiceDisplayName) + " start= auto";

			if(pudoServiceInfo.IsLocalSystemAccount)
				return lstrSettings + " obj= LocalSystem";

			return lstrSettings + " obj= " + Quote(pudoServiceInfo.ServiceAccount) + " password= " + Quote(pudoServiceInfo.Password);
		}

		private static string Quote(string pstrValue)
		{
			return "\"" + pstrValue + "\"";
		}

		/// <summary>
		/// Runs sc with the arguments given and returns the Win32 code it ends with. sc prints the code
		/// in its "[SC] ... FAILED code:" line too, which is read first: an exit status keeps only the
		/// low 8 bits of the code on some systems.
		/// </summary>
		private int RunServiceControl(string pstrArguments)
		{
			Process loProcess = new Process();
			try
			{
				loProcess.StartInfo.FileName				= SC_COMMAND;
				loProcess.StartInfo.Arguments				= pstrArguments;
				loProcess.StartInfo.UseShellExecute			= false;
				loProcess.StartInfo.CreateNoWindow			= true;
				loProcess.StartInfo.RedirectStandardOutput	= true;
				loProcess.Start();
				Match loFailure = Regex.Match(loProcess.StandardOutput.ReadToEnd(), @"FAILED (\d+):");
				loProcess.WaitForExit();
				if(loProcess.ExitCode != 0 && loFailure.Success)
					return int.Parse(loFailure.Groups[1].Value);
				return loProcess.ExitCode;
			}
			finally
			{
				loProcess.Dispose();
			}
		}
	}
}
