using System.Collections.Generic;

namespace USBClipboard
{
    /// <summary>
    /// The requests that the window and the interrupt thread leave for the copier's threads
    /// </summary>
    class InterThreadSignals
    {
        public volatile bool DoCopy;        // This PC's clipboard changed: send it
        public volatile bool DoPaste;       // Another PC sends its clipboard: receive it
        public volatile bool DoSendInfo;    // Another PC asks for this PC's name
        public volatile bool DoSendKey;     // Another PC asks for this PC's key
        public Queue<byte[]> IDsToScan = new Queue<byte[]>();   // IDs of PCs announced by the device
    }
}
