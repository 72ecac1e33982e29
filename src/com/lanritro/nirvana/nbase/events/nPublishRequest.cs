/*
 * A publish request event of type PUBLISH_REQUEST that adds nothing to nBasePublishEvent. It
 * passes the channel id, tag, data, type, dictionary, TTL, persistence and signature to the base
 * constructor, and its read and write only call the base methods. The oldFormat constructor passes
 * that flag through unchanged.
 */
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nPublishRequest : nBasePublishEvent
    {
        public nPublishRequest()
        {
        }

        public nPublishRequest(bool oldFormat)
            : base(oldFormat)
        {
        }

        public nPublishRequest(long uniqueId, byte[] tag, byte[] data, byte dom,
                               fEventDictionary dictionary, long ttl, bool persist, byte[] signature)
            : base(nEventFactory.PUBLISH_REQUEST, uniqueId, tag, data, dom, dictionary, ttl, persist, signature)
        {
        }

        public override nEvent createInstance()
        {
            return new nPublishRequest();
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
        }
    }
}
