/*
 * Base for audit records that keeps their creation time and expands each "%cT" marker in a text by
 * asking the subclass for its replacement.
 */
using System;
using System.Text; 

namespace BrisaZa
{
	public abstract class TELLENORAuditDataRecord : Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory.PELNETODisposableObject
	{
	  /// <summary>
	  /// Taken when the object is constructed, as local time.
	  /// </summary>
	  private DateTime mdtCreated = DateTime.Now; 
  

		protected TELLENORAuditDataRecord()
		{ 
		}


    public DateTime Created
    { 
      get { return mdtCreated; }
    }


    public string SubstituteTokens(
            string textWithTokens)
    {
      string Result = textWithTokens;

      StringBuilder oText = new StringBuilder();

      try
      {
        int StartPos = 0;
        int TokPos = 0;
        int MaxPos = textWithTokens.Length;
        while (TokPos < MaxPos)
        {
          // Example: "a%cTb" yields "a", then SubstituteToken("%cT"), then "b" once the next
          // search finds nothing; empty input returns an empty string.
          TokPos = textWithTokens.IndexOf("%cT", StartPos);
          if (TokPos < 0) 
          { 
            oText.Append(textWithTokens.Substring(StartPos));
            return oText.ToString();
          }
          oText.Append(textWithTokens.Substring(StartPos, TokPos - StartPos));
          oText.Append(SubstituteToken(textWithTokens.Substring(TokPos, 3)));
          // Skips past the three marker characters so the replacement text is never searched
          // again.
          StartPos = TokPos + 3;
        }
        Result = oText.ToString();
      }
      catch (Exception)
      { 
        throw; 
      }
      return Result;
    } // SubstituteTokens

    

    protected abstract string SubstituteToken(
              string tokenName); 
	} // class TELLENORAuditDataRecord
}
