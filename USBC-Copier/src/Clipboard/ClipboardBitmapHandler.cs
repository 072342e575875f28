using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace USBClipboard
{
    /// <summary>
    /// Handles DataFormats.Bitmap; the image travels as the bytes of a BMP file.
    /// </summary>
    class ClipboardBitmapHandler : ClipboardFormatHandler
    {
        // Public Variables
        public static ClipboardBitmapHandler TheBitmapHandler = null;

        #region Constructors
        /// <summary>
        /// The inherited constructor adds the created handler to the dictionary of handlers.
        /// </summary>
        public ClipboardBitmapHandler()
        {
            AddHandlerToDictionary(DataFormats.Bitmap);
        }
        #endregion

        #region PublicMethods
        public override byte[] GetClipboard(ref IDataObject IData)
        {
            byte[] Buffer = new byte[0];
            // The true argument lets GetData convert from a compatible image format. With no
            // image, an empty array is returned.
            Image TheBitmap = (Image)(IData.GetData(Name, true));
            if (TheBitmap != null)
            {
                MemoryStream Stream = new MemoryStream();
                TheBitmap.Save(Stream, ImageFormat.Bmp);
                Buffer = Stream.ToArray();
            }
            return Buffer;
        }

        public override int GetClipboardSize(ref IDataObject IData)
        {
            // The size is found by encoding the whole image, which costs as much as GetClipboard.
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
            // GDI+ needs the stream to stay open for the life of an Image created from it.
            Image Bitmap = System.Drawing.Image.FromStream(Stream);
            ClipboardData.SetData(Name, Bitmap);
            return false;
        }
        #endregion
    }
}
