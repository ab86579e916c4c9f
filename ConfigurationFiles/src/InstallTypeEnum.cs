/// <summary>
/// Installation role, stored in XML as its integer; -1 marks an unset or unparseable value.
/// </summary>
public enum InstallTypeEnum
{
	NotDefined=-1,
	Agent=0,
	Manager=1
}
