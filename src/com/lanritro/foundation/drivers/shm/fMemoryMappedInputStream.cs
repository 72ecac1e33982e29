using System;
using System.IO;
using System.Threading;
namespace com.lanritro.foundation.drivers.shm
{
    /// <summary>
    /// The reading end of a shared-memory ring. It waits up to its timeout for the writer to
    /// create the map, then attaches; a read waits for data and ends (returns 0) once the
    /// writer has closed and the ring is empty.
    /// </summary>
    public class fMemoryMappedInputStream : fMemoryMappedRing
    {
        public fMemoryMappedInputStream(string name, int bufSize, long timeoutMs) : base(waitFor(name, timeoutMs), bufSize, false)
        {
            myMap.Write(sReaderAttached, 1);
        }

        private static string waitFor(string name, long timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!File.Exists(name))
            {
                if (DateTime.UtcNow > end)
                    throw new IOException("SHM> Timed out waiting for " + name);
                Thread.Sleep(1);
            }
            return name;
        }

        /// <summary>
        /// True once the writing end has gone away, or this end is closed.
        /// </summary>
        public bool hasTimedOut()
        {
            return isClosed || flagSet(sWriterClosed);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return false; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int spins = 0;
            while (true)
            {
                long read = myMap.ReadInt64(sRead);
                int available = (int)(myMap.ReadInt64(sWritten) - read);
                if (available > 0)
                {
                    int n = Math.Min(available, count);
                    copy(read, buffer, offset, n, false);
                    myMap.Write(sRead, read + n);
                    return n;
                }
                if (flagSet(sWriterClosed) || count == 0)
                    return 0;
                pause(ref spins);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Close()
        {
            closeEnd(sReaderClosed);
            base.Close();
        }
    }
}
