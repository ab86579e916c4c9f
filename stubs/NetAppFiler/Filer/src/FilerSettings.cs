// NetApp filer stand-in (stubs/NetAppFiler): its settings (env.sh) and its CIFS share list.
// A share \\127.0.0.1\<name> is the folder /127.0.0.1/<name> (with MONO_IOMAP=all the code's UNC paths resolve
// there); its mount point is the path on the filer's volume that the ONTAPI share list reports for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace NetAppFilerStandIn
{
	public static class FilerSettings
	{
		/// <summary>The filer's address: it listens there, and its shares are the folders under /&lt;address&gt;.</summary>
		public const string Address = "127.0.0.1";

		public static int Port
		{
			get { return int.Parse(Setting("NETAPP_FILER_PORT", "18080")); }
		}

		public static string User
		{
			get { return Setting("NETAPP_FILER_USER", "root"); }
		}

		public static string Password
		{
			get { return Setting("NETAPP_FILER_PASSWORD", "netapp"); }
		}

		/// <summary>The filer's NetBIOS name, written as the computer of its audit records.</summary>
		public static string Name
		{
			get { return Setting("NETAPP_FILER_NAME", "FILER1"); }
		}

		/// <summary>The file holding the share list, one "name TAB mount point" a line.</summary>
		public static string SharesFile
		{
			get
			{
				string dataFolder = Setting("NETAPP_FILER_DATA",
					Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "NetAppFiler"));
				return Path.Combine(dataFolder, "shares.txt");
			}
		}

		/// <summary>The folder of a share: /127.0.0.1/&lt;share&gt;, i.e. \\127.0.0.1\&lt;share&gt;.</summary>
		public static string ShareFolder(string share)
		{
			return Path.Combine("/" + Address, share);
		}

		/// <summary>Where the filer saves its CIFS audit logs: \\127.0.0.1\etc$\log.</summary>
		public static string AuditLogFolder
		{
			get { return Path.Combine(ShareFolder("etc$"), "log"); }
		}

		/// <summary>The shares in list order; without a list file the filer has its admin share etc$ only.</summary>
		public static List<KeyValuePair<string, string>> ReadShares()
		{
			List<KeyValuePair<string, string>> shares = new List<KeyValuePair<string, string>>();
			if (!File.Exists(SharesFile))
			{
				shares.Add(new KeyValuePair<string, string>("etc$", "/vol/vol0/etc"));
				return shares;
			}
			foreach (string line in File.ReadAllLines(SharesFile))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0)
				{
					shares.Add(new KeyValuePair<string, string>(line.Substring(0, tab), line.Substring(tab + 1)));
				}
			}
			return shares;
		}

		/// <summary>Adds a share (or changes its mount point) and creates its folder.</summary>
		public static void AddShare(string name, string mountPoint)
		{
			List<KeyValuePair<string, string>> shares = ReadShares();
			shares.RemoveAll(s => string.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase));
			shares.Add(new KeyValuePair<string, string>(name, mountPoint));
			Directory.CreateDirectory(Path.GetDirectoryName(SharesFile));
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> share in shares)
			{
				lines.Add(share.Key + "\t" + share.Value);
			}
			File.WriteAllLines(SharesFile, lines.ToArray());
			CreateShareFolders();
		}

		/// <summary>Creates the folder of every share and the audit log folder.</summary>
		public static void CreateShareFolders()
		{
			foreach (KeyValuePair<string, string> share in ReadShares())
			{
				Directory.CreateDirectory(ShareFolder(share.Key));
			}
			Directory.CreateDirectory(AuditLogFolder);
		}

		private static string Setting(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}
	}
}
