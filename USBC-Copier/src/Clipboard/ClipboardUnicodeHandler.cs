using System;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace USBClipboard
{
	/// <summary>
	/// 
	/// </summary>
	class ClipboardUnicodeHandler : ClipboardFormatHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardUnicodeHandler TheUnicodeHandler = null;				// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardUnicodeHandler()
			:
			base()
		{
			AddHandlerToDictionary(DataFormats.UnicodeText);
		}   // ClipboardUnicodeHandler()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override byte[] GetClipboard(ref IDataObject IData)
		{
			// sadly casting this to a (MemoryStream) can throw a "Object not set to an instance" exception
			// even if ClipboardData.GetData returns data. Strange enough, but it seems so!
			string TextString = (string) IData.GetData(Name);
			// If the format is absent, GetData returns null and ToCharArray throws
			// NullReferenceException.
			char[] TextChars = TextString.ToCharArray();
			// UTF-16 uses two bytes per character, so "abc" gives 6 bytes.
			return Encoding.Unicode.GetBytes(TextChars, 0, TextChars.Length);
		}   // GetClipboard()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override int GetClipboardSize(ref IDataObject IData)
		{
			// The size is the byte count, which is twice the character count.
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

			// Decoding must stay UTF-16 to match GetClipboard. A stream of odd length leaves one
			// byte that cannot form a character.
			ClipboardData.SetData(DataFormats.UnicodeText, TextString);
			return false;
		}   // SetClipboard()
	}   // ClipboardUnicodeHandler
}   // namespace USBClipboard
