namespace BLPSecurityUtility.BLPCryptoUtility
{
    public static class Functions
    {
        /// <summary>
        /// Days left on the licence. The product has no licence facility, so no licence is
        /// installed: 0.
        /// </summary>
        public static int LicenseRemainingDays
        {
            get { return 0; }
        }
    }
}
