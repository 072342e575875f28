namespace USBClipboard
{
    /// <summary>
    /// One clipboard format's name and data, as USBCopier sends them
    /// </summary>
    class ClipboardBuffer
    {
        public char[] Format;
        public byte[] Buffer;
    }
}
