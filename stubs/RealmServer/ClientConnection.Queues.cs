// Stand-in for the realm server: the queue requests of one session (pop, reader close, commit
// and rollback, asynchronous readers, peek, details, purge).
using System;
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        /// <summary>
        /// A pop takes up to its prefetch size of the held events that its selector lets through,
        /// for good or (not auto-acknowledged) pending for its reader; with none held it waits up
        /// to its timeout and then answers empty. A close puts the reader's pending events back.
        /// </summary>
        private void handle(nPopQueue request)
        {
            Selector selector;
            if (!parse(request, request.getSelector(), out selector))
            {
                return;
            }
            lock (myRealm.Lock)
            {
                Channel queue = channelOf(request);
                if (queue == null)
                {
                    return;
                }
                if (request.getCommand() == nPopQueue.Command.Close)
                {
                    myRealm.CloseQueueReader(myRealm.ReaderOf(queue, this, request.getReaderUniqueId()));
                    send(request);
                    return;
                }
            }
            answerWhen(request.getTimeout(), () =>
            {
                Channel queue = myRealm.FindChannel(request.getChannelAttributesId());
                List<nPublished> events = queue == null ? new List<nPublished>() : queue.Events
                    .Where(e => Selector.Matches(selector, e)).Take(Math.Max(1, request.getPrefetchSize())).ToList();
                if (events.Count == 0)
                {
                    return false;
                }
                QueueReader reader = myRealm.ReaderOf(queue, this, request.getReaderUniqueId());
                foreach (nPublished evt in events)
                {
                    myRealm.Take(reader, evt, !request.getAutoAck());
                }
                request.setEvent(events[0]);
                request.setEvents(events.Count > 1 ? events.Skip(1).ToArray() : null);
                send(request);
                return true;
            }, () => send(request));
        }

        /// <summary>
        /// The session's asynchronous reader of a queue (an nUserSubscribe whose event id is the
        /// reader's window): the request back, then the held events it can take.
        /// </summary>
        private void subscribeQueue(Channel queue, nUserSubscribe request, Selector selector)
        {
            queue.Subscriptions.RemoveAll(s => s.Session == this);
            queue.Subscriptions.Add(new Subscription(this, selector, request.getNameId(), request.sendPurge()));
            myRealm.ReaderOf(queue, this, QueueReader.AsyncReaderId).Window = request.getEID();
            send(request);
            myRealm.DeliverQueue(queue);
        }

        /// <summary>
        /// Commits or rolls back the reader's pending events, all of them or up to an event id.
        /// </summary>
        private void handle(nQueueTransactionStatus request)
        {
            lock (myRealm.Lock)
            {
                Channel queue = channelOf(request);
                if (queue == null)
                {
                    return;
                }
                myRealm.Settle(myRealm.ReaderOf(queue, this, request.getReaderUniqueId()), request.getEid(), request.isCommitted());
            }
            if (request.isSynchronous())
            {
                send(request);
            }
        }

        /// <summary>
        /// A window of the held events that the selector lets through, from the index asked for
        /// (a window size of 0 or less: all the rest); nothing is taken.
        /// </summary>
        private void handle(nPeekQueue request)
        {
            Selector selector;
            if (!parse(request, request.getSelector(), out selector))
            {
                return;
            }
            lock (myRealm.Lock)
            {
                Channel queue = channelOf(request);
                if (queue == null)
                {
                    return;
                }
                List<nPublished> matching = queue.Events.Where(e => Selector.Matches(selector, e)).ToList();
                int index = Math.Max(0, request.getIndex());
                nPublished[] window = matching.Skip(index)
                    .Take(request.getWindowSize() > 0 ? request.getWindowSize() : matching.Count).ToArray();
                request.setWindow(window.Length > 0 ? window : null);
                request.setIndex(index + window.Length);
                request.setHasMore(index + window.Length < matching.Count);
            }
            send(request);
        }

        private void handle(nGetDetails request)
        {
            lock (myRealm.Lock)
            {
                Channel queue = channelOf(request);
                if (queue == null)
                {
                    return;
                }
                myRealm.QueueDetails(queue, request);
            }
            send(request);
        }
    }
}
