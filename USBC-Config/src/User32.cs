using System;
using System.Runtime.InteropServices;

namespace USBClipboard
{
    /// <summary>
    /// Thin P/Invoke declarations for the Win32 clipboard API. Each successful OpenClipboard must
    /// be paired with CloseClipboard, or other applications stay locked out of the clipboard.
    /// </summary>
    public class User32
    {
        // The SetClipboardViewer function adds the specified window to the chain of clipboard viewers.
        // Clipboard viewer windows receive a WM_DRAWCLIPBOARD message whenever the content of the clipboard changes
        // For more, see Clipboard Viewers in the Clipboard Operations topic.
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern System.IntPtr SetClipboardViewer(System.IntPtr hWnd);

        // The ChangeClipboardChain function removes a specified window from the chain of clipboard viewers.
        // This important to keep down memory leaks
        // BOOL ChangeClipboardChain(
        // HWND hWndRemove,  // handle to window to remove
        // HWND hWndNewNext  // handle to next window
        // );
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        /// <summary>
        /// SendMessage is synchronous. It returns only after the target window has processed the
        /// message, so calling it from a handler can block on another process.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        // The OpenClipboard function opens the clipboard for examination and prevents other
        // applications from modifying the clipboard content.
        // If the clipboard is not open, the second call to OpenClipboard will fail (after
        // you call EmptyClipboard, the clipboard is again available for opening)
        // BOOL OpenClipboard(
        // HWND hwndNewOwner   // handle to the new clipboard owner
        // );
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool OpenClipboard(IntPtr hwnd);

        // The CloseClipboard function closes the clipboard.
        // BOOL CloseClipboard(VOID);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseClipboard();

        /// <summary>
        /// Returns IntPtr.Zero when no window currently owns the clipboard.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetClipboardOwner();

        /// <summary>
        /// The clipboard must already be open. The returned handle belongs to the clipboard, so it
        /// must not be freed, and it stops being valid once CloseClipboard is called.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetClipboardData(int format);

        /// <summary>
        /// This works without opening the clipboard, so it is a cheap check before
        /// GetClipboardData.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool IsClipboardFormatAvailable(int format);

        /// <summary>
        /// Copies the given <see cref="T:Metafile"/>.
        /// </summary>
        /// <param name="hemfSrc">source handle to enhanced metafile</param>
        /// <param name="lpszFile">optional filename for disk based copy</param>
        /// <returns>copy of <paramref name="hemfSrc"/></returns>
        [DllImport("gdi32.dll")]
        static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

        /// <summary>
        /// deletes a enhanced-format metafile or an enhanced-format metafile handle.
        /// </summary>
        /// <param name="hemf">handle to an enhanced metafile</param>
        /// <returns>true if successful, false otherwise</returns>
        [DllImport("gdi32.dll")]
        static extern int DeleteEnhMetaFile(IntPtr hemf);
    }
}
