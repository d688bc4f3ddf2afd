using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// COM interface of PurchasedStatusInfo
    /// </summary>
    [Guid("37F80A50-AFCB-48D2-B72B-B1058F693119")]
    public interface IPurchasedStatusInfo
    {
        bool PurchasedStatus { get; set; }
    }
}
