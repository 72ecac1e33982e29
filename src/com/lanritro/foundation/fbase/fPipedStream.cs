/*
 * Provides a single in-memory pipe. Writes append to myIn, and reads consume from myOut. Flush
 * moves everything pending in myIn into myOut, but only once myOut has been fully read. Readers
 * block on myOut in one-second timed waits until bytes arrive, and Flush wakes them with PulseAll.
 * An optional handler is told about every flush.
 */
using System;
using System.IO;
using System.Threading;
namespace com.lanritro.foundation.fbase
{
    public class fPipedStream : Stream
    {
        /// <summary>
        /// Staging buffer for writes. It is emptied each time Flush moves its bytes to myOut.
        /// </summary>
        private readonly MemoryStream myIn;
        /// <summary>
        /// Buffer that readers consume. Position marks how far it has been read.
        /// </summary>
        private readonly MemoryStream myOut;
        private fPipedStreamFlushHandler myFlushHandler;

        public fPipedStream()
        {
            myIn = new MemoryStream(1024);
            myOut = new MemoryStream(1024);
        }

        public fPipedStream(int origSize)
        {
            myIn = new MemoryStream(origSize);
            myOut = new MemoryStream(origSize);
        }

        public fPipedStream(fPipedStreamFlushHandler handler)
        {
            myIn = new MemoryStream(1024);
            myOut = new MemoryStream(1024);    
            myFlushHandler = handler;
        }

        public fPipedStream(fPipedStreamFlushHandler handler, int origSize)
        {
            myIn = new MemoryStream(origSize);
            myOut = new MemoryStream(origSize);
            myFlushHandler = handler;
        }

        #region BroadCastDriver Stream Methods
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanTimeout
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get
            {
                // When nothing has been moved to myOut yet, pending writes are moved first, so
                // Length reports them.
                if (myOut.Length == 0)
                {
                    Flush();
                }
                return myOut.Length;
            }
        }

        public override long Position
        {
            get
            {
                return myOut.Position;
            }
            set
            {
                myOut.Position = value;
            }
        }

        public override int ReadTimeout
        {
            get
            {
                return 0; 
            }
            set
            {
               
            }
        }

        public override int WriteTimeout
        {
            get
            {
                return 0;
            }
            set
            {
               
            }
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return null;
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return null;
        }

        public override void Close()
        {
            myIn.Close();
            myOut.Close();
        }

        public new void Dispose()
        {
            myIn.Dispose();
            myOut.Dispose();
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return 0;
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
        }

        public override void Flush()
        {
            lock (myOut)
            {
                // Moving data only when myOut is fully read keeps unread bytes from being
                // overwritten. For example, after "abc" is written and 2 bytes are read, a further
                // write stays in myIn until the last byte is read.
                if (myOut.Length == myOut.Position)
                {
                    if (myIn.Length != 0)
                    {
                        lock (myIn)
                        {
                            myIn.Flush();
                            byte[] barr = myIn.ToArray();
                            // myOut is rebuilt from the start with Position 0, so reads resume at
                            // the first moved byte.
                            myOut.SetLength(0);
                            myOut.Write(barr, 0, barr.Length);
                            myOut.Flush();
                            myOut.Position = 0;
                            myIn.SetLength(0); 
                        }
                    }
                }
                // Blocked readers are woken on every flush, even when nothing was moved.
                Monitor.PulseAll(myOut);
            }
            if (myFlushHandler != null)
            {
                myFlushHandler.flushCalled();
            }
        }

        /// <summary>
        /// Returns true if myOut still holds unread bytes or myIn holds bytes not yet moved.
        /// </summary>
        public bool Available()
        {
            return myOut.Length != myOut.Position || myIn.Length != 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (myOut)
            {
                // The loop repeats while myOut is empty or fully read. Monitor.Wait releases the
                // lock, which lets a writer's Flush take it and move data in.
                while (myOut.Length == 0 || myOut.Position == myOut.Length)
                {
                    Monitor.Wait(myOut, 1000);
                }
                int iRet = myOut.Read(buffer, offset, count);
                // Flushing after each read moves pending writes in as soon as myOut has been fully
                // read.
                Flush();
                return iRet;
            }
        }

        public override int ReadByte()
        {
            lock (myOut)
            {
                while (myOut.Length == 0 || myOut.Position == myOut.Length)
                {
                    Monitor.Wait(myOut, 1000);
                }
                int iRet = myOut.ReadByte();
                Flush();
                return iRet;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return myOut.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            myOut.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (myIn)
            {
                // Writes never block on readers; they only append to the staging buffer.
                myIn.Write(buffer, offset, count);
                myIn.Flush();
            }
            // The lock on myIn is released before Flush takes myOut and then myIn again, so Write
            // never holds myIn while waiting for myOut.
            lock (myOut)
            {
                Flush();
            }
        }

        public override void WriteByte(byte value)
        {
            lock (myIn)
            {
                myIn.WriteByte(value);
                myIn.Flush();
            }
            lock (myOut)
            {
                Flush();
            }
        }
        #endregion
    }
}
