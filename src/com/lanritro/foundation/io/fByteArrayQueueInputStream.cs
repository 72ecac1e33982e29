using System;
using System.Collections.Generic;
using System.Linq;
	
namespace com.lanritro.foundation.io
{
	/// <summary>
	/// A read-only stream over byte arrays handed in with push. Reads take bytes from one chunk at
	/// a time and block until a chunk is queued or the stream is closed.
	/// </summary>
	public class fByteArrayQueueInputStream:System.IO.Stream
	{
		private readonly List<byte[]> myInputQueue;
		private byte[] myWorkingBuffer;
		private int pos;
        public bool _isClosed; 

        public fByteArrayQueueInputStream()
		{
            myWorkingBuffer = null;
            pos = 0;
            _isClosed = false;
			myInputQueue = new List<byte[]>();
		}
		
			
		/// <summary> Adds data to the stream, will notify a waiting thread that more data is now available to be read</summary>
		/// <param name="buffer">byte array buffer to be inserted</param>
		public void  push(byte[] buffer)
		{
            lock (this)
            {
                // The array is queued as given, not copied. Pulse wakes one reader waiting in
                // setupBuffer.
                myInputQueue.Add(buffer);
                System.Threading.Monitor.Pulse(this);
            }
		}
		
		/// <summary> Returns the number of elemnts in the input queue
		/// 
		/// </summary>
		/// <returns> int</returns>
		public int getQueueSize()
		{
            lock (this)
            {
                return myInputQueue.Count;
            }
		}
		
		/// <summary> Returns true if the Input Stream has been closed, false otherwise
		/// 
		/// </summary>
		/// <returns> boolean
		/// </returns>
		public bool isClosed()
		{
            return _isClosed;
		}


        /// <summary>
        /// Declared with new, so it runs only when called through this type. A call made through a
        /// Stream reference reaches Dispose, which also sets _isClosed.
        /// </summary>
        public new void Close()
        {
            base.Close();
            _isClosed = true;
        }

        protected override void Dispose(bool disposing)
        {
            _isClosed = true;
            base.Dispose(disposing);
        }

		
		/// <summary> Read a single byte of data from the stream.  This method may block until there
		/// is data available in the stream or the stream is closed.</summary>
		/// <returns> int single byte read
		/// </returns>
		public int read()
		{
            lock (this)
            {
                setupBuffer(true);
                int r = myWorkingBuffer[pos++];
                // Once the last byte is taken the chunk is dropped, so the next call loads the
                // next queued one; setupBuffer resets pos when it does.
                if (myWorkingBuffer.Length == pos)
                {
                    // Clear the buffer 
                    myWorkingBuffer = null;
                }
                return r;
            }
		}

        public int Read(byte[] buf)
        {
            return Read(buf, 0, buf.Length);
        }

		/// <summary> Read up to length number of bytes from the stream and copies data into buf
		/// at offset buf positions.  This method may block until data is available
		/// or the stream is closed.</summary>
		/// <param name="buf">buffer of length >= length + off containing bytes read from the stream</param>
		/// <param name="off">Offset into the buffer to start copying data from</param>
		/// <param name="length">Number of bytes to read into the buffer
		/// </param>
		/// <returns> int the number of bytes read which may be 0 
		/// </returns>
        public override int Read(byte[] buf, int off, int length)
        {
            lock (this)
            {
                // This blocks before the argument checks, so invalid arguments are only reported
                // once data has arrived.
                setupBuffer(true);
                // Bug 3334 - Null or not valid parameter passed.
                if (buf == null)
                    throw new Exception("Null Buffer");
                // off + length < 0 catches int overflow of the sum.
                if (off < 0 || off > buf.Length || length < 0 || off + length > buf.Length || off + length < 0)
                    // Bug 3334 - Not valid array index passed.
                    throw new Exception("Array index out of bound");

                // A read never spans chunks. With queued chunks of 4 and 6 bytes, two Read calls
                // of length 8 return 4 and then 6.
                int len = length;
                int available = myWorkingBuffer.Length - pos;
                if (len > available)
                    len = available;

                Array.Copy(myWorkingBuffer, pos, buf, off, len);
                pos += len;
                if (myWorkingBuffer.Length == pos)
                {
                    myWorkingBuffer = null;
                    pos = 0;
                }
                return len;
            }
        }

		/// <summary> Skips up to n bytes of input data, blocking until some bytes are available.</summary>
		/// <param name="n">Number of bytes to skip.
		/// </param>
		/// <returns> long bytes skipped
		/// </returns>
        public long skip(long n)
        {
            lock (this)
            {
                setupBuffer(true);

                if (pos + n > myWorkingBuffer.Length)
                {
                    int remaining = myWorkingBuffer.Length - pos;
                    n -= remaining;
                    myWorkingBuffer = null;
                    setupBuffer(true);
                    return remaining + skip(n);
                }

                // This is reached only after setupBuffer has blocked for data, so a negative n
                // still waits and then skips nothing.
                if (n < 0)
                    return 0;
                pos += (int)n;
                if (myWorkingBuffer.Length == pos)
                {
                    myWorkingBuffer = null;
                    pos = 0;
                }
                return n;
            }
        }

		/// <summary> Returns the number of bytes available in the stream</summary>
        public override long Length
        {
            get
            {
                lock (this)
                {
                    if (_isClosed)
                        throw new Exception("Stream has been closed");

                    // Counts the bytes still unread. Queued chunks of 3 and 5 plus a current
                    // 10-byte chunk at pos 4 give 3 + 5 + 6 = 14.
                    int result = 0;
                    for (int length = 0; length < myInputQueue.Count; length++)
                    {
                        result += myInputQueue[length].Length;
                    }

                    if (myWorkingBuffer != null)
                        result += myWorkingBuffer.Length - pos;

                    return result;
                }
            }
		}

        public bool markSupported()
        {
            return false;
        }

        public void mark(int readAheadLimit)
        {
        }
		
		public void  reset()
		{
		}
		
		private void  setupBuffer(bool block)
		{
            lock (this)
            {
                if (_isClosed)
                    throw new Exception("Input Stream has been closed");

                if (myWorkingBuffer == null)
                {
                    // The 100 ms timeout lets the loop recheck _isClosed, since Close does not
                    // pulse waiting readers.
                    while (myInputQueue.Count == 0 && block != false)
                    {
                        if (_isClosed)
                            throw new Exception("Input Stream has been closed");

                        System.Threading.Monitor.Wait(this, 100);
                    }

                    if (myInputQueue.Count != 0)
                    {
                        myWorkingBuffer = myInputQueue[0];
                        myInputQueue.RemoveAt(0);
                    }
                    // A newly loaded chunk is read from its start.
                    pos = 0;
                }
            }
		}


        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return base.BeginRead(buffer, offset, count, callback, state);
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override bool CanWrite
        {
            get { throw new NotSupportedException(); }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
    }
}
