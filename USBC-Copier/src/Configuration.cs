using System;
using Microsoft.Win32;

namespace USBClipboard
{
	/// <summary>
	/// Configuration stuff (at this point Encryption or not)
	/// </summary>
	public class Configuration
	{
		/// <summary>
		/// Type of encryption to be used.
		/// </summary>
		public enum EncryptionType
		{
			CONFIGURATION_ENCRYPTION_NONE			= 0x00,		// no encryption at all!
			CONFIGURATION_ENCRYPTION_SINGLEKEY		= 0x01,		// AES symmetric cipher, single key
		};

		/// <summary>
		/// Compression to be used.
		/// </summary>
		public enum CompressionType
		{
			CONFIGURATION_COMPRESSION_NONE			= 0x00,		// no compression at all!
		};

		private const string RegEncryptionType			= "Encryption Type";
		private const string RegMaxTransferSize			= "Maximum Transfer Size";
		private const string RegBalloonOnOff			= "Enable Balloon Messages";
		private const string RegSupportTextFormatting	= "Support Text Formatting";

		public EncryptionType	ConfiguredEncryptionType	= EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY;
		public CompressionType	ConfiguredCompressionType;

		private bool			Compress					= false;
		
		private bool			Encrypt						= true;

		private const long		DefaultCopySizeMaximum		= 200000;

		public long				CopySizeMaximum				= DefaultCopySizeMaximum;

		public bool				UseBalloonMessages			= false;
		public bool				ShareFormatText				= false;	// text-only formats are shared as Unicode text only

	/// <summary>
		/// 
		/// </summary>
		internal Configuration()
		{
			ConfiguredEncryptionType	= EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY;
			CopySizeMaximum				= DefaultCopySizeMaximum;

			// check for settings in registry
			RegistryKey Key = null;
			if( RegistryAccess.OpenKey(false, "", ref Key, false) && Key.GetValue(RegEncryptionType) != null )
			{
				int value = Convert.ToInt32(Key.GetValue(RegEncryptionType).ToString());
				if( value >= 0 && value <= (int) EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY )
				{
					ConfiguredEncryptionType = (EncryptionType) value;
				}
				else
				{
					ConfiguredEncryptionType = EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY;
				}
			}
			if( Key != null )
			{
				Key.Close();
			}


			if( RegistryAccess.OpenKey(false, "", ref Key, false) )
			{
				// value already set?
				if( Key.GetValue(RegMaxTransferSize) != null )
				{
					// convert 8 Bytes into this number
					byte[] Bytes = (byte[]) Key.GetValue(RegMaxTransferSize);

					int MaxSize = Bytes.Length;
					if( MaxSize > 8 ) MaxSize = 8;

					CopySizeMaximum = 0;
					for( int i = 0; i < MaxSize; i++ )
					{
						CopySizeMaximum += Convert.ToInt64(Bytes[i] * Math.Pow(256, i));
					}
				}

				// balloon support
				if( Key.GetValue(RegBalloonOnOff) != null )
				{
					if( (int) Key.GetValue(RegBalloonOnOff) == 0 )
					{
						UseBalloonMessages = false;
					}
					else
					{
						UseBalloonMessages = true;
					}
				}

				// share format text
				if( Key.GetValue(RegSupportTextFormatting) != null )
				{
					if( (int) Key.GetValue(RegSupportTextFormatting) == 0 )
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

			// enforce for now! No restrictions!
			CopySizeMaximum = DefaultCopySizeMaximum;
		}   // Configuration();

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Encrypt"></param>
		/// <param name="Compress"></param>
		public Configuration( EncryptionType Encrypt, CompressionType Compress )
		{
			ConfiguredEncryptionType	= Encrypt;
			ConfiguredCompressionType	= Compress;
		}   // Configuration()

		/// <summary>
		/// 
		/// </summary>
		public bool Save()
		{
			// do not fail on Vista, these settings are local to the user
			RegistryKey Key = null;

			// write to registry, save last values
			if( Misc.IsUserAdmin() )
			{
				if( !RegistryAccess.CreateKey(false, "", ref Key) )
				{
					return false;
				}
				Key.SetValue(RegEncryptionType, (int) ConfiguredEncryptionType, RegistryValueKind.DWord);
			}

			if( Key == null && !RegistryAccess.CreateKey(false, "", ref Key) )
			{
				return false;
			}

			// maximum size; only 7 bytes, most significant Byte is Zero (always!)
			byte[]	Bytes		= new byte[8];
			long	MaxSizeTemp	= CopySizeMaximum;
			for( int i = 0; i < 8; i++ )
			{
				Bytes[i]	= (byte) (MaxSizeTemp % 256);
				MaxSizeTemp	/= 256;
			}

			Key.SetValue(RegMaxTransferSize, Bytes, RegistryValueKind.Binary);

			// balloon stuff
			Key.SetValue(RegBalloonOnOff, UseBalloonMessages, RegistryValueKind.DWord);

			// text formatting
			Key.SetValue(RegSupportTextFormatting, ShareFormatText, RegistryValueKind.DWord);
			Key.Close();

			return true;
		}   // Save()

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public EncryptionType Encryption()
		{
			return ConfiguredEncryptionType;
		}   // Encryption()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="NewType"></param>
		public void Encryption( EncryptionType NewType )
		{
			ConfiguredEncryptionType = NewType;
		}   // Encryption()

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool UseEncryption()
		{
			return Encrypt;
		}   // UseEncryption

		/// <summary>
		/// 
		/// </summary>
		/// <param name="OnOff"></param>
		public void UseEncryption( bool OnOff )
		{
			Encrypt = OnOff;
		}   // UseEncryption()

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public CompressionType Compression()
		{
			return ConfiguredCompressionType;
		}   // Compression()

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool UseCompression()
		{
			return Compress;
		}   // UseCompression()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="OnOff"></param>
		public void UseCompression( bool OnOff )
		{
			Compress = OnOff;
		}   // UseCompression()

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public long CopySizeLimit()
		{
			return CopySizeMaximum;
		}   // CopySizeLimit()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Size"></param>
		/// <returns></returns>
		public bool ExceedsCopyLimit( long Size )
		{
			if( CopySizeLimit() == 0 ) return false;
			if( Size > CopySizeLimit() ) return true;
			return false;
		}   // ExceedsCopyLimit()

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool UseBalloons()
		{
			return UseBalloonMessages;
		}   // UseBalloons()

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool ShareFormatWithText()
		{
			return ShareFormatText;
		}   // ShareFormatWithText()
	}   // Configuration
}   // namespace USBClipboard
