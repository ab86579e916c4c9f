// NetApp filer stand-in (stubs/NetAppFiler): the program.
//   NetAppFiler.exe serve                       answers ONTAPI on 127.0.0.1:NETAPP_FILER_PORT until stopped
//   NetAppFiler.exe share <name> <mount point>  adds a CIFS share (folder /127.0.0.1/<name>)
//   NetAppFiler.exe audit <file | ->            saves the CIFS audit log of the accesses listed in the file
//                                               (or stdin), one "eventid|time|user|domain|sid|client|path|accesses"
//                                               a line, as \\127.0.0.1\etc$\log\adtlog.<stamp>.evt
using System;
using System.Collections.Generic;
using System.IO;

namespace NetAppFilerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			try
			{
				if (args.Length == 1 && args[0] == "serve")
				{
					new OntapiServer().Run();
					return 0;
				}
				if (args.Length == 3 && args[0] == "share")
				{
					FilerSettings.AddShare(args[1], args[2]);
					Console.WriteLine(@"\\" + FilerSettings.Address + @"\" + args[1] + " -> " + args[2] + " (" + FilerSettings.ShareFolder(args[1]) + ")");
					return 0;
				}
				if (args.Length == 2 && args[0] == "audit")
				{
					TextReader input = args[1] == "-" ? Console.In : new StreamReader(args[1]);
					List<AuditAccess> accesses = new List<AuditAccess>();
					string line;
					while ((line = input.ReadLine()) != null)
					{
						if (line.Trim().Length > 0 && !line.StartsWith("#"))
						{
							accesses.Add(AuditAccess.Parse(line.Trim()));
						}
					}
					Console.WriteLine(EvtFileWriter.WriteAuditLog(accesses));
					return 0;
				}
				Console.Error.WriteLine("usage: NetAppFiler.exe serve | share <name> <mount point> | audit <file | ->");
				return 2;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("NetAppFiler: " + e.Message);
				return 1;
			}
		}
	}
}
