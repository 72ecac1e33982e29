using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// A request about one channel or queue, named by its server-assigned unique id, which
    /// follows the request id on the wire.
    /// </summary>
    [Serializable]
    public abstract class nCachedChannelAttributes : nSynchronous, nTransactionalEvent
    {
        protected long myChannelAttributeId;

        protected nCachedChannelAttributes()
        {
        }

        protected nCachedChannelAttributes(int id, long channelUniqueId) : base(id)
        {
            myChannelAttributeId = channelUniqueId;
        }

        public long getChannelAttributesId()
        {
            return myChannelAttributeId;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myChannelAttributeId = ois.readLong();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(myChannelAttributeId);
        }
    }
}
