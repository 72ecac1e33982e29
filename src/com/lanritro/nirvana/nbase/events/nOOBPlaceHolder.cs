/*
 * An event of type OOB_PLACEHOLDER with an empty body: its read and write override the base
 * methods without calling them, so nothing is read or written for it.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nOOBPlaceHolder : nEvent
    {
        public nOOBPlaceHolder()
            : base(nEventFactory.OOB_PLACEHOLDER)
        {
        }

        public override void performWrite(fEventOutputStream oos)
        {
        }

        public override void performRead(fEventInputStream ois)
        {
        }

        public override nEvent createInstance()
        {
            return new nOOBPlaceHolder();
        }
    }
}
