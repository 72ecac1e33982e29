using System;
using System.IO;
namespace com.lanritro.foundation.drivers.shm
{
    /// <summary>
    /// The writing end of a shared-memory ring; it creates the map when the reader has not.
    /// A write waits while the ring is full and fails once the reader has closed.
    /// </summary>
    public class fMemoryMappedOutputStream : fMemoryMappedRing
    {
        public fMemoryMappedOutputStream(string name, int bufSize) : base(name, bufSize, true)
        {
        }

        /// <summary>
        /// Waits up to ms milliseconds for the reading end to attach.
        /// </summary>
        public void waitForReader(int ms)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            int spins = 0;
            while (!flagSet(sReaderAttached))
            {
                if (DateTime.UtcNow > end)
                    throw new IOException("SHM> Timed out waiting for the reader to attach");
                pause(ref spins);
            }
        }

        public override bool CanRead { get { return false; } }
        public override bool CanWrite { get { return true; } }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int spins = 0;
            while (count > 0)
            {
                if (flagSet(sReaderClosed))
                    throw new IOException("SHM> Reader has closed");
                long written = myMap.ReadInt64(sWritten);
                int free = bufferSize() - (int)(written - myMap.ReadInt64(sRead));
                if (free == 0)
                {
                    pause(ref spins);
                    continue;
                }
                spins = 0;
                int n = Math.Min(free, count);
                copy(written, buffer, offset, n, true);
                myMap.Write(sWritten, written + n);
                offset += n;
                count -= n;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Close()
        {
            closeEnd(sWriterClosed);
            base.Close();
        }
    }
}
