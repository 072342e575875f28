using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace USBClipboard
{
	/// <summary>
	/// 
	/// </summary>
	class ClipboardFileNameWHandler : ClipboardFormatHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardFileNameWHandler TheFileNameWHandler = null;			// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardFileNameWHandler()
			:
			base()
		{
			AddHandlerToDictionary("FileNameW");
		}   // ClipboardFileNameWHandler()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override byte[] GetClipboard(ref IDataObject IData)
		{
			// Only the first path is sent. It is encoded as UTF-16 with two bytes per character,
			// so a 10-character path gives 20 bytes.
			string Pre = ((string[]) IData.GetData(Name))[0];
			char[] TextChars = Pre.ToCharArray();
			return Encoding.Unicode.GetBytes(TextChars, 0, TextChars.Length);
		}   // GetClipboard()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override int GetClipboardSize(ref IDataObject IData)
		{
			// The size comes from encoding the path in full, so it always equals the length
			// GetClipboard returns.
			return GetClipboard(ref IData).Length;
		}   // GetClipboardSize()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Stream"></param>
		/// <param name="ClipboardData"></param>
		/// <returns></returns>
		public override bool SetClipboard(ref MemoryStream Stream, ref IDataObject ClipboardData)
		{
			// set to Unicode, as it is Unicode, indeed
			string TextString = System.Text.Encoding.Unicode.GetString(Stream.ToArray());

			// The path is stored as UnicodeText, not FileNameW, so the receiving side gets it as
			// plain text.
			ClipboardData.SetData(DataFormats.UnicodeText, TextString);
			return false;
		}   // SetClipboard()
	}   // ClipboardFileNameWHandler
}   // namespace USBClipboard
