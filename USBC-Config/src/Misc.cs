/*
 * Static helpers for the USB Clipboard tools. They cover a prompt before killing other USBC-Copier
 * processes, number formatting with thousands separators and SI or IEC prefixes plus the reverse
 * parse, little-endian length fields and a counter-style IV, ID key lists read and written as
 * plain or encrypted text lines, Windows version and admin checks, and struct-to-byte marshalling.
 * The encrypted ID file reader and writer must start from the same Hash array, because NextIV
 * advances it in place once per line and both derive the cipher key through UndisguiseKey.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Cryptography;
using System.IO;

namespace USBClipboard
{
    /// <summary>
    /// Holds only static members and no fields, so each helper can be called on its own.
    /// </summary>
    class Misc
    {
        /// <summary>
        /// Returns true when no other USBC-Copier is running, or when the user agrees and the
        /// others are killed. Returns false if the user declines or killing fails. Caption only
        /// sets the message box title.
        /// </summary>
        public static bool AskAndTerminateCopierProcess(String Caption)
        {
            // Counts how many found processes are this one (0 or 1, since process Ids are unique),
            // so the comparison below works whether or not the current executable is itself named
            // USBC-Copier.
            int USBCopiers = 0;
            Process ThisProcess = Process.GetCurrentProcess();
            Process[] OtherProcesses = Process.GetProcessesByName("USBC-Copier");
            foreach (Process p in OtherProcesses)
            {
                if (p.Id == ThisProcess.Id)
                {
                    USBCopiers++;
                }
            }

            // More matches than self-matches means at least one other copier exists.
            if (OtherProcesses.Length > USBCopiers)
            {
                if (DialogResult.Yes == MessageBox.Show(Strings.StartNewCopier, Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
                {
                    return TerminateExistingUSBClipboard();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Kills every USBC-Copier process except the current one, and any exception thrown while
        /// listing or killing becomes a false result. Kill does not wait for the process to end.
        /// </summary>
        private static bool TerminateExistingUSBClipboard()
        {
            try
            {
                Process ThisProcess = Process.GetCurrentProcess();
                Process[] OtherProcesses = Process.GetProcessesByName("USBC-Copier");
                foreach (Process p in OtherProcesses)
                {
                    if (p.Id != ThisProcess.Id)
                    {
                        p.Kill();
                        System.Threading.Thread.Sleep(1);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }


        /// <summary>
        /// Divides Number by 1000 (SI) or 1024 (IEC) until it is at most 1199, prints the rest with
        /// thousands separators, then appends a space and a prefix chosen by the number of
        /// divisions. With SI, 1,600,000 goes to 1600, then to 1 with remainder 600, which rounds
        /// up to "2 M". When LargerThanOne is false the input is read as micro-units, so two
        /// divisions give the bare unit.
        /// </summary>
        public static String FormatWithMultipliers(long Number, bool LargerThanOne, bool UseIEC)
        {
            string s = "";
            bool isFirst = false;
            bool isLast = true;
            long n = Number;
            byte nMultipliers = 0;
            int modulus = (UseIEC) ? 1024 : 1000;
            long remainder = 0;

            //Add the optionals multipliers
            while (n > 1199)
            {
                // Only the remainder of the last division survives for rounding. Values from 1000
                // to 1199 stay unscaled and print as e.g. "1,199 ".
                remainder = n % modulus;
                n = n / modulus;
                nMultipliers++;
            }

            //Round off if necessary
            if (remainder > modulus / 2)
            {
                // Rounds up only when the dropped part is strictly above half: with SI, a last
                // remainder of 500 keeps 1,500,000 at "1 M", while 501 turns 1,501,000 into "2 M".
                n++;
            }

            // Same grouping loop as the public FormatWithCommas, applied to the scaled value.
            do
            {
                if (n < 1000)
                {
                    isFirst = true;
                }
                s = FormatWithCommas(n % 1000, isFirst, isLast) + s;
                n = n / 1000;
                isLast = false;
            }
            while (n > 0);

            if (LargerThanOne)
            {
                if (UseIEC)
                {
                    // Zero divisions still appends a space, so the result always ends in a space
                    // plus an optional prefix. More than six divisions shows "?".
                    switch (nMultipliers)
                    {
                        case 0: s += " "; break;
                        case 1: s += " Ki"; break;
                        case 2: s += " Mi"; break;
                        case 3: s += " Gi"; break;
                        case 4: s += " Ti"; break;
                        case 5: s += " Pi"; break;
                        case 6: s += " Ei"; break;
                        default: s += " ?"; break;
                    }
                }
                else
                {
                    switch (nMultipliers)
                    {
                        case 0: s += " "; break;
                        case 1: s += " k"; break;
                        case 2: s += " M"; break;
                        case 3: s += " G"; break;
                        case 4: s += " T"; break;
                        case 5: s += " P"; break;
                        case 6: s += " E"; break;
                        default: s += " ?"; break;
                    }
                }
            }
            else
            {
                // Small-value scale: zero divisions means micro, one milli, two the plain unit,
                // three kilo, and anything larger shows "?".
                switch (nMultipliers)
                {
                    case 0: s += " µ"; break;
                    case 1: s += " m"; break;
                    case 2: s += " "; break;
                    case 3: s += " k"; break;
                    default: s += " ?"; break;
                }
            }
            return s;
        }


        /// <summary>
        /// Builds the text from the lowest three digits upward: 1,234,567 yields "567", then
        /// "234,", then "1,", giving "1,234,567". The do-while runs once for zero, so zero prints
        /// as "0".
        /// </summary>
        public static String FormatWithCommas(long Number)
        {
            string s = "";
            bool isFirst = false;
            bool isLast = true;
            do
            {
                if (Number < 1000)
                {
                    isFirst = true;
                }
                s = FormatWithCommas(Number % 1000, isFirst, isLast) + s;
                Number = Number / 1000;
                isLast = false;
            }
            while (Number > 0);
            return s;
        }

        /// <summary>
        /// IsFirst marks the leftmost group, which gets no zero padding. IsLast marks the rightmost
        /// group, which gets no trailing comma. A middle group of 5 prints as "005,".
        /// </summary>
        private static String FormatWithCommas(long Number, bool IsFirst, bool IsLast)
        {
            if (IsFirst && IsLast)
            {
                return String.Format("{0}", Number);
            }
            if (IsFirst)
            {
                return String.Format("{0},", Number);
            }
            if (IsLast)
            {
                return String.Format("{0:000}", Number);
            }
            return String.Format("{0:000},", Number);
        }


        /// <summary>
        /// Compares lengths first, then compares byte by byte and returns at the first difference.
        /// A null array throws NullReferenceException.
        /// </summary>
        public static  bool Same(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Leaves only the digits in Value and returns them as a number, scaled by the first prefix
        /// letter E, P, T, G, M, K or k that appears after all digits. With UseIEC false, "12 M"
        /// leaves Value "12" and returns 12,000,000. With no digits it returns 0. Decimal points
        /// are dropped, so "1.5G" reads as 15 G.
        /// </summary>
        public static long StripNonNumerics(ref String Value, bool UseIEC)
        {
            //Strip the non-numeric characters
            char[] chars = Value.ToCharArray();
            long multiplier = (UseIEC) ? 1024 : 1000;
            long Factor = 0;
            long Result = 0;
            Value = "";

            for (int i = 0; i < chars.Length; i++)
            {
                if (Factor == 0)    //Only take the first multiplier
                {
                    // Lowercase m is not matched, so "12 m" returns 12.
                    if (chars[i] == 'E') Factor = multiplier * multiplier * multiplier * multiplier * multiplier * multiplier;
                    if (chars[i] == 'P') Factor = multiplier * multiplier * multiplier * multiplier * multiplier;
                    if (chars[i] == 'T') Factor = multiplier * multiplier * multiplier * multiplier;
                    if (chars[i] == 'G') Factor = multiplier * multiplier * multiplier;
                    if (chars[i] == 'M') Factor = multiplier * multiplier;
                    if (chars[i] == 'K') Factor = multiplier;
                    if (chars[i] == 'k') Factor = multiplier;
                }
                if (chars[i] >= '0' && chars[i] <= '9')
                {
                    Value += chars[i].ToString();
                    // A digit after the prefix letter sets Factor to -1, which cancels scaling and
                    // blocks any later letter, so "M12" and "1M2" both return the plain digits.
                    if (Factor != 0)
                    {
                        Factor = -1;
                    }
                }
            }
            if (Value.Length > 0)
            {
                // Convert.ToInt64 throws OverflowException when the digit string exceeds the long
                // range.
                Result = Convert.ToInt64(Value);
            }
            // Factor is 0 when no letter was seen and -1 when scaling was cancelled; both leave
            // Result unscaled.
            if (Factor > 0)
            {
                Result *= Factor;
            }
            return Result;
        }


        /// <summary>
        /// Compares against 5.1, so any later major or minor version also passes.
        /// </summary>
        public static bool IsWindowsXPOrLater()
        {
            OperatingSystem OS = Environment.OSVersion;
            Version OS_XP = new Version(5, 1);
            return (OS.Version >= OS_XP);
        }

        public static bool IsWindowsXP()
        {
            OperatingSystem OS = Environment.OSVersion;
            Version OS_XP1 = new Version(5, 1);
            Version OS_XP2 = new Version(5, 2);
            // Rebuilds a two-part version because Environment.OSVersion carries build and revision
            // numbers, and a Version with those never equals the two-part 5.1 or 5.2.
            Version OSVersion = new Version(OS.Version.Major, OS.Version.Minor);
            return (OSVersion == OS_XP1 || OSVersion == OS_XP2);
        }

        public static bool IsVista()
        {
            OperatingSystem OS = Environment.OSVersion;
            return OS.Version.Major == 6 && OS.Version.Minor == 0;
        }

        /// <summary>
        /// Reads an unsigned 32-bit little-endian value at Pos. The byte at Pos+3 is taken first as
        /// the most significant, so bytes 02 01 00 00 give 258. Pos advances by 4, so calls can be
        /// chained over a buffer. Buffer must reach index Pos+3.
        /// </summary>
        public static UInt32 GetLength(ref byte[] Buffer, ref UInt32 Pos)
        {
            UInt32 Length = 0;
            for (int i = 0; i < 4; i++)
            {
                Length = Length * 256 + Buffer[(Pos + 3) - i];
            }
            Pos += 4;
            return Length;
        }


        /// <summary>
        /// Inverse of GetLength: writes the lowest byte first, so 258 becomes 02 01 00 00, then
        /// advances Pos by 4.
        /// </summary>
        public static void SetLength(UInt32 Length, ref byte[] Buffer, ref UInt32 Pos)
        {
            for (int i = 0; i < 4; i++)
            {
                Buffer[Pos + i] = Convert.ToByte(Length % 256);
                Length = Length / 256;
            }
            Pos += 4;
        }

        /// <summary>
        /// Treats IV as a little-endian counter and adds one in place. Byte 0 is incremented, and
        /// each 255 that wraps to 0 carries into the next byte, so {255, 4} becomes {0, 5}. The
        /// same array is returned, so the caller's array changes as well.
        /// </summary>
        public static byte[] NextIV(ref byte[] IV)
        {
            int index = 0;
            while (IV[index++]++ == 255) 
            {
            }
            return IV;
        }


        /// <summary>
        /// Writes one line per key: ID, name and key text separated by commas. Closing the
        /// StreamWriter also closes FileStream.
        /// </summary>
        public static void WriteIDFile(Stream FileStream, List<IDKey> FileKeyList) 
        {
            StreamWriter IDKeyFile = new StreamWriter(FileStream);
            foreach (IDKey S in FileKeyList)
            {
                IDKeyFile.WriteLine(S.IDText() + "," + S.NameText() + "," + S.KeyText());
            }
            IDKeyFile.Close();
        }

        /// <summary>
        /// Encrypts each plain-format line with the next counter value of Hash as IV and the
        /// MD5-derived key, then writes it as hex. The first line uses Hash plus one, not Hash
        /// itself, and Hash is left advanced by the number of keys.
        /// </summary>
        public static void WriteIDFile(Stream FileStream, List<IDKey> FileKeyList, byte[] Hash, IDKey EncryptKey)
        {
            StreamWriter IDKeyFile = new StreamWriter(FileStream);
            foreach (IDKey S in FileKeyList)
            {
                String Text = S.IDText() + "," + S.NameText() + "," + S.KeyText();
                byte[] Buffer = IDKey.FromString(Text);
                // NextIV changes Hash itself, so line order fixes which IV each line gets, and the
                // reader must see the lines in the same order.
                Encryption.EncryptBuffer(ref Buffer, NextIV(ref Hash), UndisguiseKey(EncryptKey.Key), true, false);
                Text = IDKey.ToStringOfHex(Buffer);
                IDKeyFile.WriteLine(Text);
            }
            IDKeyFile.Close();
        }
        
        /// <summary>
        /// Parses lines of the form ID,Name,Key and appends keys not already in FileKeyList.
        /// Result[0] counts added keys and Result[1] counts matches with existing entries. Keys
        /// added earlier from the same stream also count as matches for later repeats.
        /// </summary>
        public static int[] ReadIDFile(Stream FileStream, List<IDKey> FileKeyList)
        {
            int[] Result = new int[2];
            Result[0] = 0; //Processed ID Keys (added)
            Result[1] = 0; //Doubles

            StreamReader IDKeyFile = new StreamReader(FileStream);
            while (!IDKeyFile.EndOfStream)
            {
                String Line = IDKeyFile.ReadLine();
                // Lines shorter than eight characters are skipped. The ID is always the first
                // eight characters, wherever the first comma lies.
                if (Line.Length >= 8)
                {
                    String ID = Line.Substring(0, 8);
                    int Comma1 = Line.IndexOf(',');
                    if (Line.Length >= Comma1 + 1)
                    {
                        int Comma2 = Line.IndexOf(',', Comma1 + 1);
                        // Requires two commas with a non-empty name between them. The key is
                        // everything after the second comma, so it may contain further commas or
                        // be empty.
                        if (Comma1 != -1 && Comma2 != -1 && Comma2 - Comma1 > 1)
                        {
                            String Name = Line.Substring(Comma1 + 1, Comma2 - Comma1 - 1);
                            if (Line.Length >= Comma2 + 1)
                            {
                                String Key = Line.Substring(Comma2 + 1);
                                IDKey TempKey = new IDKey();
                                // Only lines that SetIDKeyName accepts go on to the duplicate
                                // check.
                                if (TempKey.SetIDKeyName(ID, Key, Name))
                                {
                                    bool Match = false;
                                    // This loop does not stop at the first match, so one line adds
                                    // one to Result[1] for every existing entry it matches.
                                    foreach (IDKey FileKey in FileKeyList)
                                    {
                                        if (FileKey.Same(TempKey)) //Check if the key already exists
                                        {
                                            Match = true;
                                            Result[1]++;
                                        }
                                    }
                                    if (!Match)
                                    {
                                        FileKeyList.Add(TempKey); //Store the Key
                                        Result[0]++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            IDKeyFile.Close();
            return Result;
        }

        /// <summary>
        /// Decrypts each hex line with the next counter value of Hash, then parses it the same way
        /// as the plain reader. Hash must hold the same starting value the writer used, since it
        /// advances once per line.
        /// </summary>
        public static int[] ReadIDFile(Stream FileStream, List<IDKey> FileKeyList, byte[] Hash, IDKey EncryptKey)
        {
            int[] Result = new int[2];
            Result[0] = 0; //Processed ID Keys (added)
            Result[1] = 0; //Doubles

            StreamReader IDKeyFile = new StreamReader(FileStream);
            while (!IDKeyFile.EndOfStream) 
            {
                String Line = IDKeyFile.ReadLine();
                byte[] Buffer = IDKey.FromHex(Line);

                // The IV advances for every line read, including lines that later fail parsing, so
                // the reader stays in step with the writer's one line per key.
                Encryption.DecryptBuffer(ref Buffer, NextIV(ref Hash), UndisguiseKey(EncryptKey.Key), true, false);
                
                Line = IDKey.ToStringOfCharacters(Buffer);
                if (Line.Length >= 8)
                {
                    String ID = Line.Substring(0, 8);
                    int Comma1 = Line.IndexOf(',');
                    if (Line.Length >= Comma1 + 1)
                    {
                        int Comma2 = Line.IndexOf(',', Comma1 + 1);
                        if (Comma1 != -1 && Comma2 != -1 && Comma2 - Comma1 > 1)
                        {
                            String Name = Line.Substring(Comma1 + 1, Comma2 - Comma1 - 1);
                            if (Line.Length >= Comma2 + 1)
                            {
                                String Key = Line.Substring(Comma2 + 1);
                                IDKey TempKey = new IDKey();
                                if (TempKey.SetIDKeyName(ID, Key, Name))
                                {
                                    bool Match = false;
                                    foreach (IDKey FileKey in FileKeyList)
                                    {
                                        if (FileKey.Same(TempKey)) //Check if the key already exists
                                        {
                                            Match = true;
                                            Result[1]++;
                                            // Stops at the first match, so each repeated line adds
                                            // exactly one to Result[1].
                                            break;
                                        }
                                    }
                                    if (!Match)
                                    {
                                        FileKeyList.Add(TempKey); //Store the Key
                                        Result[0]++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            IDKeyFile.Close();

            return Result;
        }


        /// <summary>
        /// XORs each byte with its mirror from the other end and returns the MD5 hash of the
        /// result, so the cipher key is always 16 bytes whatever the input length. For example, {1,
        /// 2, 3} becomes {2, 0, 2} before hashing. Because the XOR is symmetric, a key and its
        /// reverse give the same result.
        /// </summary>
        public static byte[] UndisguiseKey(byte[] Key)
        {
            byte[] UKey = new byte[Key.Length];
            MD5 HashCreator = MD5.Create();

            for (int i = 0; i < Key.Length; i++)
            {
                UKey[i] = (byte)(Key[i] ^ Key[Key.Length - i - 1]);
            }
            return HashCreator.ComputeHash(UKey);
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role.
        /// RegistryAccess uses this to gate writes under HKEY_LOCAL_MACHINE.
        /// </summary>
        public static bool IsUserAdmin()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void DebugMessage(String Message)
        {
            MessageBox.Show(Message, "DEBUG", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }


        /// <summary>
        /// Returns free physical memory in bytes from the Memory\Available Bytes performance
        /// counter, opened read-only. On version 6.0 it returns -1 without querying, and callers
        /// must treat -1 as unknown.
        /// </summary>
        public static long GetAvailableMemory()
        {
            if (IsVista())
            {
                return -1;
            }
            using (PerformanceCounter Counter = new PerformanceCounter("Memory", "Available Bytes", true))
            {
                return Convert.ToInt64(Counter.NextValue());
            }
        }







        /// <summary>
        /// Copies the first Marshal.SizeOf(T) bytes of the array into unmanaged memory and marshals
        /// them into a T. Extra bytes are ignored, and a shorter array makes Marshal.Copy throw.
        /// The finally block frees the buffer even when copying or marshalling fails.
        /// </summary>
        public static T FromByteArray<T>(byte[] bytes) where T : struct
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int size = Marshal.SizeOf(typeof(T));
                ptr = Marshal.AllocHGlobal(size);
                Marshal.Copy(bytes, 0, ptr, size);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Inverse of FromByteArray: marshals obj into a fresh unmanaged block of the same size and
        /// copies it out. fDeleteOld is false because the newly allocated memory holds no earlier
        /// structure to release.
        /// </summary>
        public static byte[] ToByteArray<T>(T obj) where T : struct
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int size = Marshal.SizeOf(typeof(T));
                ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(obj, ptr, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(ptr, bytes, 0, size);
                return bytes;
            }
            finally
            {
                if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
