using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace USBClipboard
{
	/// <summary>
	/// 
	/// </summary>
	class ClipboardFileGroupDescriptorHandler : ClipboardFileDropHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardFileGroupDescriptorHandler TheFileGroupHandler = null;			// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Caller"></param>
		/// <param name="Events"></param>
		public ClipboardFileGroupDescriptorHandler(MainForm Caller, EventWriter Events)
			:
			base()
		{
			CallerForm	= Caller;
			LogEvents	= Events;

			AddHandlerToDictionary("FileGroupDescriptor");
		}   // ClipboardFileGroupDescriptorHandler()

		/// <summary>
		/// File(s) from clipboard.
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override byte[] GetClipboard(ref IDataObject IData)
		{
			byte[]		Data		= new byte[0];
			MemoryStream Stream		= (MemoryStream) IData.GetData(Name);
			int			SizeOfInt	= 4;
			int			FileCount	= 0;
			string[]	FileNames	= new string[] {};

			// holds our raw bytes from the clipboard
			Data = new byte[SizeOfInt];

			// Write first 4 bytes into this array (=FileCount; will be converted into a number)
			Stream.Read(Data, 0, SizeOfInt);

			// The first 4 bytes are the entry count, read in machine byte order. A zero or
			// negative count gives an empty result.
			FileCount = BitConverter.ToInt32(Data, 0);
			if( FileCount <= 0 ) return new byte[] {};

			// get filenames
			FileNames = new string[FileCount];
			// Both reads below start at offset 0, so the 260-byte name overwrites the 72-byte
			// header. Bytes 260 to 331 are never written and stay zero, so every entry string
			// holds a terminator.
			Data = new byte[72 + 260];

			for( int i = 0; i < FileCount; i++ )
			{
				// skip the descriptor header, then read the file name
				Stream.Read(Data, 0, 72);
				Stream.Read(Data, 0, 260);

				// ASCII decoding turns any byte above 127 into '?', so such names cannot match an
				// attachment name below.
				string Entry = Encoding.ASCII.GetString(Data);
				int End = Entry.IndexOf('\0');
				if( End < 0 ) End = Entry.Length;

				FileNames[i] = Entry.Substring(0, End);
			}

			try
			{
				// ok, try our luck with MS Outlook, if it runs
				Outlook.Application  App = (Outlook.Application) Marshal.GetActiveObject("Outlook.Application");
				Outlook.Explorer     Explorer = App.ActiveExplorer();

				// can happen if we are in a minimized inspector window
				if( Explorer.Selection.Count > 0 )
				{
					// Outlook collections are 1-based, and only the first selected item is used.
					object SelectedItem = Explorer.Selection[1];

					if( SelectedItem as Outlook.MailItem != null )
					{
						Outlook.MailItem MailItem = SelectedItem as Outlook.MailItem;
						// The temporary directory is emptied before saving. If that fails, nothing
						// is returned.
						if( !ClearDirectory(GetTempDirectory()) )
						{
							return new byte[] {};
						}

						// save the attachments that were copied
						for( int i = 1; i <= MailItem.Attachments.Count; i++ )
						{
							// Attachments are matched by file name only. If two attachments share
							// a name, both map to the first matching entry, and the later save
							// replaces the earlier file.
							int Index = Array.IndexOf(FileNames, Path.GetFileName(MailItem.Attachments[i].FileName));
							if( Index < 0 ) continue;

							// to a temporary directory we have full rights!
							string Filename = GetTempDirectory() + Path.GetFileName(MailItem.Attachments[i].FileName);
							MailItem.Attachments[i].SaveAsFile(Filename);
							// The full temporary path replaces the bare name. The StartsWith check
							// below relies on this.
							FileNames[Index] = Filename;
						}
					}
				}
			}
			catch( System.Exception e )
			{
				// Outlook errors are only logged. Names left unsaved then fail the
				// temporary-directory check, and the result is empty.
				LogEvents.Write("[FileGroupDescriptor handler] Failed to copy a file from Outlook :" + e + ".");
			}

			// only the attachments saved to the temporary directory can be read
			if( Array.Exists(FileNames, FileName => !FileName.StartsWith(GetTempDirectory())) ) return new byte[] {};

			// generic answer
			bool Result = true;

			Buffers.Clear();
			string BasePath = FindBasePath(ref FileNames);

			// OK; now try to access those files!
			foreach( string S in FileNames )
			{
				// This stops at the first file that cannot be added, and any failure makes the
				// whole result empty.
				Result = Result && AddFileToBuffer(S, BasePath);
				if( Result == false ) break; 
			}

			// still "TRUE"; then one file was OK for sure
			if( Result )
			{
				// copy complete data stream together in our array
				int BufferSize = 0;
				foreach( byte[] B in Buffers )
				{
					BufferSize += B.Length;
				}

				// create single huge array of all buffers!
				Data = new byte[BufferSize];

				uint Offset = 0;

				// copy content from buffers into this single array!
				foreach( byte[] B in Buffers )
				{
					for( int i = 0; i < B.Length; i++ )
					{
						Data[Offset + i] = B[i];
					}

					Offset += Convert.ToUInt32(B.Length);
				}

				// free buffers!
				Buffers.Clear();
				GC.Collect();

				return Data;
			}
			
			return new byte[] {};
		}   // GetClipboard()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override int GetClipboardSize(ref IDataObject IData)
		{
			// The size is found by running the full copy, including the Outlook save.
			return GetClipboard(ref IData).Length;
		}   // GetClipboardSize()
	}   // ClipboardFileGroupDescriptorHandler
}   // namespace USBClipboard
