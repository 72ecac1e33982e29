// Stand-in for the realm server: the producer transaction requests of one session (publish,
// commit, publish-and-commit, abort, is-committed).
using System.Collections.Generic;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        /// <summary>
        /// Events published in a transaction (no reply): held until the transaction ends.
        /// </summary>
        private void handle(nTXPublishRequest request)
        {
            lock (myRealm.Lock)
            {
                myRealm.Hold(request.getTXId(), request.getEvents());
            }
        }

        private void handle(nTXCommit request)
        {
            lock (myRealm.Lock)
            {
                commit(request, request.getChannelAttributesId(), myRealm.FindTransaction(request.getTXId()), request);
            }
        }

        /// <summary>
        /// The last events of a transaction and its commit in one; answered with an nTXCommit.
        /// </summary>
        private void handle(nTXPublishCommit request)
        {
            lock (myRealm.Lock)
            {
                commit(request, request.getChannelAttributesId(), myRealm.Hold(request.getTXId(), request.getEvents()),
                    new nTXCommit(request.getChannelAttributesId(), request.getTXId(), request.getRequestId(), request.getTTL(), request.getPublishTime()));
            }
        }

        /// <summary>
        /// Commits an open transaction on the channel and sends the reply with the first and last
        /// event id its events were given; else sends the error.
        /// </summary>
        private void commit(nSynchronous request, long channelId, Transaction tx, nTXCommit reply)
        {
            if (!isOpen(request, tx, reply.getTXId()))
            {
                return;
            }
            Channel channel = myRealm.FindChannel(channelId);
            if (channel == null)
            {
                failNotFound(request, "Channel " + channelId);
                return;
            }
            List<nPublished> stored = myRealm.Commit(tx, channel);
            reply.setStartEID(stored.Count == 0 ? -1 : stored[0].getEID());
            reply.setEndEID(stored.Count == 0 ? -1 : stored[stored.Count - 1].getEID());
            send(reply);
        }

        private void handle(nTXAbort request)
        {
            lock (myRealm.Lock)
            {
                Transaction tx = myRealm.FindTransaction(request.getTXId());
                if (isOpen(request, tx, request.getTXId()))
                {
                    myRealm.Abort(tx);
                    send(request);
                }
            }
        }

        /// <summary>
        /// The request back with the transaction's state; an id the realm does not know comes
        /// back as 0.
        /// </summary>
        private void handle(nTXIsCommitted request)
        {
            lock (myRealm.Lock)
            {
                Transaction tx = myRealm.FindTransaction(request.getTXId());
                request.setState(tx == null ? nTXIsCommitted.UNKNOWN : tx.State);
                if (tx == null)
                {
                    request.setKey(0);
                }
            }
            send(request);
        }

        /// <summary>
        /// True if the transaction is open; else sends the error the client turns into its
        /// no-such-transaction exception.
        /// </summary>
        private bool isOpen(nSynchronous request, Transaction tx, long txId)
        {
            if (tx != null && tx.State == nTXIsCommitted.UNKNOWN)
            {
                return true;
            }
            fail(request, nExceptionFactory.nTransactionNoSuchTXID, "Transaction " + txId
                + (tx == null ? " is not known" : tx.State == nTXIsCommitted.COMMITTED ? " is already committed" : " is already aborted"));
            return false;
        }
    }
}
