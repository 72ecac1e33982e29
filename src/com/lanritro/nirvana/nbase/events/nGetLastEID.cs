/*
 * Asks for the last event id of a channel, given by its unique id; the reply also carries an event
 * count. Both fields default to 0, and after the base fields they are sent as a long then an int.
 */
using com.lanritro.foundation.io;


namespace com.lanritro.nirvana.nbase.events
{
    public class nGetLastEID : nCachedChannelAttributes
    {
        private long myEID = 0;

        private int mySize = 0;

        public nGetLastEID()
        {

        }

        public nGetLastEID(nChannelAttributes attrib)
            : base(nEventFactory.GET_LAST_EID, attrib.getUniqueId())
        {
        }

        public override nEvent createInstance()
        {
            return new nGetLastEID();
        }

        public int getEventCount()
        {
            return mySize;
        }

        public void setEventCount(int size)
        {
            mySize = size;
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
            // Same order as performWrite: the EID first, then the count.
            myEID = ois.readLong();
            mySize = ois.readInt();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(myEID);
            oos.writeInt(mySize);
        }

    }
}
