using com.lanritro.foundation.fbase;

namespace com.lanritro.nirvana.nbase
{
    /// <summary>
    /// The base class that implements the updatable statistic counters. 
    /// </summary>
    public class nDataGroupStatus : com.lanritro.nirvana.client.Observable, com.lanritro.foundation.fbase.fExternalable
    {
        /// <summary> The unique identifier for uniqueId </summary>
        public const byte sId = 0;
        /// <summary> The unique identifier for the current number of open connections </summary>
        public const byte sCurCon = 1;
        /// <summary> The unique identifier for the total number of connections </summary>
        public const byte sTotCon = 2;
        /// <summary> The unique identifier for events published </summary>
        public const byte sEvtPub = 3;
        /// <summary> The unique identifier for number of current events </summary>
        public const byte sNoEvt = 4;
        /// <summary> The unique identifier for used space </summary>
        public const byte sUsedSpace = 5;
        /// <summary> The unique identifier for events consumed </summary>
        public const byte sEvtCon = 6;
        /// <summary> The unique identifier for last eid </summary>
        public const byte sLastEID = 7;
        /// <summary> The unique identifier for fanout latency </summary>
        public const byte sFanout = 8;

        /// <summary> The array holding the byte data</summary>
        public long[] myLongData = new long[9];

        /// <summary> have any of the pointers changed - micro optimisation </summary>
        private bool HasChanged = true;

        /// <summary> Default constructor for externalization </summary>
        public nDataGroupStatus() { }

        /// <summary> Constructor that takes a datagroup as the initial value for uniqueId</summary>
        ///  <param name="dg">The data group</param>
        public nDataGroupStatus(nDataGroup dg)
            : this(dg, true)
        {
        }

        /// <summary> Constructor that takes a datagroup as the intial value for uniqueId</summary>
        ///  <param name="ca">  The data group</param>
        /// <param name="newGrp">Any peristeted values in this field shold be loaded</param>
        public nDataGroupStatus(nDataGroup ca, bool newGrp)
        {
            // The second argument is not used.
            myLongData[sId] = ca.getID();
        }

        /// <summary> Method used to set the uniqueId</summary>
        ///  <param name="uniqueId">the uniqueId to set</param>
        public void setUniqueID(long uniqueId)
        {
            myLongData[sId] = uniqueId;
        }

        ///<summary> Overload the toString method to return a string of the status</summary>
        ///  <returns>A string of the stats</returns>
        public string tostring()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Always returns an empty string.
            return sb.ToString();
        }

        public long getCurrentNoOfConnections()
        {
            return myLongData[sCurCon];
        }

        public long getTotalNoOfConnections()
        {
            return myLongData[sTotCon];
        }

        public long getUniqueId()
        {
            return myLongData[sId];
        }

        public long getTotalPublished()
        {
            return myLongData[sEvtPub];
        }

        public long getUsedSpace()
        {
            return myLongData[sUsedSpace];
        }

        public long getTotalConsumed()
        {
            return myLongData[sEvtCon];
        }

        public long getLastEID()
        {
            return myLongData[sLastEID];
        }

        public long getCurrentNumberOfEvents()
        {
            return myLongData[sNoEvt];
        }

        /// <summary>
        /// Only this update is synchronized; the other counters change without a lock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void updateEventsConsumed(long count)
        {
            myLongData[sEvtCon] += count;
            setChanged(true);
        }
        
        public void incrementConnectionCount()
        {
            myLongData[sTotCon]++;
            setChanged(true);
        }

        public void incrementPublishCount(int count)
        {
            myLongData[sEvtPub] += count;
            setChanged(true);
        }

        public void incrementSubscribedCount(int count)
        {
            myLongData[sEvtCon] += count;
            setChanged(true);
        }

        public void setLastEid(long eid)
        {
            if (myLongData[sLastEID] != eid)
            {
                myLongData[sLastEID] = eid;
                setChanged(true);
            }
        }

        public void setUsedSpace(long used)
        {
            if (myLongData[sUsedSpace] != used)
            {
                myLongData[sUsedSpace] = used;
                setChanged(true);
            }
        }

        public void setNumberOfEvents(long numEvents)
        {
            if (myLongData[sNoEvt] != numEvents)
            {
                myLongData[sNoEvt] = numEvents;
                setChanged(true);
            }
        }

        public void setFanoutLatency(long time)
        {
            if (myLongData[sFanout] != time)
            {
                myLongData[sFanout] = time;
                setChanged(true);
            }
        }

        public long getFanoutLatency()
        {
            return myLongData[sFanout];
        }
        
        /// <summary> Overiden from Externalable interface
        ///  Read this object from an ObjectInput
        /// </summary>
        /// <param name="ois"></param>
        public void readExternal(com.lanritro.foundation.io.fEventInputStream ois)
        {
            byte ver = ois.readByte();
            // The first byte is the number of longs that follow; counters past this class's nine
            // are read and dropped, and a shorter list leaves the remaining counters as they were.
            if (ver > myLongData.Length)
            {
                int i;
                for (i = 0; i < myLongData.Length; i++)
                {
                    myLongData[i] = ois.readLong();
                }
                for (; i < ver; i++)
                {
                    ois.readLong();
                }
                return;
            }
            for (int i = 0; i < ver; i++)
            {
                myLongData[i] = ois.readLong();
            }
        }

        /// <summary> Overiden from Externalable interface
        ///  Write this object to an ObjectOutput
        /// </summary>
        public void writeExternal(com.lanritro.foundation.io.fEventOutputStream oos)
        {
            oos.writeByte((byte)myLongData.Length);
            for (int i = 0; i < myLongData.Length; i++)
            {
                oos.writeLong(myLongData[i]);
            }
        }

        /// <summary>
        /// Get the externalised size of this object
        /// </summary>
        public int getSize()
        {
            // Returns 1 no matter how many counters are written.
            return 1;
        }

        /// <summary> Get whether or not the stats has changed since last using</summary>
        ///  <returns>hasChnaged Whether or not the stats has changed</returns>
        public bool hasChanged()
        {
            return HasChanged;
        }

        /// <summary> Set whether or not the stats has changed since last using</summary>
        ///  <param name="changed">Whether or not the stats has changed</param>
        public void setChanged(bool changed)
        {
            // Observers are told only when the flag goes from true to false, that is, when a
            // change is cleared, not each time one is recorded.
            if (hasChanged() && !changed)
            {
                setChanged();
                notifyObservers();
            }
            HasChanged = changed;
        }
    }
}
