namespace BLPConfig
{
    /// <summary>
    /// Message categories sent as the syslog facility of a UDPMessage.
    /// </summary>
    public class Messagetypes
    {
        public enum MessageCategory
        {
            /// <summary>Lines of log files: facility 16, local0 (the event log entries go as 4, auth).</summary>
            blnFPLog = 16
        }
    }
}
