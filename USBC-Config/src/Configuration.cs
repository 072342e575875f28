using System;
using Microsoft.Win32;

namespace USBClipboard
{
    /// <summary>
    /// This class contains all the configuration information we maintain for this application
    /// </summary>
    public class Configuration
    {
        // Define the Registry strings.
        private const string RegEncryptionType = "Encryption Type";
        private const string RegMaxTransferSize = "Maximum Transfer Size";
        private const string RegBalloonOnOff = "Enable Balloon Messages";
        private const string RegSupportTextFormatting = "Support Text Formatting";

        /// <summary>
        /// Enum for values of EncryptionType
        /// </summary>
        public enum EncryptionType
        {
            CONFIGURATION_ENCRYPTION_NONE = 0,      // OBSOLETE
            CONFIGURATION_ENCRYPTION_SINGLEKEY = 1, // Encrypt using a single one-time key
        }

        /// <summary>
        /// Enum for values of CompressionType
        /// </summary>
        public enum CompressionType
        {
            CONFIGURATION_COMPRESSION_NONE = 0,     // OBSOLETE
           }

        public EncryptionType     ConfiguredEncryptionType;
        public CompressionType    ConfiguredCompressionType;

        // If Encryption is TRUE and ConfiguredEncryptionType doesn't
        // require a user provided key, default key is used
        private bool Encrypt = true;
        private bool Compress = false;

        // Maximum allowed bytes to send or receive
        // set to 0 for Unlimited
        private const long DefaultCopySizeMaximum = 200000;

        public long CopySizeMaximum = DefaultCopySizeMaximum;

        // Whether to use balloon messages or not
        public bool UseBalloonMessages;

        // Whether to share formatting along with copied text
        public bool ShareFormatText;

        /// <summary>
        /// Constructor that sets up a configuration from the registry
        /// </summary>
        internal Configuration()
        {
            // These defaults stand when the registry holds no value or the key cannot be opened.
            ConfiguredEncryptionType = EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY;
            CopySizeMaximum = DefaultCopySizeMaximum;

            // Check for Encryption type registry setting

            RegistryKey Key = null;
            if (RegistryAccess.OpenKey(false, "", ref Key, false) &&
                (null != Key.GetValue(RegEncryptionType)))
            {
                // The value goes through ToString, so a DWORD or a numeric string both parse.
                // Non-numeric text makes Convert.ToInt32 throw FormatException.
                int TempEncrypt = Convert.ToInt32(Key.GetValue(RegEncryptionType).ToString());
                // The upper bound is tied to the last enum member. A new encryption type needs
                // this range widened, or it falls back to SINGLEKEY.
                if (TempEncrypt >= 0 && TempEncrypt <= (int)EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY)
                {
                    ConfiguredEncryptionType = (EncryptionType)TempEncrypt;
                }
                else
                {
                    ConfiguredEncryptionType = EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY;
                }
            }
            // Key is closed here but reused by reference for the second OpenKey below.
            if (Key != null)
            {
                Key.Close();
            }

            // Check for other registry settings
            if (RegistryAccess.OpenKey(false, "", ref Key, false))
            {
                // Retrieve maximum transfer size
                if (null != Key.GetValue(RegMaxTransferSize))
                {
                    // The value must be REG_BINARY, or the cast throws InvalidCastException. Bytes
                    // are little endian, matching Save. For example, {0x40, 0x0D, 0x03} = 64 +
                    // 13*256 + 3*65536 = 200000.
                    byte[] MaximumTransferInDB = (byte[])Key.GetValue(RegMaxTransferSize);
                    int NumberOfBytes = MaximumTransferInDB.Length;

                    // Only allow a long to be specified in the configuration
                    if (NumberOfBytes > 8)
                    {
                        // Bytes past the eighth are ignored. Fewer than eight bytes are read as
                        // the low-order bytes of a smaller value.
                        NumberOfBytes = 8;
                    }

                    // Calculate the max copy in bytes
                    CopySizeMaximum = 0;
                    for (int i = 0; i < NumberOfBytes; i++)
                    {
                        // Math.Pow yields a double. If byte 7 is 0x80 or more, the term exceeds
                        // long range and Convert.ToInt64 throws OverflowException.
                        CopySizeMaximum += Convert.ToInt64(MaximumTransferInDB[i] * Math.Pow(256, i));
                    }
                }

                // Determine if we should use balloons
                if (null != Key.GetValue(RegBalloonOnOff))
                {
                    // The value must be a DWORD, since the (int) cast throws InvalidCastException
                    // for other kinds. Any nonzero value enables the option. When the value is
                    // absent, the field keeps its default of false.
                    if (0 == (int)Key.GetValue(RegBalloonOnOff))
                    {
                        UseBalloonMessages = false;
                    }
                    else
                    {
                        UseBalloonMessages = true;
                    }
                }
                
                // Check if we support formatted text
                if (null != Key.GetValue(RegSupportTextFormatting))
                {
                    // The same DWORD rule as the balloon setting applies here.
                    if (0 == (int)Key.GetValue(RegSupportTextFormatting))
                    {
                        ShareFormatText = false;
                    }
                    else
                    {
                        ShareFormatText = true;
                    }
                }
                Key.Close();
            }

            // Currently copy limit is left at default
            // No access to change it is provided
            CopySizeMaximum = DefaultCopySizeMaximum;
        }

