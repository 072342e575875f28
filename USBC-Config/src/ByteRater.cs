using System;

namespace USBClipboard
{
    /// <summary>
    /// This class handles calculating byte transfer rates
    /// </summary>
    class ByteRater
    {
        private const int DefaultRate = 1;             // Default rate is 1 byte (per second)
        private const int ScalingFactor = 10000000;    // This will translate bytes to tenths of microseconds
        private const int NumberOfBins = 8;            // Number of bins we'll keep around
        private long StartTime;                        // Start time of transfer
        private int[] Bins = new int[NumberOfBins];    // The contents of our bins
        private int[] Weights = new int[NumberOfBins]; // The weight for each bin
        private int TotalWeight;                       // The data necessary to calculate the average
        private int Index;                             // Index into bins for next addition

        /// <summary>
        /// Constructor
        /// </summary>
        public ByteRater()
        {
            // Intentionally empty
        }

        /// <summary>
        /// Set up to start timing the data transfer
        /// </summary>
        public void Start()
        {
            // Ticks are 100 ns units, and Rate measures elapsed time from this point, so call
            // Start before each transfer.
            StartTime = DateTime.Now.Ticks;
            Index = 0;
            for (int i = 0; i < NumberOfBins; i++)
            {
                Bins[i] = DefaultRate;
            }
            TotalWeight = 0;
            for (int i = 0; i < NumberOfBins; i++)
            {
                // Weights run 0 to 7 and total 28. The oldest bin gets weight 0 and the newest
                // gets weight 7.
                Weights[i] = i;
                TotalWeight += Weights[i];
            }
        }

        /// <summary>
        /// Calculate the current rate
        /// </summary>
        /// <param name="NumberOfBytesSent">The number of bytes sent so far</param>
        /// <returns>The transfer rate of bytes per second</returns>
        public int Rate(uint NumberOfBytesSent)
        {
            int Rate = DefaultRate;
            // Zero bytes returns DefaultRate at once, without advancing Index or touching the
            // bins.
            if (0 == NumberOfBytesSent)
            {
                return Rate;
            }

            // Cache Tick Count
            long NewStartTime = DateTime.Now.Ticks;

            // Make sure we won't be dividing by zero
            if (NewStartTime - StartTime != 0)
            {
                // NumberofBytesSent/(Time in Ticks/10000000)
                Rate = Convert.ToInt32((Convert.ToInt64(NumberOfBytesSent) * ScalingFactor) / (NewStartTime - StartTime));

                // Add new information into bins
                if (Index < NumberOfBins)
                {
                    // Just initialize all bins with the same value... this is a one shot operation
                    // There are better, but this'll work
                    for (int i = Index; i < NumberOfBins; i++)
                    {
                        // Until eight samples exist, each sample fills its own bin and every later
                        // one, so DefaultRate placeholders never pull the average down. For
                        // example, 500000 bytes after 5 s (50000000 ticks) gives 500000 * 10000000
                        // / 50000000 = 100000 bytes per second.
                        Bins[i] = Rate;
                    }
                }
                else
                {
                    Bins[Index % NumberOfBins] = Rate;
                }
            }

            // Calculate the weighted value of our bins
            Rate = 0;
            for (int i = 0; i < NumberOfBins; i++)
            {
                // Starting one past the newest slot walks from oldest to newest, so bin Index % 8
                // pairs with weight 7.
                Rate += Weights[i] * Bins[(Index % NumberOfBins + i + 1) % NumberOfBins];
            }
            // TotalWeight is 28 only after Start. Before that it is 0 and this division throws
            // DivideByZeroException.
            Rate /= TotalWeight;

            // The first eight calls that get past the zero-byte check return 0, even when elapsed
            // time was zero. Index counts them.
            if (Index++ < NumberOfBins)
            {
                // Return 0 to show no info yet available
                return 0;
            }

            return Rate;
        }
    }
}
