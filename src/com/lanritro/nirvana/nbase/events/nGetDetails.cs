/*
 * A per-channel details request: the base carries the channel's unique id, and the reply fills
 * reader count, event count, first and last event times and total memory size. After the base
 * fields, both methods use the order int readers, int events, long first time, long last time,
 * long size.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nGetDetails : nCachedChannelAttributes
    {
        private long myFirstEventTime;

        private long myLastEventTime;

        private int myNoEvents;

        private int myNoOfReaders;

        private long myTotalSize; 

        /// <summary>
        /// Used by createInstance; every field stays zero until performRead sets it.
        /// </summary>
        public nGetDetails()
        {

        }

        public nGetDetails(nChannelAttributes attrib)
            : base(nEventFactory.QUEUE_DETAILS, attrib.getUniqueId())
        {
        }

        public override nEvent createInstance()
        {
            return new nGetDetails();
        }

        public int getNoOfReaders()
        {
            return myNoOfReaders;
        }

        public int getNoOfEvents()
        {
            return myNoEvents;
        }

        public long getTotalMemorySize()
        {
            return myTotalSize;
        }

        public long getFirstEventTime()
        {
            return myFirstEventTime;
        }

        public long getLastEventTime()
        {
            return myLastEventTime;
        }

        public void setNoOfReaders(int readers)
        {
            myNoOfReaders = readers;
        }

        public void setNoOfEvents(int events)
        {
            myNoEvents = events;
        }

        public void setFirstEventTime(long time)
        {
            myFirstEventTime = time;
        }

        public void setLastEventTime(long time)
        {
            myLastEventTime = time;
        }

        public void setTotalMemorySize(long size)
        {
            myTotalSize = size;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            // Goes through the setters, so any setter override also applies to values that are
            // read.
            setNoOfReaders(ois.readInt());
            setNoOfEvents(ois.readInt());
            setFirstEventTime(ois.readLong());
            setLastEventTime(ois.readLong());
            setTotalMemorySize(ois.readLong());
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeInt(getNoOfReaders());
            oos.writeInt(getNoOfEvents());
            oos.writeLong(getFirstEventTime());
            oos.writeLong(getLastEventTime());
            oos.writeLong(getTotalMemorySize());
        }
    }
}
