/*
 * Tests IDKey records, buffer encryption in Encryption, and the ID files that Misc writes and
 * reads back. MakeIDKey builds every record with the same 64-digit hex key, so records differ only
 * in ID and name. The encryption test round-trips a buffer with and without compression, then
 * decrypts with a changed key. The file test writes two records to a MemoryStream, once plain and
 * once encrypted with a second IDKey whose Key is set directly, and reads them back through
 * ReadIDFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using USBClipboard;
using Xunit;

namespace USBClipboard.Tests
{
    /// <summary>
    /// IDKey, Encryption and the ID files that Misc writes and reads with them
    /// </summary>
    public class SharedTests
    {
        /// <summary>
        /// 64 hex digits, which IDKey turns into the 32-byte key that the first test checks.
        /// </summary>
        private const String KeyHex = "00112233445566778899AABBCCDDEEFF00112233445566778899AABBCCDDEEFF";

        /// <summary>
        /// Fails the test at once if SetIDKeyName refuses the parts, so every caller gets a record
        /// whose ID, key and name are set.
        /// </summary>
        private static IDKey MakeIDKey(String ID, String Name)
        {
            IDKey PC = new IDKey();
            Assert.True(PC.SetIDKeyName(ID, KeyHex, Name));
            return PC;
        }

        [Fact]
        public void IDKeyTextFormsReadBackAndInvalidPartsAreRefused()
        {
            IDKey PC = MakeIDKey("AB12cd34", "Office PC");
            Assert.Equal("AB12cd34", PC.IDText());
            Assert.Equal("Office PC", PC.NameText());
            Assert.Equal(KeyHex, PC.KeyText());
            Assert.Equal(32, PC.Key.Length);
            Assert.Contains("AB12cd34", PC.Text(true));
            Assert.DoesNotContain("AB12cd34", PC.Text(false));
            Assert.True(PC.Same(MakeIDKey("AB12cd34", "Office PC")));
            Assert.False(PC.Same(MakeIDKey("AB12cd35", "Office PC")));

            // Each refused call breaks one part: a seven-character ID, an ID with a
            // non-alphanumeric character, a key one digit short, a key with a non-hex digit, an
            // empty name, a name with a comma, and a 33-character name.
            Assert.False(PC.SetIDKeyName("AB12cd3", KeyHex, "Office PC"));
            Assert.False(PC.SetIDKeyName("AB12cd3!", KeyHex, "Office PC"));
            Assert.False(PC.SetIDKeyName("AB12cd34", KeyHex.Substring(1), "Office PC"));
            Assert.False(PC.SetIDKeyName("AB12cd34", KeyHex.Replace('A', 'G'), "Office PC"));
            Assert.False(PC.SetIDKeyName("AB12cd34", KeyHex, ""));
            Assert.False(PC.SetIDKeyName("AB12cd34", KeyHex, "Office, PC"));
            Assert.False(PC.SetIDKeyName("AB12cd34", KeyHex, new String('N', 33)));
            // The refused calls left the earlier name in place, so a failed SetIDKeyName does not
            // partly overwrite the record.
            Assert.Equal("Office PC", PC.NameText());

            Assert.Equal(Strings.IDKeyBadKey, IDKey.ErrorText(IDKey.Error.IDKEY_BAD_KEY));
            // A new IDKey with nothing set gives ID text that IsValidID rejects.
            Assert.False(IDKey.IsValidID(new IDKey().IDText()));
        }

        [Fact]
        public void EncryptionRoundTripsAndTheWrongKeyDoesNotGiveTheTextBack()
        {
            byte[] Text = Encoding.ASCII.GetBytes("Clipboard text that goes to the other PC.");
            byte[] Key = IDKey.FromHex(KeyHex);
            byte[] IV = Encryption.GetIV();
            Assert.Equal(Encryption.GetBlockSize(), IV.Length);

            // Runs the round trip without and with compression, each time on a clone so Text stays
            // intact for the comparisons.
            foreach (bool Compress in new bool[] { false, true })
            {
                byte[] Buffer = (byte[])Text.Clone();
                Assert.True(Encryption.EncryptBuffer(ref Buffer, IV, Key, true, Compress));
                Assert.NotEqual(Text, Buffer);
                Assert.True(Encryption.DecryptBuffer(ref Buffer, IV, Key, true, Compress));
                Assert.Equal(Text, Buffer);
            }

            byte[] Sent = (byte[])Text.Clone();
            Encryption.EncryptBuffer(ref Sent, IV, Key, true, false);
            byte[] WrongKey = (byte[])Key.Clone();
            WrongKey[0] ^= 1;
            // One bit of the key's first byte is flipped. Decryption then either throws
            // CryptographicException or gives bytes other than the text, and the test accepts
            // either outcome.
            try
            {
                Encryption.DecryptBuffer(ref Sent, IV, WrongKey, true, false);
                Assert.NotEqual(Text, Sent);
            }
            catch (CryptographicException)
            {
            }
        }

        [Fact]
        public void IDFilesAreWrittenAndReadBackPlainAndEncryptedSkippingInvalidLines()
        {
            List<IDKey> Keys = new List<IDKey> { MakeIDKey("AB12cd34", "Office PC"), MakeIDKey("ZZ99yy88", "Laptop") };

            MemoryStream Plain = new MemoryStream();
            Misc.WriteIDFile(Plain, Keys);
            byte[] PlainFile = Plain.ToArray();
            // Two invalid lines come before the file's two records. The result {2, 0} shows that
            // the bad lines are counted in neither number.
            byte[] WithBadLine = Encoding.ASCII.GetBytes("short\nAB12cd34,,00\n" + Encoding.ASCII.GetString(PlainFile));
            List<IDKey> Read = new List<IDKey>();
            Assert.Equal(new int[] { 2, 0 }, Misc.ReadIDFile(new MemoryStream(WithBadLine), Read));
            Assert.True(Read[0].Same(Keys[0]) && Read[1].Same(Keys[1]));
            // Reading the same file again into the already filled list gives {0, 2}. So the second
            // number counts records already present rather than added, and duplicates are not
            // appended.
            Assert.Equal(new int[] { 0, 2 }, Misc.ReadIDFile(new MemoryStream(PlainFile), Read));

            IDKey FileKey = new IDKey();
            FileKey.Key = IDKey.FromHex(KeyHex);
            MemoryStream Encrypted = new MemoryStream();
            // ReadIDFile must get the same 16-byte IV and FileKey that were used here. The next
            // check shows that a name does not appear in plain form in the output.
            Misc.WriteIDFile(Encrypted, Keys, new byte[16], FileKey);
            Assert.DoesNotContain("Office PC", Encoding.ASCII.GetString(Encrypted.ToArray()));
            Read = new List<IDKey>();
            Assert.Equal(new int[] { 2, 0 }, Misc.ReadIDFile(new MemoryStream(Encrypted.ToArray()), Read, new byte[16], FileKey));
            Assert.True(Read[0].Same(Keys[0]) && Read[1].Same(Keys[1]));
        }
    }
}
