using System.Windows.Forms;

namespace USBClipboard
{
	/// <summary>
	/// 
	/// </summary>
	class ClipboardOEMTextHandler : ClipboardUnicodeHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardOEMTextHandler TheOEMTextHandler = null;				// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardOEMTextHandler()
			:
			base()
		{
			// Registers under the OEM text format; all transfer behaviour comes unchanged from the
			// Unicode handler.
			AddHandlerToDictionary(DataFormats.OemText);
		}   // ClipboardOEMTextHandler()
	}   // ClipboardOEMTextHandler
}   // namespace USBClipboard
