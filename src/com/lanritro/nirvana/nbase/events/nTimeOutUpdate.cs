/*
 * Carries the timeout, keep-alive and water-mark settings as one event, and can convert itself to
 * and from a byte array. The stream layout is four longs followed by five ints. The longs are the
 * event, disconnect, transaction publish and keep-alive waits. The ints are low water, high water,
 * and the block, access and push waits. fromBytes and toBytes wrap a MemoryStream around the
 * inherited external read and write, log any exception, and do not rethrow.
 */
using System;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;

namespace com.lanritro.nirvana.nbase.events
{
	public class nTimeOutUpdate : nEvent
	{
		private int myAccessWait;
		private int myBlockWait;
		private long myDiscWait;
		private long myEventWait;
		private int myHighWater;
		private long myKaWait;
		private int myLowWater;
    private int myPushWait;
    private long myTxPubWait;
    
    /// <summary>
    /// Leaves every value at zero; createInstance uses this constructor.
    /// </summary>
    public nTimeOutUpdate()
		{
		}
		
		public nTimeOutUpdate(long eventWait, long discWait, long txPubWait, long kaWait, int lowWater, int highWater, int blockWait, int accessWait, int pushWait) : base(nEventFactory.TIMEOUT_VALUES)
		{
			myEventWait = eventWait;
			myDiscWait = discWait;
			myTxPubWait = txPubWait;
			myKaWait = kaWait;
			myLowWater = lowWater;
			myHighWater = highWater;
			myBlockWait = blockWait;
			myAccessWait = accessWait;
			myPushWait = pushWait;
		}

		public nTimeOutUpdate(long eventWait, long discWait, long txPubWait, long kaWait, int lowWater, int highWater) : base(nEventFactory.TIMEOUT_VALUES)
		{
			myEventWait = eventWait;
			myDiscWait = discWait;
			myTxPubWait = txPubWait;
			myKaWait = kaWait;
			myLowWater = lowWater;
			myHighWater = highWater;
    
			// The shorter constructor fills all three limits with 100. Callers that omit them
			// still send the same nine-value layout.
			myBlockWait = 100;
			myAccessWait = 100;
      myPushWait = 100;
    }

    public override nEvent createInstance()
		{
			return new nTimeOutUpdate();
		}
		
		public long getEventWait()
		{
			return myEventWait;
		}
		
		public long getDiscWait()
		{
			return myDiscWait;
		}
		
		public long getTxPubWait()
		{
			return myTxPubWait;
		}
		
		public long getKaWait()
		{
			return myKaWait;
		}
		
		public int getLowWater()
		{
			return myLowWater;
		}
		
		public int getHighWater()
		{
			return myHighWater;
		}
    
    public int getPushWaitLimit()
    {
    	return myPushWait;
    }
    
    public int getAccessWaitLimit()
    {
    	return myAccessWait;
    }

    public int getBlockLimit()
    {
    	return myBlockWait;
    }
    
    public override void performWrite(fEventOutputStream oos)
		{
			oos.writeLong(myEventWait);
			oos.writeLong(myDiscWait);
      oos.writeLong(myTxPubWait);
      oos.writeLong(myKaWait);
			oos.writeInt(myLowWater);
			oos.writeInt(myHighWater);
			oos.writeInt(myBlockWait);
			oos.writeInt(myAccessWait);
      oos.writeInt(myPushWait);
    }

		public override void performRead(fEventInputStream ois)
		{
			myEventWait = ois.readLong();
			myDiscWait = ois.readLong();
			myTxPubWait = ois.readLong();
			myKaWait = ois.readLong();
			myLowWater = ois.readInt();
			myHighWater = ois.readInt();
			myBlockWait = ois.readInt();
			myAccessWait = ois.readInt();
			myPushWait = ois.readInt();
		}

		/// <summary>
		/// On a read failure the error is logged. Fields read before the failure keep their new
		/// values, and the rest keep their old ones.
		/// </summary>
		public void fromBytes(byte[] buffer)
		{
			try
			{
				System.IO.MemoryStream fis = new System.IO.MemoryStream(buffer);
				fEventInputStream ois = new fEventInputStream(fis);
				readExternal(ois);
			}
			catch(Exception e1)
			{
				fLogger.log.report(fLogger.sFailure,"nTimeoutUpdate error :" +e1.Message);
			}
		}
		
		public byte[] toBytes()
		{
			try
			{
        System.IO.MemoryStream fos = new System.IO.MemoryStream(100);
				fEventOutputStream oos = new fEventOutputStream(fos);
				writeExternal(oos);
				oos.flush();
				// GetBuffer returns the stream's whole internal array. The result can therefore be
				// longer than the bytes written, with a length equal to the buffer capacity of at
				// least 100, and zeros past the written data. If any exception occurs, null is
				// returned after logging.
				return fos.GetBuffer();
			}
			catch(Exception e1)
			{
				fLogger.log.report(fLogger.sFailure, "nTimeoutUpdate error :" +e1.Message);
			}
			return null;
		}
	}
}
