/*
 * Contract for loading, saving and editing an ordered list of configuration sections.
 */
using System.Collections;

public interface IConfiguration
{
	void Read(string strFileToRead);
	
	void Write(string strFileToWrite);

	ArrayList Sections
	{
		get;
	}

	void AddSection (ISection newSection);

	void RemoveSection (int sectionIndex);

	void ClearSections ();
}
