using System;
using System.IO;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
namespace com.lanritro.foundation.drivers
{
	/// <summary>
	/// One logical channel over a connection shared through fMultiplexManager. Outgoing bytes are
	/// buffered in InnerOutputStream, and the manager pushes incoming bytes in with push.
	/// </summary>
	public class fMultiplexDriver:fDriver
	{
		/// <summary>
		/// Writes collect in memory and reach the manager only when Flush runs.
		/// </summary>
		protected class InnerOutputStream:System.IO.MemoryStream
		{
            private fMultiplexDriver myDriver;

            public InnerOutputStream(fMultiplexDriver driver) : base()
            {
                myDriver = driver;
            }
			/// <summary>
			/// Close this stream and in turn close the known vended drivers
			/// </summary>

            public override void Close()
            {
                // Buffered bytes are sent on close only while the channel and connection are up
                // and something is pending, so closing after a disconnect does not throw from
                // Flush.
                if (!myDriver.isClosed && myDriver.myManager.isConnected() && Length > 0)
                {
                    Flush();
                }
                // Closing this stream also closes the owning driver, and that driver's close
                // closes this stream again.
                base.Close();
                try
                {
                    myDriver.close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            /// <summary>
            /// Override the Flush method to ensure out output is flushed in our domain only
            /// </summary>

            public override void Flush()
            {
                if (!myDriver.myManager.isConnected() || myDriver.isClosed)
                {
                    throw new Exception("Stream has been closed");
                }
                base.Flush();
                // The buffer is emptied before sending, so each Flush sends only bytes written
                // since the previous one. An empty buffer still calls send with zero bytes, which
                // the manager treats as a plain flush.
                byte[] barr = base.ToArray();
                byte[] cBarr = new byte[barr.Length];
                barr.CopyTo(cBarr, 0);
                SetLength(0);
                myDriver.myManager.send(myDriver.myId, cBarr);
            }
		}
		private int myId;
		private fMultiplexManager myManager;
		private System.IO.Stream myOutputStream;
		private fByteArrayQueueInputStream myInputStream;
		/// <summary>
		/// Get an output stream
		/// </summary>
        public override Stream getOutputStream()
        {
            return myOutputStream;
        }
		/// <summary>
		/// Get the engines identification string
		/// </summary>
        public override string getId()
        {
            // Channel 0 reports the underlying connection id unchanged. Other channels append "-"
            // and their number, e.g. "abc-3".
            if (myId == 0)
            {
                return myManager.getID();
            }
            else
            {
                return myManager.getID() + "-" + myId;
            }
        }
		/// <summary>
		/// Close the driver, this in turn causes the base driver to clean up and close itself
		/// </summary>

        public override void close()
        {
            if (isClosed)
            {
                return;
            }
            // The base driver closes first, then the manager removes the channel and sends the
            // close frame. Errors from the manager are ignored so both streams still get closed.
            base.close();
            try
            {
                myManager.close(myId);
            }
            catch (Exception)
            {
            }
            myOutputStream.Close();
            myInputStream.Close();
        }
		/// <summary>
		/// get the multiplex manager associated with this driver instance
		/// </summary>
		public fMultiplexManager getManager()
		{
			return myManager;
		}

        public override string getType()
        {
            return myManager.getType();
        }
        public override Stream getInputStream()
        {
            return myInputStream;
        }


        /// <summary>
        /// A multiplexed channel has no timeout of its own. The value is ignored and getTimeout
        /// always returns 0.
        /// </summary>
        public override void setTimeout(int value)
        {
        }
        public override int getTimeout()
        {
            return 0;
        }
        public override string getLocalId()
        {
            return myManager.getLocalId() + "-" + myId;
        }
        public override int getLocalPort()
        {
            return 0;
        }
        public override fConnectionDetails getConnectionDetails()
        {
            return myManager.getConnectionDetails();
        }
        public override bool isSecure()
        {
            return myManager.isSecure();
        }
        public override fSubject getSubject()
        {
            return myManager.getSubject();
        }
		/// <summary>
		/// Construct a FSM driver
		/// </summary>
		public fMultiplexDriver(int id, fMultiplexManager manager, fLoginContext handler)
            : base(handler)
		{
			myId = id;
			myManager = manager;
			myOutputStream = new fMultiplexDriver.InnerOutputStream(this);
			myInputStream = new fByteArrayQueueInputStream();
		}
		/// <summary>
		/// Push some data onto this driver instance
		/// </summary>
		public void push(byte[] data)
		{
			myInputStream.push(data);
		}
	}
}
