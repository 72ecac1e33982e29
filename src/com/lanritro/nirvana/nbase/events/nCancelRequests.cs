/*
 * A client-to-server request to cancel requests. It carries no fields of its own, so it only
 * passes its factory id to nSynchronous and defers all stream reading and writing to the base
 * class.
 */
using System;

using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    /// <summary> Internal Nirvana event for client to cancel a request, sent to server.</summary>	
    [Serializable()]
    public class nCancelRequests:nSynchronous
    {
        public nCancelRequests():base(nEventFactory.CLIENT_CANCEL_REQUESTS)
        {

        }
        /// <summary>
        /// Returns a new, empty instance; no state needs copying.
        /// </summary>
        public override nEvent createInstance()
        {
            return new nCancelRequests();
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
        }
    }
}
