// Stand-in for System.IO.CircularBuffer<T>, an outside class that no package registry serves here.
// Only what USBClipboardDeviceInterface calls: a fixed-capacity FIFO of interrupt bytes.
using System;

namespace System.IO
{
    /// <summary>
    /// A first-in first-out buffer of a fixed capacity
    /// </summary>
    /// <typeparam name="T">The element type</typeparam>
    public class CircularBuffer<T>
    {
        private T[] Items;
        private int Head;               // Index of the oldest element
        private int Count;              // Number of elements held
        private bool AllowOverflow;     // true: a Put into a full buffer drops the oldest element

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Capacity">The most elements the buffer holds</param>
        /// <param name="AllowOverflow">true to drop the oldest element when full, false to refuse the new one</param>
        public CircularBuffer(int Capacity, bool AllowOverflow)
        {
            Items = new T[Capacity];
            this.AllowOverflow = AllowOverflow;
        }

        /// <summary>
        /// The number of elements held
        /// </summary>
        public int Size
        {
            get { return Count; }
        }

        /// <summary>
        /// Add an element at the end
        /// </summary>
        /// <param name="Item">The element</param>
        public void Put(T Item)
        {
            if (Count == Items.Length)
            {
                if (!AllowOverflow)
                {
                    throw new InvalidOperationException("The buffer is full.");
                }
                Head = (Head + 1) % Items.Length;
                Count--;
            }
            Items[(Head + Count) % Items.Length] = Item;
            Count++;
        }

        /// <summary>
        /// Take the oldest elements out
        /// </summary>
        /// <param name="Number">How many, at most Size</param>
        /// <returns>the elements, oldest first</returns>
        public T[] Get(int Number)
        {
            if (Number > Count)
            {
                throw new InvalidOperationException("The buffer holds fewer elements.");
            }
            T[] Result = new T[Number];
            for (int i = 0; i < Number; i++)
            {
                Result[i] = Items[Head];
                Head = (Head + 1) % Items.Length;
            }
            Count -= Number;
            return Result;
        }
    }
}
