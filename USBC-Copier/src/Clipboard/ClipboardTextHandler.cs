using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace USBClipboard
{
	/// <summary>
	/// Handler for Text formats.
	/// </summary>
	class ClipboardTextHandler : ClipboardFormatHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardTextHandler TheTextHandler = null;					// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardTextHandler()
			:
			base()
		{
			AddHandlerToDictionary(DataFormats.Text);
		}   // ClipboardTextHandler()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override byte[] GetClipboard(ref IDataObject IData)
		{
			// sadly casting this to a (MemoryStream) can throw a "Object not set to an instance"-exceptiob 
			// even if ClipboardData.GetData returns data.
			string TextString = (string) Clipboard.GetDataObject().GetData(Name);
			// This reads the system clipboard, not IData, so it needs an STA thread. It throws
			// NullReferenceException when no text is present.
			char[] TextChars = TextString.ToCharArray();
			// UTF-8 uses one byte for ASCII and more for other characters, so "é" gives 2 bytes.
			return Encoding.UTF8.GetBytes(TextChars, 0, TextChars.Length);
		}   // GetClipboard()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override int GetClipboardSize(ref IDataObject IData)
		{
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
			// the text goes as UTF-8, so that no character is lost
			string TextString = System.Text.Encoding.UTF8.GetString(Stream.ToArray());

			// The decoding must stay UTF-8 to match GetClipboard. Any other encoding garbles
			// non-ASCII characters.
			ClipboardData.SetData(Name, TextString);
			return false;
		}   // SetClipboard()
	}   // ClipboardTextHandler
}   // namespace USBClipboard
