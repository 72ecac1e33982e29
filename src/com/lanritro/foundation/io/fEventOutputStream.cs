using System;
using System.IO;
using System.Text;

using com.lanritro.foundation.fbase;


namespace com.lanritro.foundation.io
{
    /// <summary>
    /// fEventOutputStream wraps up the serialisation methods required by the Realm Server protocol
    /// around a supplied stream. 
    /// </summary>
    public class fEventOutputStream
    {
        #region Private Variables
        private System.IO.Stream myOutputStream;
        private byte[] myTempBuf;
        private int myBufPos;
        private int myBufSize;
        private long myByteCount;
        private fBaseEventFactory myFactory;
        private bool canCompressBinary;
        /// <summary>
        /// Whether to buffer up the output stream before writing out
        /// </summary>
        public static bool sBufferingOutput = false;

        /// <summary>
        /// Default buffer of 10240 bytes, used unless a constructor is given a size.
        /// </summary>
        internal static int sMyDefaultBufferSize = 1024 * 10;

        #endregion
        #region Constructors
        /// <summary>
        /// Creates a new fEventOutputStream <i>wrapping</i> the supplied stream.
        /// </summary>
        /// <param name="os">The os.</param>
        public fEventOutputStream(System.IO.Stream os) : this(os,false) {}

        /// <summary>
        /// Creates a new fEventOutputStream <i>wrapping</i> the supplied stream.
        /// </summary>
        /// <param name="os">The stream.</param>
        /// <param name="compressBinary">The compress binary.</param>
        public fEventOutputStream(System.IO.Stream os, bool compressBinary) : base()
        {
            myBufSize = sMyDefaultBufferSize;
            myOutputStream = os;
            myTempBuf = new byte[myBufSize];
            myBufPos = 0;
            myFactory = null;
            canCompressBinary = compressBinary;
        }

        /// <summary>
        /// Creates a new fEventOutputStream <i>wrapping</i> the supplied stream.
        /// </summary>
        /// <param name="os">The os.</param>
        /// <param name="factory">The factory.</param>
        public fEventOutputStream(System.IO.Stream os, fBaseEventFactory factory) : base()
        {
            myBufSize = sMyDefaultBufferSize;
            myOutputStream = os;
            myTempBuf = new byte[myBufSize];
            myBufPos = 0;
            myFactory = factory;
        }

        /// <summary>
        /// Creates a new fEventOutputStream <i>wrapping</i> the supplied stream.
        /// </summary>
        /// <param name="os">The stream.</param>
        /// <param name="factory">The factory.</param>
        /// <param name="compressBinary">The compress binary.</param>
        public fEventOutputStream(System.IO.Stream os, fBaseEventFactory factory, bool compressBinary)
            : this(os, factory, compressBinary, sMyDefaultBufferSize)
        {

        }

        /// <summary>
        /// Creates a new instance of fEventOutputStream
        /// </summary>
        /// <param name="os">The os.</param>
        /// <param name="factory">The factory.</param>
        /// <param name="compressBinary">if set to <c>true</c> [compress binary].</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        public fEventOutputStream(System.IO.Stream os, fBaseEventFactory factory, bool compressBinary,int bufferSize)
        {
            myBufSize = bufferSize;
            myOutputStream = os;
            myTempBuf = new byte[myBufSize];
            myBufPos = 0;
            myFactory = factory;
            canCompressBinary = compressBinary;
        }
        #endregion
        /// <summary>
        /// is the Binary compression turned on ?
        /// </summary>
        /// <returns>bool</returns>
        public bool isCanCompressBinary()
        {
            return canCompressBinary;
        }

        /// <summary>
        /// Sets the output stream.
        /// </summary>
        /// <param name="os">The os.</param>
        public void setOutputStream(System.IO.Stream os)
        {
            // Drops any bytes still buffered for the previous stream without writing them.
            myBufPos = 0;
            myOutputStream = os;
        }

        /// <summary>
        /// Sets whether to use compression or not
        /// </summary>
        /// <param name="canCompressBinary">compression on/off</param>
        public void setCanCompressBinary(bool canCompressBinary)
        {
            this.canCompressBinary = canCompressBinary;
        }

        /// <summary>
        /// Sets the factory.
        /// </summary>
        /// <param name="factory">The factory.</param>
        public void setFactory(fBaseEventFactory factory)
        {
            myFactory = factory;
        }
        #region Write Methods

