using System;

namespace Welvatec.LTAuditor.Windows.Auditing.Utilities
{
    /// <summary>
    /// Date and time texts, in the trace logs' stamp format (safe in file names).
    /// </summary>
    public static class PELNETODateTimeHelper
    {
        public const string DATETIMESTAMP = "yyyyMMddHHmmssff";

        public static string ToDateTimeString(DateTime dateTime)
        {
            return dateTime.ToString(DATETIMESTAMP);
        }

        public static string ToUTCDateTimeString(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(DATETIMESTAMP) + " UTC";
        }
    }
}
