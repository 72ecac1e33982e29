/*
 * Carries a purge request for one shared durable of a channel: the kind of purge, the durable, two
 * event id bounds and a selector. These are serialised after the request id and channel id that
 * the base classes write. The constructor fixes the event type, channel and durable, and the
 * bounds and selector are set afterwards. createInstance gives the empty object that a received
 * event is read into.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// Purges events from a shared durable: one event id (type 1), the range from the current to
    /// the end id (2), all (3), or those matching the selector (4).
    /// </summary>
    public class nIndexedDurablePurgeEvent : nCachedChannelAttributes
    {
        private int myPurgeType;
        private long myDurableId;
        private long myCurrentEid;
        private long myEndEid;
        private string mySelector;

        public nIndexedDurablePurgeEvent()
        {
        }

        /// <summary>
        /// The bounds stay 0 and the selector null until set. Every field is written whatever the
        /// purge type, so a purge of all still writes both bounds as 0 and passes the unset
        /// selector to writeString.
        /// </summary>
        public nIndexedDurablePurgeEvent(int purgeType, long channelUniqueId, long durableId)
            : base(nEventFactory.SHARED_DURABLE_PURGE, channelUniqueId)
        {
            myPurgeType = purgeType;
            myDurableId = durableId;
        }

        public override nEvent createInstance()
        {
            return new nIndexedDurablePurgeEvent();
        }

        public int getPurgeType()
        {
            return myPurgeType;
        }

        public long getDurableId()
        {
            return myDurableId;
        }

        public long getCurrentEid()
        {
            return myCurrentEid;
        }

        public void setCurrentEid(long eid)
        {
            myCurrentEid = eid;
        }

        public long getEndEid()
        {
            return myEndEid;
        }

        public void setEndEid(long eid)
        {
            myEndEid = eid;
        }

        public String getSelector()
        {
            return mySelector;
        }

        public void setSelector(String selector)
        {
            mySelector = selector;
        }

        /// <summary>
        /// The order must mirror performWrite field for field. The base classes go first (int
        /// request id, long channel id), then int type, long durable, long current, long end and
        /// string selector.
        /// </summary>
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myPurgeType = ois.readInt();
            myDurableId = ois.readLong();
            myCurrentEid = ois.readLong();
            myEndEid = ois.readLong();
            mySelector = ois.readString();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeInt(myPurgeType);
            oos.writeLong(myDurableId);
            oos.writeLong(myCurrentEid);
            oos.writeLong(myEndEid);
            oos.writeString(mySelector);
        }
    }
}
