/*
 * Runs many logical drivers over one underlying fDriver by framing every write with a command byte
 * followed by big-endian four-byte fields. create either announces a new id to the peer or
 * registers a given id, and keeps each vended fMultiplexDriver in myInstances. Those drivers'
 * output streams call send, which writes a data frame. start or reconnectDriver launches a
 * background thread that runs run; its handleRead decodes incoming frames and pushes each payload
 * to the matching driver or closes it. Closing the last vended driver, or any read or write
 * failure, closes the underlying driver as well.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.security;
using com.lanritro.foundation;
namespace com.lanritro.foundation.drivers
{
    public class fMultiplexManager
	{
        /// <summary>
        /// Pairs a vended driver with the id used in frame headers; getIndex searches these entries
        /// by myId.
        /// </summary>
        public class fMultiplexIndex
        {
            public long myId;
            public fMultiplexDriver myDriver;

            public fMultiplexIndex(long id, fMultiplexDriver driver)
            {
                myDriver = driver;
                myId = id;
            }
        }

        public class fStreamReader
        {
            internal fMultiplexManager myManager;

            /// <summary>
            /// The constructor starts the reader at once, and the reader object keeps no handle to
            /// the thread it starts.
            /// </summary>
            public fStreamReader(fMultiplexManager mgr)
            {
                myManager = mgr;
                Thread t = new Thread(myManager.run);
                t.Name = "MultiplexManager Thread";
                // As a background thread, the reader does not keep the process alive on its own.
                t.IsBackground = true;
                t.Start();
            }
        }
		/// <summary>
		/// Incoming payloads are handed to a driver in chunks of at most this many bytes.
		/// </summary>
		public static int sBufferSize = 10240;
		public static bool sDebug = false;
		/// <summary>
		/// Command bytes that open every frame. sUserOpen is only sent, and handleRead has no case
		/// for it.
		/// </summary>
		private const byte sData=16;
		private const byte sOpen=32;
		private const byte sUserOpen=37;
		private const byte sClose=48;
		private fDriver myDriver;
		/// <summary>
		/// Guarded by lock(this) in create, close, find and remove.
		/// </summary>
		private List<fMultiplexIndex> myInstances;
		/// <summary>
		/// Next id that create(string) will announce; it starts at 1 and is reset to 1 by
		/// reconnectDriver.
		/// </summary>
		private int myCount;
		private System.IO.Stream myOS;
		private System.IO.Stream myIS;
		private bool isOpen;
		/// <summary>
		/// Sequence numbers: myTXId increases by one for each frame written. myRXId is set to one
		/// past the last sequence number received, and a mismatch is only logged when sDebug is on.
		/// </summary>
		private int myTXId;
		private int myRXId;
		/// <summary>
		/// Constructor for the multiplex manager class
		/// </summary>
		/// <param name="aDriver">a FSMDriver instance</param>
		public fMultiplexManager(fDriver aDriver)
		{
            myDriver = aDriver;
            
            // A multiplex driver cannot carry another multiplexer. The exception is logged first
            // and then thrown to the caller.
            if(aDriver is fMultiplexDriver)
            {
                try
                {
                    throw new Exception("Can not create multiplex driver on top of another");
                }
                catch (Exception ex)
                {
                    fLogger.println(ex);
                }
                throw new Exception("Can not create multiplex driver on top of another");
            }
            myInstances = new List<fMultiplexIndex>();
            myOS = myDriver.getOutputStream();
            myIS = myDriver.getInputStream();
            myCount = 1;
            isOpen = true;
		}

		/// <summary>
		/// Start reading from the underlying stream
		/// </summary>
		public void start()
		{
            new fStreamReader(this);
		}
		/// <summary>
		/// Create a FSM driver object specifying or overiding the login username/password
		/// </summary>
        public fMultiplexDriver create(string username)
        {
            fMultiplexDriver driver;
            lock (this)
            {
                // The new driver takes the current counter as its id. For example, the first call
                // yields id 1 and leaves myCount at 2.
                driver = new fMultiplexDriver(myCount, this, myDriver.getLoginContext());
                try
                {
                    myInstances.Add(new fMultiplexIndex(myCount, driver));
                }
                catch (Exception)
                {
                    throw new Exception("Duplicate multiplex Ids");
                }
                if (username != null)
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] usernamebuf = encoding.GetBytes(username);
                    // A user-open frame is one command byte, a 4-byte id, a 4-byte sequence
                    // number, a 2-byte name length and the UTF-8 name. A 5-byte name therefore
                    // gives 11 + 5 = 16 bytes.
                    byte[] barr = new byte[11 + usernamebuf.Length];
                    // The lock on myOS keeps the whole frame contiguous when send writes from
                    // another thread at the same time.
                    lock (myOS)
                    {
                        packHeader(barr, sUserOpen, myCount, -1, myTXId++, usernamebuf);
                        myOS.Write(barr, 0, barr.Length);
                    }
                }
                else
                {
                    // A plain open frame is 9 bytes: the command, the id and the sequence number.
                    // Passing -1 as the length makes packHeader skip the length field.
                    byte[] barr = new byte[9];
                    lock (myOS)
                    {
                        packHeader(barr, sOpen, myCount, -1, myTXId++);
                        myOS.Write(barr, 0, barr.Length);
                    }
                }
                myOS.Flush();
                myCount++;
                return driver;
            }
        }
        /// <summary>
        /// Registers a driver for an id chosen by the caller and sends nothing to the peer. For id
        /// 0 an already registered driver is returned instead; any other id always gets a new
        /// entry.
        /// </summary>
        public fMultiplexDriver create(int id)
        {
            fMultiplexDriver driver;
            lock (this)
            {
                if (!isOpen)
                {
                    if (sDebug)
                    {
                        log("Multiplexed manager has been closed, no new drivers can be created");
                    }
                    throw new Exception("Multiplexed manager has been closed, no new drivers can be created");
                }
                if (id == 0 && find(id) != null)
                {
                    return find(id);
                }
                driver = new fMultiplexDriver(id, this, myDriver.getLoginContext());
                try
                {
                    myInstances.Add(new fMultiplexIndex(id, driver));
                }
                catch (Exception)
                {
                    throw new Exception("Duplicate multiplex ids");
                }
            }
            return driver;
        }
        public void reconnectDriver(fDriver aDriver)
        {
            lock (this)
            {
                // Drivers already vended are dropped from the table without being closed.
                // Numbering and both sequence counters then restart, and a new reader thread is
                // started on the new streams.
                myInstances.RemoveRange(0, myInstances.Count);
                myDriver = aDriver;
                myCount = 1;
                myTXId = 0;
                myRXId = 0;
                myOS = myDriver.getOutputStream();
                myIS = myDriver.getInputStream();
                isOpen = true;
                new fStreamReader(this);
            }
        }
        public bool isSecure()
        {
            return myDriver.isSecure();
        }
        public string getID()
        {
            return myDriver.getId();
        }
        /// <summary>
        /// Called by a vended driver's close. The close frame is sent only if the id was still
        /// registered, so a driver already removed by an incoming close does not echo one back.
        /// </summary>
        public void close(int id)
        {
            lock (this)
            {
                if (remove(id) != null)
                {
                    // A close frame has the same 9-byte layout as an open frame.
                    byte[] barr = new byte[9];
                    lock (myOS)
                    {
                        packHeader(barr, sClose, id, -1, myTXId++);
                        myOS.Write(barr, 0, barr.Length);
                    }
                    myOS.Flush();
                    if (sDebug)
                    {
                        log("closed requested for (ID:" + myDriver.getId() + ")(Local:" + myDriver.getLocalId() + ")-" + id + " Vended:" + myInstances.Count);
                    }
                }
                else
                {
                    if (sDebug)
                    {
                        log("No known vended driver (ID:" + myDriver.getId() + ")(Local:" + myDriver.getLocalId() + ")-" + id + " Vended:" + myInstances.Count);
                    }
                }
                // When the last vended driver is gone, clearing isOpen stops run's loop. The
                // underlying driver is then closed after a 100 ms pause.
                if (myInstances.Count == 0)
                {
                    if (sDebug)
                    {
                        log("Closing base driver (ID:" + myDriver.getId() + ")(Local:" + myDriver.getLocalId() + ")");
                    }
                    try
                    {
                        isOpen = false;
                        Thread.Sleep(100);
                        myDriver.close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        public string getLocalId()
        {
            return myDriver.getLocalId();
        }
		/// <summary>
		/// get the connection details
		/// </summary>
        public fConnectionDetails getConnectionDetails()
        {
            return myDriver.getConnectionDetails();
        }
		/// <summary>
		/// get the subject
		/// </summary>
        public fSubject getSubject()
        {
            return myDriver.getSubject();
        }
        public string getType()
        {
            return myDriver.getType();
        }
        public bool isConnected()
        {
            return !myDriver.hasClosed();
        }
  
		/// <summary>
		/// Read normal data stream : data,open  or close
		/// </summary>
        private void handleRead()
        {
            // Holding the lock on myIS keeps one frame's bytes from being split between two
            // readers.
            lock (myIS)
            {
                int btype = -1;
                int len = 0;
                int btx, crx;
                byte[] rx;
                fMultiplexDriver md;
                byte[] temp;
                // The command byte selects how many header bytes follow. A return value of -1
                // means the stream has ended.
                int command = myIS.ReadByte();
                switch (command)
                {
                    case -1:
                        throw new Exception("Stream closed");
                    case sData:
                        if (sDebug)
                        {
                            log("Data received");
                        }
                        // After the command byte, a data frame carries 12 header bytes: the driver
                        // id, the payload length and the sender's sequence number.
                        rx = new byte[12];
                        readComplete(rx);
                        btype = unpackHeader(rx, 0);
                        len = unpackHeader(rx, 4);
                        crx = unpackHeader(rx, 8);
                        // A negative length, such as one decoded from the bytes FF FF FF FF, ends
                        // the reader through the exception handling in run.
                        if (len < 0)
                        {
                            throw new Exception("Invalid data length received : " + len);
                        }
                        if (sDebug && (crx != myRXId))
                        {
                            log("Data RX id out of sync <" + crx + " - " + myRXId + "> Len:" + len + " (ID:" + myDriver.getId() + ")(Local:" + myDriver.getLocalId() + ")-" + btype);
                        }
                        // The receive counter follows whatever the peer sent, whether or not it
                        // matched.
                        myRXId = crx + 1;
                        md = find(btype);
                        if (md != null)
                        {
                            readFromStream(md, len);
                        }
                        else
                        {
                            if (sDebug)
                            {
                                log("clearing stream for unknown driver " + btype + " len:" + len);
                            }
                            // The payload of a frame for an unknown id is skipped one byte at a
                            // time, so the next read starts on a command byte.
                            while (len != 0)
                            {
                                if (myIS.ReadByte() == -1)
                                {
                                    throw new Exception("Socket closed");
                                }
                                len--;
                            }                            
                        }
                        if (sDebug)
                        {
                            log("Data complete");
                        }
                        break;
                    // An open command is only logged here; no driver is created for it.
                    case sOpen:
                        //ignore the open
                        if (sDebug)
                        {
                            log("Open ignored");
                        }
                        break;
                    case sClose:
                        if (sDebug)
                        {
                            log("Close received");
                        }
                        // After the command byte, a close frame carries 8 bytes: the driver id and
                        // the sequence number.
                        temp = new byte[8];
                        readComplete(temp);
                        btype = unpackHeader(temp, 0);
                        btx = unpackHeader(temp, 4);
                        if (btx != myRXId && sDebug)
                        {
                            log("Close RX id out of sync <" + btx + " - " + myRXId + ">");
                        }
                        myRXId = btx + 1;
                        // The driver is removed before it is closed. Its close calls close(id) on
                        // this manager, which then finds nothing to remove and sends no close
                        // frame back.
                        md = remove(btype);
                        if (md != null)
                        {
                            if (sDebug)
                            {
                                log("close driver : " + btype + " Left:" + myInstances.Count + " TXID:" + myTXId + " (ID:" + myDriver.getId() + ")(Local:" + myDriver.getLocalId() + ")-" + btype);
                            }
                            try
                            {
                                md.close();
                            }
                            catch (Exception e1)
                            {
                                throw new Exception(e1.Message);
                            }
                        }
                        else
                        {
                            if (sDebug)
                            {
                                log("close unknown driver : " + btype);
                            }
                        }
                        break;
                    // Any other command byte, including sUserOpen, is treated as a failure of the
                    // underlying driver, and every vended driver is closed.
                    default:
                        if (sDebug)
                        {
                            log("Unknown received");
                        }
                        try
                        {
                            throw new Exception("Unknown command received : " + command);
                        }
                        catch (Exception e1)
                        {
                            fLogger.println(e1);
                            handleDriverFailure(e1);
                        }
                        break;
                }
            }
        }
		/// <summary>
		/// Run method to handle incoming data
		/// </summary>
        public void run()
        {
            // Each pass decodes one frame. Any exception ends the loop by clearing isOpen.
            while (isOpen)
            {
                try
                {
                    handleRead();
                }
                catch (Exception e)
                {
                    // A failure is passed on only when the underlying driver is still open and
                    // drivers remain, so a normal shutdown is not reported as a failure.
                    if (!myDriver.hasClosed() && myInstances.Count != 0)
                    {
                        handleDriverFailure(e);
                    }
                    isOpen = false;
                }
            }
        }
		/// <summary>
		/// Find a fsm instance
		/// </summary>
        private fMultiplexDriver find(long id)
        {
            lock (this)
            {
                fMultiplexIndex index = getIndex(id);
                if (index != null)
                {
                    return index.myDriver;
                }
                return null;
            }
        }
		/// <summary>
		/// Remove an fsm instance
		/// </summary>
        private fMultiplexDriver remove(long id)
        {
            lock (this)
            {
                fMultiplexIndex index = getIndex(id);
                if (index != null)
                {
                    myInstances.Remove(index);
                    return index.myDriver;
                }
                return null;
            }
        }
        /// <summary>
        /// Callers hold lock(this). The first entry with a matching id is returned.
        /// </summary>
        private fMultiplexIndex getIndex(long id)
        {
            for (int i = 0; i < myInstances.Count; i++)
            {
                fMultiplexIndex mi = myInstances[i];
                if (mi != null && mi.myId == id)
                {
                    return mi;
                }
            }
            return null;
        }
		/// <summary>
		/// Handle an underlying driver failure and forward the closure to all vended drivers
		/// </summary>
        protected void handleDriverFailure(Exception th)
        {
            lock (this)
            {
                // The loop works on a copy of the list, because each driver's close calls back
                // into close(id), which removes entries from myInstances. The lock is re-entrant
                // on the same thread, so that call-back does not block.
                Array temp = myInstances.ToArray();
                for (int i = 0; i < temp.Length; i++)
                {
                    fMultiplexIndex id = (fMultiplexIndex)temp.GetValue(i);
                    try
                    {
                        id.myDriver.close();
                    }
                    catch (Exception)
                    {
                    }
                }
                // The underlying driver is closed last, after every vended driver.
                try
                {
                    myDriver.close();
                }
                catch (Exception)
                {
                }
            }
        }

		/// <summary>
		/// Sends the data specified as the event
		/// </summary>
		/// <param name="id">The vended driver id</param>
		/// <param name="data">The data to send</param>
		public void send(int id,Byte[] data)
		{
            // Called by a vended driver's output stream on Flush, with a copy of the bytes that
            // stream had buffered.
            if (sDebug)
            {
                log("Sending TX  <" + myTXId + "> Len:" + data.Length + " (ID:" + myDriver.getId() + ")(Local:" + myDriver.getLocalId() + ")-" + id);
            }
			try
			{
				// An empty payload sends no frame and only flushes the underlying stream.
				if(data==null||data.Length==0)
				{
					this.myOS.Flush();
				}
				else
				{
					lock(myOS)
					{
						// A data frame header is 13 bytes: the command, the id, the length and the
						// sequence number. The payload follows it under the same lock.
						Byte[] barr = new Byte[13];
						packHeader(barr,sData,id,data.Length,myTXId++);
						myOS.Write(barr,0,barr.Length);
						myOS.Write(data,0,data.Length);										
					}
					myOS.Flush();
				}
			}
			catch (Exception e)
			{
                // A write failure closes every vended driver and the underlying driver instead of
                // being thrown to the caller.
                handleDriverFailure(e);					
			}
            if (sDebug)
            {
                log("Sent TX  <" + myTXId + "> Len:" + data.Length + " (ID:" + myDriver.getId() + ")(Local:" + myDriver.getLocalId() + ")-" + id);
            }
		}
		/// <summary>
		/// Read a certain size onto a fsm
		/// </summary>
		
        private void readFromStream(fMultiplexDriver md, int len)
        {
            // Splits the payload into pushes of at most sBufferSize bytes. For example, 25000
            // bytes with a buffer size of 10240 give pushes of 10240, 10240 and 4520 bytes.
            int i = len;
            bool flushCalled = false;
            while (i >= sBufferSize)
            {
                Byte[] mb = new Byte[sBufferSize];
                readComplete(mb);
                md.push(mb);
                if (!flushCalled)
                {
                    flushCalled = true;
                }
                i -= sBufferSize;
            }
            if (i > 0)
            {
                Byte[] mb = new Byte[i];
                readComplete(mb);
                md.push(mb);
            }
        }
        /// <summary>
        /// Stream.Read may return fewer bytes than asked for, so reading repeats until the buffer
        /// is full. A read of zero or fewer bytes means the stream ended.
        /// </summary>
        private void readComplete(byte[] buffer)
        {
            int len = 0;
            while (len < buffer.Length)
            {
                int read = myIS.Read(buffer, len, buffer.Length - len);
                len += read;
                if (read <= 0)
                {
                    throw new Exception("Socket Stream reach EOF");
                }
            }
        }
#region utility methods for command packing and unpacking

        /// <summary>
        /// Decodes four bytes, most significant first. For example, 00 00 01 02 gives 258, and FF
        /// FF FF FF gives 0xFFFFFFFF, which the int cast turns into -1.
        /// </summary>
        private static int unpackHeader(byte[] buf, int offset)
        {
            int shift = 24;
            long val = 0;
            for (int x = 0; x < 4; x++)
            {
                val = (((long)(buf[offset + x] & 0xff)) << shift) | val;
                shift -= 8;
            }
            return (int)val;
        }
        /// <summary>
        /// Writes the command, then the id, the length unless it is -1, and the sequence number,
        /// each as four big-endian bytes starting at index 1. For example, id 5 becomes 00 00 00
        /// 05.
        /// </summary>
        private static void packHeader(byte[] buf, byte command, int id, int len, int txId)
        {
            buf[0] = command;
            int pos = 1;
            int shift = 24;
            for (int x = 0; x < 4; x++)
            {
                buf[pos] = (byte)((id >> shift) & 0xff);
                pos++;
                shift -= 8;
            }
            if (len != -1)
            {
                shift = 24;
                for (int x = 0; x < 4; x++)
                {
                    buf[pos] = (byte)((len >> shift) & 0xff);
                    pos++;
                    shift -= 8;
                }
            }
            shift = 24;
            for (int x = 0; x < 4; x++)
            {
                buf[pos] = (byte)((txId >> shift) & 0xff);
                pos++;
                shift -= 8;
            }
        }
        private static void packHeader(byte[] buf, byte command, int id, int len, int txId, byte[] username)
        {
            buf[0] = command;
            int pos = 1;
            int shift = 24;
            for (int x = 0; x < 4; x++)
            {
                buf[pos] = (byte)((id >> shift) & 0xff);
                pos++;
                shift -= 8;
            }
            if (len != -1)
            {
                shift = 24;
                for (int x = 0; x < 4; x++)
                {
                    buf[pos] = (byte)((len >> shift) & 0xff);
                    pos++;
                    shift -= 8;
                }
            }
            shift = 24;
            for (int x = 0; x < 4; x++)
            {
                buf[pos] = (byte)((txId >> shift) & 0xff);
                pos++;
                shift -= 8;
            }
            // The name length is written as two bytes, high byte first. For example, 300 becomes
            // 01 2C.
            buf[pos] = (byte)(username.Length >> 8);
            pos++;
            buf[pos] = (byte)(username.Length);
            pos++;
            Array.Copy(username, 0, buf, pos, username.Length);
        }



        #endregion


        /// <summary>
        /// Writes only when sDebug is on, both to standard error and to fLogger.
        /// </summary>
        private static void log(string log)
        {
            if (sDebug)
            {
                Console.Error.WriteLine(log);
                fLogger.println(fLogger.sFailure, "MultiplexManager: " + log);
            }
        }
	}
}
