/*
 * Runs two or three PC objects against the device script at stubs/device.py, reached through a
 * socket. Each PC has its own MainForm, USBClipboardDeviceInterface, USBCopier and
 * NOBBackgroundThread. The tests check that PCs learn each other's ID, name and key; that a
 * clipboard travels encrypted; that an oversize copy waits for Override; that a wrong key is
 * refused; and that a lone PC reports no others. DeviceFixture starts the script once for the test
 * class and sets USBC_DEVICE_SOCKET to its socket path. WaitFor pumps window messages while
 * polling, because the device threads hand work to the forms. Outcomes are read from each PC's
 * user log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using USBClipboard;
using Xunit;

namespace USBClipboard.Tests
{
    /// <summary>
    /// Starts the stand-in device (stubs/device.py) on a socket of its own, for the copiers that the tests open
    /// </summary>
    public class DeviceFixture : IDisposable
    {
        private Process Device;

        public DeviceFixture()
        {
            String Folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Folder, "stubs", "device.py")))
            {
                // The trailing '/' is trimmed so GetDirectoryName yields the parent folder rather
                // than the same folder.
                Folder = Path.GetDirectoryName(Folder.TrimEnd('/'));
            }
            // The process ID in the name keeps separate test runs on separate sockets. The
            // variable is set before any PC opens its device, and the same path goes to the script
            // as its argument.
            String Socket = Path.Combine(Path.GetTempPath(), "usbc-test-" + Process.GetCurrentProcess().Id + ".socket");
            Environment.SetEnvironmentVariable("USBC_DEVICE_SOCKET", Socket);
            Device = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Folder, "stubs", "device.py") + "\" \"" + Socket + "\"") { UseShellExecute = false });
            // Waits up to 100 × 50 ms = 5 seconds for the script to create the socket file, then
            // continues either way.
            for (int i = 0; i < 100 && !File.Exists(Socket); i++)
            {
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Device.Kill();
        }
    }

    /// <summary>
    /// One PC as the copier joins it: its window, the device it opens, the copier and the device's threads
    /// </summary>
    internal class PC : IDisposable
    {
        public MainForm Form = new MainForm();
        public USBClipboardDeviceInterface Device;
        public NOBBackgroundThread Threads;
        public IDKey Key = new IDKey();
        public String UserLog = Path.GetTempFileName();

        public PC(String ID, String Name, String Password)
        {
            // Reading Handle creates the window handle, which Device.Find receives below.
            IntPtr Handle = Form.Handle;
            // The key is the SHA-256 of the UTF-8 password: 32 bytes, written as 64 hex digits. So
            // PCs with different passwords have different keys.
            Key.SetIDKeyName(ID, IDKey.ToStringOfHex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Password))), Name);
            EventWriter UserEvents = new EventWriter(UserLog);
            EventWriter DebugEvents = new EventWriter(UserLog + ".debug");
            Device = new USBClipboardDeviceInterface(ref DebugEvents);
            Device.Open(Form.CopierStatus.RedrawProgress, Form.CopierStatus.UpdateProgressValue, Form.CopierStatus.SetProgressRange, Form.CopyCancelled);
            String DevicePath = "";
            Assert.True(Device.Find(false, ref DevicePath, Handle));
            Threads = new NOBBackgroundThread(Form, Device, new USBCopier(Form, Device, UserEvents, DebugEvents), Key, UserEvents, DebugEvents);
            Threads.Start();
        }

        public String Log()
        {
            return File.ReadAllText(UserLog);
        }

        public IDKey Known(PC Other)
        {
            // Returns the record this PC has learned for Other, matched by ID text, or null if it
            // has none yet.
            return Threads.KnownPCs.ToArray().FirstOrDefault(Known => Known.IDText() == Other.Key.IDText());
        }

        public void Dispose()
        {
            // Stop runs on its own thread so this thread can keep pumping window messages through
            // WaitFor until Stop returns. Only after that is the device closed and the form
            // disposed.
            Thread Stopper = new Thread(Threads.Stop);
            Stopper.Start();
            DeviceTests.WaitFor(() => !Stopper.IsAlive);
            Device.Close(Key.ID);
            Form.CopierStatus.ClearTray();
            Form.Dispose();
        }
    }

    /// <summary>
    /// Two PCs on the stand-in device: registration, scans, and the clipboard from one to the other
    /// </summary>
    public class DeviceTests : IClassFixture<DeviceFixture>
    {
        // Lets the windows run the work the device's threads hand them, until the condition holds or time is up
        internal static bool WaitFor(Func<bool> Condition, int Seconds = 20)
        {
            Stopwatch Timer = Stopwatch.StartNew();
            // The condition is tested once more after the loop, so the return value reflects the
            // state at timeout too.
            while (!Condition() && Timer.Elapsed.TotalSeconds < Seconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return Condition();
        }

        private static void Copy(String Text)
        {
            // The true argument keeps the text on the clipboard after the call, for the copier to
            // read.
            Clipboard.SetDataObject(new DataObject(DataFormats.UnicodeText, Text), true);
        }

        [Fact]
        public void TwoPCsLearnEachOthersIDNameAndKey()
        {
            using (PC A = new PC("PCa00001", "PC A", "password A"))
            using (PC B = new PC("PCb00001", "PC B", "password B"))
            {
                // Both PCs learn each other through the device. Each stores the other's own key,
                // and B's user log names PC A in quotes.
                Assert.True(WaitFor(() => A.Known(B) != null && B.Known(A) != null));
                Assert.Equal("PC B", A.Known(B).NameText());
                Assert.Equal(B.Key.KeyText(), A.Known(B).KeyText());
                Assert.Equal(A.Key.KeyText(), B.Known(A).KeyText());
                Assert.Contains("\"PC A\"", B.Log());
            }
        }

        [Fact]
        public void AClipboardGoesEncryptedFromOnePCToTheOther()
        {
            using (PC A = new PC("PCa00002", "PC A", "password A"))
            using (PC B = new PC("PCb00002", "PC B", "password B"))
            using (PC Listener = new PC("PCc00002", "PC C", "password C"))
            {
                Assert.True(WaitFor(() => B.Known(A) != null && Listener.Known(A) != null));
                // The listener's threads stop after it has registered, so what the device delivers
                // to it stays unread for the BulkRead calls below.
                Listener.Threads.Stop();

                Copy("Text for the other PC");
                // Setting DoCopy tells A's threads to send the current clipboard.
                A.Form.ThreadSignals.DoCopy = true;
                Assert.True(WaitFor(() => B.Log().Contains(Strings.ReceivedWithSize)));
                Assert.Contains(Strings.SentWithSize, A.Log());

                // What went through the device: the length and IV, then the formats encrypted with A's key
                byte[] Header = new byte[20];
                // The 20-byte header is a length that GetLength reads from position 0, followed by
                // the 16-byte IV that Skip(4) passes to decryption.
                UInt32 Done = 0;
                Assert.True(Listener.Device.USBDevice.BulkRead(ref Header, 20, ref Done, false));
                UInt32 Position = 0;
                byte[] Data = new byte[Misc.GetLength(ref Header, ref Position)];
                Assert.True(Listener.Device.USBDevice.BulkRead(ref Data, (UInt32)Data.Length, ref Done, false));
                Assert.DoesNotContain("Text for the other PC", Encoding.Unicode.GetString(Data));
                Encryption.DecryptBuffer(ref Data, Header.Skip(4).ToArray(), A.Key.Key, true, false);
                // After decryption, bytes 4 to 14 hold the 11-character format name, and the
                // UTF-16 text starts at byte 19.
                Assert.Equal("UnicodeText", Encoding.ASCII.GetString(Data, 4, 11));
                Assert.Equal("Text for the other PC", Encoding.Unicode.GetString(Data, 19, Data.Length - 19));

                // The change that receiving made is not sent back
                Thread.Sleep(500);
                // B's clipboard changed only because it received data. B's threads clear DoCopy,
                // and B's log shows nothing sent.
                B.Form.ThreadSignals.DoCopy = true;
                Assert.True(WaitFor(() => !B.Form.ThreadSignals.DoCopy));
                Assert.DoesNotContain(Strings.SentWithSize, B.Log());
            }
        }

        [Fact]
        public void ACopyOverTheLimitIsRefusedUntilOverride()
        {
            using (PC A = new PC("PCa00003", "PC A", "password A"))
            using (PC B = new PC("PCb00003", "PC B", "password B"))
            {
                Assert.True(WaitFor(() => B.Known(A) != null));
                // 100001 UTF-16 characters make 200002 bytes, just over the 200 k limit that the
                // log quotes.
                Copy(new String('x', 100001));
                A.Form.ThreadSignals.DoCopy = true;
                Assert.True(WaitFor(() => A.Log().Contains(Strings.TooLarge)));
                Assert.Contains("200 k", A.Log());

                Button Override = A.Form.Controls.OfType<Button>().Single(Control => Control.Text == Strings.Override);
                Assert.True(WaitFor(() => Override.Enabled));
                // OnClick is called through reflection because PerformClick does nothing on a
                // button whose form was never shown.
                typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Override, new object[] { EventArgs.Empty });
                Assert.True(WaitFor(() => B.Log().Contains(Strings.ReceivedWithSize)));
                // After the override sends the copy, the button is disabled again.
                Assert.False(Override.Enabled);
            }
        }

        [Fact]
        public void AClipboardEncryptedWithAnotherKeyIsRefused()
        {
            using (PC A = new PC("PCa00004", "PC A", "password A"))
            using (PC B = new PC("PCb00004", "PC B", "password B"))
            {
                Assert.True(WaitFor(() => B.Known(A) != null));
                // Flips one bit of B's stored copy of A's key, so B cannot decrypt what A sends.
                B.Known(A).Key[0] ^= 1;
                Copy("Text with a key B does not have");
                A.Form.ThreadSignals.DoCopy = true;
                Assert.True(WaitFor(() => B.Log().Contains(Strings.RecvDecryptionFailed)));
                Assert.DoesNotContain(Strings.ReceivedWithSize, B.Log());
            }
        }

        [Fact]
        public void APCAloneOnTheDeviceFindsNoOtherPC()
        {
            using (PC A = new PC("PCa00005", "PC A", "password A"))
            {
                // With no other PC on the device, A logs the no-PCs error and its known list stays
                // empty.
                Assert.True(WaitFor(() => A.Log().Contains(Strings.DeviceErrorNoPCs)));
                Assert.Empty(A.Threads.KnownPCs);
            }
        }
    }
}
