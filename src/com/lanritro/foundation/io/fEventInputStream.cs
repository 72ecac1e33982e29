using System;
using System.IO;
using System.Text;

using com.lanritro.foundation.fbase;

namespace com.lanritro.foundation.io
{
    /// <summary>
    /// fEventInputStream class wraps up the given stream supplied
    /// in the constructor, providing methods to de-serialise the classes
    /// sent by the Realm Server through the connected stream.
    /// </summary>
    public class fEventInputStream
    {
        #region Private Variables
        /// <summary>
        /// Set by the constructor or setCanCompressBinary; it must match the writer's setting, or
        /// every int, short and long is decoded in the wrong format.
        /// </summary>
        private bool canCompressBinary = false;
        private byte[] myTempBuf;
        private const int sBufReadAheadSize = 16;
        private byte[] myTempBuffer;
        private int myTempBufIdx;
        private int myTempBufEnd;
        private bool isClosed = false;
        private Stream myInputStream;
        private fBaseEventFactory myFactory;
        private byte[] myTmpBinary = new byte[1];
        /// <summary>
        /// Byte handed back ahead of all others on the next readComplete; -1 means none is pending.
        /// </summary>
        private int myRollbackByte = -1;
        private long myByteCount = 0;
        /// <summary>
        /// Shared empty result for zero or negative lengths, so those reads allocate nothing.
        /// </summary>
        private readonly byte[] myZeroByte = new byte[0];
        private UTF8Encoding encoding = new UTF8Encoding();
        /// <summary>
        /// Maximum Internal Buffer size
        /// </summary>
        public int myMaxBufferSize;

        #endregion
        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public fEventInputStream() : base()
        {
            myInputStream = null;
            myTempBuf = new byte[8];
            myTempBuffer = new byte[sBufReadAheadSize];
            myTempBufIdx = 0;
            myTempBufEnd = 0;
            myFactory = null;
            // A positive limit caps each length-prefixed read; zero or negative turns the check
            // off.
            myMaxBufferSize = 10000;
        }
        /// <summary>
        /// Creates a new instance of fEventInputStream based on
        /// istream as the <i>input</i> Stream.
        /// </summary>
        /// <param name="istream">The Stream to wrap up the
        /// serialisation methods around</param>
        public fEventInputStream(Stream istream) : base()
        {
            myInputStream = istream;

            myTempBuf = new byte[8];
            myTempBuffer = new byte[sBufReadAheadSize];
            myTempBufIdx = 0;
            myTempBufEnd = 0;
            myFactory = null;
            myMaxBufferSize = 10000;

        }

        /// <summary>
        /// Creates a new instance of fEventInputStream based on
        /// istream as the <i>input</i> stream.
        /// </summary>
        /// <param name="istream">The Stream to wrap up the
        /// serialisation methods around</param>
        /// <param name="bufferSize"></param>
        public fEventInputStream(Stream istream, int bufferSize) : this(istream, bufferSize, false)
        {
        }

        /// <summary>
        /// Creates a new instance of fEventInputStream based on
        /// istream as the <i>input</i> stream.
        /// </summary>
        /// <param name="istream">The Stream to wrap up the
        /// serialisation methods around</param>
        /// <param name="bufferSize">The maximum internal buffer size to allocate to internal buffer</param>
        /// <param name="compressBinary"></param>
        public fEventInputStream(Stream istream, int bufferSize, bool compressBinary) : base()
        {
            myInputStream = istream;
            myTempBuf = new byte[8];
            myTempBuffer = new byte[sBufReadAheadSize];
            myTempBufIdx = 0;
            myTempBufEnd = 0;
            myFactory = null;
            myMaxBufferSize = bufferSize;
            canCompressBinary = compressBinary;
        }

