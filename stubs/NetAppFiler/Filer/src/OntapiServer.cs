// NetApp filer stand-in (stubs/NetAppFiler): answers the ONTAPI calls the project makes, XML over HTTP on
// 127.0.0.1:NETAPP_FILER_PORT, with basic authentication against NETAPP_FILER_USER/NETAPP_FILER_PASSWORD
// (HTTP 401 otherwise). Calls: cifs-share-list-iter-start (records, tag), cifs-share-list-iter-next (tag,
// maximum -> cifs-shares of cifs-share-info with share-name and mount-point, records) and
// cifs-share-list-iter-end (tag), from the share list (FilerSettings). Any other call fails with errno 13005.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace NetAppFilerStandIn
{
	public class OntapiServer
	{
		public const string XMLNS = "http://www.netapp.com/filer/admin";
		public const int EAPINOTFOUND = 13005;
		public const int EINVALIDINPUT = 13115;

		private HttpListener mListener = new HttpListener();
		/// <summary>The open share-list iterations: tag -> the shares not handed out yet.</summary>
		private Dictionary<string, Queue<KeyValuePair<string, string>>> mIterations = new Dictionary<string, Queue<KeyValuePair<string, string>>>();
		private int mintNextTag;

		public void Run()
		{
			FilerSettings.CreateShareFolders();
			mListener.Prefixes.Add("http://" + FilerSettings.Address + ":" + FilerSettings.Port + "/");
			mListener.Start();
			Console.WriteLine("NetApp filer stand-in " + FilerSettings.Name + " listening on " + FilerSettings.Address + ":" + FilerSettings.Port);
			while (true)
			{
				HttpListenerContext context = mListener.GetContext();
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("NetApp filer stand-in: " + e.Message);
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			if (!IsAuthorized(context.Request.Headers["Authorization"]))
			{
				context.Response.StatusCode = 401;
				context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Administrator\"");
				return;
			}
			XmlDocument request = new XmlDocument();
			request.Load(context.Request.InputStream);
			XmlElement api = null;
			foreach (XmlNode node in request.DocumentElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					api = (XmlElement)node;
					break;
				}
			}

			XmlDocument answer = new XmlDocument();
			XmlElement root = answer.CreateElement("netapp", XMLNS);
			root.SetAttribute("version", request.DocumentElement.GetAttribute("version"));
			answer.AppendChild(root);
			XmlElement results = answer.CreateElement("results", XMLNS);
			root.AppendChild(results);
			results.SetAttribute("status", "passed");
			string apiName = api == null ? string.Empty : api.LocalName;
			Console.WriteLine("ONTAPI " + apiName);
			lock (mIterations)
			{
				switch (apiName)
				{
					case "cifs-share-list-iter-start":
						string tag = (++mintNextTag).ToString();
						Queue<KeyValuePair<string, string>> shares = new Queue<KeyValuePair<string, string>>(FilerSettings.ReadShares());
						mIterations[tag] = shares;
						Add(results, "records", shares.Count.ToString());
						Add(results, "tag", tag);
						break;
					case "cifs-share-list-iter-next":
						Queue<KeyValuePair<string, string>> remaining;
						int maximum;
						if (!mIterations.TryGetValue(Input(api, "tag"), out remaining) || !int.TryParse(Input(api, "maximum"), out maximum))
						{
							Fail(results, EINVALIDINPUT, "Invalid or missing tag or maximum");
							break;
						}
						XmlElement list = Add(results, "cifs-shares", null);
						int count = 0;
						while (count < maximum && remaining.Count > 0)
						{
							KeyValuePair<string, string> share = remaining.Dequeue();
							XmlElement info = Add(list, "cifs-share-info", null);
							Add(info, "share-name", share.Key);
							Add(info, "mount-point", share.Value);
							count++;
						}
						Add(results, "records", count.ToString());
						break;
					case "cifs-share-list-iter-end":
						if (!mIterations.Remove(Input(api, "tag") ?? string.Empty))
						{
							Fail(results, EINVALIDINPUT, "Invalid or missing tag");
						}
						break;
					default:
						Fail(results, EAPINOTFOUND, "Unable to find API: " + apiName);
						break;
				}
			}
			byte[] body = new UTF8Encoding(false).GetBytes("<?xml version='1.0' encoding='UTF-8' ?>" + answer.OuterXml);
			context.Response.ContentType = "text/xml; charset=\"UTF-8\"";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		private static bool IsAuthorized(string header)
		{
			if (header == null || !header.StartsWith("Basic "))
			{
				return false;
			}
			string credentials;
			try
			{
				credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
			}
			catch (FormatException)
			{
				return false;
			}
			// The only login accepted is the single user and password pair from the settings,
			// unlike the filer it imitates, which checks its own user accounts.
			return credentials == FilerSettings.User + ":" + FilerSettings.Password;
		}

		private static string Input(XmlElement api, string name)
		{
			XmlElement input = api[name, XMLNS];
			return input == null ? null : input.InnerText;
		}

		private static XmlElement Add(XmlElement parent, string name, string text)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name, XMLNS);
			if (text != null)
			{
				element.InnerText = text;
			}
			parent.AppendChild(element);
			return element;
		}

		private static void Fail(XmlElement results, int errno, string reason)
		{
			results.RemoveAll();
			results.SetAttribute("status", "failed");
			results.SetAttribute("errno", errno.ToString());
			results.SetAttribute("reason", reason);
		}
	}
}
