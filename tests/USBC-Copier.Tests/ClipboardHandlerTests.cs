using System;
using System.IO;
using System.Windows.Forms;
using USBClipboard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USBClipboard.Tests
{
    /// <summary>
    /// The clipboard format handlers as USBCopier registers and uses them
    /// </summary>
    public class ClipboardHandlerTests
    {
        public ClipboardHandlerTests()
        {
            new USBCopier(null, null, null, null);
        }

        [Fact]
        public void WhitelistKeepsUnicodeTextAndTheFormattedTextOnlyWhenItIsShared()
        {
            String[] Formats = { "Bitmap", "UnicodeText", "HTML Format", "Rich Text Format", "FileDrop" };
            String[] Plain = (String[])Formats.Clone();
            Assert.True(ClipboardFormatHandler.WhitelistFormats(ref Plain, false));
            Assert.Equal(new String[] { "UnicodeText" }, Plain);

            String[] Formatted = (String[])Formats.Clone();
            Assert.True(ClipboardFormatHandler.WhitelistFormats(ref Formatted, true));
            Assert.Equal(new String[] { "UnicodeText", "HTML Format", "Rich Text Format" }, Formatted);

            String[] Picture = { "Bitmap" };
            Assert.False(ClipboardFormatHandler.WhitelistFormats(ref Picture, true));
            Assert.False(ClipboardFormatHandler.IsSupportedType("HTML Format", false));
            Assert.IsType<ClipboardUnimplementedHandler>(ClipboardFormatHandler.GetHandler("FileDrop"));
        }

        [Fact]
        public void TextFormatsGoOutAsBytesAndComeBackIn()
        {
            DataObject Copied = new DataObject();
            Copied.SetData(DataFormats.UnicodeText, "Gr\u00fc\u00dfe \u263a");
            Copied.SetData(DataFormats.Html, "<b>bold</b>");
            Copied.SetData(DataFormats.Rtf, @"{\rtf1 \b bold\b0}");
            Clipboard.SetDataObject(Copied, true);
            IDataObject Data = Clipboard.GetDataObject();
            IDataObject Received = new DataObject();

            foreach (String Format in new String[] { DataFormats.UnicodeText, DataFormats.Html, DataFormats.Rtf })
            {
                ClipboardFormatHandler Handler = ClipboardFormatHandler.GetHandler(Format);
                byte[] Bytes = Handler.GetClipboard(ref Data);
                Assert.Equal(Bytes.Length, Handler.GetClipboardSize(ref Data));
                MemoryStream Stream = new MemoryStream(Bytes);
                Assert.False(Handler.SetClipboard(ref Stream, ref Received));
                Assert.True(Handler.OK());
                Assert.Equal(Copied.GetData(Format), Received.GetData(Format));
            }
        }
    }
}
