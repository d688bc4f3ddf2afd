/*
 * Wraps a single automatic sign-in flag in a COM-creatable object that EnvironmentInfo exposes
 * through its AutomaticSignIn property. COM callers see it only via IAutomaticSignInInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// AutomaticSignInInfo class
    /// </summary>
    [ProgId("Elnerex.Library.AutomaticSignInInfo")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("AE6AE88C-9929-4a01-9645-7498BB351007")]
    public class AutomaticSignInInfo : IAutomaticSignInInfo
    {
        private bool _automaticSignIn;

        /// <summary>
        /// Defaults the flag to false, so an object created through COM reports no automatic
        /// sign-in until it is set.
        /// </summary>
        public AutomaticSignInInfo()
            : this(false)
        {
        }

        public AutomaticSignInInfo(bool automaticSignIn)
        {
            _automaticSignIn = automaticSignIn;
        }

        public bool AutomaticSignIn
        {
            get { return _automaticSignIn; }
            set { _automaticSignIn = value; }
        }
    }
}
