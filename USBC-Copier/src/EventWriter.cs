using System;
using System.Diagnostics;
using System.IO;

namespace USBClipboard
{
    /// <summary>
    /// This class writes time-stamped lines to a log file
    /// </summary>
    class EventWriter
    {
        private String FileName;
        private Stopwatch Timer = Stopwatch.StartNew();
        private object WriteLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName">The log file, created with its folder when first written</param>
        public EventWriter(String FileName)
        {
            this.FileName = FileName;
        }

        /// <summary>
        /// Write a line to the log
        /// </summary>
        /// <param name="Text">The line's text</param>
        public void Write(String Text)
        {
            Write(Text, false);
        }

        /// <summary>
        /// Write a line to the log, marked if it tells of an error
        /// </summary>
        /// <param name="Text">The line's text</param>
        /// <param name="IsError">true to mark the line as an error</param>
        public void Write(String Text, bool IsError)
        {
            String Line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + (IsError ? " ERROR " : " ") + Text + Environment.NewLine;
            lock (WriteLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    File.AppendAllText(FileName, Line);
                }
                catch (Exception)
                {
                    // A log that cannot be written does not stop the copier
                }
            }
        }

        /// <summary>
        /// Read and restart the timer
        /// </summary>
        /// <returns>the milliseconds since the writer was made or the timer last read</returns>
        public long GetTimer()
        {
            long Elapsed = Timer.ElapsedMilliseconds;
            Timer.Restart();
            return Elapsed;
        }
    }
}
