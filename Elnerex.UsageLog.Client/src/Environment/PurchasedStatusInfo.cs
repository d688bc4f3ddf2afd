/*
 * Carries one purchased flag in a COM-creatable object. EnvironmentInfo holds it under
 * PurchasedState, and COM callers reach it through IPurchasedStatusInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// PurchasedStateInfo class
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("E5541FBB-17C5-4878-BD6C-55331C23F419")]
    [ProgId("Elnerex.Library.PurchasedStatusInfo")]
    public class PurchasedStatusInfo : IPurchasedStatusInfo
    {
        private bool _purchased;

        /// <summary>
        /// Defaults to false, so an unset instance reads as not purchased.
        /// </summary>
        public PurchasedStatusInfo()
            : this(false)
        {
        }

        public PurchasedStatusInfo(bool purchased)
        {
            _purchased = purchased;
        }

        public bool PurchasedStatus
        {
            get { return _purchased; }
            set { _purchased = value; }
        }
    }
}
