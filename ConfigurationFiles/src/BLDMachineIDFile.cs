/// <summary>
/// Loads only the MachineID root child, as a TELLENORMachineIDSection; other elements reach the
/// base hook, get null, and are skipped.
/// </summary>
public class BLDMachineIDFile : BLDConfigurationFile
{
	public const string MACHINEID_NODE = "MachineID";
	public const string FileName = "MachineID.xml";

	public BLDMachineIDFile()
	{}

	protected override ISection GetSectionInstance(string sectionName)
	{
		switch (sectionName)
		{
			// Must match the node name that TELLENORMachineIDSection writes.
			case MACHINEID_NODE:
			{
				return new TELLENORMachineIDSection ();
			}
			default:
			{
				return base.GetSectionInstance (sectionName);
			}
		}
	}
}
