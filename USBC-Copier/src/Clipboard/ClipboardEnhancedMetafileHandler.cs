using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace USBClipboard
{
    /// <summary>
    /// Reads an enhanced metafile through the Win32 clipboard API and sends it as PNG; the
    /// receiving side puts it on the clipboard as a Bitmap.
    /// </summary>
    class ClipboardEnhancedMetafileHandler : ClipboardFormatHandler
    {
        // Public Variables
        public static ClipboardEnhancedMetafileHandler TheEnhancedMetafileHandler = null;


        #region Constructors
        /// <summary>
        /// The inherited constructor adds the created handler to the dictionary of handlers.
        /// </summary>
        public ClipboardEnhancedMetafileHandler(Form Caller, EventWriter Events)
        {
            CallerForm = Caller;
            LogEvents = Events;

            AddHandlerToDictionary(DataFormats.EnhancedMetafile);
        }
        #endregion


        #region PublicMethods
        public override byte[] GetClipboard(ref IDataObject IData)
        {
            // 14 is the standard Win32 clipboard format id for an enhanced metafile.
            const int CF_ENHMETAFILE = 14;
            byte[] Buffer = new byte[0];
            IntPtr WindowHandle = IntPtr.Zero;

            // A control's Handle must be read on its owning thread, so the read is marshalled when
            // this runs elsewhere.
            if (CallerForm.InvokeRequired)
            {
                CallerForm.Invoke((MethodInvoker)delegate
                {
                    WindowHandle = CallerForm.Handle;
                });
            }
            else
                WindowHandle = CallerForm.Handle;

            // OpenClipboard fails while another window has the clipboard open; then an empty array
            // is returned.
            if (User32.OpenClipboard(WindowHandle))
            {
                if (User32.IsClipboardFormatAvailable(CF_ENHMETAFILE))
                {
                    // The clipboard still owns this handle, so false keeps Dispose from deleting
                    // the metafile.
                    Metafile TheMetafile = new Metafile(User32.GetClipboardData(CF_ENHMETAFILE), false);
                    if (TheMetafile != null)
                    {
                        MemoryStream Stream = new MemoryStream();
                        TheMetafile.Save(Stream, ImageFormat.Png);
                        Buffer = Stream.ToArray();
                        TheMetafile.Dispose();
                    }
                }
                // Every successful OpenClipboard needs this call so other applications can open
                // the clipboard.
                User32.CloseClipboard();
            }
            return Buffer;
        }

        public override int GetClipboardSize(ref IDataObject IData)
        {
            // The size is found by a full PNG conversion.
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
            // The data arrives as PNG and is set as a Bitmap, not as a metafile.
            Image Bitmap = System.Drawing.Image.FromStream(Stream);
            ClipboardData.SetData(DataFormats.Bitmap, Bitmap);
            return false;
        }
        #endregion

        #region PrivateVariables
        private Form CallerForm = null;
        private EventWriter LogEvents;
        #endregion
    }
}
