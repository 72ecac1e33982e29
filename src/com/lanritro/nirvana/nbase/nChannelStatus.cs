namespace com.lanritro.nirvana.nbase
{
	using System;
	using System.Runtime.CompilerServices;
	using Observable = com.lanritro.nirvana.client.Observable;
	using fExternalable = com.lanritro.foundation.fbase.fExternalable;

	/// <summary>
	/// Client Object used to receive in memory channel statistics
	/// </summary>
	public class nChannelStatus : Observable, fExternalable	
	{
		/// <summary>
		/// Index constants into myLongData. The array has 12 slots, 0 to 11, one per constant.
		/// </summary>
		public const sbyte sId = 0;
		public const sbyte sCurCon = 1;
		public const sbyte sTotCon = 2;
		public const sbyte sEvtPub = 3;
		public const sbyte sNoEvt = 4;
		public const sbyte sUsedSpace = 5;
		public const sbyte sEvtCon = 6;
		public const sbyte sLastEID = 7;
		public const sbyte sACLChange = 8;
		public const sbyte sPrcent = 9;
		public const sbyte sRatio = 10;
        public const sbyte sFanout = 11;	

		internal protected System.Collections.ArrayList myJoins = new System.Collections.ArrayList();
		/// <summary>
		/// All statistics are held as longs so the block can be written as a length-prefixed run of
		/// longs.
		/// </summary>
		public long[] myLongData = new long[12];

		/// <summary>
		/// A new instance starts marked as changed.
		/// </summary>
		private bool _hasChanged = true;
		
		/// <summary>
		/// Creates an instance of a nChannelStatus
		/// </summary>
		public nChannelStatus()
		{
		}

		/// <summary>
		/// @param ca The channel attributes
		/// 
		/// </summary>
		public nChannelStatus(nChannelAttributes ca):this(ca, true)
		{
		}

		/// <summary> Creates an instance of a nChannelStatus object.
		/// </summary>
		public nChannelStatus(nChannelAttributes ca, bool newChan)
		{
			// Slot 0 holds the channel's unique id.
			myLongData[0] = ca.getUniqueId();
		}

		public virtual void setUniqueID(long uniqueId)
		{
			myLongData[0] = uniqueId;
		}

		public virtual int getACLUpdateCount()
		{
			// The ACL change count is truncated to an int.
			return (int)myLongData[8];
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			return sb.ToString();
		}

		public virtual System.Collections.ArrayList getJoins()
		{
			return myJoins;
		}

		public virtual long getCurrentNoOfConnections()
		{
			return myLongData[1];
		}

		public virtual long getTotalNoOfConnections()
		{
			return myLongData[2];
		}

		public virtual long getUniqueId()
		{
			return myLongData[0];
		}

		public virtual long getTotalPublished()
		{
			return myLongData[3];
		}

		public virtual long getUsedSpace()
		{
			return myLongData[5];
		}

		public virtual long getTotalConsumed()
		{
			return myLongData[6];
		}

		public virtual int getPercentageFreeInStore()
		{
			// Slot 9 holds the free percentage, returned as an int.
			return (int)myLongData[9];
		}

		public virtual long getLastEID()
		{
			return myLongData[7];
		}

		public virtual long getCurrentNumberOfEvents()
		{
			return myLongData[4];
		}

		/// <summary>
		/// Returns the Ratio of Events found in caches, to those retrieved from store
        /// </summary>
        /// <returns>the ratio. (eg.  0.0 means all events come from disk. 1.0 means all events come from cache</returns>
		public virtual float getCacheHitRatio()
		{
			// Slot 10 holds the raw bit pattern of a float, not a number. Reinterpreting the low
			// 32 bits restores the float; for example, a stored 1065353216 gives back 1.0f.
			byte[] b = BitConverter.GetBytes((int)myLongData[10]);
			return BitConverter.ToSingle(b, 0);
		}

        /// <summary>
        /// Updated Events Counter
	    /// </summary>
	    /// <param name="count">The number of events consumed</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void  updateEventsConsumed(long count)
		{
			// The method holds the instance lock while the count is added.
			myLongData[6] = myLongData[6] + count;
			setChanged(true);
		}
		
		/// <summary>
		/// Updates the ACL Count
		/// </summary>
        public virtual void updateAclCount()
        {
            myLongData[8]++;
            setChanged(true);
        }
		
		/// <summary>
		/// Increments the Channel Connection Counter
		/// </summary>
		public virtual void  incrementConnectionCount()
		{
			myLongData[1]++;
			setChanged(true);
		}

		/// <summary>
		/// Decrements the Channel Connection Counter
		/// </summary>
        public virtual void decrementConnectionCount()
        {
            myLongData[1]--;
            setChanged(true);
        }
		
		/// <summary>
		/// Increments the Channel publish Counter
		/// </summary>
		public virtual void  incrementPublishCount()
		{
			myLongData[3]++;
			setChanged(true);
		}

		/// <summary>
		/// Increments the Channel Subscribed Counter
		/// </summary>
		public virtual void  incrementSubscribedCount()
		{
			myLongData[6]++;
			setChanged(true);
		}
		
		/// <summary>
		/// Sets the last EID
		/// </summary>
		/// <param name="eid">High Water Mark</param>
		public virtual void  setLastEid(long eid)
		{
			// The flag is set only when the value actually differs, so repeating the same value
			// raises no change.
			if (myLongData[7] != eid)
			{
				myLongData[7] = eid;
				setChanged(true);
			}
		}
		
		/// <summary>
		/// Sets the total number of connections to a channel
		/// </summary>
		/// <param name="count">Total number of connections</param>
        public virtual void setTotalNoOfConnections(long count)
        {
            myLongData[2] = count;
        }

		/// <summary>
		/// Sets the number of outstanding join and leave requests
		/// </summary>
		/// <param name="requests">number of outstanding receive requests</param>
		public virtual void  setCurrentQueueRequests(long requests)
		{
			// This writes slot 1, the same slot that incrementConnectionCount and
			// decrementConnectionCount use.
			if (myLongData[1] != requests)
			{
				myLongData[1] = requests;
				setChanged(true);
			}
		}

		/// <summary>
		/// Sets the disk space used
		/// </summary>
		/// <param name="used">Disk space used by committed events</param>
		public virtual void setUsedSpace(long used)
		{
			if (myLongData[5] != used)
			{
				myLongData[5] = used;
				setChanged(true);
			}
		}

        /// <summary>
        /// Sets the cache hit ratio in memory
        /// </summary>
        /// <param name="hit">Ratio of Events found in cache to those retrieved from store</param>
		public virtual void  setCacheHit(float hit)
		{
			// The float's bits are stored as an int, so the change check compares exact bits. For
			// example, 0.5f is stored as 1056964608.
			byte[] b = BitConverter.GetBytes(hit);
			int i = BitConverter.ToInt32(b, 0);
			if (myLongData[10] != i)
			{
				myLongData[10] = i;
				setChanged(true);
			}
		}

		/// <summary>
		/// Sets the disk space free for events.
		/// </summary>
		/// <param name="free"> Disk space available for events</param>
		public virtual void setFree(long free)
		{
			if (myLongData[9] != free)
			{
				myLongData[9] = free;
				setChanged(true);
			}
		}
		
		/// <summary>
		/// Sets the number of events in store
		/// </summary>
		/// <param name="numEvents">Number of events in store</param>
		public virtual void setNumberOfEvents(long numEvents)
		{
			if (myLongData[4] != numEvents)
			{
				myLongData[4] = numEvents;
				setChanged(true);
			}
		}

        /// <summary>
        /// Sets the Last Fanout Latency Time
        /// </summary>
        /// <param name="time">the latest fanout time</param>
        public void setFanoutLatency(long time)
        {
            if (myLongData[11] != time)
            {
                myLongData[11] = time;
                setChanged(true);
            }
        }

        /// <summary>
        /// Returns the Fanout Time for the last published event
        /// </summary>
        /// <returns> the fanout time</returns>
        public long getFanoutLatency()
        {
            return myLongData[11];
        }


		/// <summary> Populates the object from a stream.
		/// </summary>
        public virtual void readExternal(com.lanritro.foundation.io.fEventInputStream ois)
        {
            // The length prefix lets peers with a different number of slots interoperate. Extra
            // longs are read and discarded; for example, size 14 fills 12 slots and skips 2. A
            // smaller size leaves the remaining slots unchanged.
            byte size = ois.readByte();
            if (size > myLongData.Length)
            {
                Int32 count = 0;
                for (count = 0; count < myLongData.Length; ++count)
                {
                    myLongData[count] = ois.readLong();
                }
                for (; count < size; count++)
                {
                    ois.readLong();
                }
            }
            else
            {
                for (Int32 count = 0; count < size; ++count)
                {
                    myLongData[count] = ois.readLong();
                }
            }
            // Joins are appended, not replaced. Reading into a reused instance therefore adds to
            // the entries already in the list.
            int iCount = ois.readInt();
            for (int i = 0; i < iCount; i++)
            {
                myJoins.Add(ois.readString());
            }
        }

        public virtual void writeExternal(com.lanritro.foundation.io.fEventOutputStream oos)
        {
            // The length fits in one byte because there are 12 slots.
            oos.writeByte((byte)myLongData.Length);
            for (int i = 0; i < myLongData.Length; ++i)
            {
                oos.writeLong(myLongData[i]);
            }
		
            // Each join is written as a string, so myJoins must hold only strings.
            oos.writeInt(myJoins.Count);
            for (int i = 0; i < myJoins.Count; i++)
            {
                oos.writeString((string)myJoins[i]);
            }
        }

		public virtual int getSize()
		{
			return 1;
		}

		public virtual bool hasChanged()
		{
			return _hasChanged;
		}

		/// <summary>
		/// Observers are notified only on a move from changed to unchanged. Setting true only
		/// raises the flag, and setting false when already false does nothing.
		/// </summary>
		public virtual void setChanged(bool changed)
		{
			if (_hasChanged && !changed)
			{
				setChanged();
				notifyObservers();
			}
			_hasChanged = changed;
		}
	}
}
