using System;

namespace BLPFP
{
	/// <summary>
	/// An structural descriptor for an audited file process record.
	/// </summary>
	public class TELLENORAuditedFPRecord
	{
		#region Constructors
		public TELLENORAuditedFPRecord()
		{
		}
		#endregion

		#region Attributes 
		/// <summary>
		/// Strings start empty rather than null, so a record that is never filled still gives empty
		/// text.
		/// </summary>
		private string mstrFileName = String.Empty;
		private string mstrLineData = String.Empty;
		private int mintLineNumber;
		#endregion

		#region Properties
		public string FileName
		{
			get 
			{	
				return mstrFileName;
			}
			set 
			{	
				mstrFileName = value;
			}
		}

		/// <summary>
		/// Holds the full forwarded text, including the time and machine prefix added by
		/// PELNETOConvert.
		/// </summary>
		public string LineData
		{
			get 
			{	
				return mstrLineData;
			}
			set 
			{	
				mstrLineData = value;
			}
		}

		public int LineNumber
		{
			get 
			{	
				return mintLineNumber;
			}
			set 
			{	
				mintLineNumber = value;
			}
		}		

		#endregion
	}
}
