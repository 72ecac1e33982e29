namespace com.lanritro.nirvana.nbase
{
	using System;

	using fExternalable = com.lanritro.foundation.fbase.fExternalable;
	using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
	using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;

	/// <summary>
	/// Data object for connection status
	/// </summary>
	public class nConnectionStatus : fExternalable
	{

		/// <summary>
		/// int array is used to hold the int attributes
		/// </summary>
		private int[] myIntArray = new int[4];
		/// <summary>
		/// long array is used to hold the long attributes
		/// </summary>
		private long[] myLongArray = new long[7];

		/// <summary>
		/// Index of queueSize in myIntArray[]
		/// </summary>
		private const int sQSize = 0;
		/// <summary>
		/// Index of latency in myIntArray[]
		/// </summary>
		private const int sLatency = 1;
		/// <summary>
		/// Index of RxEvent in myIntArray[]
		/// </summary>
		private const int sRxEvent = 2;
		/// <summary>
		/// Index of TxEvent in myIntArray[]
		/// </summary>
		private const int sTxEvent = 3;

		/// <summary>
		/// Index of time in myLongArray[]
		/// </summary>
		private const int sTime = 0;
		/// <summary>
		/// Index of txCount in myLongArray[]
		/// </summary>
		private const int sTxCount = 1;
		/// <summary>
		/// Index of txTime in myLongArray[]
		/// </summary>
		private const int sTxTime = 2;
		/// <summary>
		/// Index of txByte in myLongArray[]
		/// </summary>
		private const int sTxByte = 3;
		/// <summary>
		/// Index of rxCount in myLongArray[]
		/// </summary>
		private const int sRxCount = 4;
		/// <summary>
		/// Index of rxTime in myLongArray[]
		/// </summary>
		private const int sRxTime = 5;
		/// <summary>
		/// Index of rxBytes in myLongArray[]
		/// </summary>
		private const int sRxByte = 6;
		/// <summary>
		/// Id stored for the connection
		/// </summary>
		private String myId;

		/// <summary>
		/// Required default constructor for fExternalable object
		/// </summary>
		public nConnectionStatus()
		{
		}

		/// <summary>
		/// Constructor to be used internally by the commit
		/// </summary>
		/// <param name="id"> Connection id </param>
		/// <param name="queueSize"> Number of events currently in the store queue </param>
		/// <param name="time"> The current time epoch </param>
		/// <param name="txCount"> The total number of events sent </param>
		/// <param name="txTime"> The total time spent sending events </param>
		/// <param name="txByte"> The total number of bytes sent </param>
		/// <param name="txEvent"> The last eid sent </param>
		/// <param name="rxCount"> The total number of events received </param>
		/// <param name="rxTime"> The total time spent receiving events </param>
		/// <param name="rxByte"> The total number of bytes received </param>
		/// <param name="rxEvent"> The last eid received </param>
		/// <param name="latency"> The current latency </param>
		public nConnectionStatus(String id, int queueSize, long time, long txCount, long txTime, long txByte, int txEvent, long rxCount, long rxTime, long rxByte, int rxEvent, int latency)
		{
			myId = id;
			myIntArray[sQSize] = queueSize;

			myIntArray[sLatency] = latency;
			myIntArray[sRxEvent] = rxEvent;
			myIntArray[sTxEvent] = txEvent;

			myLongArray[sTime] = time;

			myLongArray[sTxCount] = txCount;
			myLongArray[sRxCount] = rxCount;
			myLongArray[sTxTime] = txTime;
			myLongArray[sRxTime] = rxTime;
			myLongArray[sTxByte] = txByte;
			myLongArray[sRxByte] = rxByte;
		}

		public virtual string getId()
		{
			return myId;
		}

		public virtual int getQueueSize()
		{
			return myIntArray[sQSize];
		}

		
		public virtual int getSentEventId()
		{
			return myIntArray[sTxEvent];
		}

		
		public virtual int getReceivedEventId()
		{
			return myIntArray[sRxEvent];
		}

		public virtual int getLatency()
		{
			return myIntArray[sLatency];
		}

		public virtual long getSentCount()
		{
			return myLongArray[sTxCount];
		}

		public virtual long getSentTime()
		{
			return myLongArray[sTxTime];
		}

		public virtual long getSentBytes()
		{
			return myLongArray[sTxByte];
		}

		public virtual long getReceivedCount()
		{
			return myLongArray[sRxCount];
		}

		public virtual long getReceivedTime()
		{
			return myLongArray[sRxTime];
		}

		public virtual long getReceivedBytes()
		{
			return myLongArray[sRxByte];
		}

		/// <summary>
		/// retrieve time the session has been connected for <br />
		/// It is the current time in epoch milliseconds - this classes creation time <br />
		/// It is updated on each commit <br />
		/// <b>Returns</b> the number of milliseconds the session has been connected for prior to the last commit
		/// </summary>
		public virtual long getUptime()
		{
			return myLongArray[sTime];
		}

		/// <summary>
		/// Internal method used by fExternalable interface for serialisation
		/// </summary>
		public virtual void readExternal(fEventInputStream ois)
		{
			// The read order must match writeExternal exactly: the id, then the four ints, then
			// the seven longs.
			myId = ois.readString();
			for (int index = 0; index < myIntArray.Length; index++)
			{
				myIntArray[index] = ois.readInt();
			}
			for (int index = 0; index < myLongArray.Length; index++)
			{
				myLongArray[index] = ois.readLong();
			}
		}

		/// <summary>
		/// Internal method used by fExternalable interface for serialisation
		/// </summary>
		public virtual void writeExternal(fEventOutputStream oos)
		{
			// Changing the size of either array changes the wire format for both ends.
			oos.writeString(myId);
			for (int index = 0; index < myIntArray.Length; index++)
			{
				oos.writeInt(myIntArray[index]);
			}
			for (int index = 0; index < myLongArray.Length; index++)
			{
				oos.writeLong(myLongArray[index]);
			}
		}

		/// <summary>
		/// Internal method used by fExternalable interface for serialisation
		/// </summary>
		public virtual int getSize()
		{
			// Always 0; this object gives no size estimate.
			return 0;
		}
	}

}
