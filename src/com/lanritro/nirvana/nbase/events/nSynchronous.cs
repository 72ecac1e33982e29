using System;
using System.Threading;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// A request that carries a request id, which its reply carries back, so that the reply can
    /// be matched to the waiting request. The id leads the body on the wire.
    /// </summary>
    [Serializable]
    public abstract class nSynchronous : nEvent
    {
        private static int sNextRequestId;

        /// <summary>
        /// Whether the sender waits for the reply; not sent.
        /// </summary>
        protected bool isSync = true;
        protected int myUniqueRequestId;

        protected nSynchronous()
        {
        }

        /// <summary>
        /// A new request, with a request id of its own.
        /// </summary>
        protected nSynchronous(int id) : base(id)
        {
            myUniqueRequestId = Interlocked.Increment(ref sNextRequestId);
        }

        /// <summary>
        /// A reply to the request with the given request id.
        /// </summary>
        protected nSynchronous(int id, int requestId) : base(id)
        {
            myUniqueRequestId = requestId;
        }

        public int getRequestId()
        {
            return myUniqueRequestId;
        }

        public void setRequestId(int requestId)
        {
            myUniqueRequestId = requestId;
        }

        public override bool isSynchronous()
        {
            return isSync;
        }

        public void setSynchronous(bool flag)
        {
            isSync = flag;
        }

        public override void performRead(fEventInputStream ois)
        {
            myUniqueRequestId = ois.readInt();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            oos.writeInt(myUniqueRequestId);
        }
    }
}
