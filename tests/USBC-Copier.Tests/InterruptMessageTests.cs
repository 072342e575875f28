/*
 * Feeds raw interrupt-pipe bytes to a real device interface and message compiler, then checks the
 * resulting device state and thread signals. Bytes are pushed one at a time into the device's
 * private interrupt buffer through reflection, and the compiler runs after each byte, so partial
 * messages are exercised. Compiled messages are then processed in turn into the shared Signals
 * object. Notices from other PCs start with a command byte followed by an eight-byte ID, while
 * completions of this PC's own requests start with 0x00.
 */
using System;
using System.IO;
using System.Reflection;
using USBClipboard;
using Xunit;

namespace USBClipboard.Tests
{
    /// <summary>
    /// Device bytes on the interrupt pipe, compiled into messages and processed into states and signals
    /// </summary>
    public class InterruptMessageTests
    {
        /// <summary>
        /// Eight-byte sender ID that follows the command byte in notices and completions.
        /// </summary>
        private static readonly byte[] OtherID = { (byte)'P', (byte)'C', (byte)'b', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5' };

        private USBClipboardDeviceInterface Device;
        private USBMessageCompiler Compiler;
        /// <summary>
        /// Shared across all receives in one test, so signals set by an earlier Receive are still
        /// present for later asserts.
        /// </summary>
        private InterThreadSignals Signals = new InterThreadSignals();

        public InterruptMessageTests()
        {
            EventWriter Log = new EventWriter(Path.Combine(Path.GetTempPath(), "USBC-Copier.Tests.log"));
            Device = new USBClipboardDeviceInterface(ref Log);
            // The device is opened before the compiler is built around it.
            Device.Open();
            Compiler = new USBMessageCompiler(ref Device, ref Log);
        }

        // The bytes as the interrupt pipe delivers them into the device's buffer, compiled
        private void Compile(params byte[] Bytes)
        {
            // Takes the device's private interrupt buffer so bytes can be injected without a pipe
            // read.
            object Buffer = typeof(USBClipboardDeviceInterface).GetField("InterruptData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Device);
            foreach (byte B in Bytes)
            {
                ((System.IO.CircularBuffer<byte>)Buffer).Put(B);
                // Compiling after every byte, rather than once at the end, checks that a message
                // split across deliveries is held until complete.
                Compiler.CompileInterruptMessages();
            }
        }

        private void Receive(params byte[] Bytes)
        {
            Compile(Bytes);
            // Drains every compiled message; processing updates the device state and sets flags or
            // queues IDs in Signals.
            while (Compiler.MessageCount() > 0)
            {
                Device.ProcessNextInterruptMessage(Compiler, ref Signals);
            }
        }

        private static byte[] Join(byte[] Head, byte[] Tail)
        {
            byte[] Result = new byte[Head.Length + Tail.Length];
            Head.CopyTo(Result, 0);
            Tail.CopyTo(Result, Head.Length);
            return Result;
        }

        [Fact]
        public void NoticesFromOtherPCsBecomeSignals()
        {
            // A copy notice sets DoPaste and stores the sender's ID as the last ID.
            Receive(Join(new byte[] { USBClipboardDeviceInterface.CommandCopy }, OtherID));
            Assert.True(Signals.DoPaste);
            Assert.Equal(OtherID, Device.GetLastID());

            Receive(Join(new byte[] { USBClipboardDeviceInterface.CommandSetID }, OtherID));
            Assert.Equal(OtherID, Signals.IDsToScan.Dequeue());

            // Two single-byte requests in one delivery each set their own flag, and the device
            // stays IDLE.
            Receive(USBClipboardDeviceInterface.CommandGetInfo, USBClipboardDeviceInterface.CommandGetKey);
            Assert.True(Signals.DoSendInfo);
            Assert.True(Signals.DoSendKey);
            Assert.Equal(USBClipboardDeviceInterface.State.IDLE, Device.GetDeviceState());
        }

        [Fact]
        public void CompletionsOfThisPCsRequestsChangeTheState()
        {
            Device.ChangeState(USBClipboardDeviceInterface.State.EXPECTING_INT, "test");
            // The two bytes after the command are read low byte first: 0x10 then 0x01 give a read
            // size of 0x110.
            Receive(0x00, USBClipboardDeviceInterface.CommandGetList, 0x10, 0x01);
            Assert.Equal(USBClipboardDeviceInterface.State.READY_TO_READ_LIST_INT, Device.GetDeviceState());
            Assert.Equal(0x110u, Device.GetSizeOfDataToRead());

            Device.ChangeState(USBClipboardDeviceInterface.State.EXPECTING_INT, "test");
            // A key completion carries further bytes and the sender ID, and the read size expected
            // afterwards is SizeKey rather than a value taken from these bytes.
            Receive(Join(new byte[] { 0x00, USBClipboardDeviceInterface.CommandGetKey, USBClipboardDeviceInterface.CommandSetKey, 32 }, OtherID));
            Assert.Equal(USBClipboardDeviceInterface.State.READY_TO_READ_KEY_INT, Device.GetDeviceState());
            Assert.Equal(USBClipboardDeviceInterface.SizeKey, Device.GetSizeOfDataToRead());
            Assert.Equal(OtherID, Device.GetLastID());

            Device.ResetIOState();
            Receive(0x00, USBClipboardDeviceInterface.CommandCopy);
            Assert.Equal(USBClipboardDeviceInterface.State.READY_TO_SEND_CB, Device.GetDeviceState());
        }

        [Fact]
        public void AnUnknownCommandIsAbortedAndASplitMessageWaitsForItsEnd()
        {
            // An unknown first byte yields no message.
            Compile(0x42);
            Assert.Equal(0, Compiler.MessageCount());

            Receive(USBClipboardDeviceInterface.CommandCopy, OtherID[0], OtherID[1], OtherID[2]);
            // With only three of the eight ID bytes in, no copy message exists yet.
            Assert.False(Signals.DoPaste);
            Receive(OtherID[3], OtherID[4], OtherID[5], OtherID[6], OtherID[7]);
            Assert.True(Signals.DoPaste);
            Assert.Equal(OtherID, Device.GetLastID());
        }
    }
}
