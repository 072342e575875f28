using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;
using System.Windows.Forms.VisualStyles;
using System.Runtime.InteropServices;

namespace USBClipboard
{
	public class User32
	{
		/// <summary>
		/// Returns the next window in the clipboard viewer chain; keep it so messages can be
		/// forwarded and so it can be passed to ChangeClipboardChain.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SetClipboardViewer(IntPtr hWnd);

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern Boolean ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);
		
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
		
		/// <summary>
		/// GetClipboardData works only while the clipboard is open; every successful open needs a
		/// CloseClipboard, or other programs cannot use the clipboard.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool OpenClipboard(IntPtr hwnd);
		
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool CloseClipboard();

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetClipboardOwner();

		/// <summary>
		/// Fetches the clipboard data for the specified format.
		/// </summary>
		/// <param name="format">format to use, should be CF_ENHMETAFILE to get an Enhanced Metafile.</param>
		/// <returns>HANDLE to the data</returns>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetClipboardData(int format);

		/// <summary>
		/// Returns if a clipboard format is available in the current clipboard.
		/// </summary>
		/// <param name="format">format to check for.</param>
		/// <returns>true on success, false on failure.</returns>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool IsClipboardFormatAvailable(int format);

		/// <summary>
		/// A null file name copies into memory; free the copy with DeleteEnhMetaFile.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "CopyEnhMetaFile")]
		private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

		[DllImport("gdi32.dll", EntryPoint = "DeleteEnhMetaFile")]
		private static extern int DeleteEnhMetaFile(IntPtr hemf);
	}
}