        /// <summary>
        /// Writes the boolean.
        /// </summary>
        /// <param name="aBool">A bool.</param>
        public void writeBoolean(bool aBool)
        {
            if (aBool)
            {
                writeByte(1);
            }
            else
            {
                writeByte(0);
            }
        }
        /// <summary>
        /// Writes a byte to the stream
        /// </summary>
        /// <param name="aByte">The byte to send</param>
        public void writeByte(byte aByte)
        {
            // Buffer full: earlier bytes are written out first so they keep their order on the
            // wire.
            if (myBufPos == myBufSize)
            {
                clearBuffer();
            }
            myTempBuf[myBufPos] = aByte;
            myByteCount++;
            myBufPos++;
        }
        /// <summary>
        /// Writes an int to the stream
        /// </summary>
        /// <param name="x">The int to send</param>
        public void writeInt(int x)
        {
            if (canCompressBinary)
            {
                // Variable-length form; the reader must be set to the same mode.
                writeBinary(x);
                return;
            }
            writeNative(x, 4);
        }

		/// <summary>
		/// Writes a Byte to the stream
		/// </summary>
		/// <param name="x">The int to send</param>
		public void write(int x)
		{
			writeByte((byte)x);
		}

        /// <summary>
        /// Writes a long to the stream
        /// </summary>
        /// <param name="x">The long to send</param>
        public void writeLong(long x)
        {
            if (canCompressBinary)
            {
                writeBinary(x);
                return;
            }
            writeNative(x, 8);
        }
        
        /// <summary>
        /// Writes an array of longs to the stream
        /// </summary>
        /// <param name="array">Array of longs to send</param>
        public void writeLongArray(long[] array)
        {
            // The length prefix uses the same compressed or fixed mode as the elements.
            writeInt(array.Length);
            foreach (long l in array)
            {
                writeLong(l);
            }
        }

        /// <summary>
        /// Writes a short to the stream
        /// </summary>
        /// <param name="x">The short to send</param>
        public void writeShort(short x)
        {
            if (canCompressBinary)
            {
                
                writeBinary(x);
                return;
            }
            writeNative(x, 2);
        }
        /// <summary>
        /// Writes a float to the stream
        /// </summary>
        /// <param name="aFloat">The float to send</param>
        public void writeFloat(float aFloat)
        {
            byte[] bytes = BitConverter.GetBytes(aFloat);
            // Sends the float's IEEE bit pattern as an int, so readFloat rebuilds it exactly.
            int raw = BitConverter.ToInt32(bytes, 0);
            writeInt(raw);
        }
        /// <summary>
        /// Writes a double to the stream
        /// </summary>
        /// <param name="aDouble">The double to send</param>
        public void writeDouble(double aDouble)
        {
            long l = BitConverter.DoubleToInt64Bits(aDouble);
            writeLong(l);
        }
        /// <summary>
        /// Writes a UTF-8 string to the stream
        /// </summary>
        /// <param name="aString">The string to send</param>
        public void writeString(string aString)
        {
            if (aString == null)
            {
                // Null is sent as length zero, so the reader gets an empty string and cannot tell
                // it from "".
                writeInt(0);
                return;
            }
            
			UTF8Encoding encoding = new UTF8Encoding();
            byte[] buf = encoding.GetBytes(aString);

            // The prefix is the UTF-8 byte count, not the character count.
            writeInt(buf.Length);
            write(buf);
        }
        /// <summary>
        /// Writes out an array of bytes
        /// </summary>
        /// <param name="buffer">The array to send</param>
        public void writeByteArray(byte[] buffer)
        {
            if (buffer == null)
            {
                // Null goes out as length zero and reads back as an empty array.
                writeInt(0);
                return;
            }
            writeInt(buffer.Length);
            write(buffer);
        }
        /// <summary>
        /// Writes out an array of bytes prepended with a short length
        /// </summary>
        /// <param name="buffer">The array to send</param>
        public void writeShortByteArray(byte[] buffer)
        {
            if (buffer == null)
            {
                // Always two fixed bytes, matching readShortByteArray whatever the compression
                // setting.
                writeNative(0, 2);
                return;
            }
            // The cast keeps only the low 16 bits of the length, so the prefix only fits arrays up
            // to 32767 bytes.
            writeNative((short)buffer.Length, 2);
            write(buffer);
        }
        /// <summary>
        /// Writes an event to the stream
        /// </summary>
        /// <param name="evt">The class to send</param>
        public void writeEvent(fBaseEvent evt)
        {
            if (myFactory != null)
            {
                // The id comes first so the reader's factory can create the right event before it
                // reads the fields.
                writeInt(myFactory.getEventId(evt));
                evt.writeExternal(this);
            }
            else
            {
                throw new Exception("Unable to send fBaseEvent since no factory supplied");
            }
        }
        /// <summary>
        /// Writes a fixed size array of bytes out
        /// </summary>
        /// <param name="buffer">The array to send</param>
        public void write(byte[] buffer)
        {
            if (!sBufferingOutput)
            {
                // Buffered single bytes and numbers are written first so they stay ahead of this
                // array on the wire.
                clearBuffer();
                myOutputStream.Write(buffer, 0, buffer.Length);
                myByteCount += buffer.Length;
            }
            else
            {
                // An array that does not fit goes straight to the stream after the pending bytes,
                // with no extra copy into the buffer.
                if (myBufPos + buffer.Length > myBufSize)
                {
                    clearBuffer();
                    myOutputStream.Write(buffer, 0, buffer.Length);
                    myByteCount += buffer.Length;
                    return;
                }
                Array.Copy(buffer, 0, myTempBuf, myBufPos, buffer.Length);
                myByteCount += buffer.Length;
                myBufPos = myBufPos + buffer.Length;
            }
        }

