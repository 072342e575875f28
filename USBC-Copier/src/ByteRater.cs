using System;

namespace USBClipboard
{
    /// <summary>
    /// Estimates the transfer rate in bytes per second as a weighted average over the last samples.
    /// </summary>
    class ByteRater
    {
        #region PublicMethods
        /// <summary>
        /// Call Start before Rate. It resets the clock and Index, fills every bin with DefaultRate,
        /// and sets the weights 0 to 7, which total 28.
        /// </summary>
        public void Start()
        {
            StartTime = DateTime.Now.Ticks;
            Index = 0;
            for (int Bin = 0; Bin < NumberOfBins; Bin++)
            {
                Bins[Bin] = DefaultRate;
            }
            TotalWeight = 0;
            for (int Weight = 0; Weight < NumberOfBins; Weight++)
            {
                Weights[Weight] = Weight;
                TotalWeight += Weights[Weight];
            }
        }

        /// <summary>
        /// Calculates the averaged rate for the bytes sent since Start.
        /// </summary>
        /// <param name="NumberOfBytesSent">The total number of bytes sent so far.</param>
        /// <returns>The averaged rate, or 0 while the bins are still filling.</returns>
        public int Rate(uint NumberOfBytesSent)
        {
            int CurrentRate = DefaultRate;
            // Zero bytes returns DefaultRate without touching the bins or Index.
            if (NumberOfBytesSent == 0)
                return CurrentRate;

            long Now = DateTime.Now.Ticks;
            if (Now - StartTime != 0)
            {
                // Ticks are 100 ns, so scaling by 10,000,000 gives bytes per second since Start.
                // For example, 5,000,000 bytes after 20,000,000 ticks (2 s) gives 2,500,000.
                CurrentRate = Convert.ToInt32(Convert.ToInt64(NumberOfBytesSent) * ScalingFactor / (Now - StartTime));
                // Until eight samples exist, the newest rate fills every remaining bin so the
                // initial DefaultRate does not drag the average down.
                if (Index < NumberOfBins)
                {
                    for (int Next = Index; Next < NumberOfBins; Next++)
                        Bins[Next] = CurrentRate;
                }
                else
                    Bins[Index % NumberOfBins] = CurrentRate;
            }

            CurrentRate = 0;
            for (int Next = 0; Next < NumberOfBins; Next++)
                CurrentRate += Weights[Next] * Bins[(Index % NumberOfBins + Next + 1) % NumberOfBins];
            CurrentRate /= TotalWeight;

            // The first eight calls return 0; Index is compared before it is incremented.
            if (Index++ < NumberOfBins)
                return 0;
            return CurrentRate;
        }
        #endregion

        #region PrivateVariables
        private const int DefaultRate = 1;
        private const int ScalingFactor = 10000000;
        private const int NumberOfBins = 8;

        private long StartTime;
        private int TotalWeight;
        private int Index;
        private int[] Bins = new int[NumberOfBins];
        private int[] Weights = new int[NumberOfBins];
        #endregion
    }
}
