// Stand-in for NetApp.Manage.NaElement of the Manage ONTAP SDK (stubs/NetAppFiler): one element of an ONTAPI
// request or answer, a name with either text content or child elements. Only the members the project calls.
using System;
using System.Collections;
using System.Xml;

namespace NetApp.Manage
{
	public class NaElement
	{
		private string mstrName;
		private string mstrContent;
		private ArrayList marlChildren = new ArrayList();

		public NaElement(string name)
		{
			mstrName = name;
		}

		public NaElement(string name, string content) : this(name)
		{
			mstrContent = content;
		}

		public string Name
		{
			get { return mstrName; }
		}

		public string Content
		{
			get { return mstrContent; }
			set { mstrContent = value; }
		}

		public void AddChildElement(NaElement child)
		{
			marlChildren.Add(child);
		}

		public void AddNewChild(string name, string content)
		{
			AddChildElement(new NaElement(name, content));
		}

		/// <summary>The child elements, in document order (an empty list when there are none).</summary>
		public ArrayList GetChildren()
		{
			return marlChildren;
		}

		/// <summary>The first child of that name, or null.</summary>
		public NaElement GetChildByName(string name)
		{
			foreach (NaElement child in marlChildren)
			{
				if (child.Name == name)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>The text of the first child of that name, or null when there is no such child.</summary>
		public string GetChildContent(string name)
		{
			NaElement child = GetChildByName(name);
			return child == null ? null : child.Content;
		}

		public int GetChildIntValue(string name, int defaultValue)
		{
			string content = GetChildContent(name);
			int value;
			return (content != null && int.TryParse(content, out value)) ? value : defaultValue;
		}

		internal void WriteTo(XmlElement parent)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(mstrName, parent.NamespaceURI);
			if (mstrContent != null)
			{
				element.InnerText = mstrContent;
			}
			foreach (NaElement child in marlChildren)
			{
				child.WriteTo(element);
			}
			parent.AppendChild(element);
		}

		internal static NaElement Read(XmlElement element)
		{
			NaElement result = new NaElement(element.LocalName);
			bool hasChildElements = false;
			foreach (XmlNode node in element.ChildNodes)
			{
				if (node is XmlElement)
				{
					hasChildElements = true;
					result.AddChildElement(Read((XmlElement)node));
				}
			}
			if (!hasChildElements)
			{
				result.mstrContent = element.InnerText;
			}
			return result;
		}
	}
}
