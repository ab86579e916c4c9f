/*
 * Holds one machine's identity record (machine GUID, port number, workspace GUID, install type and
 * install directory) and maps it to a MachineID element with one child per field. Read either
 * finds the first MachineID element in a document or walks a given node's children by name;
 * unknown children are ignored and absent ones leave the current values. Write builds the element
 * and appends it under the document root, so that root must exist first. Equality compares all
 * five fields, while hashing uses only the machine GUID.
 */
using System;
using System.Xml;

public class TELLENORMachineIDSection : ISection
{
	private const string SECTION_NODE = "MachineID";	
	protected const string GUID_NODE= "Guid";
	protected const string PORTNUMBER_NODE= "PortNumber";
	protected const string WORKSPACEGUID_NODE= "WorkspaceGuid";
	protected const string INSTALLTYPE_NODE= "InstallType";
	protected const string INSTALLDIR_NODE = "InstallDir";

	/// <summary>
	/// Defaults to 0, the same value Read stores when the PortNumber text fails to parse.
	/// </summary>
	private int	mintPortNumber;

	private string mstrMachineGuid= string.Empty;
	private string mstrWorkspaceGuid= string.Empty;
	private InstallTypeEnum mInstallType = InstallTypeEnum.NotDefined;
	private string mstrInstallDir= string.Empty;

	public TELLENORMachineIDSection()
	{
	}

	public string MachineGuid
	{
		get
		{
			return this.mstrMachineGuid;
		}
		set
		{
			// Stored upper-cased under current-culture rules, so a GUID read in lower case
			// compares equal to its upper-case form; a null value throws here.
			this.mstrMachineGuid = value.ToUpper();
		}
	}

	public int PortNumber
	{
		get
		{
			return this.mintPortNumber;
		}
		set
		{
			this.mintPortNumber = value;
		}
	}

	public string WorkspaceGuid
	{
		get
		{
			return this.mstrWorkspaceGuid;
		}
		set
		{
			// Upper-cased for the same reason as MachineGuid.
			this.mstrWorkspaceGuid = value.ToUpper();
		}
	}

	public InstallTypeEnum InstallType
	{
		get
		{
			return mInstallType;
		}
		set
		{
			this.mInstallType = value;
		}
	}

	public string InstallDir
	{
		get
		{
			return this.mstrInstallDir;
		}
		set
		{
			this.mstrInstallDir = value;
		}
	}

	public virtual void Read (XmlDocument xmlDoc)
	{
		try
		{
			// Searches the whole document by tag name, so the first MachineID element at any depth
			// is used and later ones are ignored.
			XmlNodeList xmlNL = xmlDoc.GetElementsByTagName (SECTION_NODE);
			
			if(xmlNL.Count < 1)
			{
				// This throw lands in the catch below, so callers receive it wrapped inside a
				// second exception of the same type.
				throw new PELNETOConfigurationFilesException ("TELLENORMachineIDSection::Read(): Unexisting " + SECTION_NODE + " section");
			}
			
			Read (xmlNL[0]);
		}
		catch (Exception e)
		{
			throw new PELNETOConfigurationFilesException ("TELLENORMachineIDSection::Read(): Error reading the " + SECTION_NODE + " section", e);
		}
	}

	public virtual void Read (XmlNode xmlParentNode)
	{
		try
		{
            // Only direct children are examined; a child that appears twice overwrites the earlier
            // value, the last one winning.
            foreach (XmlNode node in xmlParentNode)
			{
				switch (node.Name)
				{
					case GUID_NODE:
					{
						this.MachineGuid = node.InnerText;
						break;
					}
					case PORTNUMBER_NODE:
					{
						try
						{
							// Any parse failure or overflow becomes 0: "abc" or "99999999999" both
							// give 0 rather than an error.
							this.PortNumber = Convert.ToInt32 (node.InnerText);
						}
						catch
						{
							this.PortNumber = 0;
						}
						break;
					}
					case WORKSPACEGUID_NODE:
					{
						this.WorkspaceGuid = node.InnerText;
						break;
					}
					case INSTALLTYPE_NODE:
					{
						try
						{
							// The cast does no range check: "1" gives Manager, "5" is stored as
							// the undeclared value 5, and non-numeric text such as "x" falls back
							// to NotDefined.
							this.InstallType = (InstallTypeEnum) Convert.ToInt32 (node.InnerText);
						}
						catch
						{
							this.InstallType = InstallTypeEnum.NotDefined;
						}
						break;
					}
					case INSTALLDIR_NODE:
					{
						this.InstallDir = node.InnerText;
						break;
					}
				}
			}
		}
		catch (Exception e)
		{
			throw new PELNETOConfigurationFilesException ("TELLENORMachineIDSection::Read(): Error reading the " + SECTION_NODE + " section", e);
		}
	}

