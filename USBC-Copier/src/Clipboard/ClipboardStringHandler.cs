using System.Windows.Forms;

namespace USBClipboard
{
	/// <summary>
	/// 
	/// </summary>
	class ClipboardStringHandler : ClipboardUnicodeHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardStringHandler TheStringHandler = null;				// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardStringHandler()
			:
			base()
		{
			// Registers under the string format; every transfer method comes unchanged from the
			// Unicode handler.
			AddHandlerToDictionary(DataFormats.StringFormat);
		}   // ClipboardStringHandler()
	}   // ClipboardStringHandler
}   // namespace USBClipboard
