using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// COM interface of AutomaticSignInInfo
    /// </summary>
    [Guid("6293FF16-3B5F-41C4-8564-AB7B18F8BA43")]
    public interface IAutomaticSignInInfo
    {
        bool AutomaticSignIn { get; set; }
    }
}
