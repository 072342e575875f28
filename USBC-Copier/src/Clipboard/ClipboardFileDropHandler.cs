using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;



namespace USBClipboard
{
    /// <summary>
    /// The ClipboardFileDropHandler class handles the FileDrop format. It derives from 
    /// the abstract ClipboardFormatHandler.
    /// </summary>
    class ClipboardFileDropHandler : ClipboardFormatHandler
    {
        // Public Variables
        public static ClipboardFileDropHandler TheFileDropHandler = null;

        #region Constructors
        /// <summary>
        /// The inherited constructor adds the created handler to the dictionary of handlers.
        /// </summary>
        public ClipboardFileDropHandler() { }
        /// <summary>
        /// Only this constructor registers the handler; the parameterless one leaves CallerForm and
        /// LogEvents null.
        /// </summary>
        public ClipboardFileDropHandler(MainForm Caller, EventWriter Events)
        {
            CallerForm = Caller;
            LogEvents = Events;
            AddHandlerToDictionary(DataFormats.FileDrop);
        }
        #endregion

        #region PublicMethods
        /// <summary>
        /// Serializes every listed file and every file under listed directories as records (see
        /// AddFileDataToBuffer), joined in list order. If any file cannot be added, an empty array
        /// is returned instead of partial data.
        /// </summary>
        public override byte[] GetClipboard(ref IDataObject IData)
        {
            bool Status = true;
            // Buffers is filled by AddFileDataToBuffer; it is cleared first so records from an
            // earlier call are not included.
            Buffers.Clear();

            byte[] Buffer = new byte[0];

            string[] TheList = (string[])IData.GetData(Name);
            string BaseDirectory = FindBasePath(ref TheList);

            foreach (string FileName in TheList)
            {
                Status &= AddFileToBuffer(FileName, BaseDirectory);
                if (!Status)
                    break;
            }

            if (Status)
            {
                // Lengths are summed first so the result is allocated once.
                int BufferSize = 0;
                foreach (byte[] TempBuffer in Buffers)
                {
                    BufferSize += TempBuffer.Length;
                }
                Buffer = new byte[BufferSize];
                uint WriteIndex = 0;
                foreach (byte[] TempBuffer in Buffers)
                {
                    for (int Temp = 0; Temp < TempBuffer.Length; Temp++)
                        Buffer[WriteIndex + Temp] = TempBuffer[Temp];
                    WriteIndex += (uint)TempBuffer.Length;
                }
                Buffers.Clear();
                // Buffers was just cleared, so a collection can reclaim the per-file records,
                // which together are as large as the result.
                GC.Collect();
                return Buffer;
            }
            else return new byte[0];
        }

        /// <summary>
        /// This counts only file contents, not the two 8-byte lengths and the name in each record.
        /// For example, a 100-byte "a.txt" counts 100 here but takes 121 bytes in GetClipboard.
        /// </summary>
        public override int GetClipboardSize(ref IDataObject IData)
        {
            long TotalFileSize = 0;
            byte[] TempBuffer = new byte[0];

            string[] TheList = (string[])IData.GetData(Name);
            string BaseDirectory = FindBasePath(ref TheList);

            foreach (string FileName in TheList)
                TotalFileSize += AddFileToBufferSize(FileName, BaseDirectory, ref TempBuffer);

            return Convert.ToInt32(TotalFileSize);
        }

