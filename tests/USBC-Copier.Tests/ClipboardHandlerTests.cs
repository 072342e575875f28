/*
 * Tests ClipboardFormatHandler's format whitelist and handler lookup, the text handlers' round
 * trip from a data object to bytes and back into another data object, and the file-group handler's
 * path and safety steps. The constructor builds a USBCopier with every argument null before each
 * test, so the handlers it registers are available to GetHandler. The nested FileHandler makes the
 * handler's protected steps callable from the tests. Parallel runs are off because the text test
 * writes to the system clipboard.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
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
            // Without shared formatting only UnicodeText is kept. With it, HTML and RTF are kept
            // too, in input order. Bitmap and FileDrop are dropped either way.
            Assert.True(ClipboardFormatHandler.WhitelistFormats(ref Plain, false));
            Assert.Equal(new String[] { "UnicodeText" }, Plain);

            String[] Formatted = (String[])Formats.Clone();
            Assert.True(ClipboardFormatHandler.WhitelistFormats(ref Formatted, true));
            Assert.Equal(new String[] { "UnicodeText", "HTML Format", "Rich Text Format" }, Formatted);

            String[] Picture = { "Bitmap" };
            // The method returns false when no format is left. HTML counts as unsupported when
            // formatting is not shared, and FileDrop maps to the unimplemented handler.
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
            // The true argument keeps the data on the clipboard after the process exits. Reading
            // it back through GetDataObject gives the data as other programs see it.
            Clipboard.SetDataObject(Copied, true);
            IDataObject Data = Clipboard.GetDataObject();
            IDataObject Received = new DataObject();

            foreach (String Format in new String[] { DataFormats.UnicodeText, DataFormats.Html, DataFormats.Rtf })
            {
                ClipboardFormatHandler Handler = ClipboardFormatHandler.GetHandler(Format);
                // GetClipboardSize must report exactly the length of the bytes GetClipboard
                // produces.
                byte[] Bytes = Handler.GetClipboard(ref Data);
                Assert.Equal(Bytes.Length, Handler.GetClipboardSize(ref Data));
                MemoryStream Stream = new MemoryStream(Bytes);
                // For these formats SetClipboard returns false while OK reports success, so the
                // return value by itself is not the success flag.
                Assert.False(Handler.SetClipboard(ref Stream, ref Received));
                Assert.True(Handler.OK());
                Assert.Equal(Copied.GetData(Format), Received.GetData(Format));
            }

            // CSV supplied as a MemoryStream of ASCII bytes comes back through the handler as a
            // string.
            IDataObject Csv = new DataObject(DataFormats.CommaSeparatedValue, new MemoryStream(Encoding.ASCII.GetBytes("a,b\r\n1,2\r\n")));
            MemoryStream CsvStream = new MemoryStream(ClipboardFormatHandler.GetHandler(DataFormats.CommaSeparatedValue).GetClipboard(ref Csv));
            ClipboardFormatHandler.GetHandler(DataFormats.CommaSeparatedValue).SetClipboard(ref CsvStream, ref Received);
            Assert.Equal("a,b\r\n1,2\r\n", Received.GetData(DataFormats.CommaSeparatedValue));
        }

        /// <summary>
        /// The file handlers' steps that GetClipboard and SetClipboard take
        /// </summary>
        private class FileHandler : ClipboardFileGroupDescriptorHandler
        {
            /// <summary>
            /// Name selects the data-object format this handler reads. The EventWriter logs to a
            /// new temporary file.
            /// </summary>
            public FileHandler() : base(null, new EventWriter(Path.GetTempFileName()))
            {
                Name = "FileGroupDescriptor";
            }

            public String BasePath(params String[] FileList)
            {
                return FindBasePath(ref FileList);
            }

            public bool Add(String FileName, String BasePath)
            {
                return AddFileToBuffer(FileName, BasePath);
            }

            public StringCollection Save(byte[] Data)
            {
                return SaveFileDataAndGetList(Data);
            }
        }

        [Fact]
        public void FilesGoOutRelativeToTheirCommonFolderAndAllOrNone()
        {
            FileHandler Handler = new FileHandler();
            // One path is a character prefix of the other, yet the base is C:\Data\ rather than
            // C:\Data\a, so the common part is cut at a folder separator.
            Assert.Equal(@"C:\Data\", Handler.BasePath(@"C:\Data\ab", @"C:\Data\a"));

            String Top = Path.Combine(Path.GetTempPath(), "usbc-test-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(Top, "Sub"));
            File.WriteAllText(Path.Combine(Top, "Sub", "\u65e5\u672c.txt"), "name above code 255");
            // One file below the folder has a name with characters above code 255. Adding the
            // folder fails as a whole rather than skipping that file.
            Assert.False(Handler.Add(Top, Path.GetTempPath()));
            Directory.Delete(Top, true);

            // a file group descriptor of one file, and no Outlook that saved it
            byte[] Descriptor = new byte[4 + 72 + 260];
            // The count of 1 sits in the first four bytes, and the ASCII name sits at offset 72 of
            // the one 332-byte file descriptor that follows. With no mail selected in Outlook,
            // nothing is saved and GetClipboard returns an empty array.
            Descriptor[0] = 1;
            Encoding.ASCII.GetBytes("report.pdf").CopyTo(Descriptor, 4 + 72);
            IDataObject Group = new DataObject("FileGroupDescriptor", new MemoryStream(Descriptor));
            Assert.Empty(Handler.GetClipboard(ref Group));
        }

        [Fact]
        public void ReceivedFilesStayInTheTemporaryFolder()
        {
            String Outside = Path.Combine(Path.GetTempPath(), "usbc-outside.txt");
            File.Delete(Outside);
            // The data is laid out as an 8-byte name length, the name, an 8-byte size of 1, and
            // one content byte. The name climbs two folders up, and Save returns no files and
            // writes nothing outside.
            byte[] Name = Encoding.ASCII.GetBytes("../../usbc-outside.txt");
            byte[] Data = new byte[8 + Name.Length + 8 + 1];
            Data[0] = (byte)Name.Length;
            Name.CopyTo(Data, 8);
            Data[8 + Name.Length] = 1;
            Data[Data.Length - 1] = (byte)'x';

            Assert.Empty(new FileHandler().Save(Data));
            Assert.False(File.Exists(Outside));
        }
    }
}
