/*
 * Declares credui.dll's credential prompt with the structure, flags and return codes it takes, so
 * managed code can ask for a proxy account. Callers pass StringBuilders sized by the two length
 * constants and check the result for NO_ERROR or ERROR_CANCELLED.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.MmPlayerExport {
    /// <summary>
    /// Windows' credential prompt (credui.dll), as Windows' API defines it, for signing in to a
    /// proxy that answers 407.
    /// </summary>
    internal static class AddInUtilities {
        /// <summary>
        /// 256 + 1 + 256 = 513 characters.
        /// </summary>
        public const int CRED_MAX_USERNAME_LENGTH = 256 + 1 + 256;
        public const int CREDUI_MAX_PASSWORD_LENGTH = 512 / 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CREDUI_INFO {
            /// <summary>
            /// Must hold the structure's marshalled size before the call.
            /// </summary>
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        [Flags]
        public enum CREDUI_FLAGS {
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
        }

        public enum CredUIReturnCodes {
            NO_ERROR = 0,
            /// <summary>
            /// Returned when the user dismisses the prompt.
            /// </summary>
            ERROR_CANCELLED = 1223,
        }

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        public static extern CredUIReturnCodes CredUIPromptForCredentials(ref CREDUI_INFO uiInfo, System.Text.StringBuilder targetName,
            IntPtr reserved1, int iError, System.Text.StringBuilder userName, int maxUserName, System.Text.StringBuilder password,
            int maxPassword, [MarshalAs(UnmanagedType.Bool)] ref bool pfSave, CREDUI_FLAGS flags);
    }
}
