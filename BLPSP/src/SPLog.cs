/*
 * Gives the SP component one shared trace log written to "SP.log" and governed by the
 * "SPTraceSwitch" switch, exposed through static members that forward to a single private
 * instance.
 */
using System;
using System.Diagnostics;

using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;

namespace BLPSP
{
	public class SPLog : PELNETOTraceLog
	{
		/// <summary>
		/// Created by the static initializer the first time the class is used; the private
		/// constructor keeps this the only instance.
		/// </summary>
		private static ITraceLog mobjTraceLogInstance  = new SPLog();
		
		private SPLog() : base("SP.log",new TraceSwitch("SPTraceSwitch","Native Event Log Arm")) {}

            public static TraceSwitch TraceLogSwitch
            {
                  get
                  {
                        return mobjTraceLogInstance.TraceLogSwitch;
                  }
            }

		public static void Log(string textToLog, TraceLevel traceLevelDesired)
		{
			  mobjTraceLogInstance.Log(textToLog, traceLevelDesired);
		}
		
		public static void Dispose()
		{
			  // Any error while disposing is swallowed so shutdown can continue.
			  try {mobjTraceLogInstance.Dispose();} catch {}
		}
	}
}
