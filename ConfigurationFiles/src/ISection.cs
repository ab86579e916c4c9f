/*
 * A section reads itself from a document or node and writes itself back.
 */
using System.Xml;

public interface ISection
{
	void Read (XmlDocument xmlDoc);
	
	void Read (XmlNode xmlNode);
	
	void Write (XmlDocument xmlDoc);

	bool Equals(object obj);
}
