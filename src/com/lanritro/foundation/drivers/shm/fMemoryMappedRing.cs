using System;
using System.IO;
using System.Threading;
namespace com.lanritro.foundation.drivers.shm
{
    /// <summary>
    /// One direction of a shared-memory connection: a ring buffer in a memory map, written by
    /// one process through fMemoryMappedOutputStream and read by another through
    /// fMemoryMappedInputStream. The header holds the bytes written and read so far and the
    /// attach and close flags of both ends.
    /// </summary>
    public abstract class fMemoryMappedRing : Stream
    {
        protected const int sWritten = 0;
        protected const int sRead = 8;
        protected const int sReaderAttached = 16;
        protected const int sWriterClosed = 24;
        protected const int sReaderClosed = 32;
        private const int sData = 64;

        protected readonly fMemoryMap myMap;
        private readonly int myBufSize;
        protected bool isClosed;

        protected fMemoryMappedRing(string name, int bufSize, bool create)
        {
            myMap = new fMemoryMap(name, sData + bufSize, create);
            myBufSize = bufSize;
        }

        protected bool flagSet(int pos)
        {
            return myMap.ReadInt64(pos) != 0;
        }

        /// <summary>
        /// Copies count bytes between buffer and the ring, starting at the ring's byte number
        /// position, wrapping at its end.
        /// </summary>
        protected void copy(long position, byte[] buffer, int offset, int count, bool toRing)
        {
            while (count > 0)
            {
                int start = (int)(position % myBufSize);
                int n = Math.Min(count, myBufSize - start);
                if (toRing)
                    myMap.WriteArray(sData + start, buffer, offset, n);
                else
                    myMap.ReadArray(sData + start, buffer, offset, n);
                position += n;
                offset += n;
                count -= n;
            }
        }

        protected int bufferSize()
        {
            return myBufSize;
        }

        protected static void pause(ref int spins)
        {
            if (++spins < 100)
                Thread.Yield();
            else
                Thread.Sleep(1);
        }

        /// <summary>
        /// Marks this end closed for the other process, then unmaps.
        /// </summary>
        protected void closeEnd(int flag)
        {
            if (isClosed)
                return;
            isClosed = true;
            myMap.Write(flag, 1);
            myMap.Dispose();
        }

        public override bool CanSeek { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public override void Flush()
        {
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
