/*
 * Builds the record sent for each event log entry, copying the entry's fields and composing the
 * Description text that BLBSP sends. The description starts with the first replacement string,
 * server name and event ID, then joins the entry's non-empty replacement strings with "|".
 */
using System;
using System.Diagnostics;

using Welvatec.LTAuditor.Windows.Auditing.Utilities;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;

using LannoVia;

namespace BLPSP
{
    internal class PELNETOConvert
    {
        #region Public Methods

        public PELNETOConvert()
        {
            }

        public TELLENORAuditedSPRecord Convert(TELLENOREventLogEntry udoEventLogEntry)
        {
            TELLENORAuditedSPRecord udoToReturn = new TELLENORAuditedSPRecord();                        

            udoToReturn.Category = udoEventLogEntry.Category;					
            udoToReturn.EventID = udoEventLogEntry.EventId;
            udoToReturn.EventLog = udoEventLogEntry.LogName;
            udoToReturn.LogDate = udoEventLogEntry.TimeWritten;
            udoToReturn.Origin = "SP";						
            udoToReturn.RecordNumber = (int)udoEventLogEntry.RecordNumber;
            udoToReturn.ServerName = udoEventLogEntry.MachineName;
            udoToReturn.Source = udoEventLogEntry.Source;
            udoToReturn.UserSID = udoEventLogEntry.UserSid;

		//Build the description string
		string strDesc;
		// Needs at least one replacement string; otherwise the indexer throws and the caller drops
		// the entry. The first string appears twice in the output, once here and once in the loop.
		strDesc=udoEventLogEntry.ReplacementStrings[0] + " " + udoToReturn.ServerName + " " + udoToReturn.EventID + " ";
		int loopcnt=0;
		foreach(string str in udoEventLogEntry.ReplacementStrings)
		{
			// Empty strings are skipped but still counted, so with strings "a", "", "b" on server
			// S1, event 5, the result is "a S1 5 a|b", and with "", "b" it is " S1 5 |b".
			if(str!="")
			{
				if(loopcnt==0)
					strDesc=strDesc + str;
				else
					strDesc=strDesc +  "|" + str;
			}
			loopcnt++;
		}

            udoToReturn.Description = strDesc;
            
		return udoToReturn;
        }
        #endregion		
    }
}