        /// <summary>
        /// Set the clipboard with the format requested in the handler.
        /// </summary>
        /// <param name="Stream">Contains the data stored in the clipboard.</param>
        /// <param name="ClipboardData">The IData type used to set the clipboard.</param>
        /// <returns>Returns true if the file list was placed on the clipboard, otherwise returns false.</returns>
        public override bool SetClipboard(ref MemoryStream Stream, ref IDataObject ClipboardData)
        {
            Error = false;
            StringCollection FileList = SaveFileDataAndGetList(Stream.ToArray());
            // If nothing could be saved, Error is set and nothing is placed on the clipboard.
            if (FileList.Count <= 0)
            {
                Error = true;
                return false;
            }

            // SetFileDropList is marshalled to the form's thread when called from another thread.
            if (CallerForm.InvokeRequired)
            {
                CallerForm.Invoke((MethodInvoker)delegate
                {
                    Clipboard.SetFileDropList(FileList);
                });
            }
            else
                Clipboard.SetFileDropList(FileList);

            return true;
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Gets the longest string that represents the base path of all the files to be copied.
        /// </summary>
        /// <param name="FileList">A list of the files to be copied.</param>
        /// <returns>A string containing the base path.</returns>
        protected string FindBasePath(ref string[] FileList)
        {
            // The result ends in a backslash and starts every listed path, so
            // Substring(Path.Length) yields relative names. A single entry gives its parent
            // folder, e.g. "C:\a\b.txt" gives "C:\a\", so a listed directory keeps its own name in
            // the relative paths.
            if (FileList.Length == 0) return "";

            string CommonStart = FileList[0];
            if (FileList.Length == 1) return CommonStart.Substring(0, CommonStart.LastIndexOf('\\')) + "\\";
            foreach (string TempString in FileList)
            {
                // The first pass compares FileList[0] with itself, which cuts it to its parent
                // folder.
                CommonStart = GetCommonStart(TempString, CommonStart);
            }
            return CommonStart;
        }
        /// <summary>
        /// Get the common string of two strings.
        /// </summary>
        /// <param name="A">String A.</param>
        /// <param name="B">String B.</param>
        /// <returns>The common string at the start of the two strings.</returns>
        string GetCommonStart(string A, string B)
        {
            // Example: "C:\x\ab.txt" and "C:\x\ac.txt" differ at index 6, giving "C:\x\a", which
            // is cut back to "C:\x\".
            string Result = "";
            bool Breakout = false;
            int Index = 0;

            for (Index = 0; Index < A.Length; Index++)
            {
                if (Index >= B.Length)
                {
                    Breakout = true;
                }
                else if (A[Index] != B[Index])
                {
                    Breakout = true;
                }

                if (Breakout) break;
            }
            if (Breakout == false)
            {
                // All of A matched, so A's parent folder is returned, e.g. A "C:\x\d" and B
                // "C:\x\d\f.txt" give "C:\x\".
                return A.Substring(0, A.LastIndexOf('\\')) + "\\";
            }
            if (Index == A.Length)
            {
                if (B[Index] == '\\' || Index == B.Length)
                    return A;
            }

            // Cutting back to the last backslash drops a partly shared folder or file name.
            Result = A.Substring(0, Index);            
            return Result.Substring(0, Result.LastIndexOf('\\'))+"\\";
        }
        /// <summary>
        /// This function adds a file and path to the serialized buffer.
        /// </summary>
        /// <param name="FileName">The file path to store in the buffer.</param>
        protected bool AddFileToBuffer(string FileName, string Path)
        {
            // Directories are walked recursively, subfolders before files. Empty directories add
            // no record, so they are not reproduced. A failure is remembered but the walk
            // continues.
            bool Status = true;
            // First check if this is a directory.
            if ((File.GetAttributes(FileName) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                // For each file in the base directory.
                foreach (string NextDirectory in Directory.GetDirectories(FileName))
                {
                    Status &= AddFileToBuffer(NextDirectory, Path);
                }
                foreach (string NextFile in Directory.GetFiles(FileName))
                {
                    Status &= AddFileToBuffer(NextFile, Path);
                }
            }
            // Single file.
            else
                Status &= AddFileDataToBuffer(FileName, Path);

            return Status;
        }
        /// <summary>
        /// Add a single file to the serialized buffer.
        /// File = 8 byte name length + name + 8 byte file length + file data
        /// The file name is relative to the common base path shared by all of 
        /// the files.
        /// </summary>
        /// <param name="FileName">A file path to be added to the buffer.</param>
        /// <param name="Path">The base path shared by all files.</param>
        private bool AddFileDataToBuffer(string FileName, string Path)
        {
            // The record is an 8-byte little-endian name length, the relative name at one byte a
            // character, an 8-byte little-endian data length, then the data. For example,
            // "d\f.txt" with 3 bytes of data takes 8 + 7 + 8 + 3 = 26 bytes.
            const int NumBytesForFileSize = 8;
            long FileNameLength = FileName.Length - Path.Length;
            char[] FileNameArray = FileName.Substring(Path.Length).ToCharArray();
            long TempFileSize = 0;

            FileStream TheFile;
            byte[] TempBuffer = new byte[0];

            // The name is sent with one byte a character.
            if (Array.Exists(FileNameArray, Character => Character > 255))
                return false;

            try
            {
                TheFile = File.OpenRead(FileName);
            }
            catch (Exception)
            {
                // A file that cannot be opened fails the whole transfer in GetClipboard.
                return false;
            }
            try
            {
                long FileSize = TheFile.Length;
                // Each file gets its own buffer sized to its record. A record over int.MaxValue
                // bytes makes Convert.ToInt32 throw OverflowException, which is not caught here.
                long TotalBufferSize = NumBytesForFileSize + FileNameLength + NumBytesForFileSize + FileSize;
                int TempBufferLength = TempBuffer.Length;

                // Write the file name length in 8 bytes.            
                Array.Resize(ref TempBuffer, Convert.ToInt32(TempBufferLength + TotalBufferSize));
                TempFileSize = FileNameLength;

                // Write name length 8 byte.
                for (long Next = 0; Next < NumBytesForFileSize; Next++)
                {
                    // The least significant byte comes first, e.g. 300 is written as 2C 01 00 00
                    // 00 00 00 00.
                    TempBuffer[TempBufferLength + Next] = Convert.ToByte(TempFileSize % 256);
                    TempFileSize /= 256;
                }
                TempBufferLength += NumBytesForFileSize;

                for (int Next = 0; Next < FileNameLength; Next++)
                    TempBuffer[TempBufferLength + Next] = Convert.ToByte(FileNameArray[Next]);
                TempBufferLength += (int)FileNameLength;

                // Write the data size after the name.
                TempFileSize = FileSize;
                for (long Next = 0; Next < NumBytesForFileSize; Next++)
                {
                    TempBuffer[TempBufferLength + Next] = Convert.ToByte(TempFileSize % 256);
                    TempFileSize /= 256;
                }
                TempBufferLength += NumBytesForFileSize;

                int Offset = 0;
                int TempRead = 0;

                // Read the file into the serialized buffer.
                while (Offset < FileSize)
                {
                    // Read may return fewer bytes than requested, so reading repeats until
                    // FileSize bytes are in.
                    TempRead = TheFile.Read(TempBuffer, TempBufferLength + Offset, (int)(FileSize - Offset));
                    Offset += TempRead;
                }
            }
            finally
            {
                TheFile.Close();
                TheFile.Dispose();
            }
            // A record is added only after its file has been read completely.
            Buffers.Add(TempBuffer);
            return true;
        } 
        /// <summary>
        /// This function determines to total serialized buffer size by adding up the size of all files.
        /// </summary>
        /// <param name="FileName">A file path to examine for size.</param>
        /// <param name="Path">The common base path for all the files.</param>
        /// <param name="CBBuffer">A scratch buffer to make this calculation.</param>
        protected long AddFileToBufferSize(string FileName, string Path, ref byte[] CBBuffer)
        {
            // This follows the same walk as AddFileToBuffer but sums only file lengths.
            long FileSize = 0;
            // First check if this is a directory.
            if ((File.GetAttributes(FileName) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                // For each file in the base directory.
                foreach (string NextDirectory in Directory.GetDirectories(FileName))
                {
                    FileSize += AddFileToBufferSize(NextDirectory, Path, ref CBBuffer);
                }
                foreach (string NextFile in Directory.GetFiles(FileName))
                {
                    FileSize += AddFileToBufferSize(NextFile, Path, ref CBBuffer);
                }
            }
            // Single file.
            else
            {
                FileInfo TempFileInfo = new FileInfo(FileName);
                FileSize += TempFileInfo.Length;
            }

            return FileSize;
        }
        /// <summary>
        /// This function will deserialize the buffer into the temporary directory.  It will create a string that
        /// serves as a list of all the files place in the temporary directory.
        /// </summary>
        /// <param name="Data">The serialized data buffer.</param>
        /// <returns>A string containing all the full file paths to the temporary directory files.</returns>
        protected StringCollection SaveFileDataAndGetList(byte[] Data)
        {
            // Parses the records written by AddFileDataToBuffer into the temporary directory and
            // returns the top-level paths for the drop list. If the directory cannot be prepared,
            // an empty list is returned.
            StringCollection FileList = new StringCollection();
            const uint NumBytesForFileSize = 8;
            int TempNameSize = 0;
            char[] TempName = GetTempDirectory().ToCharArray();
            string Name = "";
            byte[] Buffer = new byte[0];
            long FileSize = 0;
            long TempRead = 0;
            int ResizeBufferSize = 0;
            int ResizeOffset = 0;

            LogEvents.Write("[SaveFileDataAndGetList] Using temporary directory, " + GetTempDirectory());
            if (!ClearDirectory(GetTempDirectory())) return FileList;

            while (TempRead < Data.Length)
            {
                TempNameSize = 0;
                for (uint Next = NumBytesForFileSize; Next > 0; Next--)
                {
                    TempNameSize *= 256;
                    // The bytes are read from offset 7 down to 0, which undoes the little-endian
                    // order of the sender.
                    TempNameSize += Data[TempRead + Next - 1];
                }
                TempRead += NumBytesForFileSize;

                try
                {
                    Array.Resize(ref TempName, GetTempDirectory().Length + TempNameSize);
                }
                catch (OutOfMemoryException)
                {
                    LogEvents.Write("[SaveFileDataAndGetList] Out of memory exception for name resize (" + GetTempDirectory().Length.ToString() + " + " + TempNameSize.ToString() + ").");
                    return new StringCollection();
                }

                Name = "";
                for (uint Next = 0; Next < TempNameSize; Next++)
                {
                    TempName[GetTempDirectory().Length + Next] = Convert.ToChar(Data[TempRead + Next]);
                    // Each byte becomes one char, matching the one-byte-per-character names of the
                    // sender.
                    Name += string.Format("{0}", (char)Data[TempRead + Next]);
                }
                TempRead += TempNameSize;

                FileSize = 0;
                for (uint Next = NumBytesForFileSize; Next > 0; Next--)
                {
                    FileSize *= 256;
                    FileSize += Data[TempRead + Next - 1];
                }
                TempRead += NumBytesForFileSize;

                try
                {
                    // A length or offset beyond int.MaxValue stops the parse; files written so far
                    // stay in the list.
                    ResizeBufferSize = Convert.ToInt32(FileSize);
                    ResizeOffset = Convert.ToInt32(TempRead);
                    Array.Resize(ref Buffer, ResizeBufferSize);
                }
                catch (OverflowException)
                {
                    LogEvents.Write("[SaveFileDataAndGetList] Overflow exception for data size (" + FileSize.ToString() + ") or offset (" + TempRead.ToString() + ").");
                    break;
                }
                catch (OutOfMemoryException)
                {
                    LogEvents.Write("[SaveFileDataAndGetList] Out of memory exception for array resize (" + ResizeBufferSize.ToString() + ").");
                    break;
                }
                for (uint Next = 0; Next < FileSize; Next++)
                    Buffer[Next] = Data[TempRead + Next];

                FileStream TheFile = null;
                try
                {
                    TheFile = CreateFile(Name, ref FileList);
                    // The file is written straight from Data at the offset of this record.
                    TheFile.Write(Data, ResizeOffset, ResizeBufferSize);
                    TheFile.Close();
                    TheFile.Dispose();
                }
                catch (Exception error)
                {
                    // A failed file is logged and dropped, and parsing goes on because the record
                    // length is already known.
                    LogEvents.Write("[SaveFileDataAndGetList] Create file or stream failed: " + error);
                    if (TheFile != null)
                        TheFile.Dispose();
                    // For a top-level file, GetTempDirectory() + Name is the same string that
                    // CreateFile added.
                    FileList.Remove(GetTempDirectory() + Name);
                }
                TempRead += FileSize;
            }
            return FileList;
        }
        /// <summary>
        /// This function create a file in the specified path in the temporary directory.  It also added the created 
        /// path to the file list buffer.
        /// </summary>
        /// <param name="FileName">A file path name to be created.</param>
        /// <param name="FileList">An output list of all the files that have been created.</param>
        protected FileStream CreateFile(string FileName, ref StringCollection FileList)
        {
            string DirectoryName = Path.GetTempPath() + USBClipboardDeviceInterface.USBCB_INTERFACE_GUID_STRING;
            string Check = "";
            int FirstSlash = 0;
            int SecondSlash = 0;
            bool LastAdded = false;

            // Names whose full path resolves outside the temporary directory, e.g. through "..",
            // throw here; SaveFileDataAndGetList catches the exception and skips the record.
            if (!Path.GetFullPath(DirectoryName + "\\" + FileName).StartsWith(Path.GetFullPath(DirectoryName + "\\"), StringComparison.Ordinal))
                throw new IOException("The file name " + FileName + " leads out of the temporary directory.");

            // Every folder in the relative name is created, but only first-level folders go into
            // FileList. For example, "d\e\f.txt" lists "\d" but not "\d\e", so the drop list names
            // each top-level item once.
            do
            {
                SecondSlash = FileName.IndexOf('\\', FirstSlash);
                if (SecondSlash > 0)
                {
                    Check += "\\" + FileName.Substring(FirstSlash, SecondSlash - FirstSlash);

                    if (Check.LastIndexOf("\\") == 0)
                        LastAdded = true;

                    if (!Directory.Exists(DirectoryName + Check))
                    {
                        Directory.CreateDirectory(DirectoryName + Check);
                        if (LastAdded)
                            FileList.Add(DirectoryName + Check);
                    }

                    LastAdded = false;
                    FirstSlash = SecondSlash + 1;
                }
            }
            while (SecondSlash > 0 && FirstSlash < FileName.Length);

            // A name with no folder part is itself a top-level item.
            if (FileName.IndexOf("\\") == -1)
                FileList.Add(DirectoryName + "\\" + FileName);

            return File.Create(DirectoryName + "\\" + FileName);
        }
        protected string GetTempDirectory()
        {
            return TempDirectory;
        }
        #endregion

        #region PrivateFunctions
        /// <summary>
        ///  Deletes all files then subsequently recursively deletes all subdirectories
        /// </summary>
        /// <param name="DirectoryToClear">The directory to empty.</param>
        /// <returns>Returns false if the directory cannot be created, otherwise returns true.</returns>
        protected bool ClearDirectory(string DirectoryToClear)
        {
            // If deletion fails with IOException, the old contents stay and true is still
            // returned.
            if (Directory.Exists(DirectoryToClear))
            {
                try
                {
                    Directory.Delete(DirectoryToClear, true);                    
                }
                catch(IOException error)
                {
                    LogEvents.Write("[ClearDirectory] Directory deletion failed: " + error);
                    return true;
                }
            }
            
            try
            {
                Directory.CreateDirectory(DirectoryToClear);
            }
            catch(Exception error)
            {
                LogEvents.Write("[ClearDirectory] Unable to create the directory: " + error);
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// This is the same folder CreateFile builds, with a trailing backslash added.
        /// </summary>
        private readonly string TempDirectory = Path.GetTempPath() + USBClipboardDeviceInterface.USBCB_INTERFACE_GUID_STRING + "\\";
        /// <summary>
        /// Holds one record per file between AddFileDataToBuffer and the joining step in
        /// GetClipboard.
        /// </summary>
        protected List<byte[]> Buffers = new List<byte[]>();

        protected MainForm CallerForm = null;
        protected EventWriter LogEvents;
    }
}
