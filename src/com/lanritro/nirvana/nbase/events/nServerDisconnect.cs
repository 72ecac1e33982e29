/*
 * A SERVER_DISCONNECT event with no body of its own: read and write only call the base methods,
 * and isSynchronous always returns true.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nServerDisconnect : nSynchronous
    {
        public nServerDisconnect()
            : base(nEventFactory.SERVER_DISCONNECT)
        {
        }

        public override nEvent createInstance()
        {
            return new nServerDisconnect();
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
        }

        public override bool isSynchronous()
        {
            return true;
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
        }
    }
}
