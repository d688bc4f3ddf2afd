/*
 * Reports whether the machine has an internet connection by calling WinINet's
 * InternetGetConnectedState. Also offers a power check that always returns true.
 */
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Common
{
    public static class SystemStatus
    {
        #region Constants
        /// <summary>
        /// Bit values of the connection flags that InternetGetConnectedState writes.
        /// </summary>
        public enum InetConnState
        {
            modem = 0x1,
            lan = 0x2,
            proxy = 0x4,
            ras = 0x10,
            offline = 0x20,
            configured = 0x40
        }

        #endregion

        #region Methods

        [DllImport("wininet.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool InternetGetConnectedState(ref int lpSFlags, int dwReserved);
        public static bool IsConnected()
        {
            int flags = 0;
            // Only the call's return value decides the result; the flags it fills in are
            // discarded.
            if (InternetGetConnectedState(ref flags, 0))
            {
                return true;
            }

            return false;
        }

        public static bool IsPowered()
        {
            return true;
        }
        #endregion

    }
}
