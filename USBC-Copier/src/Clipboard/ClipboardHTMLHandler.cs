namespace USBClipboard
{
	using System.Windows.Forms;

	/// <summary>
	/// 
	/// </summary>
	class ClipboardHTMLHandler : ClipboardTextHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardHTMLHandler TheHTMLHandler = null;					// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardHTMLHandler()
			:
			base()
		{
			// Registers this handler under the HTML format; it overrides nothing, so transfers use
			// the text handler's code.
			AddHandlerToDictionary(DataFormats.Html);
		}   // ClipboardHTMLHandler()
	}   // ClipboardHTMLHandler
}   // namespace USBClipboard
