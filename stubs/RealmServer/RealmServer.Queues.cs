// Stand-in for the realm server: queues. A queue holds its events until a reader takes them;
// each event goes to one reader; transactional readers keep taken events pending until they
// commit them (gone) or roll them back (back on the queue, to be delivered again).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        private readonly List<QueueReader> myQueueReaders = new List<QueueReader>();

        // When each queue event was pushed (ms since 1970), for the queue details.
        private readonly ConditionalWeakTable<nPublished, StrongBox<long>> myPushTimes = new ConditionalWeakTable<nPublished, StrongBox<long>>();

        /// <summary>
        /// The session's reader of the queue with this id, made on first use.
        /// </summary>
        internal QueueReader ReaderOf(Channel queue, ClientConnection session, long readerId)
        {
            QueueReader reader = myQueueReaders.FirstOrDefault(r => r.Queue == queue && r.Session == session && r.ReaderId == readerId);
            if (reader == null)
            {
                reader = new QueueReader(queue, session, readerId);
                myQueueReaders.Add(reader);
            }
            return reader;
        }

        /// <summary>
        /// An event stored on a queue: handed to an asynchronous reader if one can take it, else
        /// held for the next pop.
        /// </summary>
        private nPublished Pushed(Channel queue, nPublished stored)
        {
            myPushTimes.Add(stored, new StrongBox<long>(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
            DeliverQueue(queue);
            Monitor.PulseAll(Lock);
            return stored;
        }

        /// <summary>
        /// Takes a held event off its queue for the reader: for good, or pending until the reader
        /// commits or rolls it back.
        /// </summary>
        internal void Take(QueueReader reader, nPublished evt, bool pending)
        {
            reader.Queue.Events.Remove(evt);
            if (pending)
            {
                reader.Pending.Add(evt);
            }
        }

        /// <summary>
        /// Hands the held events to the queue's asynchronous readers in turn, each event to one
        /// reader whose selector lets it through and whose window has room.
        /// </summary>
        internal void DeliverQueue(Channel queue)
        {
            bool delivered = true;
            while (delivered)
            {
                delivered = false;
                foreach (Subscription subscription in queue.Subscriptions.ToArray())
                {
                    QueueReader reader = ReaderOf(queue, subscription.Session, QueueReader.AsyncReaderId);
                    nPublished evt = queue.After(-1, subscription.Filter);
                    if (evt == null || (reader.Window > 0 && reader.Pending.Count >= reader.Window))
                    {
                        continue;
                    }
                    Take(reader, evt, reader.Window > 0);
                    subscription.Session.send(evt);
                    // The next event goes to the next reader.
                    queue.Subscriptions.Remove(subscription);
                    queue.Subscriptions.Add(subscription);
                    delivered = true;
                }
            }
        }

        /// <summary>
        /// Commits (drops) or rolls back (puts back on the queue, in event id order) the reader's
        /// pending events up to and including the event id; all of them for an id below 0.
        /// </summary>
        internal void Settle(QueueReader reader, long eid, bool commit)
        {
            List<nPublished> settled = reader.Pending.Where(e => eid < 0 || e.getEID() <= eid).ToList();
            reader.Pending.RemoveAll(settled.Contains);
            if (!commit)
            {
                reader.Queue.Events.AddRange(settled);
                reader.Queue.Events.Sort((a, b) => a.getEID().CompareTo(b.getEID()));
            }
            DeliverQueue(reader.Queue);
            Monitor.PulseAll(Lock);
        }

        /// <summary>
        /// A reader that has closed: what it had pending goes back on the queue.
        /// </summary>
        internal void CloseQueueReader(QueueReader reader)
        {
            myQueueReaders.Remove(reader);
            Settle(reader, -1, false);
        }

        /// <summary>
        /// Fills in the queue's details: its readers, the events it holds, when the oldest and the
        /// newest of them were pushed and their size (tags and data) in bytes.
        /// </summary>
        internal void QueueDetails(Channel queue, nGetDetails details)
        {
            details.setNoOfReaders(queue.Subscriptions.Count
                + myQueueReaders.Count(r => r.Queue == queue && r.ReaderId != QueueReader.AsyncReaderId));
            details.setNoOfEvents(queue.Events.Count);
            if (queue.Events.Count > 0)
            {
                details.setFirstEventTime(queue.Events.Min(e => myPushTimes.GetOrCreateValue(e).Value));
                details.setLastEventTime(queue.Events.Max(e => myPushTimes.GetOrCreateValue(e).Value));
            }
            details.setTotalMemorySize(queue.Events.Sum(e =>
                (long)(e.getTag() ?? new byte[0]).Length + (e.getData() ?? new byte[0]).Length));
        }

        /// <summary>
        /// Removes the held events of the queue in the event id range that the selector lets through.
        /// </summary>
        internal void PurgeQueue(Channel queue, long startEid, long endEid, Selector selector)
        {
            queue.Events.RemoveAll(e => e.getEID() >= startEid && e.getEID() <= endEid && Selector.Matches(selector, e));
            Monitor.PulseAll(Lock);
        }

        /// <summary>
        /// A session that has gone: its queue readers close, so what they had pending is delivered again.
        /// </summary>
        private void QueuesLeft(ClientConnection session)
        {
            foreach (QueueReader reader in myQueueReaders.Where(r => r.Session == session).ToArray())
            {
                CloseQueueReader(reader);
            }
        }
    }
}
