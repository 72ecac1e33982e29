/*
 * A batch of nMakeChannel requests sent as one ADD_CHANNELS event; the overrides make the base
 * batched class create and size entries as nMakeChannel.
 */
using com.lanritro.foundation.fbase;

namespace com.lanritro.nirvana.nbase.events
{
    public class nMakeChannels : nBaseBatchedChannel
    {
        public override nEvent createInstance()
        {
            return new nMakeChannels();
        }
        public nMakeChannels()
        {

        }
        public nMakeChannels(nMakeChannel[] channels)
            : base(nEventFactory.ADD_CHANNELS)
        {
            base.setRequestAttributes(channels);
        }

        public override fExternalable[] getRequestAttributes(int size)
        {
            return new nMakeChannel[size];
        }

        public override fExternalable getRequestAttribute()
        {
            return new nMakeChannel();
        }
    }
}
