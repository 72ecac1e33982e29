/*
 * A batched find-and-subscribe request; each entry is an nSubscriptionAttributes. The factory
 * overrides make the base build entries of that type. The response attributes are stored through
 * setAttributes.
 */
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;

namespace com.lanritro.nirvana.nbase.events
{
    public class nFindAndSubscribe : nBaseBatchedChannel
    {
        public nFindAndSubscribe()
            : base(nEventFactory.FIND_SUBSCRIBE)
        {

        }
        public nFindAndSubscribe(nSubscriptionAttributes[] channelNames)
            : this()
        {
            // Assigns the base array directly and does not go through setRequestAttributes as the
            // setter below does.
            base.myRequestAttributes = channelNames;
        }

        public virtual nSubscriptionAttributes[] getSubscriptionAttributes()
        {
            // The cast holds when the stored array was created as nSubscriptionAttributes[], as
            // the constructor and getRequestAttributes(int) both do.
            return (nSubscriptionAttributes[])getRequestAttributes();
        }

        public override fExternalable[] getRequestAttributes(int size)
        {
            return new nSubscriptionAttributes[size];
        }

        public override fExternalable getRequestAttribute()
        {
            return new nSubscriptionAttributes();
        }


        public virtual void setAttributes(fExternalable[] attrib)
        {
            base.setResponseAttributes(attrib);
        }


        public virtual void setSubscriptionAttributes(nSubscriptionAttributes[] names)
        {
            base.setRequestAttributes(names);
        }

        public override nEvent createInstance()
        {
            return new nFindAndSubscribe();
        }

    }
}
