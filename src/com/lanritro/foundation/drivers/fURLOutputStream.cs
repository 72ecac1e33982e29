/*
 * Buffers bytes written for an fURLDriver in a MemoryStream and passes them to doFlush as one POST
 * body. Write and WriteByte flush automatically once the buffer position passes maxBufSize, and
 * Close flushes whatever remains. A flush copies the buffer, empties it, and only then sends, so
 * the next writes start a new body. Reading, seeking and timeout members pass straight through to
 * the buffer.
 */
using System;
using System.IO;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.drivers
{
	public class fURLOutputStream : Stream
    {
       
        private readonly fURLDriver myDriver;

		private readonly MemoryStream ms;
	
		/// <summary>
		/// Flushing starts only when the position strictly exceeds this size, e.g. with 1000 here,
		/// 900 bytes buffered and a 200-byte write, all 1100 bytes go out in one request.
		/// </summary>
		private int maxBufSize = fEventOutputStream.sMyDefaultBufferSize;
	

        public fURLOutputStream(fURLDriver driver)
        {
            myDriver = driver;
			ms = new MemoryStream(maxBufSize);
        }

		public override bool CanRead
		{
			get { return ms.CanRead; }
		}

		public override bool CanSeek
		{
			get { return ms.CanSeek; }
		}

		public override bool CanTimeout
		{
			get { return ms.CanTimeout; }
		}

		public override bool CanWrite
		{
			get { return ms.CanWrite; }
		}

		public override long Length
		{
			get { return ms.Length; }
		}

		public override long Position
		{
			get { return ms.Position; }
			set { ms.Position = value; }
		}

		public override int ReadTimeout
		{
			get { return ms.ReadTimeout; }
			set { ms.ReadTimeout = value; }
		}

		public override int WriteTimeout
		{
			get { return ms.WriteTimeout; }
			set { ms.WriteTimeout = value; }
		}

		/**
         * Returns the currently buffered byte array
         * 
         * @return byte array
         */

		public byte[] ToArray()
		{
			// Unlike MemoryStream.ToArray, this also empties the buffer.
			var toRet = ms.ToArray();
			ms.SetLength(0);
			return toRet;
		}

		/**
		 * Not used
		 */

		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
			return ms.BeginRead(buffer, offset, count, callback, state);
        }

        /**
		 * Not used
		 */

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return ms.BeginWrite(buffer,offset,count,callback,state);
        }

        /**
         * OutputStream super IO
         *
         */

        public override void Close()
        {
			// After the buffer has been closed CanWrite is false, so a second Close does not flush
			// again.
			if (ms.CanWrite)
			{
				Flush();
			}
			ms.Close();
        }

        /**
		 * Not used
		 */

		public override int EndRead(IAsyncResult asyncResult)
        {
            return ms.EndRead(asyncResult);
        }

        /**
         * Not used 
         *
         * @param asyncResult
         */

		public override void EndWrite(IAsyncResult asyncResult)
        {
            ms.EndWrite(asyncResult);
        }

        /**
		 * Not used
		 */

        public override int Read(byte[] buffer, int offset, int count)
        {
            return ms.Read(buffer,offset,count);
        }

        /**
		 * Not used
		 */

		public override int ReadByte()
        {
            return ms.ReadByte();
        }

        /**
		 * Not used
		 */

		public override long Seek(long offset, SeekOrigin origin)
        {
            return ms.Seek(offset,origin);
        }

        /**
		 * Not used
		 */

		public override void SetLength(long value)
        {
            ms.SetLength(value);
        }

        /**
         * Flush request
         */

        public override void Flush()
        {
            // Write and WriteByte call Flush while already holding this lock; Monitor is
            // reentrant, so the same thread re-enters it, and other writers wait until the send
            // finishes.
            lock (this)
            {
                try
                {
                    var b = ms.ToArray();
	                ms.SetLength(0);
                    ms.Position = 0;
                    // An empty buffer sends nothing, so closing an unused stream makes no request.
                    if (b.Length != 0)
                    {
                        myDriver.doFlush(b);
                    }
                }
                catch (Exception e)
                {
                    // A failed send closes this stream, so later writes fail and are rethrown as
                    // plain Exceptions.
                    Close();
                    throw new Exception(e.Message);
                }
            }
        }

        public override void Write(byte[] b, int offset, int len)
        {
            lock (this)
            {
                try
                {
                    ms.Write(b,offset,len);
	                if (ms.Position > maxBufSize)
	                {
		                Flush(); 
	                }
                }
                catch (Exception e)
                {
                    // The original exception type is replaced by a plain Exception carrying only
                    // its message.
                    throw new Exception(e.Message);
                }
            }
        }

        public override void WriteByte(byte b)
        {
            lock (this)
            {
                try
                {
                    ms.WriteByte(b);
                    if (ms.Position > maxBufSize)
                    {
                        Flush();
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
        }

    }
}
