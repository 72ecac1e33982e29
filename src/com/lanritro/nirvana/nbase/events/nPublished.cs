/*
 * A published event made of the base publish fields plus an event id (EID) and a
 * multicast-delivered flag. Its constructors copy the payload from a publish request or from
 * another nPublished. The EID goes on the wire after the base fields unless the inherited hs is 9,
 * and the multicast-delivered flag is only kept locally.
 */
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nPublished : nBasePublishEvent
    {
        private long myEID;
        private bool multicastDelivered;
        public nPublished()
        {
        }

        /// <summary>
        /// Uses the PUBLISH_REQUEST type id and leaves myEID at 0.
        /// </summary>
        public nPublished(long uniqueId, byte[] tag, byte[] data, byte dom,
                          fEventDictionary dictionary, long ttl, bool persist, byte[] signature)
            : base(nEventFactory.PUBLISH_REQUEST, uniqueId, tag, data, dom, dictionary, ttl, persist, signature)
        {
        }

        /// <summary>
        /// Turns a request into a PUBLISHED event, copying its transient flag and setting the EID
        /// to -1.
        /// </summary>
        public nPublished(nPublishRequest request)
            : base(nEventFactory.PUBLISHED, request.getChannelAttributesId(), request.getTag(), request.getData(),
                request.getType(), request.getDictionary(), request.getTTL(), request.isPersistant(),
                request.getSignature())
        {
            myEID = -1;
            MYisTransient = request.isTransient();
        }

        /// <summary>
        /// Lets subclasses choose the event type while keeping the source's EID and transient flag.
        /// </summary>
        public nPublished(int id, nPublished request)
            : base(id, request.getChannelAttributesId(), request.getTag(), request.getData(),
                request.myType, request.getDictionary(), request.getTTL(),
                request.MYisPersist, request.getSignature())
        {
            myEID = request.getEID();
            MYisTransient = request.MYisTransient;
        }

        /// <summary>
        /// Keeps the payload and transient flag of the source but resets the EID to -1.
        /// </summary>
        public nPublished(nPublished request)
            : base(nEventFactory.PUBLISHED, request.getChannelAttributesId(), request.getTag(), request.getData(),
                request.myType, request.getDictionary(), request.getTTL(),
                request.MYisPersist, request.getSignature())
        {
            myEID = -1;
            MYisTransient = request.MYisTransient;
        }

        /// <summary>
        /// Takes the payload from the request but sets the TTL to 0 and persistence to true, with
        /// an EID of -1; the transient flag is not copied.
        /// </summary>
        protected nPublished(int id, nPublishRequest request)
            : base(id, request.getChannelAttributesId(), request.getTag(), request.getData(),
                request.getType(), request.getDictionary(), 0, true, request.getSignature())
        {
            myEID = -1;
        }

        public override nEvent createInstance()
        {
            return new nPublished();
        }


        public void setKey(long key)
        {
            myEID = key;
        }


        public override bool isSynchronous()
        {
            return false;
        }


        public void setEID(long eid)
        {
            setKey(eid);
        }

        public long getKey()
        {
            return myEID;
        }

        public long getEID()
        {
            return getKey();
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);

            // Read and write test the same condition, so the EID is present exactly when the
            // writer sent it.
            if (hs != 9)
            {
                myEID = ois.readLong();
            }
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);

            if (hs != 9)
                oos.writeLong(myEID);
        }

        public void setMulticastDelivered(bool flag)
        {
            multicastDelivered = flag;
        }

        public bool isMulticastDelivered()
        {
            return multicastDelivered;
        }
    }
}
