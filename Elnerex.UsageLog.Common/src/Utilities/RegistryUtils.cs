/*
 * Reads, writes and initializes registry values in the current-user or local-machine hive; the
 * hive-specific methods forward to three shared ones. Reads return null when the key or value is
 * absent. Writes create the key path if needed and turn any exception into a false result.
 * Initialization returns a stored value if there is one, and otherwise writes and returns the
 * default.
 */
using Microsoft.Win32;

namespace Elnerex.UsageLog.Common.Utilities
{
    public static class RegistryUtils
    {
        public static object ReadHkcuRegistryValue(string keyName, string valueName)
        {
            return ReadRegistryValue(Registry.CurrentUser, keyName, valueName);
        }

        public static object ReadHklmRegistryValue(string keyName, string valueName)
        {
            return ReadRegistryValue(Registry.LocalMachine, keyName, valueName);
        }

        public static object ReadRegistryValue(RegistryKey hive, string keyName, string valueName)
        {
            object result = null;

            // Opens the key read-only; a missing key gives null. Exceptions such as access denial
            // are not caught here.
            using (RegistryKey subKey = hive.OpenSubKey(keyName))
            {
                if(subKey != null)
                {
                    result = subKey.GetValue(valueName);
                }
            }

            return result;
        }

        public static bool WriteHkcuRegistryValue(string keyName, string valueName, object value, RegistryValueKind kind)
        {
            return WriteRegistryValue(Registry.CurrentUser, keyName, valueName, value, kind);
        }

        public static bool WriteHklmRegistryValue(string keyName, string valueName, object value, RegistryValueKind kind)
        {
            return WriteRegistryValue(Registry.LocalMachine, keyName, valueName, value, kind);
        }

        public static bool WriteRegistryValue(RegistryKey hive, string keyName, string valueName, object value, RegistryValueKind kind)
        {
            bool writeFlag = true;
            try
            {
                // CreateSubKey opens the key writable, creating any missing part of the path.
                using (RegistryKey subKey = hive.CreateSubKey(keyName))
                {
                    subKey.SetValue(valueName, value, kind);
                }
            }
            catch
            {
                // Any failure, such as no write access to the local-machine hive, is reported only
                // through the false result.
                writeFlag = false;
            }

            return writeFlag;
        }

        public static object InitializeHkcuRegistryValue(string keyName, string valueName, object defaultValue, RegistryValueKind kind)
        {            
            return InitializeRegistryValue(Registry.CurrentUser, keyName, valueName, defaultValue, kind);           
        }

        public static object InitializeHklmRegistryValue(string keyName, string valueName, object defaultValue, RegistryValueKind kind)
        {
            return InitializeRegistryValue(Registry.LocalMachine, keyName, valueName, defaultValue, kind);           
        }

        public static object InitializeRegistryValue(RegistryKey hive, string keyName, string valueName, object defaultValue, RegistryValueKind kind)
        {
            // The default is returned even if writing it fails. A stored value is returned
            // unchanged, whatever its type, so callers must cast it. For example, with no
            // UsageLogBufferSize stored, 50 is written as a DWord and a boxed 50 is returned.
            object value = defaultValue;
            object readValue = ReadRegistryValue(hive, keyName, valueName);
            if (readValue == null)
            {
                WriteRegistryValue(hive, keyName, valueName, defaultValue, kind);                
            } 
            else
            {
                value = readValue;
            }

            return value;
        }
    }
}
