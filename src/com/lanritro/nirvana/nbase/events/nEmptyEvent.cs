/*
 * An event with no body: performRead and performWrite touch no stream data, and createInstance
 * returns a fresh empty event.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nEmptyEvent : nEvent
    {
        public override void performWrite(fEventOutputStream oos)
        {
        }

        public override void performRead(fEventInputStream ois)
        {
        }

        public override nEvent createInstance()
        {
            return new nEmptyEvent();
        }

        public nEmptyEvent()
        {
        }
    }
}