        /// <summary>
        /// Constructor for a specific configuration
        /// </summary>
        /// <param name="Encrypt">One of the ConfigurationEncryptionType enum values</param>
        /// <param name="Compress">One of the ConfigurationCompressionType enum values</param>
        public Configuration(EncryptionType Encrypt, CompressionType Compress)
        {
            // Only the two types are set. CopySizeMaximum keeps its initializer of 200000,
            // UseBalloonMessages and ShareFormatText stay false, and nothing is read from the
            // registry.
            ConfiguredEncryptionType = Encrypt;
            ConfiguredCompressionType = Compress;
        }

        /// <summary>
        /// Save the current compression and encryption options to the registry for future use
        /// We use the local machine portion of the registry unless the current user is administrator
        /// </summary>
        /// <returns>true on success [even using the current user] and false on failure</returns>
        public bool Save()
        {
            // Save the newly configured settings
            // Only administrators can set the encryption settings, for non administrators, we just don't save
            // Its not an error. Save the rest of the settings

            RegistryKey Key = null;
            // Only administrators write the encryption type. Everyone else goes straight to the
            // shared settings below.
            if (Misc.IsUserAdmin())
            {
                // No admin priv means don't permit updating of the encryption setting
                if (!RegistryAccess.CreateKey(false, "", ref Key))
                {
                    return false;
                }
                // Save the encryption type
                Key.SetValue(RegEncryptionType, (int)ConfiguredEncryptionType, RegistryValueKind.DWord);
            }
            // Key is still null only on the non-administrator path, so the key is opened exactly
            // once either way.
            if (Key == null && !RegistryAccess.CreateKey(false, "", ref Key))
            {
                return false;
            }

            // Set Maximum Transfer size, a long converted to an array of 8 bytes
            // Putting bytes in little endian format - the least significant byte is stored in the set's lowest index
            // This is used when reading it back out as well
            byte[] MaximumTransferInDB = new byte[8];
            long TempCopyLimit = CopySizeMaximum;
            for (int i = 0; i < 8; i++)
            {
                // Least significant byte first, as the constructor reads it back. For example,
                // 200000 is stored as 40 0D 03 00 00 00 00 00.
                MaximumTransferInDB[i] = (byte)(TempCopyLimit % 256);
                TempCopyLimit /= 256;
            }

            // Save the maximum transfer size
            Key.SetValue(RegMaxTransferSize, MaximumTransferInDB, RegistryValueKind.Binary);

            // Save balloon setting
            Key.SetValue(RegBalloonOnOff, UseBalloonMessages, RegistryValueKind.DWord);
            // The bools are stored as DWORD 0 or 1, which the constructor reads back with an (int)
            // cast.
            Key.SetValue(RegSupportTextFormatting, ShareFormatText, RegistryValueKind.DWord);
            Key.Close();


            // Done
            return true;
        }

        /// <summary>
        /// Return the specified encryption type
        /// </summary>
        /// <returns>
        /// the encryption specified in the current configuration
        /// </returns>
        public EncryptionType Encryption()
        {
            return ConfiguredEncryptionType;
        }

        /// <summary>
        /// Replace the encryption type with a new specified encryption type
        /// This does not automatically save it in the configuration registry
        /// </summary>
        /// <param name="NewType">A new encryption type</param>
        public void Encryption(EncryptionType NewType)
        {
            ConfiguredEncryptionType = NewType;
        }

        /// <summary>
        /// Check whether encryption is enabled or not
        /// Note that this does not check whether the encryption type is valid
        /// </summary>
        /// <returns>true if encryption is enabled, otherwise false</returns>
        public bool UseEncryption()
        {
            return Encrypt;
        }

        /// <summary>
        /// Set the configuration to enable or disable encryption
        /// </summary>
        /// <param name="OnOff">true to enable encryption, false to disable</param>
        public void UseEncryption(bool OnOff)
        {
            Encrypt = OnOff;
        }

        /// <summary>
        /// Return the specified compression type
        /// </summary>
        /// <returns>the compression specified in the current configuration</returns>
        public CompressionType Compression()
        {
            return ConfiguredCompressionType;
        }

        /// <summary>
        /// Check whether compression is enabled or not
        /// </summary>
        /// <returns>true if compression is enabled, otherwise false</returns>
        public bool UseCompression()
        {
            return Compress;
        }


        /// <summary>
        /// Set the configuration to enable or disable compression
        /// </summary>
        /// <param name="OnOff">true to enable compression, false to disable</param>
        public void UseCompression(bool OnOff)
        {
            Compress = OnOff;
        }


        /// <summary>
        /// Check what the copy limit is currently set to
        /// </summary>
        /// <returns>the maximum allowed copy size</returns>
        public long CopySizeLimit()
        {
            return CopySizeMaximum;
        }

        /// <summary>
        /// Check if the specified size exceeds the copy limit
        /// </summary>
        /// <param name="Size">The size being checked</param>
        /// <returns>true if it exceeds the limit, false otherwise</returns>
        public bool ExceedsCopyLimit(long Size)
        {
            // A limit of 0 means unlimited, so no size exceeds it.
            if (CopySizeLimit() == 0)
            {
                return false;
            }
            else if (Size > CopySizeLimit())
            {
                // A size equal to the limit is still allowed.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Should we use balloon messages?
        /// </summary>
        /// <returns>true if yes, false otherwise</returns>
        public bool UseBalloons()
        {
            return UseBalloonMessages;
        }

       /// <summary>
        /// Should formatted text be shared or not?
       /// </summary>
       /// <returns>true if yes, false otherwise</returns>
        public bool ShareFormatWithText()
        {
            return ShareFormatText;
        }
    }
}
