/*
 * Requests a purge of a channel's events from a start EID to an end EID, filtered by a selector
 * and optionally including joins. The four fields are written and read in the same order. The sync
 * flag is not serialized, so a purge made by createInstance and then read from the stream reports
 * itself as synchronous. It also reports a fixed priority through fPrioritized.
 */
using System;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nPurge : nCachedChannelAttributes, fPrioritized
    {
        protected long myEndEID;
        protected bool myPurgeJoinsFlag;
        protected String mySelector;
        protected long myStartEID;
        /// <summary>
        /// Defaults to true and changes only through setSyncFlag; isSynchronous returns it.
        /// </summary>
        protected bool mySyncFlag = true;

        public nPurge()
        {
        }

        /// <summary>
        /// The sync flag is not set here, so a purge built with this constructor is synchronous
        /// until setSyncFlag(false) is called.
        /// </summary>
        public nPurge(nChannelAttributes attrib, long start,
                      long end, String selector, bool purgeJoins)
            : base(nEventFactory.PURGE, attrib.getUniqueId())
        {
            myStartEID = start;
            myEndEID = end;
            mySelector = selector;
            myPurgeJoinsFlag = purgeJoins;
        }

        public override nEvent createInstance()
        {
            return new nPurge();
        }

        public void setSyncFlag(bool value)
        {
            mySyncFlag = value;
        }

        public void setPurgeJoinsFlag(bool value)
        {
            myPurgeJoinsFlag = value;
        }

        public bool getPurgeJoinsFlag()
        {
            return myPurgeJoinsFlag;
        }


        public override bool isSynchronous()
        {
            return mySyncFlag;
        }

        public long getStartEID()
        {
            return myStartEID;
        }

        public long getEndEID()
        {
            return myEndEID;
        }

        public void setStartEID(long eid)
        {
            myStartEID = eid;
        }

        public void setEndEID(long eid)
        {
            myEndEID = eid;
        }

        public void setSelector(String selector)
        {
            mySelector = selector;
        }

        public String getSelector()
        {
            return mySelector;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myStartEID = ois.readLong();
            myEndEID = ois.readLong();
            mySelector = ois.readString();
            myPurgeJoinsFlag = ois.readBoolean();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(myStartEID);
            oos.writeLong(myEndEID);
            oos.writeString(mySelector);
            oos.writeBoolean(myPurgeJoinsFlag);
        }


        /// <summary>
        /// A constant that is not kept in any field or sent on the wire.
        /// </summary>
        public int getPriority()
        {
            return 4;
        }
    }
}
