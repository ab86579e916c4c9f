using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;
using System.Diagnostics;

namespace BLPFP
{
	/// <summary>
	/// A logging tool for the file processing audit
	/// </summary>
	public class FPLog : PELNETOTraceLog
	{
		#region Constructors
		/// <summary>
		/// Hides the default constructor.
		/// </summary>
		private FPLog() : base("FP.log", 
							   new TraceSwitch("FPTraceSwitch",
												"FileProcessing"))
		{
		}
		#endregion

		#region Attributes 
		/// <summary>
		/// Single shared instance; every static member forwards to it.
		/// </summary>
		private static ITraceLog mobjTraceLogInstance = new FPLog();
		#endregion

		#region Properties
		/// <summary>
		/// Retrieves the trace switch that indicates what tracing level we're using.
		/// </summary>
		public static TraceSwitch TraceLogSwitch
		{
			// Callers read this to skip building costly trace text when the level is lower.
			get 
			{	
				return mobjTraceLogInstance.TraceLogSwitch;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Writes to the log the specified test if the defined level is the same or inferior
		/// to the one defined in the configuration file.
		/// </summary>
		/// <param name="textToLog">The text to be placed into the log file.</param>
		/// <param name="traceLevelDesired">
		/// The trace level that was desired in the form of Error, Warning, Info, Verbose or Off.
		/// </param>
		public static void Log(string textToLog, TraceLevel traceLevelDesired)
		{
			// Filtering by level is left to the shared instance.
			mobjTraceLogInstance.Log(textToLog, traceLevelDesired);
		}

		/// <summary>
		/// Wraps the statement for disposing the object instance.
		/// </summary>
		public static void Dispose()
		{
			// Any error while disposing is swallowed, so shutdown never fails here.
			try
			{
				mobjTraceLogInstance.Dispose();
			}
			catch
			{
				// Don't worry, just return..
			}
		}
		#endregion
	}
}
