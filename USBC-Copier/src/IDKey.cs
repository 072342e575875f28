using System;
using System.Text;

namespace USBClipboard
{
    /// <summary>
    /// The identity of one PC on the USB Clipboard device: its ID, its name and its encryption key
    /// </summary>
    public class IDKey
    {
        /// <summary>
        /// Results of checking the parts of an IDKey
        /// </summary>
        public enum Error
        {
            IDKEY_OK,
            IDKEY_BAD_ID,
            IDKEY_BAD_NAME,
            IDKEY_BAD_KEY
        }

        private const int SizeID = 8;       // USBClipboardDeviceInterface.SizeID
        private const int SizeName = 32;    // USBClipboardDeviceInterface.SizeInfo
        private const int SizeKey = 32;     // USBClipboardDeviceInterface.SizeKey

        public byte[] ID = new byte[SizeID];
        public byte[] Name = new byte[SizeName];
        public byte[] Key = new byte[SizeKey];

        /// <summary>
        /// The ID as text, one character a byte
        /// </summary>
        /// <returns>the ID's characters</returns>
        public String IDText()
        {
            return ToStringOfCharacters(ID);
        }

        /// <summary>
        /// The name as text, up to its first NUL
        /// </summary>
        /// <returns>the name's characters</returns>
        public String NameText()
        {
            String Text = ToStringOfCharacters(Name);
            int End = Text.IndexOf('\0');
            return (End < 0) ? Text : Text.Substring(0, End);
        }

        /// <summary>
        /// The key as text of hexadecimal digits
        /// </summary>
        /// <returns>two digits a byte of the key</returns>
        public String KeyText()
        {
            return ToStringOfHex(Key);
        }

        /// <summary>
        /// An ID is eight letters or digits
        /// </summary>
        /// <param name="ID">The ID's text</param>
        /// <returns>true if valid</returns>
        public static bool IsValidID(String ID)
        {
            if (ID == null || ID.Length != SizeID)
            {
                return false;
            }
            foreach (char C in ID)
            {
                if (C > 127 || !Char.IsLetterOrDigit(C))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A name has one to 32 printable characters and no comma, which separates the fields of an ID file
        /// </summary>
        /// <param name="Name">The name's text</param>
        /// <returns>true if valid</returns>
        public static bool IsValidName(String Name)
        {
            if (Name == null || Name.Length < 1 || Name.Length > SizeName)
            {
                return false;
            }
            foreach (char C in Name)
            {
                if (C < ' ' || C > 255 || C == ',')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A key is 32 bytes written as 64 hexadecimal digits
        /// </summary>
        /// <param name="Key">The key's text</param>
        /// <returns>true if valid</returns>
        public static bool IsValidKey(String Key)
        {
            if (Key == null || Key.Length != SizeKey * 2)
            {
                return false;
            }
            foreach (char C in Key)
            {
                if (Uri.IsHexDigit(C) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The user text for a check's result
        /// </summary>
        /// <param name="Result">The result of a check</param>
        /// <returns>the text from Strings</returns>
        public static String ErrorText(Error Result)
        {
            switch (Result)
            {
                case Error.IDKEY_BAD_ID:
                    return Strings.IDKeyBadID;
                case Error.IDKEY_BAD_NAME:
                    return Strings.IDKeyBadName;
                case Error.IDKEY_BAD_KEY:
                    return Strings.IDKeyBadKey;
                default:
                    return Strings.IDKeyOK;
            }
        }

        /// <summary>
        /// Describe this PC for the user
        /// </summary>
        /// <param name="ShowAdvanced">true to show the ID and the key as well as the name</param>
        /// <returns>the description</returns>
        public String Text(bool ShowAdvanced)
        {
            if (ShowAdvanced)
            {
                return "\"" + NameText() + "\" (ID " + IDText() + ", key " + KeyText() + ")";
            }
            return "\"" + NameText() + "\"";
        }

        /// <summary>
        /// Check whether another IDKey has the same ID, name and key
        /// </summary>
        /// <param name="Other">The IDKey to compare</param>
        /// <returns>true if all three are the same</returns>
        public bool Same(IDKey Other)
        {
            return Misc.Same(ID, Other.ID) && NameText() == Other.NameText() && Misc.Same(Key, Other.Key);
        }

        /// <summary>
        /// Set the ID, the key and the name from their texts, as IDText, KeyText and NameText write them
        /// </summary>
        /// <param name="ID">The ID's characters</param>
        /// <param name="Key">The key's hexadecimal digits</param>
        /// <param name="Name">The name's characters</param>
        /// <returns>false, and nothing set, if one is not valid</returns>
        public bool SetIDKeyName(String ID, String Key, String Name)
        {
            if (!IsValidID(ID) || !IsValidKey(Key) || !IsValidName(Name))
            {
                return false;
            }
            this.ID = FromString(ID);
            this.Key = FromHex(Key);
            this.Name = new byte[SizeName];
            FromString(Name).CopyTo(this.Name, 0);
            return true;
        }

        /// <summary>
        /// Convert text to bytes, one byte a character
        /// </summary>
        /// <param name="Text">The text</param>
        /// <returns>the bytes</returns>
        public static byte[] FromString(String Text)
        {
            byte[] Buffer = new byte[Text.Length];
            for (int i = 0; i < Text.Length; i++)
            {
                Buffer[i] = (byte)Text[i];
            }
            return Buffer;
        }

        /// <summary>
        /// Convert bytes to text, one character a byte
        /// </summary>
        /// <param name="Buffer">The bytes</param>
        /// <returns>the text</returns>
        public static String ToStringOfCharacters(byte[] Buffer)
        {
            StringBuilder Text = new StringBuilder(Buffer.Length);
            foreach (byte B in Buffer)
            {
                Text.Append((char)B);
            }
            return Text.ToString();
        }

        /// <summary>
        /// Convert text of hexadecimal digits to bytes, two digits a byte
        /// </summary>
        /// <param name="Text">The digits</param>
        /// <returns>the bytes</returns>
        public static byte[] FromHex(String Text)
        {
            byte[] Buffer = new byte[Text.Length / 2];
            for (int i = 0; i < Buffer.Length; i++)
            {
                Buffer[i] = Convert.ToByte(Text.Substring(i * 2, 2), 16);
            }
            return Buffer;
        }

        /// <summary>
        /// Convert bytes to text of hexadecimal digits, two digits a byte
        /// </summary>
        /// <param name="Buffer">The bytes</param>
        /// <returns>the digits</returns>
        public static String ToStringOfHex(byte[] Buffer)
        {
            StringBuilder Text = new StringBuilder(Buffer.Length * 2);
            foreach (byte B in Buffer)
            {
                Text.Append(B.ToString("X2"));
            }
            return Text.ToString();
        }
    }
}
