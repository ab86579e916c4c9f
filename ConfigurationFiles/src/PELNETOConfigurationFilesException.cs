/*
 * Exception type the configuration classes throw, mostly wrapping the underlying cause as its
 * inner exception. The protected serialization constructor and GetObjectData let instances be
 * serialized; no extra fields are added, so both defer to the base.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

[Serializable]
public class PELNETOConfigurationFilesException : System.Exception
{
	public PELNETOConfigurationFilesException()
	{}

	public PELNETOConfigurationFilesException(string strMessage)
		: base (strMessage)
	{}

	public PELNETOConfigurationFilesException(string strMessage, Exception innerException) 
		: base (strMessage, innerException)
	{}
	
	protected PELNETOConfigurationFilesException(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{}

	[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
	public override void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData (info, context);
	}
}