        /// <summary>
        /// Creates a new instance of fEventInputStream based on 
        /// the supplied stream.
        /// </summary>
        /// <param name="istream">The Stream to wrap up the
        /// serialisation methods around</param>
        /// <param name="factory">The event factory that can create all the events within the stream</param>
        public fEventInputStream(Stream istream, fBaseEventFactory factory) : this(istream,factory,false)
        {

        }

        /// <summary>
        /// Creates a new instance of fEventInputStream
        /// </summary>
        /// <param name="istream">The stream to tie up with the EventInputStream</param>
        /// <param name="factory">The event factory to load any events within the stream</param>
        /// <param name="compressBinary">Whether to cmpres binarys with a variable length byte format</param>
        public fEventInputStream(Stream istream, fBaseEventFactory factory, bool compressBinary)
        {
            myInputStream = istream;
            myTempBuf = new byte[8];
            myTempBuffer = new byte[sBufReadAheadSize];
            myTempBufIdx = 0;
            myTempBufEnd = 0;
            myFactory = factory;
            myMaxBufferSize = 10000;
            canCompressBinary = compressBinary;
        }
        /// <summary>
        /// Creates a new instance of the EventInputStream
        /// </summary>
        /// <param name="istream">The stream to tie up with the EventInputStream</param>
        /// <param name="factory">The event factory to load any events within the stream</param>
        /// <param name="bufferSize">The maximum internal buffer size to allocate to internal buffer</param>
        public fEventInputStream(Stream istream, fBaseEventFactory factory, int bufferSize) 
        {
            myInputStream = istream;
            myTempBuf = new byte[8];
            myTempBuffer = new byte[sBufReadAheadSize];
            myTempBufIdx = 0;
            myTempBufEnd = 0;
            myFactory = factory;
            myMaxBufferSize = bufferSize;
        }
        /// <summary>
        /// Creates a new instance of the EventInputStream
        /// </summary>
        /// <param name="istream">The stream to tie up with the EventInputStream</param>
        /// <param name="factory">The event factory to load any events within the stream</param>
        /// <param name="bufferSize">The maximum internal buffer size to allocate to internal buffer</param>
        /// <param name="compressBinary">Whether to cmpres binarys with a variable length byte format</param>
        public fEventInputStream(Stream istream, fBaseEventFactory factory, int bufferSize, bool compressBinary)
        {
            myInputStream = istream;
            myTempBuf = new byte[8];
            myTempBuffer = new byte[sBufReadAheadSize];
            myTempBufIdx = 0;
            myTempBufEnd = 0;
            myFactory = factory;
            myMaxBufferSize = bufferSize;
            canCompressBinary = compressBinary;
        }
        #endregion
        /// <summary>
        /// Returns the length of the underlying stream
        /// </summary>
        /// <returns>Length</returns>
        public long available()
        {
            // Length of the underlying stream, not the bytes still unread; streams that cannot
            // seek may throw here.
            return myInputStream.Length;
        }
        /// <summary>
        /// Sets the maximum internal buffer size
        /// </summary>
        /// <param name="size"></param>
        public void setMaxBufferSize(int size) 
        {
            myMaxBufferSize = size;
        }
        /// <summary>
        /// is the EventInputStream reading objects using the binary compression format
        /// </summary>
        /// <returns></returns>
        public bool isCanCompressBinary()
        {
            return canCompressBinary;
        }
        /// <summary>
        /// Sets the current stream
        /// </summary>
        /// <param name="_ns">The Input Stream to read from</param>
        public void setInputStream(Stream _ns)
        {
            myInputStream = _ns;

        }
        /// <summary>
        /// Sets whether to compress binary fields in the stream with a variable length byte format
        /// </summary>
        /// <param name="canCompressBinary">Whether to compress</param>
        public void setCanCompressBinary(bool canCompressBinary)
        {
            this.canCompressBinary = canCompressBinary;

        }
        /// <summary>
        /// Sets the fEventFactory to use
        /// </summary>
        /// <param name="factory"></param>
        public void setFactory(fBaseEventFactory factory)
        {
            myFactory = factory;
        }
        /// <summary>
        /// Closes the EventInputStream and its underlying stream
        /// </summary>
        public void close()
        {
            // Set before closing so a readComplete blocked in another thread fails instead of
            // returning a partial buffer.
            isClosed = true;
            try
            {
                if (myInputStream != null)
                {
                    myInputStream.Close();
                }
            }
            catch (Exception e)
            {
                fLogger.println(fLogger.Level.NONE, "IO exception : " + e.Message);
            }
        }
        #region Read Methods
        /// <summary>
        /// Reads a boolean from the stream 
        /// </summary>
        /// <returns>The boolean</returns>
        public bool readBoolean()
        {
            // Only 1 is true; any other byte value reads as false.
            return readByte() == 1;
        }
        /// <summary>
        /// Reads a byte from the stream 
        /// </summary>
        /// <returns>The byte</returns>
        public byte readByte()
        {
            readComplete(myTmpBinary, 1);
            return myTmpBinary[0];
        }
		
