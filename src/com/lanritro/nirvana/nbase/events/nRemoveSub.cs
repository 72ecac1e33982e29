/*
 * A USER_UNSUBSCRIBE event for a channel id and a name id, with an optional connection id written
 * after the name id. Whether it is synchronous is read and set through the inherited isSync.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nRemoveSub : nCachedChannelAttributes
    {
        protected string myConnectionId;
        protected long myNameId;

        public nRemoveSub()
        {
        }

        /// <summary>
        /// The connection id is not set here and stays null until setConnectionId is called.
        /// </summary>
        public nRemoveSub(long attrib, long nameId)
            : base(nEventFactory.USER_UNSUBSCRIBE, attrib)
        {
            myNameId = nameId;
        }

        public override nEvent createInstance()
        {
            return new nRemoveSub();
        }

        public String getConnectionId()
        {
            return myConnectionId;
        }

        public void setConnectionId(String newConnectionId)
        {
            myConnectionId = newConnectionId;
        }


        public override bool isSynchronous()
        {
            return isSync;
        }

        public void setSynchronous(bool flag)
        {
            isSync = flag;
        }

        public void setNameId(long id)
        {
            myNameId = id;
        }


        public long getNameId()
        {
            return myNameId;
        }

        /// <summary>
        /// Same order as performWrite: the name id first, then the connection id.
        /// </summary>
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myNameId = ois.readLong();
            myConnectionId = ois.readString();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(myNameId);
            oos.writeString(myConnectionId);
        }
    }
}
