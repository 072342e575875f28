using System.IO;
using System.Windows.Forms;

namespace USBClipboard
{
	/// <summary>
	/// 
	/// </summary>
	class ClipboardMetafilePictHandler : ClipboardFormatHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardMetafilePictHandler TheMetafilePictHandler = null;	// singleton!

		/// <summary>
		/// 
		/// </summary>
		public ClipboardMetafilePictHandler()
			:
			base()
		{
			AddHandlerToDictionary(DataFormats.MetafilePict);
		}   // ClipboardMetafilePictHandler()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override byte[] GetClipboard(ref IDataObject IData)
		{
			// Starts as an empty buffer, so callers always get a non-null array they can take
			// Length of.
			byte[] Data = new byte[0];

			// get data
			object ClipboardData = IData.GetData(Name, true);

			// no data; return empty buffer
			if( ClipboardData == null ) return Data;

			// A direct cast, so data of any other type throws rather than yielding null.
			MemoryStream MemoryStream = (MemoryStream) ClipboardData;
			if( MemoryStream != null )
			{
				Data = MemoryStream.ToArray();
			}

			return Data;
		}   // GetClipboard()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override int GetClipboardSize(ref IDataObject IData)
		{
			// The size is found by copying out the whole data; it is zero when nothing is present.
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
			// note: This cannot be done through a clipboard data object as initially the
			//		 clipboard cannot be opened!	!EXPERIMENTAL!
			Clipboard.SetData(Name, Stream.ToArray());
			// Always returns false, since the data goes straight to the system clipboard, not into
			// ClipboardData.
			return false;
		}   // SetClipboard()
	}   // ClipboardMetafilePictHandler
}   // namespace USBClipboard
