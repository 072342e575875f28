/*
 * Turns the stream of interrupt bytes into whole messages. It pulls bytes from the device
 * interface's buffer, reads the first byte as the command, reads a reference byte after a
 * completion, and collects a fixed number of data bytes by command. A finished message is queued
 * as a copy for ProcessNextInterruptMessage, and an unexpected byte drops the partial message and
 * returns to idle. GetIOLastIDRead writes an ID from a message back into the device interface.
 */
using System;
using System.Collections.Generic;

namespace USBClipboard
{
    internal class USBMessageCompiler
    {
        /// <summary>
        /// IDLE waits for a command byte, COMMAND waits for a completion's reference byte, and DATA
        /// collects payload bytes.
        /// </summary>
        private enum MsgState
        {
            MESSAGE_IDLE,
            MESSAGE_COMMAND,
            MESSAGE_DATA
        }

        /// <summary>
        /// Starts as MESSAGE_IDLE, the enum's zero value.
        /// </summary>
        private MsgState MessageState;
        /// <summary>
        /// Payload bytes received so far, and the number needed before the message is queued.
        /// </summary>
        private Byte MessageDataSize;
        private Byte MessageRequiredSize;
        private EventWriter LogEvents;
        private USBClipboardDeviceInterface USBDevice;
        /// <summary>
        /// A single working message, reused for each message; the queue holds copies of it.
        /// </summary>
        private USBClipboardMessage CurrentMessage = new USBClipboardMessage();
        private Queue<USBClipboardMessage> Messages = new Queue<USBClipboardMessage>();

        internal USBMessageCompiler(ref USBClipboardDeviceInterface Device, ref EventWriter Events)
        {
            this.LogEvents = Events;
            this.USBDevice = Device;
        }

        public int MessageCount()
        {
            return Messages.Count;
        }

        /// <summary>
        /// Queue.Dequeue throws when the queue is empty, so callers check MessageCount first.
        /// </summary>
        public USBClipboardMessage GetNextMessage()
        {
            return Messages.Dequeue();
        }

        /// <summary>
        /// Logs the partial message as an error and starts over, so the next byte is read as a new
        /// command.
        /// </summary>
        private void AbortCurrentMessage()
        {
            string LogMessage = String.Format("MSG ABRT   C={0:x2}, R={1:x2}, S={2}, M={3}.", CurrentMessage.getCommand(), CurrentMessage.getReference(), CurrentMessage.GetDataSize(), CurrentMessage.getDataString());
            LogEvents.Write(LogMessage, true);
            CurrentMessage.Clear();
            MessageState = MsgState.MESSAGE_IDLE;
            MessageDataSize = 0;
            MessageRequiredSize = 0;
        }

        /// <summary>
        /// The working message is not cleared here; the next byte in the idle state clears it.
        /// </summary>
        public void ClearMessages()
        {
            Messages.Clear();
            MessageState = MsgState.MESSAGE_IDLE;
        }

        private void QueueCurrentMessage()
        {
            string LogMessage = String.Format("MSG QU'D   Q={4}, C={0:x2}, R={1:x2}, S={2}, M={3}.", CurrentMessage.getCommand(), CurrentMessage.getReference(), CurrentMessage.GetDataSize(), CurrentMessage.getDataString(), Messages.Count);
            LogEvents.Write(LogMessage);
            Messages.Enqueue(new USBClipboardMessage(ref CurrentMessage));
            CurrentMessage.Clear();
            MessageState = MsgState.MESSAGE_IDLE;
        }

        private void ExpectCommand()
        {
            MessageState = MsgState.MESSAGE_COMMAND;
        }

        /// <summary>
        /// Clearing the data drops a completion's reference byte from the data, so the payload
        /// starts at index 0.
        /// </summary>
        private void ExpectData(Byte Size)
        {
            CurrentMessage.ClearData();
            MessageDataSize = 0;
            MessageRequiredSize = Size;
            MessageState = MsgState.MESSAGE_DATA;
        }

        /// <summary>
        /// Copies up to eight bytes from Offset, but only for indices below DataSize. With DataSize
        /// 10 and offset 2 it reads data bytes 2 to 9; any positions not copied stay zero.
        /// </summary>
        public void GetIOLastIDRead(USBClipboardMessage ActiveMessage, Byte Offset)
        {
            Byte[] ID = new Byte[USBClipboardDeviceInterface.SizeID];
            for (Byte x = 0; x < USBClipboardDeviceInterface.SizeID; x++)
            {
                if (x < ActiveMessage.GetDataSize())
                {
                    ID[x] = ActiveMessage.getData()[x + Offset];
                }
            }
            USBDevice.SetLastID(ID);
        }

