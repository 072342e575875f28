using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace USBClipboard
{
    /// <summary>
    /// Handles DataFormats.CommaSeparatedValue; the bytes are sent exactly as the clipboard stream
    /// holds them.
    /// </summary>
    class ClipboardCSVHandler : ClipboardFormatHandler
    {
        // Public Variables
        public static ClipboardCSVHandler TheCSVHandler = null;


        #region Constructors
        /// <summary>
        /// The inherited constructor adds the created handler to the dictionary of handlers.
        /// </summary>
        public ClipboardCSVHandler()
        {
            AddHandlerToDictionary(DataFormats.CommaSeparatedValue);
        }
        #endregion

        #region PublicMethods
        public override byte[] GetClipboard(ref IDataObject IData)
        {
            // The cast assumes the CSV data is delivered as a MemoryStream.
            MemoryStream Stream = (MemoryStream)(IData.GetData(Name));
            return Stream.ToArray();
        }

        public override int GetClipboardSize(ref IDataObject IData)
        {
            return GetClipboard(ref IData).Length;
        }

        /// <summary>
        /// Set the clipboard with the format requested in the handler.
        /// </summary>
        /// <param name="Stream">Contains the data stored in the clipboard.</param>
        /// <param name="ClipboardData">The IData type used to set the clipboard.</param>
        /// <returns>Returns false if no error occurred, otherwise returns TRUE.</returns>
        public override bool SetClipboard(ref MemoryStream Stream, ref IDataObject ClipboardData)
        {
            // The bytes are decoded with Encoding.Default, so they must be in that encoding to
            // survive the round trip.
            string Temp = Encoding.Default.GetString(Stream.ToArray());
            ClipboardData.SetData(Name, Temp);
            return false;
        }
        #endregion
    }
}
