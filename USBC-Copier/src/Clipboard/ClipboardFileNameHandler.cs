using System;
using System.Text;
using System.Windows.Forms;

namespace USBClipboard
{
	/// <summary>
	/// 
	/// </summary>
	class ClipboardFileNameHandler : ClipboardTextHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardFileNameHandler TheFileNameHandler = null;			// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardFileNameHandler()
			:
			base()
		{
			AddHandlerToDictionary("FileName");
		}   // ClipboardFileNameHandler()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override byte[] GetClipboard(ref IDataObject IData)
		{
			// Only the first name of the array is sent, encoded as UTF-8, unlike FileNameW, which
			// sends UTF-16.
			string TextString = ((string[]) IData.GetData(Name))[0];
			char[] TextChars = TextString.ToCharArray();
			// A non-ASCII character takes more than one byte, so the length is not the character
			// count.
			return Encoding.UTF8.GetBytes(TextChars, 0, TextChars.Length);
		}   // getClipboard()

		public override int GetClipboardSize(ref IDataObject IData)
		{
			return GetClipboard(ref IData).Length;
		}   // GetClipboardSize()
	}   // ClipboardFileNameHandler
}   // namespace USBClipboard
