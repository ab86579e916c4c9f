/*
 * Holds an ordered list of ISection objects and moves it to and from an XML file whose root
 * element is Configuration. ReadAllSections rebuilds the list from the file, creating one section
 * per root child through the GetSectionInstance hook; this class's hook returns null, so only a
 * subclass loads anything. ReadSpecifiedSections instead lets sections already in the list pull
 * their data from the file. Write has each section append itself under a fresh root in list order,
 * then saves as UTF-8. Failures are rethrown as PELNETOConfigurationFilesException wrapping the
 * cause, after the reader or writer is closed.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Threading;

public class BLDConfigurationFile : IConfiguration
{
	protected const string CONFIGURATION_NODE = "Configuration";

	/// <summary>
	/// Sections in load or add order; that order decides the output order of Write and is compared
	/// by ==.
	/// </summary>
	private ArrayList udtsections = new ArrayList();

	public BLDConfigurationFile()
	{}

	/// <summary>
	/// Delegates to ReadAllSections, so the current list is replaced rather than merged.
	/// </summary>
	public virtual void Read(string strFileToRead)
	{
		ReadAllSections (strFileToRead);
	}

	public virtual void Write(string strFileToWrite)
	{
		XmlDocument xmlDoc = new XmlDocument();
		XmlTextWriter xmlWriter = null;

		try
		{
			// Starts from an empty Configuration root, so the saved file holds only what the
			// current sections write.
			xmlDoc.LoadXml ("<" + BLDConfigurationFile.CONFIGURATION_NODE + "></" + BLDConfigurationFile.CONFIGURATION_NODE + ">");

			foreach (ISection udtsection in udtsections)
			{
				udtsection.Write (xmlDoc);
			}
			
			// UTF8Encoding created with no arguments writes no byte-order mark.
			xmlWriter = new XmlTextWriter (strFileToWrite, new UTF8Encoding());
			xmlDoc.Save (xmlWriter);
			xmlWriter.Close ();
		}
		catch (Exception e)
		{
			// Errors from closing are swallowed so that the original exception is the one wrapped
			// and rethrown.
			try
			{
				if (xmlWriter != null)
				{
					xmlWriter.Close ();
				}
			}
			catch
			{}
			throw new PELNETOConfigurationFilesException ("BLDConfigurationFile::Write(): Error writing " + strFileToWrite, e);
		}
	}

	public virtual ArrayList Sections
	{
		get
		{
			// A read-only wrapper over the live list: callers see later changes but must use
			// AddSection, RemoveSection or ClearSections to make them.
			return ArrayList.ReadOnly (this.udtsections);
		}
	}

	public virtual void AddSection(ISection newSection)
	{
		if (newSection == null)
		{
			throw new PELNETOConfigurationFilesException ("BLDConfigurationFile::AddSection(): newSection is null");
		}

		try
		{
			// No duplicate check is made, so the same section object can be added twice.
			this.udtsections.Add (newSection);
		}
		catch (Exception e)
		{
			throw new PELNETOConfigurationFilesException ("BLDConfigurationFile::AddSection(): Error adding newSection", e);
		}
	}

	public virtual void RemoveSection(int sectionIndex)
	{
		try
		{
			// An out-of-range index surfaces as the wrapped exception.
			this.udtsections.RemoveAt (sectionIndex);
		}
		catch (Exception e)
		{
			throw new PELNETOConfigurationFilesException ("BLDConfigurationFile::RemoveSection(): Error removing section in index " + sectionIndex.ToString(), e);
		}
	}

	public virtual void ClearSections()
	{
		this.udtsections.Clear();
	}

	/// <summary>
	/// Equal when both are null, or when both hold the same number of sections and each pair at the
	/// same index is Equal; the same sections in a different order compare unequal. Unlike Equals,
	/// no runtime type check is made.
	/// </summary>
	public static bool operator == (BLDConfigurationFile configurationFile1, BLDConfigurationFile configurationFile2)
	{
		if (((object) configurationFile1 == null) && ((object) configurationFile2 == null))
		{
			return true;
		}
		if (((object) configurationFile1 == null) || ((object) configurationFile2 == null))
		{
			return false;
		}

		// Compare the number of sections.
		ArrayList configurationFile1Sections = configurationFile1.Sections;
		ArrayList configurationFile2Sections = configurationFile2.Sections;

		if(configurationFile1Sections.Count != configurationFile2Sections.Count)
		{
			return false;
		}

		// Compare the sections.
		for (int i=0;i<configurationFile1Sections.Count;i++)
		{
			if(!configurationFile1Sections[i].Equals(configurationFile2Sections[i]))
			{
				return false;
			}
		}

		return true;
	}

	public static bool operator != (BLDConfigurationFile configurationFile1, BLDConfigurationFile configurationFile2)
	{
		return !(configurationFile1 == configurationFile2);
	}

	/// <summary>
	/// Neither clears nor creates sections: each section already in the list searches the whole
	/// document for its own data, so callers add sections first. A missing file fails here instead
	/// of returning.
	/// </summary>
	public virtual void ReadSpecifiedSections(string strFileToRead)
	{
		XmlDocument xmlDoc = new XmlDocument();
		XmlTextReader xmlReader = null;

		try
		{
			xmlReader = new XmlTextReader (strFileToRead);
			// With no resolver, external resources such as DTDs are not fetched.
			xmlReader.XmlResolver = null;
			xmlReader.Read ();
			xmlDoc.Load (xmlReader);

			foreach (ISection udtsection in udtsections)
			{
				udtsection.Read (xmlDoc);
			}

			xmlReader.Close ();
		}
		catch (Exception e)
		{
			try
			{
				if (xmlReader != null)
				{
					xmlReader.Close ();
				}
			}
			catch
			{}
			throw new PELNETOConfigurationFilesException ("BLDConfigurationFile::Read(): Error reading " + strFileToRead, e);
		}
	}

	public virtual void ReadAllSections(string strFileToRead)
	{
		XmlDocument xmlDoc = new XmlDocument();
		XmlTextReader xmlReader = null;

		try
		{
			// Cleared first, so a missing file leaves the list empty and a failure part way keeps
			// only the sections read so far.
			udtsections.Clear();

			if (!File.Exists (strFileToRead))
			{
				return;
			}

			// Up to three attempts at creating the reader, 100 ms apart; an IOException on the
			// third is rethrown and then wrapped below.
			for(int tries=1; tries<=3; tries++)
			{
				try
				{
					xmlReader = new XmlTextReader(strFileToRead);
					break;
				}
				catch (IOException ioe)
				{
					if (tries == 3)
					{
						throw ioe;
					}
					Thread.Sleep (100);
				}
			}
			xmlReader.XmlResolver = null;
			xmlReader.Read();
			xmlDoc.Load (xmlReader);

			XmlNodeList xmlNL = xmlDoc.DocumentElement.ChildNodes;

			// Each direct child of the root is looked up by element name; names the hook does not
			// recognise give null and are skipped.
			foreach (XmlNode node in xmlNL)
			{
				ISection newSection = GetSectionInstance (node.Name);
				
				if (newSection != null)
				{
					newSection.Read (node);
					this.AddSection (newSection);
				}
			}
			xmlReader.Close ();
		}
		catch (Exception e)
		{
			try
			{
				if (xmlReader != null)
				{
					xmlReader.Close ();
				}
			}
			catch
			{}
			throw new PELNETOConfigurationFilesException ("BLDConfigurationFile::Read(): Error reading " + strFileToRead, e);
		}
	}

	/// <summary>
	/// The exact runtime type must match, so a subclass instance never equals a base instance here;
	/// the content comparison is left to ==.
	/// </summary>
	public override bool Equals(object obj)
	{
		// If parameter is null, return false.
		if (obj==null)
		{
			return false;
		}
		
		// If parameters are not the same type return false.
		if (obj.GetType()!=this.GetType())
		{
			return false;
		}

		return (this == (BLDConfigurationFile) obj);
	}

	public override int GetHashCode()
	{
		// From a value that == compares, so equal files hash alike.
		return this.udtsections.Count;
	}

	/// <summary>
	/// Override point that maps an element name to a new empty section; returning null skips that
	/// element.
	/// </summary>
	protected virtual ISection GetSectionInstance(string sectionName)
	{
		return null;
	}

	// DateTime Conversion
	public static string DateTimeToString(DateTime utcDateTime)
	{
		return utcDateTime.ToString ("yyyyMMddHHmmss");
	}

	/// <summary>
	/// Inverse of DateTimeToString; input not exactly in that 14-digit pattern makes ParseExact
	/// throw FormatException.
	/// </summary>
	public static DateTime StringDateTime(string utcDateTimeString)
	{	
		return DateTime.ParseExact (utcDateTimeString, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
	}
}
