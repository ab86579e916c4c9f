// Stand-in for NetApp.Manage.NaServer of the Manage ONTAP SDK (stubs/NetAppFiler): sends one ONTAPI call as XML
// over HTTP to a filer (POST to the filer's XML request servlet, basic authentication with the admin user and
// password) and returns the <results> element of the answer. Throws NaException on a refused login, a filer
// that cannot be reached, or an answer with status "failed". Only the members the project calls.
// On this machine the filer stand-in (NetAppFiler.exe) plays the filer; the filer's HTTP port 80 is the local
// port named by the setting NETAPP_FILER_PORT (env.sh) when it is set.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace NetApp.Manage
{
	public class NaServer
	{
		public enum SERVER_TYPE { FILER }
		public enum DEBUG_STYLE { NA_PRINT_DONT_PARSE }
		public enum TRANSPORT_TYPE { HTTP }
		public enum AUTH_STYLE { LOGIN_PASSWORD }

		/// <summary>The path of the filer's XML request servlet.</summary>
		public const string FILER_URL = "/servlets/netapp.servlets.admin.XMLrequest_filer";
		public const string XMLNS = "http://www.netapp.com/filer/admin";

		private string mstrServer;
		private int mintMajorVersion;
		private int mintMinorVersion;
		private string mstrUser = string.Empty;
		private string mstrPassword = string.Empty;

		public NaServer(string server, int majorVersion, int minorVersion)
		{
			mstrServer = server;
			mintMajorVersion = majorVersion;
			mintMinorVersion = minorVersion;
			Port = 80;
			ServerType = SERVER_TYPE.FILER;
			TransportType = TRANSPORT_TYPE.HTTP;
			Style = AUTH_STYLE.LOGIN_PASSWORD;
		}

		public SERVER_TYPE ServerType { get; set; }
		public DEBUG_STYLE DebugStyle { get; set; }
		public int Port { get; set; }
		public TRANSPORT_TYPE TransportType { get; set; }
		public AUTH_STYLE Style { get; set; }

		public void SetAdminUser(string user, string password)
		{
			mstrUser = user ?? string.Empty;
			mstrPassword = password ?? string.Empty;
		}

		/// <summary>Calls api with its inputs given as name/value pairs.</summary>
		public NaElement Invoke(string api, params string[] args)
		{
			NaElement request = new NaElement(api);
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				request.AddNewChild(args[i], args[i + 1]);
			}
			return InvokeElem(request);
		}

		public NaElement InvokeElem(NaElement request)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("netapp", XMLNS);
			root.SetAttribute("version", mintMajorVersion + "." + mintMinorVersion);
			doc.AppendChild(root);
			request.WriteTo(root);
			byte[] body = new UTF8Encoding(false).GetBytes("<?xml version='1.0' encoding='utf-8' ?>" + doc.OuterXml);

			int port = Port;
			string standInPort = Environment.GetEnvironmentVariable("NETAPP_FILER_PORT");
			if (port == 80 && !string.IsNullOrEmpty(standInPort))
			{
				port = int.Parse(standInPort);
			}
			HttpWebRequest http = (HttpWebRequest)WebRequest.Create("http://" + mstrServer + ":" + port + FILER_URL);
			http.Method = "POST";
			http.ContentType = "text/xml; charset=\"UTF-8\"";
			http.Timeout = 30000;
			http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(mstrUser + ":" + mstrPassword));

			XmlDocument answer = new XmlDocument();
			try
			{
				using (Stream requestStream = http.GetRequestStream())
				{
					requestStream.Write(body, 0, body.Length);
				}
				using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
				using (Stream responseStream = response.GetResponseStream())
				{
					answer.Load(responseStream);
				}
			}
			catch (WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;
				if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
				{
					throw new NaException("Authorization failed: the filer " + mstrServer + " refused the login of " + mstrUser, e);
				}
				throw new NaException("Unable to reach the filer " + mstrServer + ": " + e.Message, e);
			}
			catch (XmlException e)
			{
				throw new NaException("The filer " + mstrServer + " sent an answer that is not XML: " + e.Message, e);
			}

			XmlElement results = answer.DocumentElement == null ? null : answer.DocumentElement["results", XMLNS];
			if (results == null)
			{
				throw new NaException("The filer " + mstrServer + " sent no results for " + request.Name, 0);
			}
			if (results.GetAttribute("status") != "passed")
			{
				int errno;
				int.TryParse(results.GetAttribute("errno"), out errno);
				throw new NaException(results.GetAttribute("reason"), errno);
			}
			return NaElement.Read(results);
		}
	}
}
