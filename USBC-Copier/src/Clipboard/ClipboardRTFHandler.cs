using System.Windows.Forms;

namespace USBClipboard
{
	/// <summary>
	/// 
	/// </summary>
	class ClipboardRTFHandler : ClipboardTextHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardRTFHandler TheRTFHandler = null;						// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardRTFHandler()
			:
			base()
		{
			// Registers under the RTF format; with no overrides, transfers use the text handler's
			// code.
			AddHandlerToDictionary(DataFormats.Rtf);
		}   // ClipboardRTFHandler()
	}   // ClipboardRTFHandler
}   // namespace USBClipboard