        /// <summary>
        /// Reads a byte from the stream 
        /// </summary>
        /// <returns>The byte</returns>
        public int read()
        {
            return readByte();
        }
        /// <summary>
        /// Reads an int from the stream
        /// </summary>
        /// <returns>The int</returns>
        public int readInt()
        {
            if (canCompressBinary)
            {
                // Variable-length form; the result is truncated to 32 bits by the cast.
                return (int)readBinary();
            }

            // Fixed four bytes, most significant first; the cast keeps the sign of the top byte.
            return (int)readNative(4);
        }
        /// <summary>
        /// Reads a short from the stream 
        /// </summary>
        /// <returns>The short</returns>
        public short readShort()
        {
            if (canCompressBinary)
            {
                return (short)readBinary();
            }
            return (short)readNative(2);
        }
        /// <summary>
        /// Reads a long from the stream
        /// </summary>
        /// <returns></returns>
        public long readLong()
        {
            if (canCompressBinary)
            {
                return (long)readBinary();
            }
            
            return readNative(8);
        }

        /// <summary>
        /// Reads an array of longs from the stream
        /// </summary>
        /// <returns>The array</returns>
        public long[] readLongArray()
        {
            // The length prefix follows the same compressed or fixed rule as every other int.
            int len = readInt();
            if ((myMaxBufferSize > 0) && (len > myMaxBufferSize))
            {
                fLogger.log.report(fLogger.Level.ERROR, "IO : Input exceeded input buffer size:" + myMaxBufferSize + " requested [" + len + "]");
                throw new Exception("IO : Input exceeded input buffer size");
            }
            // Checked after the size limit because a negative length always passes that test.
            if (len < 0)
            {
                throw new Exception("IO : Invalid array length " + len);
            }
            long[] jl = new long[len];

            for (int i = 0; i < jl.Length; i++)
            {
                jl[i] = readLong();
            }

            return jl;
        }
        /// <summary>
        /// Reads a float from the stream
        /// </summary>
        /// <returns>The float</returns>
        public float readFloat()
        {

            // The float travels as its IEEE bit pattern inside an int, so it decodes exactly as
            // written.
            int raw = readInt();
            byte[] bytes = BitConverter.GetBytes(raw);
            return BitConverter.ToSingle(bytes, 0);
        }
        /// <summary>
        /// Reads a double from the stream 
        /// </summary>
        /// <returns>The double</returns>
        public double readDouble()
        {

            // The double travels as its 64-bit IEEE pattern through readLong, matching
            // writeDouble.
            return (BitConverter.Int64BitsToDouble(readLong()));
        }

