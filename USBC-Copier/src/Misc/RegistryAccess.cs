/*
 * Opens, creates and deletes the application key "SOFTWARE\<registry name>\USB Clipboard", or a
 * named subkey of it, under HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE. Writing under
 * HKEY_LOCAL_MACHINE requires an administrator. An opened key is handed out through a ref
 * parameter, and the caller must close it.
 */
using Microsoft.Win32;

namespace USBClipboard
{
    public class RegistryAccess
    {
        /// <summary>
        /// Always returns false, so every method uses ApplicationRegistryKey and never the
        /// Wow6432Node path.
        /// </summary>
        private static bool IsWow6432Node()
	    {
		    return false;
	    }

        private static string CompanyBrandName = Strings.RegistryName;
        private static string ApplicationName = "USB Clipboard";
        private static string ApplicationRegistryKey = @"SOFTWARE\" + CompanyBrandName + @"\" + ApplicationName;
        private static string ApplicationRegistryKey64 = @"SOFTWARE\Wow6432Node\" + CompanyBrandName + @"\" + ApplicationName;
   	
	    /// <summary>
	    /// Opens the application key for writing, or creates it if that fails, and returns it when
	    /// KeyName is empty. Otherwise it closes that key and creates or opens the subkey in its
	    /// place. Returns false for HKEY_LOCAL_MACHINE without administrator rights, or when either
	    /// key cannot be obtained.
	    /// </summary>
	    public static bool CreateKey(bool UserKey, string KeyName, ref RegistryKey Key)
	    {
		    if (UserKey == false && !Misc.IsUserAdmin())
			    return false;
		
		    string RegKeyName;
		    if (IsWow6432Node())
			    RegKeyName = ApplicationRegistryKey64;
		    else
			    RegKeyName = ApplicationRegistryKey;
		    RegistryKey RootKey;
		    if (UserKey)
			    RootKey = Registry.CurrentUser;
		    else
			    RootKey = Registry.LocalMachine;
		
		    if (OpenKey(UserKey, "", ref Key, true) == false)
			    Key = RootKey.CreateSubKey(RegKeyName);
		    if (Key == null)
			    return false;
		
		    if (KeyName.Length == 0)
			    return true; // the root key is created now

		    Key.Close();
		    Key = RootKey.CreateSubKey(RegKeyName + @"\" + KeyName);
		    if (Key == null)
			    return false;
		
		    return true;
	    }

	    /// <summary>
	    /// Any user may open keys under HKEY_LOCAL_MACHINE read-only, and only writing there needs
	    /// administrator rights. A named subkey is reached only after the application key itself
	    /// opens.
	    /// </summary>
	    public static bool OpenKey(bool UserKey, string KeyName, ref RegistryKey Key, bool ForWriting)
	    {
		    if ((UserKey == false) && ForWriting && (Misc.IsUserAdmin() == false))
			    return false;

		    string RegKeyName;
		    if (IsWow6432Node())
			    RegKeyName = ApplicationRegistryKey64;
    		else
	    		RegKeyName = ApplicationRegistryKey;
    		
		    RegistryKey RootKey;
    		if (UserKey)
	    		RootKey = Registry.CurrentUser;
    		else
	    		RootKey = Registry.LocalMachine;

		    Key = RootKey.OpenSubKey(RegKeyName, ForWriting);
    		if (Key == null)
	    		return false;

    		if (KeyName.Length > 0)
    		{
	    		Key.Close();
	    		Key = RootKey.OpenSubKey(RegKeyName + @"\" + KeyName, ForWriting);
		    	if (Key == null)
			    	return false;
		    }

		    return true;
	    }

   	    /// <summary>
   	    /// Deletes the subkey only after it has been opened and closed successfully. DeleteSubKey
   	    /// throws if the subkey has subkeys of its own.
   	    /// </summary>
   	    public static bool DeleteKey(bool UserKey, string KeyName)
	    {
		    if (UserKey == false && !Misc.IsUserAdmin())
			    return false;
		
		    string RegKeyName;
		    if (IsWow6432Node())
			    RegKeyName = ApplicationRegistryKey64;
		    else
			    RegKeyName = ApplicationRegistryKey;
		    RegistryKey RootKey;
		    if (UserKey)
			    RootKey =Registry.CurrentUser;
		    else
			    RootKey = Registry.LocalMachine;
		    RegistryKey SubKey = null;

		    if (OpenKey(UserKey, KeyName, ref SubKey, false))
		    {
			    SubKey.Close();
			    RootKey.DeleteSubKey(RegKeyName + @"\" + KeyName);
			    return true; // the registry entry was very much there
		    }
		
		    return false; // no registry key to delete
	    }
    }
}
