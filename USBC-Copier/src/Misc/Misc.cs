/*
 * Static helpers for the copier: closing other running copier processes, formatting and parsing
 * numbers with decimal or IEC multipliers, Windows version and administrator checks, little-endian
 * length fields and a counter IV for binary buffers, and storing ID/name/key lists as plain text
 * or as hex lines encrypted one by one. The encrypted writer and reader both derive the cipher key
 * with UndisguiseKey and step the caller's Hash array through NextIV once per line. A file
 * therefore decrypts only when it is read with the same starting Hash and key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace USBClipboard
{
    class Misc
    {
	    /// <summary>
	    /// Returns true when no other "USBC-Copier" process runs, or when the user agrees and every
	    /// other copy is killed. Entries ends as 1 when the current process has that name, so a
	    /// longer process list means another copy exists.
	    /// </summary>
	    public static bool AskAndTerminateCopierProcess(string Caption)
	    {
		    // see if one and only one copy of the USBClipboard application is running
		    // if there is more than one, ask whether the other copies should be closed
		    int Entries = 0;
		
		    Process ThisProcess = Process.GetCurrentProcess();
		    Process[] CopierProcesses = Process.GetProcessesByName("USBC-Copier");
		    foreach (Process CopierProcess in CopierProcesses)
		    {
			    if (CopierProcess.Id == ThisProcess.Id)
				    Entries++;
		    }
		    if (CopierProcesses.Length > Entries)
		    {
			    switch (MessageBox.Show(Strings.StartNewCopier, Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
			    {
				    case DialogResult.Yes:
					    // close the currently running copier application
					    return TerminateExistingUSBClipboard();
				    case DialogResult.Cancel:
				    case DialogResult.No:
					    return false;
			    }
		    }
		    return true;
	    }

	    /// <summary>
	    /// Kills every "USBC-Copier" process except the current one, pausing briefly after each
	    /// kill. An exception ends the loop and returns false, and copies killed before it stay
	    /// killed.
	    /// </summary>
	    private static bool TerminateExistingUSBClipboard()
	    {
		    Process CurrentProcess;
		    Process[] ClosedProcesses;
		
		    try
		    {
			    CurrentProcess = Process.GetCurrentProcess();
			    ClosedProcesses = Process.GetProcessesByName("USBC-Copier");
			    foreach (Process ClosedProcess in ClosedProcesses)
			    {
				    if (ClosedProcess.Id != CurrentProcess.Id)
				    {
					    ClosedProcess.Kill();
					    System.Threading.Thread.Sleep(1);
				    }
			    }
			    return true;
		    }
		    catch (System.Exception)
		    {
			    return false;
		    }
	    }

    	
	    /// <summary>
	    /// Divides by 1000 or 1024 until the value is at most 1199, rounds on the last remainder,
	    /// groups the digits with commas and appends a prefix for the number of divisions. Decimal
	    /// example: 2,600,000 becomes 2600, then 2 with remainder 600, which is above 500 and
	    /// rounds up to "3 M". A value of 1150 is not scaled and gives "1,150 ".
	    /// </summary>
	    public static string FormatWithMultipliers(long Number, bool LargerThanOne, bool UseIEC)
	    {
		    string DisplayString = "";
		    bool IsFirst = false, IsLast = true;
		    long RealNumber = Number;
		    byte Multiplier = 0;
		    int BaseMultiplier;

		    if (UseIEC)
			    BaseMultiplier = 1024;
		    else
			    BaseMultiplier = 1000;
		    long Remainder = 0;
		    while (RealNumber > 1199)
		    {
			    Remainder = RealNumber % BaseMultiplier;
			    RealNumber /= BaseMultiplier;
			    Multiplier++;
		    }
		    // Only the final remainder counts, so 1,500,000 ends with remainder 500, which is not
		    // above 500, and gives "1 M".
		    if (Remainder > BaseMultiplier / 2)
			    RealNumber++;
		    do
		    {
			    if (RealNumber < 1000)
				    IsFirst = true;
			    DisplayString = FormatWithCommas(RealNumber % 1000, IsFirst, IsLast) + DisplayString;
			    RealNumber /= 1000;
			    IsLast = false;
		    } while (RealNumber > 0);
		    // With LargerThanOne false the prefixes are shifted two steps: no division gives "µ",
		    // two give none and three give "k". In either branch a count without a case gets "?".
		    if (LargerThanOne)
			    switch (Multiplier)
			    {
				    case 0:
					    DisplayString += " ";
					    break;
				    case 1: // kilo
					    if (UseIEC)
						    DisplayString += " Ki";
					    else
						    DisplayString += " k";
					    break;
				    case 2: // mega
					    if (UseIEC)
						    DisplayString += " Mi";
					    else
						    DisplayString += " M";
					    break;
				    case 3: // giga
					    if (UseIEC)
						    DisplayString += " Gi";
					    else
						    DisplayString += " G";
					    break;
				    case 4: // tera
					    if (UseIEC)
						    DisplayString += " Ti";
					    else
						    DisplayString += " T";
					    break;
				    case 5: // peta
					    if (UseIEC)
						    DisplayString += " Pi";
					    else
						    DisplayString += " P";
					    break;
				    case 6: // exa
					    if (UseIEC)
						    DisplayString += " Ei";
					    else
						    DisplayString += " E";
					    break;
				    default:
					    DisplayString += " ?";
					    break;
			    }
		    else
			    switch (Multiplier)
			    {
				    case 0:
					    DisplayString += " µ";
					    break;
				    case 1: // kilo
					    DisplayString += " m";
					    break;
				    case 2: // mega
					    DisplayString += " ";
					    break;
				    case 3: // giga
					    DisplayString += " k";
					    break;
				    default:
					    DisplayString += " ?";
					    break;
			    }
		    return DisplayString;
	    }

	    /// <summary>
	    /// Builds three-digit groups from the least significant end: 1234567 yields "567", then
	    /// "234," and then "1,", joined as "1,234,567". Zero passes through the loop once and gives
	    /// "0".
	    /// </summary>
	    public static string FormatWithCommas(long Number)
	    {
		    string DisplayString = "";
		    bool IsFirst = false, IsLast = true;


		    do
		    {
			    if (Number < 1000)
				    IsFirst = true;
			    DisplayString = FormatWithCommas(Number % 1000, IsFirst, IsLast) + DisplayString;
			    Number /= 1000;
			    IsLast = false;
		    } while (Number > 0);
		    return DisplayString;
	    }

    	/// <summary>
    	/// IsFirst marks the most significant group, which is not zero-padded, and IsLast marks the
    	/// least significant group, which gets no trailing comma. A middle group of 5 becomes
    	/// "005,".
    	/// </summary>
    	private static string FormatWithCommas(long Number, bool IsFirst, bool IsLast)
	    {
		    if (IsFirst & IsLast)
			    return string.Format("{0}", Number);
		    else
			    if (IsFirst)
				    return string.Format("{0},", Number);
		    else
			    if (IsLast)
				    return string.Format("{0:000}", Number);
		    else
				    return string.Format("{0:000},", Number);
    	
	    }

	    /// <summary>
	    /// Keeps only the digits of Value, writes them back into Value and returns their number.
	    /// The result is scaled by the first multiplier letter (E, P, T, G, M, K or k) only when
	    /// that letter follows all the digits. For example, "12 M" in decimal gives 12,000,000,
	    /// while in "M12" or "1M2" a later digit sets Factor to -1 and nothing is scaled. No digits
	    /// give 0.
	    /// </summary>
	    public static long StripNonNumerics(ref string Value, bool UseIEC)
	    {
		    char[] Array = Value.ToCharArray();
		    long Multiplier, Factor = 0;
		    long Result = 0;
		    if (UseIEC)
			    Multiplier = 1024;
		    else
			    Multiplier = 1000;

		    Value = "";
		    for (int Sweeper = 0; Sweeper < Array.Length; Sweeper++)
		    {
			    if (Factor == 0)
			    {
				    if (Array[Sweeper] == 'E')
					    Factor = Multiplier * Multiplier * Multiplier * Multiplier * Multiplier * Multiplier; // exa
				    if (Array[Sweeper] == 'P')
					    Factor = Multiplier * Multiplier * Multiplier * Multiplier * Multiplier; // peta
				    if (Array[Sweeper] == 'T')
					    Factor = Multiplier * Multiplier * Multiplier * Multiplier; // tera
				    if (Array[Sweeper] == 'G')
					    Factor = Multiplier * Multiplier * Multiplier; // giga
				    if (Array[Sweeper] == 'M')
					    Factor = Multiplier * Multiplier; // mega
				    if (Array[Sweeper] == 'K')
					    Factor = Multiplier; // kilo
				    if (Array[Sweeper] == 'k')
					    Factor = Multiplier; // kilo
			    }

			    if (Array[Sweeper] >= '0' && Array[Sweeper] <= '9')
			    {
				    Value += Array[Sweeper].ToString();
				    if (Factor != 0)
					    Factor = -1;
			    }
		    }
		    // Convert.ToInt64 throws OverflowException when the digits exceed the range of long.
		    if (Value.Length > 0)
			    Result = Convert.ToInt64(Value);
		    if (Factor > 0)
			    Result *= Factor;

		    return Result;
	    }
    	
	    /// <summary>
	    /// Returns true only when the lengths match and every byte at the same index is equal.
	    /// </summary>
	    public static bool Same(byte[] a, byte[] b)
	    {
		    // Show that two byte arrays are the same as far as there is a match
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

    	
	    public static bool IsWindowsXPOrLater()
	    {
		    OperatingSystem OS = System.Environment.OSVersion;
		    Version WinXP = new Version(5,1);
		    return OS.Version >= WinXP;
	    }
		
	    /// <summary>
	    /// The version is rebuilt from Major and Minor because Version equality also compares build
	    /// and revision. Both 5.1 and 5.2 are accepted.
	    /// </summary>
	    public static bool IsWindowsXP()
	    {
		    OperatingSystem XPOrLater = Environment.OSVersion;
		    Version WinXP = new Version(5,1);
		    Version Win2003 = new Version(5, 2);
		    Version Current = new Version(XPOrLater.Version.Major, XPOrLater.Version.Minor);
		    return (Current == WinXP) || (Current == Win2003);
	    }

	    public static bool IsVista()
	    {
		    OperatingSystem OS = Environment.OSVersion;
		    return ((OS.Version.Major == 6) && (OS.Version.Minor == 0));
	    }
    	
	    /// <summary>
	    /// Reads a little-endian 32-bit value at Pos and moves Pos past it. The loop starts at byte
	    /// Pos+3 and shifts by 256 before adding each lower byte, so 0x10 0x01 0x00 0x00 gives 272.
	    /// </summary>
	    public static uint GetLength(ref byte[] Buffer, ref uint Pos)
	    {
		    uint Result = 0;
		
		    for (int Sweeper = 0; Sweeper < 4; Sweeper++)
		    {
			    if (Sweeper != 0)
				    Result *= 256;
			    Result += Buffer[Pos + 3 - Sweeper];
		    }
		
		    Pos += 4;
	
	    	return Result;
	    }

	    /// <summary>
	    /// Writes Length in the byte order that GetLength reads, least significant byte first, and
	    /// advances Pos by 4. Buffer needs four free bytes at Pos.
	    /// </summary>
	    public static void SetLength(uint Length, ref byte[] Buffer, ref uint Pos)
	    {
		    for (int Sweeper = 0; Sweeper < 4; Sweeper++)
		    {
			    Buffer[Pos + Sweeper] = Convert.ToByte(Length % 256);
			    Length /= 256;
		    }
		    Pos += 4;
	    }

	    /// <summary>
	    /// Increments IV in place as a little-endian counter and returns the same array. A byte
	    /// that wraps to 0 carries into the next one, so {0xFF, 0x01} becomes {0x00, 0x02}.
	    /// </summary>
	    public static byte[] NextIV(ref byte[] IV)
	    {
		    int Sweeper = 0;
		
		    do
		    {
			    IV[Sweeper]++;
		    } while (IV[Sweeper++] == 0);
		
		    return IV;
	    }
    	
	    /// <summary>
	    /// Each line has the form "ID,Name,Key", which the plain ReadIDFile parses. Closing the
	    /// writer also closes FileStream.
	    /// </summary>
	    public static void WriteIDFile(Stream FileStream, List<IDKey> FileKeyList)
	    {
		    // write the IDs and easily readable, unprotected keys to the file
		
		    StreamWriter Writer = new StreamWriter(FileStream);

		    foreach (IDKey K in FileKeyList)
		    {
			    string line = K.IDText() + "," + K.NameText() + "," + K.KeyText();
			    Writer.WriteLine(line);
		    }
		    Writer.Close();
	    }
    	
	    /// <summary>
	    /// Each "ID,Name,Key" line is encrypted with a key from UndisguiseKey and the next IV from
	    /// Hash, then written as hex. Hash is changed once per entry and stays changed after the
	    /// call.
	    /// </summary>
	    public static void WriteIDFile(Stream FileStream, List<IDKey> FileKeyList, byte[] Hash, IDKey EncryptKey)
	    {
		    // write the IDs and secured and readable keys to the file
		
		    StreamWriter Writer = new StreamWriter(FileStream);

		    foreach (IDKey K in FileKeyList)
		    {
			    string line = K.IDText() + "," + K.NameText() + "," + K.KeyText();
			    byte[] Temp = IDKey.FromString(line);
			    // until it's our first encryption, we are using the old deprecation technique to lock it up
			    Encryption.EncryptBuffer(ref Temp, NextIV(ref Hash), UndisguiseKey(EncryptKey.Key), true, false);
			    line = IDKey.ToStringOfHex(Temp);
			    Writer.WriteLine(line);
		    }
		    Writer.Close();
	    }

	    
	    /// <summary>
	    /// A line yields an entry from its first eight characters as ID, the non-empty text between
	    /// the first two commas as name, and the rest as key. Short lines, lines without two
	    /// commas, lines with an empty name and lines refused by SetIDKeyName are skipped and not
	    /// counted. Here Result[1] grows once for every existing entry that matches.
	    /// </summary>
	    public static int[] ReadIDFile(Stream FileStream, List<IDKey> FileKeyList)
	    {
		    // this function returns as element [0] how many IDs were just read from the
		    // file, and in element [1] how many of them contradict IDs already there
		    // ---
		    // read the IDs and easily readable, unprotected IDs to the KeyList
		    // we cannot clear the KeyList, because we have a pointer on it already

		    int[] Result = new int[2];
		    Result[0] = 0;
		    Result[1] = 0;
		
		    StreamReader Reader = new StreamReader(FileStream);
		    while (! Reader.EndOfStream)
		    {
			    // read the current line
			    string line = Reader.ReadLine();

			    if (line.Length < 8)
				    continue;

			    string id = line.Substring(0, 8);
			    int positionofcomma = line.IndexOf(",");
			    if (line.Length < positionofcomma + 1)
				    continue;
			    int nextpositionofcomma = line.IndexOf(",", positionofcomma + 1);
			    if (positionofcomma == -1 || nextpositionofcomma == -1)
				    continue;
			    // test that the name has at least one character
			    int startofname = positionofcomma + 1;
			    int lengthofname = nextpositionofcomma - startofname;
			    if (lengthofname < 1)
				    continue;
			    string name = line.Substring(startofname, lengthofname);
			    if (line.Length < nextpositionofcomma + 1)
				    continue;
			    string key = line.Substring(nextpositionofcomma + 1);

			    IDKey K = new IDKey();
			    if (K.SetIDKeyName(id, key, name))
			    {
				    bool match = false;
				    foreach (IDKey T in FileKeyList)
				    {
					    if (T.Same(K))
					    {
						    match = true;
						    Result[1]++;
					    }
				    }
				    if (match == false)
				    {
					    FileKeyList.Add(K);
					    Result[0]++;
				    }
			    }
		    }
		    Reader.Close();
		    return Result;
	    }

	    
	    /// <summary>
	    /// Each hex line is decrypted with the next IV from Hash before the same parsing as the
	    /// plain reader, so Hash must start where the writer's did. The duplicate search stops at
	    /// the first match, so a rejected line adds exactly one to Result[1].
	    /// </summary>
	    public static int[] ReadIDFile(Stream FileStream, List<IDKey> FileKeyList, byte[] Hash, IDKey EncryptKey)
	    {
		    // this function returns as element [0] how many IDs were just read from the
		    // file, and in element [1] how many of them contradict IDs already there
		    // ---
		    // cannot clear the KeyList, because we have a pointer on it already
		    int[] Result = new int[2];
		    Result[0] = 0;
		    Result[1] = 0;

		    StreamReader Reader = new StreamReader(FileStream);
		    while (!Reader.EndOfStream)
		    {
			    // read the current line
			    string line = Reader.ReadLine();
			    byte[] Temp = IDKey.FromHex(line);
			    // until it's our first encryption, we are using the old deprecation technique to lock it up
			    Encryption.DecryptBuffer(ref Temp, NextIV(ref Hash), UndisguiseKey(EncryptKey.Key), true, false);
			    line = IDKey.ToStringOfCharacters(Temp);

			    if (line.Length < 8)
				    continue;

			    string id = line.Substring(0, 8);
			    int positionofcomma = line.IndexOf(",");
			    if (line.Length < positionofcomma + 1)
				    continue;
			    int nextpositionofcomma = line.IndexOf(",", positionofcomma + 1);
			    if (positionofcomma == -1 || nextpositionofcomma == -1)
				    continue;
			    // test that the name has at least one character
			    int startofname = positionofcomma + 1;
			    int lengthofname = nextpositionofcomma - startofname;
			    if (lengthofname < 1)
				    continue;
			    string name = line.Substring(startofname, lengthofname);
			    if (line.Length < nextpositionofcomma + 1)
				    continue;
			    string key = line.Substring(nextpositionofcomma + 1);

			    IDKey K = new IDKey();
			    if (K.SetIDKeyName(id, key, name))
			    {
				    bool match = false;
				    foreach (IDKey T in FileKeyList)
				    {
					    if (T.Same(K))
					    {
						    match = true;
						    Result[1]++;
						    break;
					    }
				    }
				    if (match == false)
				    {
					    FileKeyList.Add(K);
					    Result[0]++;
				    }
			    }
		    }
		    Reader.Close();
		    return Result;
	    }

	    /// <summary>
	    /// Each byte is XORed with the byte at its mirror position, and the MD5 hash of the result
	    /// is returned, which is always 16 bytes. For example, {1, 2, 3} becomes {2, 0, 2} before
	    /// hashing.
	    /// </summary>
	    public static byte[] UndisguiseKey(byte[] Key)
	    {
		    byte[] NewKey = new byte[Key.Length];
		    MD5 MD = MD5.Create();
		
		    for (int counter = 0; counter < Key.Length; counter++)
			    NewKey[counter] = (byte)(Key[counter] ^ Key[Key.Length - counter - 1]);

		    return MD.ComputeHash(NewKey);
	    }

	    /// <summary>
	    /// RegistryAccess uses this check to refuse writes under HKEY_LOCAL_MACHINE.
	    /// </summary>
	    public static bool IsUserAdmin()
	    {
		    WindowsIdentity WI = WindowsIdentity.GetCurrent();
		    WindowsPrincipal WP = new WindowsPrincipal(WI);
		
		    return WP.IsInRole(WindowsBuiltInRole.Administrator);
	    }

	    public static void DebugMessage(string Message)
	    {
		    MessageBox.Show(Message, "DEBUG", MessageBoxButtons.OK, MessageBoxIcon.Error);
	    }

	    /// <summary>
	    /// Otherwise reads the "Memory\Available Bytes" counter read-only. Callers must treat -1 as
	    /// a special result.
	    /// </summary>
	    public static long GetAvailableMemory()
	    {
		    if (IsVista())
			    return -1; // cannot be read, so we assume unlimited!
		    using (PerformanceCounter availableMemory = new PerformanceCounter("Memory", "Available Bytes", true))
			    return Convert.ToInt64(availableMemory.NextValue());
	    }

	    /// <summary>
	    /// Copies the first Marshal.SizeOf(T) bytes into unmanaged memory and marshals them into a
	    /// T. The finally block frees that memory even when Marshal.Copy throws because bytes is
	    /// too short.
	    /// </summary>
	    public static T FromByteArray<T>(byte[] bytes) where T : struct
	    {
		    IntPtr ptr = IntPtr.Zero;
		    try
		    {
			    int objsize = Marshal.SizeOf(typeof(T));
			    ptr = Marshal.AllocHGlobal(objsize);
			    Marshal.Copy(bytes, 0, ptr, objsize);
			    T obj = (T)Marshal.PtrToStructure(ptr, typeof(T));
			    return obj;
		    }
		    finally
		    {
			    if (ptr != IntPtr.Zero)
				    Marshal.FreeHGlobal(ptr);
		    }
	    }

	    public static byte[] ToByteArray<T>(T obj) where T : struct
	    {
		    IntPtr ptr = IntPtr.Zero;
		    try
		    {
			    int objsize = Marshal.SizeOf(typeof(T));
			    ptr = Marshal.AllocHGlobal(objsize);
			    // fDeleteOld is false because the freshly allocated buffer holds no earlier
			    // structure to release.
			    Marshal.StructureToPtr(obj, ptr, false);
			    byte[] bytes = new byte[objsize];
			    Marshal.Copy(ptr, bytes, 0, objsize);
			    return bytes;
		    }
		    finally
		    {
			    if (ptr != IntPtr.Zero)
				    Marshal.FreeHGlobal(ptr);
		    }
	    }
    }
}