        /// <summary>
        /// Reads an UTF-8 String from the stream 
        /// </summary>
        /// <returns>The UTF-8 String</returns>
        public string readString()
        {

            int len = readInt();

            // Rejects an oversized prefix before allocating, so a bad length cannot force a large
            // allocation.
            if ((myMaxBufferSize > 0) && (len > myMaxBufferSize))
            {
                fLogger.log.report(fLogger.Level.ERROR, "IO : Input exceeded input buffer size");
                throw new Exception("IO : Input exceeded input buffer size");
            }
            // Zero or negative lengths give an empty string, which is also how the writer sends
            // null.
            if (len > 0)
            {

				byte[] buf = new byte[len];
				readComplete(buf, len);

				return encoding.GetString(buf, 0, buf.Length);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Reads a length prefixed array of bytes from the stream.
        /// </summary>
        /// <returns>The array</returns>
        public byte[] readByteArray()
        {
            int len = readInt();
            if ((myMaxBufferSize > 0) && (len > myMaxBufferSize))
            {
                fLogger.log.report(fLogger.Level.ERROR, "IO : Input exceeded input buffer size:" + myMaxBufferSize + " requested [" + len + "]");
                throw new Exception("IO : Input exceeded input buffer size");
            }

            // Zero or negative lengths give the shared empty array rather than a new one.
            if (len > 0)
            {
                byte[] buf = new byte[len];
                readComplete(buf, len);

                return buf;
            }
            else
            {
                return myZeroByte;
            }
        }
        /// <summary>
        /// Reads an array of bytes from the stream, 
        /// but prefixed by a short
        /// </summary>
        /// <returns>The array</returns>
        public byte[] readShortByteArray()
        {

            // Always a fixed two-byte prefix, whatever canCompressBinary says; the cast makes
            // lengths above 32767 negative, so they read as empty.
            int len = (short)readNative(2);
            if ((myMaxBufferSize > 0) && (len > myMaxBufferSize))
            {
                fLogger.log.report(fLogger.Level.ERROR, "IO : Input exceeded input buffer size:" + myMaxBufferSize + " requested [" + len + "]");
                throw new Exception("IO : Input exceeded input buffer size " + len);
            }


            if (len > 0)
            {
                byte[] buf = new byte[len];
                readComplete(buf, len);

                return buf;
            }
            else
            {
                return myZeroByte;
            }
        }

        /// <summary>
        /// Reads an event from the stream
        /// using the supplied factory
        /// </summary>
        /// <returns>The event</returns>
        public fBaseEvent readEvent()
        {

            if (myFactory != null)
            {
                int id = readInt();

                // Id 8 is followed by four bytes that are skipped, and the next event id is read
                // in its place.
                if (id == 8)
                {
                    read(new byte[4]);
                    return readEvent();
                }

                // The factory's event reads its own fields, so the byte layout is defined by each
                // event's readExternal.
                fBaseEvent eb = myFactory.getEvent(id);
                eb.readExternal(this);
                return eb;
            }
            else
            {
                throw new Exception("No factory to load fExternalable classes");
            }
        }
        /// <summary>
        /// Fills the supplied buffer with data from
        /// the stream
        /// </summary>
        /// <param name="buffer">The buffer to fillup</param>
        /// <returns>The number of bytes read</returns>
        public int read(byte[] buffer)
        {
            // Blocks until the whole buffer is filled or throws; it never returns a short count.
            readComplete(buffer, buffer.Length);
            return buffer.Length;
        }
        /// <summary>
        /// De-streams an object
        /// </summary>
        /// <param name="type">The type to de-stream</param>
        /// <returns>The object</returns>
        protected object deStreamObject(byte type)
        {
            // Type tags: 20 is null, 21 an int, 22 a long; 45 is recognised but cannot be loaded
            // here.
            switch (type)
            {
                case 20:
                    return null;
                case 22:
                    return readLong();
                case 21:
                    return readInt();
                case 45:
                    {
                        throw new Exception("Unable to load generic fExternalble object");
                    }
                default:
                    throw new Exception("Unknown class " + type);
            }
        }
        #endregion
        /// <summary>
        /// Get the byte count off the socket
        /// </summary>
        /// <returns>Byte Count</returns>
        public long getByteCount()
        {
            return myByteCount;
        }

        #region ReadComplete/Peek
        /// <summary>
        /// Fills the supplied buffer with the requested
        /// amount of data.
        /// </summary>
        /// <param name="buffer">The buffer to fill</param>
        /// <param name="size">The amount of data to read</param>
        protected void readComplete(byte[] buffer, int size)
        {
            // Applies the size limit to every raw read, including fields already checked against
            // their length prefix.
            if ((myMaxBufferSize > 0) && (size > myMaxBufferSize))
            {
                throw new Exception("Exceeded maximum buffer size");
            }
            int numRead = 0;
            int nRead = 0;

            // A pending rollback byte always comes first, ahead of the read-ahead buffer and the
            // stream.
            if (myRollbackByte != -1)
            {
                buffer[0] = (byte)myRollbackByte;
                myRollbackByte = -1;
                numRead = 1;
            }

            while (numRead < size)
            {
                // Drains the read-ahead buffer before touching the stream, and resets both indices
                // once it is empty so it can be reused from the start.
                if (myTempBufIdx != myTempBufEnd)
                {
                    buffer[numRead] = myTempBuffer[myTempBufIdx];

                    if (++myTempBufIdx == myTempBufEnd)
                    {
                        myTempBufIdx = myTempBufEnd = 0;
                    }
                    numRead++;
                }
                else
                {
                    break;
                }
            }

            while (numRead < size)
            {
                // Stream.Read may return fewer bytes than asked, so this loops until the buffer is
                // full.
                nRead = myInputStream.Read(buffer, numRead, size - numRead);
                numRead += nRead;
                // A zero-byte read means end of stream; a partial field at that point is reported
                // as an error, never returned.
                if ((nRead == 0) || isClosed)
                {
                    throw new Exception("Socket Stream reach EOF");
                }
            }
            // Counts the bytes requested, which equals the bytes delivered because every short
            // read throws.
            myByteCount += size;
            return;
        }
        /// <summary>
        /// Native decode of ints/longs/shorts
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public long readNative(int size)
        {
            readComplete(myTempBuf, size);
            // Big-endian: the first byte takes the highest shift. For size 2 and bytes 0x01 0x02
            // the result is 0x0102 = 258.
            int iz = 8 * (size - 1);
            long rtn = 0;
            for (int c = 0; c < size; c++)
            {
                // Masking with 0xffL stops the byte being sign-extended before it is shifted.
                rtn = (((myTempBuf[c] & 0xffL) << iz) | rtn);
                iz -= 8;
            }
            return rtn;
        }
        /// <summary>
        /// Decodes the variable-length form written by writeBinary in fEventOutputStream. The first
        /// byte carries 6 value bits, a sign flag (64) and a continuation flag (128); each later
        /// byte carries 7 bits and a continuation flag.
        /// </summary>
        private ulong readBinary()
        {
            readComplete(myTmpBinary, 1);

            ulong retVal = ((ulong)myTmpBinary[0]) & 0x3f;
            bool moreBytes = (myTmpBinary[0] & 128) != 0;
            bool negated = (myTmpBinary[0] & 64) != 0;

            int offset = 6;
            while (moreBytes)
            {
                readComplete(myTmpBinary, 1);

                // Later bytes are added in at 6, 13, 20 and so on. Bytes 164 then 1 give 36 + (1
                // << 6) = 100.
                retVal += (ulong)((myTmpBinary[0] & 127)) << (offset);

                moreBytes = (myTmpBinary[0] & 128) != 0;
                offset = offset + 7;
            }

            if (negated)
            {
                // Negative values were stored as their bitwise complement, so complementing again
                // restores them. A single byte of 64 decodes to 0, then complements to -1.
                retVal = retVal ^ 0xffffffffffffffff;
            }
            return retVal;
        }
        #endregion
        public fBaseEventFactory getFactory()
        {
            return myFactory;
        }
    }
}
