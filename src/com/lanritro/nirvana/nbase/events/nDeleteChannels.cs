/*
 * A batch of nDeleteChannel requests sent as one DEL_CHANNELS event; the base batched class
 * carries the entries, and these overrides give it a typed array of a given size and a blank
 * entry, so the entries are built as nDeleteChannel.
 */
using com.lanritro.foundation.fbase;

namespace com.lanritro.nirvana.nbase.events
{
    public class nDeleteChannels : nBaseBatchedChannel
    {
        public override nEvent createInstance()
        {
            return new nDeleteChannels();
        }
        public nDeleteChannels()
        {

        }
        public nDeleteChannels(nDeleteChannel[] channels)
            : base(nEventFactory.DEL_CHANNELS)
        {
            base.setRequestAttributes(channels);
        }
        public override fExternalable[] getRequestAttributes(int size)
        {
            return new nDeleteChannel[size];
        }

        public override fExternalable getRequestAttribute()
        {
            return new nDeleteChannel();
        }

    }
}
