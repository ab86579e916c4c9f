using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BLPNASFilerHelper
{
    public class GetRemotemachinetime
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct TIME_OF_DAY_INFO
        {
            public int tod_elapsedt;
            public int tod_msecs;
            public int tod_hours;
            public int tod_mins;
            public int tod_secs;
            public int tod_hunds;
            public int tod_timezone;
            public int tod_tinterval;
            public int tod_day;
            public int tod_month;
            public int tod_year;
            public int tod_weekday;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetRemoteTOD(string UncServerName, out IntPtr BufferPtr);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// The current time of a remote machine (host name or IP address), in local time, read with
        /// NetRemoteTOD. Throws when the call fails (a Win32Exception with its error, or the
        /// platform's error where netapi32 does not exist).
        /// </summary>
        public static DateTime GetNetRemoteTOD(string pstrHost)
        {
            IntPtr ptrBuffer;
            int intResult = NetRemoteTOD("\\\\" + pstrHost, out ptrBuffer);
            if (intResult != 0)
            {
                throw new Win32Exception(intResult);
            }
            try
            {
                TIME_OF_DAY_INFO udoTimeOfDay = (TIME_OF_DAY_INFO)Marshal.PtrToStructure(ptrBuffer, typeof(TIME_OF_DAY_INFO));
                // The fields are the remote clock in GMT.
                return new DateTime(udoTimeOfDay.tod_year, udoTimeOfDay.tod_month, udoTimeOfDay.tod_day,
                    udoTimeOfDay.tod_hours, udoTimeOfDay.tod_mins, udoTimeOfDay.tod_secs, udoTimeOfDay.tod_hunds * 10,
                    DateTimeKind.Utc).ToLocalTime();
            }
            finally
            {
                NetApiBufferFree(ptrBuffer);
            }
        }
    }
}
