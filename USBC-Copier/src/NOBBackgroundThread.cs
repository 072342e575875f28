using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace USBClipboard
{
    /// <summary>
    /// The copier's threads while the device is open. The interrupt thread reads the device's messages, turns them
    /// into signals and answers other PCs' requests for this PC's name and key at once; the worker thread registers
    /// this PC, learns the other PCs, and has the clipboard sent and received on the window's thread, the one
    /// thread that touches the clipboard.
    /// </summary>
    class NOBBackgroundThread
    {
        public const UInt32 SizeLength = 4;     // Bytes of a length field (Misc.SetLength)

        private MainForm CallerForm;
        private USBClipboardDeviceInterface USBDevice;
        private USBCopier Copier;
        private IDKey ThisPC;
        private EventWriter UserLogEvents;
        private EventWriter DebugLogEvents;
        internal List<IDKey> KnownPCs = new List<IDKey>();     // The other PCs, as the scans found them
        private Thread InterruptThread;
        private Thread WorkerThread;
        private volatile bool Running;
        private String LastClipboard;       // The clipboard as last sent or received

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Caller">The copier's window, which holds the signals</param>
        /// <param name="Device">The open device</param>
        /// <param name="TheCopier">Sends and receives the clipboard</param>
        /// <param name="ThisPCKey">This PC's ID, name and key</param>
        /// <param name="UserEvents">The user log</param>
        /// <param name="DebugEvents">The debug log</param>
        public NOBBackgroundThread(MainForm Caller, USBClipboardDeviceInterface Device, USBCopier TheCopier, IDKey ThisPCKey,
            EventWriter UserEvents, EventWriter DebugEvents)
        {
            CallerForm = Caller;
            USBDevice = Device;
            Copier = TheCopier;
            ThisPC = ThisPCKey;
            UserLogEvents = UserEvents;
            DebugLogEvents = DebugEvents;
        }

        /// <summary>
        /// Start both threads
        /// </summary>
        public void Start()
        {
            Running = true;
            InterruptThread = new Thread(InterruptLoop);
            InterruptThread.IsBackground = true;
            InterruptThread.Start();
            WorkerThread = new Thread(WorkerLoop);
            WorkerThread.IsBackground = true;
            // The clipboard itself is touched only inside CallerForm.Invoke, on the window's
            // thread, and never from this thread directly.
            WorkerThread.SetApartmentState(ApartmentState.STA);
            WorkerThread.Start();
        }

        /// <summary>
        /// Stop both threads
        /// </summary>
        public void Stop()
        {
            Running = false;
            // Each wait is at most 2 s. A thread still busy after that keeps running, but as a
            // background thread it cannot hold the process open.
            InterruptThread.Join(2000);
            WorkerThread.Join(2000);
        }

        /// <summary>
        /// Read the interrupt pipe, process its messages and answer requests for this PC's name and key
        /// </summary>
        private void InterruptLoop()
        {
            USBMessageCompiler MessageCompiler = new USBMessageCompiler(ref USBDevice, ref DebugLogEvents);
            while (Running && USBDevice.IsDeviceAvailable())
            {
                USBDevice.ReadInterruptPipe();
                MessageCompiler.CompileInterruptMessages();

                // A message waits while the worker thread reads the answer to its own request
                int Count;
                while ((Count = MessageCompiler.MessageCount()) > 0)
                {
                    USBDevice.ProcessNextInterruptMessage(MessageCompiler, ref CallerForm.ThreadSignals);
                    // A count that did not drop means the message was left in place, so leave the
                    // loop and read the pipe again rather than spin on it.
                    if (MessageCompiler.MessageCount() == Count)
                    {
                        break;
                    }
                }

                if (CallerForm.ThreadSignals.DoSendInfo)
                {
                    // The flag is cleared before sending, so a request that arrives during the
                    // send sets it again and is answered on the next pass.
                    CallerForm.ThreadSignals.DoSendInfo = false;
                    // The array goes by ref, so a copy is sent and ThisPC.Name cannot be changed
                    // or replaced by the call.
                    byte[] Info = (byte[])ThisPC.Name.Clone();
                    USBDevice.SendData(USBClipboardDeviceInterface.CommandSetInfo, ref Info);
                }
                if (CallerForm.ThreadSignals.DoSendKey)
                {
                    CallerForm.ThreadSignals.DoSendKey = false;
                    // A copy, for the same reason as the name.
                    byte[] Key = (byte[])ThisPC.Key.Clone();
                    USBDevice.SendData(USBClipboardDeviceInterface.CommandSetKey, ref Key);
                }
            }
        }

        /// <summary>
        /// Register this PC and learn the others, then receive, send and scan as the signals ask
        /// </summary>
        private void WorkerLoop()
        {
            InterThreadSignals Signals = CallerForm.ThreadSignals;
            int ErrorCount = 0;
            String ErrorMessage = "";

            // This PC is announced before the first scan.
            USBDevice.NotifyDevice(ThisPC.ID);
            AddPCs(USBDevice.ScanDevice(ref ErrorCount, ref ErrorMessage, false), ErrorMessage, ErrorCount);

            while (Running && USBDevice.IsDeviceAvailable())
            {
                byte[] ID = null;
                // A paste is handled before a copy, and either one restarts the loop, so a scan
                // waits until neither is pending.
                if (Signals.DoPaste)
                {
                    Receive();
                    continue;
                }
                if (Signals.DoCopy)
                {
                    Send();
                    continue;
                }
                // The queue is locked because it is shared with the thread that fills it.
                lock (Signals.IDsToScan)
                {
                    if (Signals.IDsToScan.Count > 0)
                    {
                        ID = Signals.IDsToScan.Dequeue();
                    }
                }
                if (ID != null)
                {
                    AddPCs(USBDevice.ScanID(ID, ref ErrorCount, ref ErrorMessage, false), ErrorMessage, ErrorCount);
                }
                else
                {
                    // Idle polling is 50 ms, about 20 checks a second.
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// The contents of the clipboard's formats that are sent, to tell a new clipboard from the last one sent or received
        /// </summary>
        private static String ClipboardText()
        {
            IDataObject Data = Clipboard.GetDataObject();
            String Text = "";
            if (Data != null)
            {
                foreach (String Format in Data.GetFormats(false))
                {
                    if (ClipboardFormatHandler.IsSupportedType(Format, true))
                    {
                        // Each supported format adds "Format:data\0", for example "Text:hi\0". The
                        // string is only compared, and it is "" when no supported format is
                        // present.
                        Text += Format + ":" + Data.GetData(Format) + "\0";
                    }
                }
            }
            return Text;
        }

        /// <summary>
        /// Keep the PCs a scan found, in place of those with the same ID, and tell the user
        /// </summary>
        private void AddPCs(List<IDKey> Found, String ErrorMessage, int ErrorCount)
        {
            String Names = "";
            foreach (IDKey PC in Found)
            {
                // Removing before adding keeps at most one entry per ID, the one from the latest
                // scan.
                KnownPCs.RemoveAll(Known => Misc.Same(Known.ID, PC.ID));
                KnownPCs.Add(PC);
                Names += PC.Text(false) + " ";
            }
            // Scan errors are still reported when no PC was found; the names end with a space.
            Report(Names + ErrorMessage, ErrorCount > 0);
        }

        private IDKey FindPC(byte[] ID)
        {
            return KnownPCs.Find(Known => Misc.Same(Known.ID, ID));
        }

        /// <summary>
        /// Receive the clipboard from the PC the device named, scanning that PC first if it is not known yet
        /// </summary>
        private void Receive()
        {
            // A copy, so later changes to the device's array cannot change which PC is looked up.
            byte[] ID = (byte[])USBDevice.GetLastID().Clone();
            if (FindPC(ID) == null)
            {
                int ErrorCount = 0;
                String ErrorMessage = "";
                AddPCs(USBDevice.ScanID(ID, ref ErrorCount, ref ErrorMessage, false), ErrorMessage, ErrorCount);
            }
            // This is still null if the scan found no PC with this ID.
            IDKey Sender = FindPC(ID);
            bool AlertUser = false;
            String Result = "";
            // Invoke blocks until the delegate has run on the window's thread.
            CallerForm.Invoke((MethodInvoker)delegate
            {
                Result = Copier.ReceiveClipboard(Sender, ref AlertUser);
                try
                {
                    // A received clipboard is recorded only on success, so the next copy signal
                    // does not send it back.
                    if (!AlertUser)
                    {
                        LastClipboard = ClipboardText();
                    }
                }
                catch (Exception)
                {
                    // The clipboard as received could not be read back: its change is sent back
                }
            });
            CallerForm.ThreadSignals.DoPaste = false;
            Report(Result, AlertUser);
        }

        /// <summary>
        /// Send this PC's clipboard, encrypted with this PC's key, unless the copier put it there by receiving
        /// or it was sent already (a clipboard with no format that is sent is always tried, so that the user is told)
        /// </summary>
        private void Send()
        {
            bool AlertUser = false;
            String Result = null;
            CallerForm.Invoke((MethodInvoker)delegate
            {
                try
                {
                    String Text = ClipboardText();
                    if (Text.Length == 0 || Text != LastClipboard)
                    {
                        Result = Copier.SendClipboard(ThisPC, ref AlertUser);
                        if (!AlertUser)
                        {
                            // Recorded only on success, so a failed send is tried again on the
                            // next copy even if the clipboard is unchanged.
                            LastClipboard = Text;
                        }
                    }
                }
                catch (Exception E)
                {
                    // The clipboard could not be read
                    Result = Strings.CopierError + ": " + E.Message;
                    AlertUser = true;
                }
            });
            CallerForm.ThreadSignals.DoCopy = false;
            // A null result means an unchanged clipboard was skipped: nothing is reset or
            // reported.
            if (Result == null)
            {
                return;
            }
            USBDevice.ResetIOState();
            // The override is offered only when the message begins with Strings.TooLarge.
            CallerForm.AllowOverride(Result.StartsWith(Strings.TooLarge));
            CallerForm.AllowCancel(false);
            CallerForm.ClearCancelRequest();
            Report(Result, AlertUser);
        }

        private void Report(String Text, bool AlertUser)
        {
            UserLogEvents.Write(Text, AlertUser);
            if (AlertUser)
            {
                CallerForm.CopierStatus.Message(Text, Status.ErrorStatus, Status.ErrorType.ERROR_WARNING);
            }
            else
            {
                CallerForm.StatusMessage(Text);
            }
        }
    }
}
