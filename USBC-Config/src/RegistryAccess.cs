/*
 * Opens, creates and deletes keys under SOFTWARE\<Strings.RegistryName>\USB Clipboard in
 * HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE, chosen by UserKey. Each method refuses machine-wide
 * writes unless Misc.IsUserAdmin is true. It then works on the base key, or on an optional KeyName
 * subkey below it. Keys returned through the ref parameter stay open and the caller must close
 * them.
 */
using System;
using Microsoft.Win32;

namespace USBClipboard
{
    public class RegistryAccess
    {
        private static String CompanyBrandName = Strings.RegistryName;
        private static String ApplicationName = "USB Clipboard";
        private static String ApplicationRegistryKey = @"SOFTWARE\" + CompanyBrandName + @"\" + ApplicationName;
        /// <summary>
        /// IsWow6432Node returns false, so each method below resolves to ApplicationRegistryKey
        /// rather than this path.
        /// </summary>
        private static String ApplicationRegistryKey64 = @"SOFTWARE\Wow6432Node\" + CompanyBrandName + @"\" + ApplicationName;

        private static Boolean IsWow6432Node()
        {
            return false;
        }

        /// <summary>
        /// Makes sure the base key exists by opening it for writing or creating it. If KeyName is
        /// given, closes the base key and creates or opens that subkey instead, since CreateSubKey
        /// also opens an existing key. On true, Key is a writable key the caller must close.
        /// </summary>
        public static Boolean CreateKey(Boolean UserKey, String KeyName, ref RegistryKey Key)
        {
            if (!UserKey && !Misc.IsUserAdmin())
            {
                return false;
            }

            String applicationRegistryKey = (IsWow6432Node()) ? ApplicationRegistryKey64 : ApplicationRegistryKey;
            RegistryKey rootKey = (UserKey) ? Registry.CurrentUser : Registry.LocalMachine;
            if (!OpenKey(UserKey, "", ref Key, true))
            {
                Key = rootKey.CreateSubKey(applicationRegistryKey);
            }

            if (Key == null)
            {
                return false;
            }
            if (KeyName.Length == 0)
            {
                return true;
            }

            Key.Close();
            Key = rootKey.CreateSubKey(applicationRegistryKey + @"\" + KeyName);
            return (Key != null);
        }

        /// <summary>
        /// Opens the base key and, when KeyName is non-empty, replaces it with that subkey. A
        /// missing key returns false with Key null. Reading the machine hive needs no admin rights;
        /// only writing does.
        /// </summary>
        public static Boolean OpenKey(Boolean UserKey, String KeyName, ref RegistryKey Key, Boolean ForWriting)
        {
            if (!UserKey && ForWriting && !Misc.IsUserAdmin())
            {
                return false;
            }

            String applicationRegistryKey = (IsWow6432Node()) ? ApplicationRegistryKey64 : ApplicationRegistryKey;
            RegistryKey rootKey = (UserKey) ? Registry.CurrentUser : Registry.LocalMachine;
            Key = rootKey.OpenSubKey(applicationRegistryKey, ForWriting);
            if (Key == null)
            {
                return false;
            }
            if (KeyName.Length > 0)
            {
                Key.Close();
                Key = rootKey.OpenSubKey(applicationRegistryKey + @"\" + KeyName, ForWriting);
                if (Key == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the subkey read-only just to confirm it exists, then deletes it through the root
        /// key. DeleteSubKey throws if the key still has subkeys, and nothing here catches it.
        /// </summary>
        public static Boolean DeleteKey(Boolean UserKey, String KeyName)
        {
            if (!UserKey && !Misc.IsUserAdmin())
            {
                return false;
            }

            String applicationRegistryKey = (IsWow6432Node()) ? ApplicationRegistryKey64 : ApplicationRegistryKey;
            RegistryKey rootKey = (UserKey) ? Registry.CurrentUser : Registry.LocalMachine;
            RegistryKey Key = null;
            if (OpenKey(UserKey, KeyName, ref Key, false))
            {
                Key.Close();
                rootKey.DeleteSubKey(applicationRegistryKey + @"\" + KeyName);
                return true;
            }
            return false;
        }
    }
}
