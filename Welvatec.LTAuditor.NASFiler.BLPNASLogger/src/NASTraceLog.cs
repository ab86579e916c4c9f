/*
 * Writes timestamped trace lines to files in a TraceLogs folder beside the program's install
 * folder. When a configured lifetime in seconds is positive, it periodically copies each file to a
 * time-stamped archive and starts the file afresh. The static constructor fixes the folder and
 * starts one shared timer. The path-taking constructor opens its file there and adds the instance
 * to a shared list, which each timer tick walks, calling CreateNewLogFile. CreateNewLogFile and
 * WriteLine lock on the instance and share two flags: whether the writer is usable, and whether
 * anything was written since the last swap.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace Welvatec.LTAuditor.NASFiler.BLPNASLogger
{
	public class NASTraceLog : TextWriterTraceListener
	{
		public const string DATETIMESTAMP = "yyyyMMddHHmmssff"; 
		/// <summary>
		/// Holds only instances built with the single-path constructor, so the timer rotates no
		/// other instance.
		/// </summary>
		static ArrayList mobjTraceLogs			 = ArrayList.Synchronized(new ArrayList());
		static string mstrTraceLogsPath			 = string.Empty;
		static int	  mintTraceLogLifeTime		 = 0;
		static Timer   mobjTimer                 = null;
		
		public NASTraceLog()
		{

		}

		

		public NASTraceLog(System.IO.Stream stream) : base(stream)
		{

		}

		/// <summary>
		/// The static constructor has already set the folder, so strPath is a file name inside
		/// TraceLogs. The same joined path is kept in strLogFile for rotation.
		/// </summary>
		public NASTraceLog(string strPath)  :  base(mstrTraceLogsPath + strPath)
		{
			// Marks when the current file began; it names the archive made at the next swap.
			mstrCurrentTraceLogTimeStamp = ToDateTimeString(System.DateTime.Now);
			strLogFile					 = mstrTraceLogsPath + strPath;
			mobjTraceLogs.Add(this);
		}

		public NASTraceLog(System.IO.TextWriter writer) : base(writer)
		{
			this.Writer = writer;
		}

		public NASTraceLog(System.IO.Stream stream, string name) : base(stream, name)
		{

		}

		public NASTraceLog(string path, string name) : base(path, name)
		{

		}

		public NASTraceLog(System.IO.TextWriter writer, string name) : base(writer, name)
		{

		}

		static NASTraceLog()
		{
			AppSettingsReader aAppSettings = new AppSettingsReader();
			string strDllPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			// Cuts the last folder off the assembly's folder, e.g. "C:\App\bin" gives "C:\App", so
			// logs go to "C:\App\TraceLogs\".
			string strInstallationPath = strDllPath.Substring(0,strDllPath.LastIndexOf(Path.DirectorySeparatorChar, strDllPath.Length-1));
			mstrTraceLogsPath = strInstallationPath + "\\TraceLogs\\";
			if (!Directory.Exists(mstrTraceLogsPath))
			{
				Directory.CreateDirectory(mstrTraceLogsPath);
			}
			
			try
			{
				// Seconds to milliseconds: 3600 gives 3,600,000, so the timer first fires after an
				// hour and then hourly. Any failure reading the setting leaves rotation off.
				mintTraceLogLifeTime = WelneBex.NASAppSettings.NAS_LOG_LIFE_CYCLE * 1000;
			}
			catch
			{
				mintTraceLogLifeTime = 0;
			}
			if (mintTraceLogLifeTime > 0)
			{
				TimerCallback timerCallback = new TimerCallback(TraceLogTimer);
				mobjTimer = new System.Threading.Timer(timerCallback, null,mintTraceLogLifeTime , mintTraceLogLifeTime);
			}
		}

		
		private static void TraceLogTimer(object status)
		{
			try
			{
				// Any exception ends the pass, so the remaining logs wait for the next tick. The pass
				// goes over a copy of the list, to which new logs add themselves meanwhile.
				foreach (NASTraceLog objLog in mobjTraceLogs.ToArray())
				{
					
					objLog.CreateNewLogFile();											
				}
			}
			catch
			{}
		}

		string strLogFile									= string.Empty;
		string mstrCurrentTraceLogTimeStamp					= string.Empty;
		System.Text.StringBuilder strBuilderLogText			= new System.Text.StringBuilder("");
		/// <summary>
		/// False only while a swap has closed the writer and not yet opened a new one.
		/// </summary>
		bool bIsFileReleased								= true;
		/// <summary>
		/// Stays true until WriteLine writes after a swap; the archive of a period with no lines is
		/// deleted right after copying.
		/// </summary>
		bool mblnTheLogFileIsEmpty							= true;
		string strFilePath									= string.Empty;
		string mstrLogFileName								= string.Empty;
		string mstrCurrentTraceLogFileNameAndPath			= string.Empty;
		// Synchronized with WriteLine, so no line is written while the writer is swapped.
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void CreateNewLogFile()
		{
			try
			{
				// A swap that failed before is tried again, even with the log file gone.
				if (File.Exists(strLogFile) || !bIsFileReleased)
				{
					string strArchiveFileName = string.Empty;
					// E.g. "NAS.log" with timestamp T gives "NAST.log" in the same folder.
					strArchiveFileName = mstrTraceLogsPath + Path.GetFileNameWithoutExtension(strLogFile)+ mstrCurrentTraceLogTimeStamp + Path.GetExtension(strLogFile) ;
					File.Copy(strLogFile, strArchiveFileName );
					if (mblnTheLogFileIsEmpty)
					{
						File.Delete(strArchiveFileName );
					}
					
					
					bIsFileReleased		= false;
					Writer.Flush();
					Writer.Close();
					Writer.Dispose();
					File.Delete(strLogFile);


					Writer = new System.IO.StreamWriter(strLogFile, true);
					
					mblnTheLogFileIsEmpty = true;

					bIsFileReleased	    = true;
					mstrCurrentTraceLogTimeStamp = ToDateTimeString(DateTime.Now);
				}
			}
			catch(Exception e)
			{
				
				EventLog.WriteEntry("NetAppsTraceLog :: CreateNewLogFile",e.Message , EventLogEntryType.Error, 4071);
				if (!bIsFileReleased)
				{
					// The old writer is closed: lines go on into the log file, kept or new.
					Writer = new System.IO.StreamWriter(strLogFile, true);
					bIsFileReleased = true;
				}
			}
		}

		public static string ToDateTimeString(DateTime srcDateTime)
		{
			return srcDateTime.ToString(DATETIMESTAMP);
		}

		/// <summary>
		/// Passes text straight through, with no timestamp and no lock.
		/// </summary>
		public override void Write(string message)
		{
			base.Write(message);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void WriteLine(string message)
		{
			if (bIsFileReleased)
			{
				
				// Lines buffered while the writer was unusable go out first, each keeping its
				// earlier timestamp.
				if (this.strBuilderLogText.Length > 1)
				{
					base.WriteLine(this.strBuilderLogText.ToString());
					this.strBuilderLogText.Remove( 0, this.strBuilderLogText.Length);
				}
	
				base.Write(ToDateTimeString(DateTime.Now));
				base.Write(" -- ");
				base.WriteLine(message);
				this.Flush();
				mblnTheLogFileIsEmpty = false;
			}
			else
			{
				this.strBuilderLogText.Append(ToDateTimeString(DateTime.Now));
				this.strBuilderLogText.Append(" -- ");
				this.strBuilderLogText.AppendLine(message); 
			}
		}
	
		/// <summary>
		/// A false switch drops the line without writing or buffering it.
		/// </summary>
		public void WriteLine(bool bIsLogActive, string message) 
		{ 
			if (bIsLogActive)
			{
				WriteLine(message); 
			}
		}
	}
}
