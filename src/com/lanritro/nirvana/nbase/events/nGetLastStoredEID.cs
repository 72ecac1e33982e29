/*
 * Asks for the last stored event id of a channel, given by its unique id. The answer is a single
 * long after the base fields, zero until set or read.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nGetLastStoredEID : nCachedChannelAttributes
    {
        private long myEID;
        public nGetLastStoredEID()
        {

        }

        public nGetLastStoredEID(nChannelAttributes attrib)
            : base(nEventFactory.GET_LAST_STORED_EID, attrib.getUniqueId())
        {
        }

        public override nEvent createInstance()
        {
            return new nGetLastStoredEID();
        }

        public long getEID()
        {
            return myEID;
        }

        public void setEID(long eid)
        {
            myEID = eid;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myEID = ois.readLong();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(myEID);
        }

    }
}
