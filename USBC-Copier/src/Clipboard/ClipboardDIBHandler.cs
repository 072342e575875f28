using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace USBClipboard
{
    class ClipboardDIBHandler : ClipboardFormatHandler
    {
        // Public Variables
        public static ClipboardDIBHandler TheDIBHandler = null;
        private static Image Image;

        #region Constructors
        /// <summary>
        /// The inherited constructor adds the created handler to the dictionary of handlers.
        /// </summary>
        public ClipboardDIBHandler()
        {
            AddHandlerToDictionary(DataFormats.Dib);
        }
        #endregion

        #region PublicMethods
        public override byte[] GetClipboard(ref IDataObject IData)
        {
            byte[] Buffer = new byte[0];
            // Passing true lets other clipboard formats be converted to this one.
            object Temp = IData.GetData(Name, true);  
            if(Temp == null)
                return Buffer;

            // This cast throws if the data is not a MemoryStream.
            MemoryStream MemoryStreamTemp = (MemoryStream)Temp;
            if (MemoryStreamTemp != null)
                Buffer = (MemoryStreamTemp).ToArray();
            return Buffer;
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
            ClipboardData.SetData(Name, Stream);
            // Always reports success.
            return false;
        }
        #endregion

        #region Private Constants
        /// <summary>
        /// Pack = 2 keeps this at the 14-byte on-disk size (2+4+2+2+4); with default packing bfSize
        /// would be aligned to offset 4, giving 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        struct BITMAPFILEHEADER
        {
            /// <summary>
            /// Stored little-endian, so the first two bytes read 0x42 0x4D.
            /// </summary>
            public static readonly Int16 BM = 0x4d42;
            public Int16 bfType;
            public Int32 bfSize;
            public Int16 bfReserved1;
            public Int16 bfReserved2;
            public Int32 bfOffBits;
        }
        /// <summary>
        /// 40 bytes (nine Int32 plus two Int16); the two Int16 fields sit together, so default
        /// layout adds no padding.
        /// </summary>
        struct BITMAPINFOHEADER
        {
            public Int32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public Int16 biPlanes;
            public Int16 biBitCount;
            public Int32 biCompression;
            public Int32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public Int32 biClrUsed;
            public Int32 biClrImportant;
        };
        #endregion

        private static MemoryStream MS = new MemoryStream();
    }
}
