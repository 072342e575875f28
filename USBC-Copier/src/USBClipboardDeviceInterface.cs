/*
 * Implements a command protocol with a USB clipboard device on top of WinUSBDevice. A request goes
 * out as a control write, and IOState moves to EXPECTING_INT. The caller then polls IOState while
 * other code fills a 16-byte circular buffer from the interrupt pipe, has USBMessageCompiler
 * assemble messages, and calls ProcessNextInterruptMessage. That method moves IOState to a READY
 * state with IOSizeToRead set, and the caller fetches the reply with a control read. Open must run
 * before any other member, because the methods use USBDevice, which Open creates.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace USBClipboard
{

    internal class USBClipboardDeviceInterface
    {
        /// <summary>
        /// Device interface class GUID, used by Find to enable the device, look up its path and
        /// register for notifications.
        /// </summary>
        public const string USBCB_INTERFACE_GUID_STRING = "{0F45BB6F-D4B5-43ad-949F-20B56EE4CA6B}";
        /// <summary>
        /// Hardware ID passed with the GUID to DeviceManagement.Enable, which runs only on Windows
        /// XP.
        /// </summary>
        public const string USBCB_ID = "USB\\VID_21D1&PID_000F";

        /// <summary>
        /// Null until Open runs; almost every method dereferences it without checking.
        /// </summary>
        public WinUSBDevice USBDevice;

        /// <summary>
        /// Byte sizes: two-byte list length (low byte first), eight-byte PC ID, and the 32-byte
        /// read lengths set for info and key replies.
        /// </summary>
        public const UInt32 SizeSize = 2;
        public const UInt32 SizeID = 8;
        public const UInt32 SizeInfo = 32;
        public const UInt32 SizeKey = 32;
        public const UInt32 SizeLength = 4;

        /// <summary>
        /// Stays zero until Find registers for notifications once; a nonzero value stops later Find
        /// calls from registering again.
        /// </summary>
        public IntPtr DeviceNotificationHandle = IntPtr.Zero;

        public DeviceManagement DeviceManagement = new DeviceManagement();

        private EventWriter LogEvents; 
        
        /// <summary>
        /// Set by ProcessNextInterruptMessage, and read by the waiting request as the number of
        /// bytes to fetch.
        /// </summary>
        private uint IOSizeToRead;
        /// <summary>
        /// Handshake between the request methods and ProcessNextInterruptMessage; starts as IDLE,
        /// the enum's zero value.
        /// </summary>
        private State IOState;

        /// <summary>
        /// Filled in place by SetLastID; GetLastID hands out this same array.
        /// </summary>
        private byte[] IOLastID = new byte[SizeID];

        /// <summary>
        /// The high bit marks requests that read from the device, so GetList, GetInfo and GetKey
        /// are 0x82, 0x83 and 0x84. The value 0 is a reset when sent as a control request, and
        /// marks a completion when it is the first interrupt byte.
        /// </summary>
        private const byte InputCommand = 0x80;
        public const byte CommandCompleted = 0;
        public const byte CommandReset     = 0;
        public const byte CommandSetID    = 1;
        public const byte CommandGetList   = InputCommand | 2;
        public const byte CommandSetInfo    = 3;
        public const byte CommandGetInfo    = InputCommand | 3;
        public const byte CommandSetKey     = 4;
        public const byte CommandGetKey     = InputCommand | 4;
        public const byte CommandCopy      = 5;
        public const byte CommandFailed    = 0xFF;

        private const byte ResultSuccess = 0x01;
        private const byte ResultError = 0x02;

        private byte InterfaceNumber = 0;

        /// <summary>
        /// Attempt count and the pause in milliseconds between attempts, used by the request and
        /// scan methods.
        /// </summary>
        private const byte NumberOfRetries = 3;
        private const int  RetryWait = 1000;

        /// <summary>
        /// Guards InterruptData between the producer, ReadInterruptPipe, and the consumers,
        /// GetNextInterruptData and ClearInterruptData.
        /// </summary>
        private System.Threading.Mutex InterruptReadMutex = new Mutex();
        private System.IO.CircularBuffer<byte> InterruptData = new System.IO.CircularBuffer<byte>(InterruptDataMax, true);
        /// <summary>
        /// The buffer capacity, and the level at which the public ReadInterruptPipe stops reading.
        /// </summary>
        private const byte InterruptDataMax = 16;

        /// <summary>
        /// IDLE means no request is in flight. EXPECTING_INT means a request was sent and its
        /// completion message is awaited. The READY states mean a reply size is known and the reply
        /// can be read.
        /// </summary>
        public enum State
        {
            IDLE,
            EXPECTING_INT,
            READY_TO_READ_LIST_INT,
            READY_TO_READ_INFO_INT,
            READY_TO_READ_KEY_INT,
            RECEIVING_CB,
            READY_TO_SEND_CB
        }



        /// <summary>
        /// Stores the log writer only; the USB device is created later by Open.
        /// </summary>
        public USBClipboardDeviceInterface(ref EventWriter Events)
        {
            LogEvents = Events;
        }

        public void Open()
        {
            this.USBDevice = new WinUSBDevice(ref this.LogEvents);
            return;
        }

        /// <summary>
        /// Same as Open(), but also hands the progress, range and cancel callbacks to the new
        /// WinUSBDevice.
        /// </summary>
        public void Open(WinUSBDevice.DrawProgress DrawCallback, WinUSBDevice.SetProgress ProgressCallback, WinUSBDevice.SetProgressRange RangeCallback, WinUSBDevice.CancelRequested CancelCallback)
        {
            this.USBDevice = new WinUSBDevice(ref this.LogEvents);
            this.USBDevice.SetDrawProgressCallback(DrawCallback);
            this.USBDevice.SetProgressCallback(ProgressCallback);
            this.USBDevice.SetRangeCallback(RangeCallback);
            this.USBDevice.SetCancelCallback(CancelCallback);
        }
        
        /// <summary>
        /// Resets the device and sends this PC's ID while the handle is still open, then frees the
        /// handle.
        /// </summary>
        public void Close(byte[] ID)
        {
            SendReset();
            NotifyDevice(ID);
            this.USBDevice.FreeDeviceHandle();
        }

        public State GetDeviceState()
        {
            return IOState;
        }

        public void SetSizeOfDataToRead(UInt32 Size)
        {           
            IOSizeToRead = Size;
        }

        public UInt32 GetSizeOfDataToRead()
        {
            return IOSizeToRead;
        }

        public void SetLastID(byte[] ID)
        {
            for (uint b = 0; b < SizeID; b++)
            {
                IOLastID[b] = ID[b];
            }
        }

        public byte[] GetLastID()
        {
            return IOLastID;
        }

        public void ResetIOState()
        {
            ChangeState(State.IDLE, "ResetIOState");
            IOSizeToRead = 0;
        }

        /// <summary>
        /// Logs the old state, the new state and the caller, then sets the new state; it does not
        /// check whether the transition is allowed.
        /// </summary>
        public void ChangeState(State NewState, string Function)
        {
            string LogMessage = String.Format("ST CHANGE  {0}-->{1} ({2}).", IOState, NewState, Function);
            LogEvents.Write(LogMessage);
            IOState = NewState;             
        }

        /// <summary>
        /// Polls every 100 ms for up to IntReadyTimeout ms; for example, 2000 ms allows 20 checks.
        /// The result comes from a final comparison, so a state reached just after the last check
        /// still counts. A timeout of zero or less checks only once. A miss is logged as an error.
        /// </summary>
        public bool WaitForState(State StateToWaitFor)
        {                      
            int TimeoutMs = USBDevice.IntReadyTimeout;
            string LogMessage = String.Format("WAIT FOR   {0}-->{1} ({2}).", IOState, StateToWaitFor, TimeoutMs);
            LogEvents.Write(LogMessage);
            while (TimeoutMs > 0)
            {
                if (IOState == StateToWaitFor)
                {
                    break; // From while.
                }
                Thread.Sleep(100); // Poll.
                TimeoutMs -= 100;
            }
            LogMessage = String.Format("WAITED     {0}-->{1} ({2}).", IOState, StateToWaitFor, TimeoutMs);
            LogEvents.Write(LogMessage, IOState != StateToWaitFor);
            return (IOState == StateToWaitFor);            
        }

        /// <summary>
        /// Searches only when no handle is open or Force is set. An enable failure on XP is only
        /// logged. After the handle opens, it registers for notifications once, then initializes
        /// and resets the device. The return value reflects whether the handle is open, so it can
        /// be true even if registration failed.
        /// </summary>
        public bool Find(bool Force, ref string DevicePathName, IntPtr Handle)
        {
            String devicePathName = "";
            bool deviceFound = false;

            if (!IsDeviceAvailable() || Force)
            {
                Guid classGuid = new Guid(USBCB_INTERFACE_GUID_STRING);
                if (Misc.IsWindowsXP())
                {
                    if (!DeviceManagement.Enable(classGuid, USBCB_ID))
                    {
                        LogEvents.Write(Strings.DeviceEnableFailed, true);
                    }
                }
                if (DeviceManagement.GetDevicePath(classGuid, ref devicePathName, 18))
                {
                    deviceFound = this.USBDevice.GetDeviceHandle(devicePathName);
                    if (deviceFound)
                    {
                        DevicePathName = devicePathName;
                        if (DeviceNotificationHandle == IntPtr.Zero)
                        {
                            deviceFound = DeviceManagement.RegisterForDeviceNotifications(Handle, classGuid, ref DeviceNotificationHandle);
                        }
                        if (deviceFound)
                        {
                            this.USBDevice.InitializeDevice();
                            SendReset();
                        }                      
                    }
                }
            }
            return IsDeviceAvailable();
        }

        public bool IsDeviceAvailable()
        {
            return this.USBDevice.IsOpen();
        }

        /// <summary>
        /// A reset control request with an empty payload.
        /// </summary>
        private void SendReset()
        {
            UInt32 Size = 0;
            byte[] ID = new byte[0];
            USBDevice.ControlWrite(CommandReset, 0, InterfaceNumber, ref ID, ref Size);
        }

        /// <summary>
        /// Sends the whole array as the SetID payload; returns false if Open was never called.
        /// </summary>
        public bool NotifyDevice(byte[] ThisPCID)
        {
            bool success = false;
            UInt32 size = Convert.ToUInt32(ThisPCID.Length);
            if (USBDevice != null)
            {
                success = USBDevice.ControlWrite(CommandSetID, 0, InterfaceNumber, ref ThisPCID, ref size);
            }
            return success;
        }

        /// <summary>
        /// Waits on the mutex without a time limit and removes one byte; when the buffer is empty,
        /// Data is left unchanged and the method returns false.
        /// </summary>
        public bool GetNextInterruptData(ref byte Data)
        {
            byte[] buffer;
            bool hasData = false;
            if (InterruptReadMutex.WaitOne(-1, false))
            {
                hasData = InterruptData.Size > 0;
                if (hasData)
                {
                    buffer = InterruptData.Get(1);
                    Data = buffer[0];
                }
                InterruptReadMutex.ReleaseMutex();
            }
            return hasData;
        }

        /// <summary>
        /// Limits the request to 64 bytes, then queues the first BytesToRead bytes of the read
        /// buffer under the mutex. Returns true once at least one byte has been queued.
        /// </summary>
        private bool ReadInterruptPipe(uint BytesToRead)
        {
            const byte InterruptBufferMax = 64;
            byte[] buffer = new byte[InterruptBufferMax];
            UInt32 length = 0;
            bool hasData = false;
            if (BytesToRead > InterruptBufferMax)
            {
                BytesToRead = InterruptBufferMax;
            }
            if ((USBDevice.InterruptRead(BytesToRead, ref buffer, ref length)) && (InterruptReadMutex.WaitOne(-1, false)))
            {
                for (UInt32 x = 0; x < BytesToRead; x++)
                {
                    InterruptData.Put(buffer[x]);
                    hasData = true;
                }
                InterruptReadMutex.ReleaseMutex();
            }
            return hasData;
        }

        /// <summary>
        /// Reads one byte at a time until the buffer holds 16, the device closes, or a read fails;
        /// with 10 bytes already buffered, it makes at most 6 more reads.
        /// </summary>
        public void ReadInterruptPipe()
        {
            while ((InterruptData.Size < InterruptDataMax) && IsDeviceAvailable() && ReadInterruptPipe(1))
            {
            }
        }

        /// <summary>
        /// If the mutex is not acquired within Timeout ms, nothing is cleared.
        /// </summary>
        private void ClearInterruptData(int Timeout)
        {
            if (InterruptReadMutex.WaitOne(Timeout, false))
            {
                while (InterruptData.Size > 0)
                {
                    InterruptData.Get(InterruptData.Size);
                }
                InterruptReadMutex.ReleaseMutex();
            }
        }

        public void ResetInterruptData()
        {
            ClearInterruptData(10);
        }

        /// <summary>
        /// Returns an empty list if the device does not become IDLE in time. With Retry set it
        /// makes up to 3 attempts, otherwise 1. Each attempt sends CommandGetList and waits for
        /// READY_TO_READ_LIST_INT.
        /// </summary>
        public List<byte[]> GetList(bool Retry)
        {
            UInt32 size = 0;
            byte[] data = new byte[0];
            List<byte[]> ListOfDevices = new List<byte[]>();
            byte Retries = 1;
            if (!WaitForState(State.IDLE))
            {
                return ListOfDevices; // Return empty.
            }
            if (Retry)
            {
                Retries = NumberOfRetries;
            }
            do
            {
                Retries--;
                if (USBDevice.ControlWrite(CommandGetList, 0, InterfaceNumber, ref data, ref size)) // (Re)Start the transaction.
                {
                    // Requested. Wait for the interrupt back.
                    ChangeState(State.EXPECTING_INT, "GetList - Expecting");
                    // Because the state is EXPECTING_INT, ProcessNextInterruptMessage moves to
                    // READY_TO_READ_LIST_INT and leaves the read to this method. A timeout gives
                    // size 0, and another attempt follows if any remain.
                    size = WaitForState(State.READY_TO_READ_LIST_INT) ? IOSizeToRead : 0;
                    if (size > 0)
                    {
                        // The first answered attempt ends the loop, even if the read that follows
                        // fails.
                        Retries = 0;
                        byte[] buffer = new byte[size];
                        if (USBDevice.ControlRead(CommandGetList, 0, InterfaceNumber, ref buffer, ref size))
                        {
                            // The reply is split only when its length is a whole number of IDs; 24
                            // bytes give three IDs, while 20 bytes give an empty list.
                            if ((size % SizeID) == 0)
                            {
                                for (uint x = 0; x < size; x += SizeID) // For each 8-byte ID in the list.
                                {                           
                                    byte[] ThisPC = new byte[SizeID];
                                    for (uint y = 0; y < SizeID && (x + y < size); y++)
                                    {
                                        ThisPC[y] = buffer[x + y];
                                    }
                                    ListOfDevices.Add(ThisPC);
                                }
                            }
                        }
                    }
                }
                // Pauses only between attempts, not after the last one.
                if (Retries > 0)
                {
                    Thread.Sleep(RetryWait);
                }
            } while (Retries > 0);
            // Puts the state back to IDLE with size 0 on every path, so a failed or timed-out
            // attempt does not leave a READY state behind.
            ResetIOState();
            LogEvents.Write("GETLIST    DONE.");
            return ListOfDevices;
        }

        /// <summary>
        /// Returns a zero-filled buffer of the requested Size, or an empty array if the read fails.
        /// Size is passed by reference, so the read can change it, but the returned buffer keeps
        /// its requested length.
        /// </summary>
        public byte[] ReadData(byte Command, ref UInt32 Size)
        {
            // Prepare buffer.
            byte[] buffer = new byte[Size];
            for (uint x = 0; x < Size; x++)
            {
                buffer[x] = 0;
            }
            // Retrieve data.
            if (!USBDevice.ControlRead(Command, 0, InterfaceNumber, ref buffer, ref Size))
            {
                return new byte[0];
            }
            return buffer;
        }

        /// <summary>
        /// Works like GetList, but sends the eight-byte ID as the payload of CommandGetInfo and
        /// waits for READY_TO_READ_INFO_INT.
        /// </summary>
        public byte[] GetInfo(byte[] ID, bool Retry)
        {
            UInt32 size = SizeID;
            byte[] data = new byte[0];
            byte Retries = 1;
            string What = "";
            if (!WaitForState(State.IDLE))
            {
                return new byte[0]; // Return empty array.
            }
            if (Retry)
            {
                Retries = NumberOfRetries;
            }
            do
            {
                What = String.Format("GETINFO    STARTED: R={1}, A={0}.", Retries, Retry);
                LogEvents.Write(What);
                Retries--;
                // Reset on each attempt, because the previous write or wait may have changed size.
                size = SizeID;
                if (USBDevice.ControlWrite(CommandGetInfo, 0, InterfaceNumber, ref ID, ref size)) // (Re)Start the transaction.
                {
                    // Requested. Wait for the interrupt back.
                    ChangeState(State.EXPECTING_INT, "GetInfo - Expecting");
                    size = WaitForState(State.READY_TO_READ_INFO_INT) ? IOSizeToRead : 0;
                    if (size > 0)
                    {
                        Retries = 0;
                        data = ReadData(CommandGetInfo, ref size);
                    }
                    else
                    {
                        LogEvents.Write("GETINFO    FAILED, SIZE = 0.", true);
                    }
                }
                if (Retries > 0)
                {
                    Thread.Sleep(RetryWait);
                }
            } while (Retries > 0);
            ResetIOState();
            LogEvents.Write("GETINFO    DONE.");
            // Trims the result to the smaller of the two lengths. A 32-byte buffer with size
            // changed to 20 gives 20 bytes, and a failed read gives an empty array.
            byte[] resultText = new byte[Math.Min(size, (UInt32)data.Length)];
            for (int x = 0; x < resultText.Length; x++)
            {
                resultText[x] = data[x];
            }
            return resultText;
        }

        /// <summary>
        /// Same sequence as GetInfo, using CommandGetKey and READY_TO_READ_KEY_INT; the buffer from
        /// ReadData is returned without trimming.
        /// </summary>
        public byte[] GetKey(byte[] ID, bool Retry)
        {
            UInt32 size = SizeID;
            byte[] data = new byte[0];
            byte Retries = 1;
            string What = "";
            if (!WaitForState(State.IDLE))
            {
                return new byte[0]; // Return empty array.
            }
            if (Retry)
            {
                Retries = NumberOfRetries;
            }
            do
            {
                What = String.Format("GETKEY     STARTED: R={1}, A={0}.", Retries, Retry);
                LogEvents.Write(What);
                Retries--;
                size = SizeID;
                if (USBDevice.ControlWrite(CommandGetKey, 0, InterfaceNumber, ref ID, ref size)) // (Re)Start the transaction.
                {
                    ChangeState(State.EXPECTING_INT, "GetKey - Expecting");
                    size = WaitForState(State.READY_TO_READ_KEY_INT) ? IOSizeToRead : 0;
                    if (size > 0)
                    {
                        Retries = 0;
                        data = ReadData(CommandGetKey, ref size);
                    }
                    else
                    {
                        LogEvents.Write("GETKEY     FAILED, SIZE = 0.", true);
                    }
                }
                if (Retries > 0)
                {
                    Thread.Sleep(RetryWait);
                }
            } while (Retries > 0);
            ResetIOState();
            LogEvents.Write("GETKEY     DONE.");
            return data;
        }

        /// <summary>
        /// Copies the ID into NewPC, then checks ID, name and key in that order, each fetched in a
        /// single attempt. It stops at the first invalid value, so a bad ID causes no device
        /// request.
        /// </summary>
        private IDKey.Error GetInfoForID(byte[] ID, ref IDKey NewPC)
        {
            for (int x = 0; x < ID.Length; x++)
            {
                NewPC.ID[x] = ID[x];
            }
            if (IDKey.IsValidID(NewPC.IDText()))
            {
                NewPC.Name = this.GetInfo(NewPC.ID, false);
                if (IDKey.IsValidName(NewPC.NameText()))
                {
                    NewPC.Key = this.GetKey(NewPC.ID, false);
                    if (IDKey.IsValidKey(NewPC.KeyText()))
                    {
                        return IDKey.Error.IDKEY_OK;
                    }
                    return IDKey.Error.IDKEY_BAD_KEY;
                }
                return IDKey.Error.IDKEY_BAD_NAME;
            }
            return IDKey.Error.IDKEY_BAD_ID;
        }

        /// <summary>
        /// Gets the ID list with retries. Each ID gets up to 3 full info attempts. Failures add the
        /// PC text and error text to ErrorMessage and raise ErrorCount. For example, 4 IDs with 1
        /// failure give a count of 1 and a message ending in " 1" plus the rejected-PCs text.
        /// </summary>
        public List<IDKey> ScanDevice(ref int ErrorCount, ref string ErrorMessage, bool ShowAdvanced)
        {
            uint attempts = NumberOfRetries;
            IDKey.Error result;
            List<byte[]> ListOfDevices;
            List<IDKey> ListOfPCs;
            IDKey PC;
            ErrorCount = 0;
            ErrorMessage = "";
            ListOfPCs = new List<IDKey>();
            ListOfDevices = GetList(true);
            if (ListOfDevices.Count == 0)
            {
                ErrorMessage = Strings.DeviceErrorNoPCs;
                return ListOfPCs;
            }
            foreach (byte[] ID in ListOfDevices)
            {
                PC = new IDKey();
                // Resets the attempt count for each ID.
                attempts = NumberOfRetries;
                do // Spin.
                {
                    attempts--; // Get data for ID.
                    result = GetInfoForID(ID, ref PC);
                    if (result == IDKey.Error.IDKEY_OK) // Passes checks.
                    {
                        ListOfPCs.Add(PC);
                    }
                } while (result != IDKey.Error.IDKEY_OK && attempts > 0);
                if (result != IDKey.Error.IDKEY_OK) // Failed.
                {
                    ErrorMessage += PC.Text(ShowAdvanced) + IDKey.ErrorText(result);
                    ErrorCount++;
                }                
            } // For each ID.
            if (ErrorCount == 0)
            {
                ErrorMessage = IDKey.ErrorText(IDKey.Error.IDKEY_OK);
            }
            else
            {
                ErrorMessage += " " + ErrorCount.ToString() + Strings.DeviceErrorRejectedPCs;
            }
            return ListOfPCs;
        }

        /// <summary>
        /// Same retry and reporting as ScanDevice for a single ID, so ErrorCount ends as 0 or 1.
        /// </summary>
        public List<IDKey> ScanID(byte[] ID, ref int ErrorCount, ref string ErrorMessage, bool ShowAdvanced)
        {
            IDKey.Error result = IDKey.Error.IDKEY_OK;
            uint attempts = NumberOfRetries;
            List<IDKey> ListOfPCs = new List<IDKey>();
            ErrorCount = 0;
            ErrorMessage = "";
            IDKey PC = new IDKey();
            do // Spin.
            {
                attempts--; // Get data for ID.
                result = GetInfoForID(ID, ref PC);
                if (result == IDKey.Error.IDKEY_OK) // Passes checks.
                {
                    ListOfPCs.Add(PC);
                }
            } while (result != IDKey.Error.IDKEY_OK && attempts > 0);
            if (result == IDKey.Error.IDKEY_OK) // All OK.
            {
                ErrorMessage = IDKey.ErrorText(IDKey.Error.IDKEY_OK);
            }
            else
            {
                ErrorMessage += PC.Text(ShowAdvanced) + IDKey.ErrorText(result);
                ErrorCount = 1;
            }
            return ListOfPCs;
        }

        /// <summary>
        /// Sends the whole array as the payload of the given command and logs the outcome.
        /// </summary>
        public bool SendData(byte Command, ref byte[] Data)
        {
            UInt32 size = Convert.ToUInt32(Data.Length);
            LogEvents.Write("SENDDATA   STARTED.");
            bool success = USBDevice.ControlWrite(Command, 0, InterfaceNumber, ref Data, ref size);
            if (success)
            {
                LogEvents.Write("SENDDATA   OK.");
            }
            else
            {
                LogEvents.Write("SENDDATA   FAILED.", true);
            }
            return success;
        }

        /// <summary>
        /// Sends the first eight bytes of ID with CommandCopy.
        /// </summary>
        public bool SendCopyNotification(byte[] ID)
        {
            UInt32 size = SizeID;
            return USBDevice.ControlWrite(CommandCopy, 0, InterfaceNumber, ref ID, ref size);
        }

        #region Received Message Processing.

        /// <summary>
        /// Queues a copy, because the array passed in is IOLastID, which SetLastID overwrites in
        /// place on the next message.
        /// </summary>
        private void RequestIDScan(byte[] ID, ref InterThreadSignals ThreadCommands)
        {
            byte[] NewID = new byte[SizeID];
            for (uint y = 0; y < SizeID; y++)
            {
                NewID[y] = ID[y];
            }
            ThreadCommands.IDsToScan.Enqueue(NewID);
        }

        /// <summary>
        /// Handles at most one queued message per call, and only while the state is IDLE or
        /// EXPECTING_INT. In any other state the message stays queued until the waiting request
        /// resets the state.
        /// </summary>
        public void ProcessNextInterruptMessage(USBMessageCompiler MessageCompiler, ref InterThreadSignals ThreadSignals)
        {
            USBClipboardMessage ActiveMessage;
            string LogMessage = "";
            if (MessageCompiler.MessageCount() > 0)
            {
                if (GetDeviceState() != State.IDLE)
                {
                    if (GetDeviceState() != State.EXPECTING_INT)
                    {
                        return;
                    }
                }
                ActiveMessage = MessageCompiler.GetNextMessage();
                LogMessage = String.Format("MSG PROC   Q={4}, C={0:x2}, R={1:x2}, S={2}, M={3}.", ActiveMessage.getCommand(), ActiveMessage.getReference(), ActiveMessage.GetDataSize(), ActiveMessage.getDataString(), MessageCompiler.MessageCount());
                LogEvents.Write(LogMessage);
                switch (ActiveMessage.getCommand())
                {
                    case CommandCompleted:
                        switch (ActiveMessage.getReference())
                        {
                            case CommandCopy:
                                ChangeState(State.READY_TO_SEND_CB, "PIM Complete-Copy");
                                break;
                            case CommandGetInfo:
                                // The completion data holds a command byte and a size byte before
                                // the ID, so the ID starts at offset 2.
                                MessageCompiler.GetIOLastIDRead(ActiveMessage, 2);
                                SetSizeOfDataToRead(SizeInfo);
                                if (GetDeviceState() == State.EXPECTING_INT)
                                {
                                    ChangeState(State.READY_TO_READ_INFO_INT, "PIM Complete-GetInfo-WaitForInt");
                                }
                                else
                                {
                                    // No request is waiting, so the reply is read and dropped, and
                                    // the state returns to IDLE.
                                    UInt32 Size = GetSizeOfDataToRead();
                                    ReadData(CommandGetInfo, ref Size);
                                    ResetIOState();
                                }
                                break;
                            case CommandGetKey:
                                MessageCompiler.GetIOLastIDRead(ActiveMessage, 2);
                                SetSizeOfDataToRead(SizeKey);
                                if (GetDeviceState() == State.EXPECTING_INT)
                                {
                                    ChangeState(State.READY_TO_READ_KEY_INT, "PIM Complete-GetKey-WaitForInt");
                                }
                                else
                                {
                                    UInt32 Size = GetSizeOfDataToRead();
                                    ReadData(CommandGetKey, ref Size);
                                    ResetIOState();
                                }
                                break;
                          case CommandGetList:
                                // The two size bytes are little-endian: data 0x18, 0x00 gives 24
                                // bytes, which is three IDs.
                                SetSizeOfDataToRead(ActiveMessage.getData()[1] * 256u + ActiveMessage.getData()[0]);
                                if (GetDeviceState() == State.EXPECTING_INT)
                                {
                                    ChangeState(State.READY_TO_READ_LIST_INT, "PIM Complete-GetList-WaitForInt");
                                }
                                else
                                {
                                    UInt32 Size = GetSizeOfDataToRead();
                                    ReadData(CommandGetList, ref Size);
                                    ResetIOState();
                                }
                                break;
                            default:
                                ResetIOState();
                                break;
                        }
                        break;
                    case CommandCopy:
                        // Only a full eight-byte ID triggers a paste.
                        if (ActiveMessage.GetDataSize() == SizeID)
                        {
                            MessageCompiler.GetIOLastIDRead(ActiveMessage, 0);
                            ThreadSignals.DoPaste = true;
                        }
                        break;
                    case CommandSetID:
                        if (ActiveMessage.GetDataSize() == SizeID)
                        {
                            MessageCompiler.GetIOLastIDRead(ActiveMessage, 0);
                            // Queues a scan of the ID the device just announced.
                            RequestIDScan(GetLastID(), ref ThreadSignals);
                        }
                        break;
                    case CommandGetList:
                        if (ActiveMessage.GetDataSize() == SizeSize)
                        {
                            SetSizeOfDataToRead(ActiveMessage.getData()[1] * 256u + ActiveMessage.getData()[0]);
                            ChangeState(State.READY_TO_READ_LIST_INT, "PIM GetList-WaitForInt");
                        }
                        else
                        {
                            ChangeState(State.IDLE, "PIM GetList-Didn't get correct size");
                        }
                        break;
                    case CommandGetInfo:
                        LogMessage = String.Format("MSG ACTGIN Q={4}, C={0:x2}, R={1:x2}, S={2}, M={3}.", ActiveMessage.getCommand(), ActiveMessage.getReference(), ActiveMessage.GetDataSize(), ActiveMessage.getDataString(), MessageCompiler.MessageCount());
                        LogEvents.Write(LogMessage);
                        LogMessage = String.Format("MSG CALGIN Q={4}, C={0:x2}, R={1:x2}, S={2}, M={3}.", ActiveMessage.getCommand(), ActiveMessage.getReference(), ActiveMessage.GetDataSize(), ActiveMessage.getDataString(), MessageCompiler.MessageCount());
                        LogEvents.Write(LogMessage);
                        // The device asked for this PC's info; the flag tells the other thread to
                        // send it.
                        ThreadSignals.DoSendInfo = true;
                        break;
                    case CommandGetKey:
                        LogMessage = String.Format("MSG ACTGKY Q={4}, C={0:x2}, R={1:x2}, S={2}, M={3}.", ActiveMessage.getCommand(), ActiveMessage.getReference(), ActiveMessage.GetDataSize(), ActiveMessage.getDataString(), MessageCompiler.MessageCount());
                        LogEvents.Write(LogMessage);
                        LogMessage = String.Format("MSG CALGIN Q={4}, C={0:x2}, R={1:x2}, S={2}, M={3}.", ActiveMessage.getCommand(), ActiveMessage.getReference(), ActiveMessage.GetDataSize(), ActiveMessage.getDataString(), MessageCompiler.MessageCount());
                        LogEvents.Write(LogMessage);
                        ThreadSignals.DoSendKey = true;
                        break;
                    default:
                        ChangeState(State.IDLE, "PIM default-reverting to IDLE");
                        break;
                }
            }
        }
        #endregion Received Message Processing.

    }
}