        #endregion
        #region Housekeeping Methods
        /// <summary>
        /// Sends any outstanding data to the
        /// realm server
        /// </summary>
        public void flush()
        {
            if (myBufPos > 0)
            {
                clearBuffer();
            }
            myOutputStream.Flush();
        }

        private void clearBuffer()
        {
            if (myBufPos > 0)
            {
                // Clamps the position to the buffer length so Write is never asked for more bytes
                // than the buffer holds.
                if (myBufPos > myTempBuf.Length)
                {
                    myBufPos = myTempBuf.Length;
                }
                myOutputStream.Write(myTempBuf, 0, myBufPos);
                myBufPos = 0;
            }
        }
        /// <summary>
        /// Get the byte count off the socket
        /// </summary>
        /// <returns></returns>
        public long getByteCount()
        {
            return myByteCount;
        }
        /// <summary>
        /// Closes this EventOputputStream and the underlying 
        /// stream
        /// </summary>
        public void close()
        {
            try
            {
                // Any failure while flushing is ignored, so the stream is still closed.
                flush();
            }
            catch (Exception)
            {
            }

            myOutputStream.Close();
            // Cleared afterwards, so any later write or flush on this object fails.
            myOutputStream = null;
        }

        #endregion
        /// <summary>
        /// Writes a fExternalable to the stream
        /// </summary>
        /// <param name="ext">The fExternalable </param>
        public void writeExternalable(com.lanritro.foundation.fbase.fExternalable ext)
        {
            ext.writeExternal(this);
        }

        /// <summary>
        /// Encodes in the format readBinary decodes. The first byte holds 6 value bits, 64 for
        /// negative and 128 for more bytes; each later byte holds 7 bits and 128 for more.
        /// </summary>
        private void writeBinary(long val)
        {
            // A 64-bit value needs at most 1 + 9 = 10 bytes; this makes sure at least 10 are free,
            // because the bytes below go straight into the buffer.
            if (myBufPos + 9 >= myBufSize)
            {
                clearBuffer();
            }
            
            if (val == 0)
            {
                myTempBuf[myBufPos] = 0;
                myByteCount++;
                myBufPos++;
                return;
            }

            bool negated = val < 0;
            ulong valu = (ulong)val;

            if (negated)
            {
                // Negative values are stored as their complement, which is small and non-negative.
                // -1 becomes 0 and is sent as the single byte 64.
                valu = valu ^ 0xffffffffffffffff;
            }

            byte b = (byte)(valu & 0x3f);
            valu = valu >> 6;

            if (negated)
            {
                b += 64;

            }
            if (valu != 0)
            {
                // Example: for 100 the low 6 bits are 36 and 1 remains, so the bytes are 36 + 128
                // = 164, then 1.
                b += 128;
            }

            myTempBuf[myBufPos] = b;
            myByteCount++;
            myBufPos++;

            while (valu != 0)
            {
                b = (byte)(valu & 0x7f);
                valu = valu >> 7;

                if (valu != 0)
                {
                    b += 128;
                }

                myTempBuf[myBufPos] = b;
                myByteCount++;
                myBufPos++;
            }
        }

        private void writeNative(long val, int size)
        {
            // Flushes first so the fixed-width bytes below always fit in the buffer.
            if (myBufPos + size > myBufSize)
            {
                clearBuffer();
            }
            myByteCount += size;
            int iz = 8 * (size - 1);
            for (int c = 0; c < size; c++)
            {
                // Big-endian, highest byte first. For 258 with size 2 the bytes are 0x01, 0x02.
                myTempBuf[myBufPos] = (byte)((val >> iz) & 0xff);
                myBufPos++;
                iz -= 8;
            }
        }
        /// <summary>
        /// Returns the Event factory associated with this EventOutputStream
        /// driver.
        /// </summary>
        /// <returns>The fEvent factory</returns>
        public fBaseEventFactory getFactory()
        {
            return myFactory;
        }
    }
}