	public virtual void Write (XmlDocument xmlDoc)
	{
		try
		{
			// Children are written in a fixed order, with InstallType as its integer, matching
			// what Read(XmlNode) parses back.
			XmlElement xmlNode = xmlDoc.CreateElement (SECTION_NODE);

			XmlElement xmlChildNode = xmlDoc.CreateElement (GUID_NODE);
			xmlChildNode.InnerText = this.MachineGuid;
			xmlNode.AppendChild (xmlChildNode);

			xmlChildNode = xmlDoc.CreateElement (PORTNUMBER_NODE);
			xmlChildNode.InnerText = this.PortNumber.ToString ();
			xmlNode.AppendChild (xmlChildNode);

			xmlChildNode = xmlDoc.CreateElement (WORKSPACEGUID_NODE);
			xmlChildNode.InnerText = this.WorkspaceGuid;
			xmlNode.AppendChild (xmlChildNode);

			xmlChildNode = xmlDoc.CreateElement (INSTALLTYPE_NODE);
			xmlChildNode.InnerText = ((int) this.InstallType).ToString ();
			xmlNode.AppendChild (xmlChildNode);

			xmlChildNode = xmlDoc.CreateElement (INSTALLDIR_NODE);
			xmlChildNode.InnerText = this.InstallDir;
			xmlNode.AppendChild (xmlChildNode);

			// DocumentElement must already exist; BLDConfigurationFile.Write creates the
			// Configuration root before calling this.
			xmlDoc.DocumentElement.AppendChild (xmlNode);
		}
		catch (Exception e)
		{
			throw new PELNETOConfigurationFilesException ("TELLENORManagerSection::Write(): Error creating the " + SECTION_NODE + " section", e);
		}
	}

	/// <summary>
	/// Strings are compared ordinally and case-sensitively, so InstallDir values differing only in
	/// case are unequal, while both GUIDs were already upper-cased when set.
	/// </summary>
	public static bool operator == (TELLENORMachineIDSection machineInfoSection1, TELLENORMachineIDSection machineInfoSection2)
	{
		if (((object) machineInfoSection1 == null) && ((object) machineInfoSection2 == null))
		{
			return true;
		}
		if (((object) machineInfoSection1 == null) || ((object) machineInfoSection2 == null))
		{
			return false;
		}
		// Compare GUID.
		if(machineInfoSection1.MachineGuid != machineInfoSection2.MachineGuid)
		{
			return false;
		}
	
		// Compare PortNumber.
		if(machineInfoSection1.PortNumber != machineInfoSection2.PortNumber)
		{
			return false;
		}

		// Compare WorkspaceGuid.
		if(machineInfoSection1.WorkspaceGuid != machineInfoSection2.WorkspaceGuid)
		{
			return false;
		}

		// Compare InstallType.
		if(machineInfoSection1.InstallType != machineInfoSection2.InstallType)
		{
			return false;
		}

		// Compare InstallDir.
		if(machineInfoSection1.InstallDir != machineInfoSection2.InstallDir)
		{
			return false;
		}

		return true;
	}

	public static bool operator != (TELLENORMachineIDSection machineInfoSection1, TELLENORMachineIDSection machineInfoSection2)
	{
		return !(machineInfoSection1 == machineInfoSection2);
	}

	/// <summary>
	/// The exact runtime type must match before == compares the five fields.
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

		return (this == (TELLENORMachineIDSection) obj);
	}

	public override int GetHashCode()
	{
		// From a value that == compares, so equal sections hash alike.
		return this.mstrMachineGuid.GetHashCode ();
	}
}
