/*
 * Holds one interrupt message: a command byte, a reference byte, and up to 16 data bytes with
 * their count. USBMessageCompiler fills one instance byte by byte and queues copies made with the
 * copy constructor.
 */
using System;

namespace USBClipboard
{
    public class USBClipboardMessage
    {
        private const Byte MaxDataSize = 16;

        private Byte Command;
        private Byte Reference;
        private Byte[] Data = new Byte[MaxDataSize];
        private Byte DataSize;

        public USBClipboardMessage()
        {
            Clear();
        }

        /// <summary>
        /// Copies the data contents, so the queued copy is unaffected when the compiler clears its
        /// working message.
        /// </summary>
        public USBClipboardMessage(ref USBClipboardMessage original)
        {
            setCommand(original.getCommand());
            setReference(original.getReference());
            setData(original.getData(), original.GetDataSize());
        }

        public void Clear()
        {
            Command = 0;
            Reference = 0;
            ClearData();
        }

        public void ClearData()
        {
            DataSize = 0;
            for (Byte x = 0; x < MaxDataSize; x++)
            {
                Data[x] = 0;
            }
        }

        public void setCommand(Byte command)
        {
            this.Command = command;
        }

        public void setReference(Byte reference)
        {
            this.Reference = reference;
        }

        /// <summary>
        /// Copies up to the smaller of 16 and size bytes, padding with zeros past the end of data;
        /// a size of 20 stores 16.
        /// </summary>
        public void setData(Byte[] data, Byte size)
        {
            Byte x = 0;           
            for (x = 0; x < MaxDataSize && x < size; x++)
            {
                if (x < data.Length)
                {
                    Data[x] = data[x];
                }
                else
                {
                    Data[x] = 0;
                }
            }
            this.DataSize = x;
        }

        /// <summary>
        /// Returns false without storing once 16 bytes are held.
        /// </summary>
        public bool addData(Byte data)
        {
            if (DataSize < MaxDataSize)
            {
                this.Data[DataSize++] = data;
                return true;
            }
            else
            {
                return false;
            }           
        }

        public Byte getCommand()
        {
            return Command;
        }

        public Byte getReference()        
        {
            return Reference;
        }

        /// <summary>
        /// Returns the internal 16-byte array itself, including the bytes past DataSize.
        /// </summary>
        public Byte[] getData()        
        {
            return Data;
        }

        public String getDataString()
        {
            String Stuff = "";
            for (int x = 0; x < DataSize; x++)
            {
                Stuff += String.Format("{0:x2} ", Data[x]);
            }
            return Stuff;
        }

        public static String toString(Byte[] Data)
        {
            String Stuff = "";
            for (int x = 0; x < Data.Length; x++)
            {
                Stuff += String.Format("{0:x2} ", Data[x]);
            }
            return Stuff;
        }

        public Byte GetDataSize() 
        {
            return DataSize;
        }

        public void setDataSize(Byte value) 
        {
            DataSize = value;
        }
    }
}