        /// <summary>
        /// Drains every buffered byte, so one call can queue several messages or leave one partly
        /// built.
        /// </summary>
        public void CompileInterruptMessages()
        {
            Byte Data = 0;
            string LogMessage = "";
            while (USBDevice.GetNextInterruptData(ref Data))
            {
                switch (MessageState)
                {
                    case MsgState.MESSAGE_IDLE:
                        CurrentMessage.Clear();
                        CurrentMessage.setCommand(Data);
                        LogMessage = String.Format("MSG RECV   Q={1}, C={0:x2}.", CurrentMessage.getCommand(), Messages.Count);
                        LogEvents.Write(LogMessage);
                        switch (Data)
                        {
                            case USBClipboardDeviceInterface.CommandCompleted:
                                ExpectCommand();
                                break;
                            case USBClipboardDeviceInterface.CommandCopy:
                                // A copy announcement carries an eight-byte ID.
                                ExpectData(Convert.ToByte(USBClipboardDeviceInterface.SizeID));
                                break;
                            case USBClipboardDeviceInterface.CommandGetInfo:
                            case USBClipboardDeviceInterface.CommandGetKey:
                                // A request from the device has no payload, so it is queued at
                                // once.
                                QueueCurrentMessage();
                                break;
                            case USBClipboardDeviceInterface.CommandSetID:
                                ExpectData(Convert.ToByte(USBClipboardDeviceInterface.SizeID));
                                break;
                            default:
                                // An unknown first byte is dropped, and parsing resumes with the
                                // next byte as a new command.
                                AbortCurrentMessage();
                                break;
                        }
                        break;
                    case MsgState.MESSAGE_COMMAND:
                        switch (CurrentMessage.getCommand())
                        {
                            case USBClipboardDeviceInterface.CommandCompleted:
                                if (CurrentMessage.addData(Data))
                                {
                                    CurrentMessage.setReference(CurrentMessage.getData()[0]);
                                    switch (CurrentMessage.getReference())
                                    {
                                        case USBClipboardDeviceInterface.CommandGetList:
                                            ExpectData(Convert.ToByte(USBClipboardDeviceInterface.SizeSize));
                                            break;
                                        case USBClipboardDeviceInterface.CommandGetInfo:
                                        case USBClipboardDeviceInterface.CommandGetKey:
                                            ExpectData(Convert.ToByte(USBClipboardDeviceInterface.SizeID + 2)); // The ID, plus the command and size.
                                            break;
                                        default:
                                            // Any other reference is queued with no payload.
                                            QueueCurrentMessage();
                                            break;
                                    }
                                }
                                break;
                            case USBClipboardDeviceInterface.CommandGetInfo:
                            case USBClipboardDeviceInterface.CommandGetKey:
                                QueueCurrentMessage();
                                break;
                            default:
                                AbortCurrentMessage();
                                break;
                        }
                        break;
                    case MsgState.MESSAGE_DATA:
                        switch (CurrentMessage.getCommand())
                        {
                            case USBClipboardDeviceInterface.CommandCompleted:
                            case USBClipboardDeviceInterface.CommandSetID:
                            case USBClipboardDeviceInterface.CommandCopy:
                            case USBClipboardDeviceInterface.CommandGetList:
                                // Collects bytes until the target is reached; SetID needs 8, so it
                                // is queued on the eighth byte.
                                if (MessageDataSize < MessageRequiredSize)
                                {
                                    if (CurrentMessage.addData(Data))
                                    {
                                        MessageDataSize++;
                                        if (MessageDataSize == MessageRequiredSize)
                                        {
                                            QueueCurrentMessage();
                                        }
                                    }
                                    else
                                    {
                                        AbortCurrentMessage();
                                    }
                                }
                                else
                                {
                                    AbortCurrentMessage();
                                }
                                break;
                            default:
                                AbortCurrentMessage();
                                break;
                        }
                        break;
                    default:
                        AbortCurrentMessage();
                        break;
                }
            }
        }

    }
}
