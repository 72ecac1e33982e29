/*
 * Producer for a queue. Each send pushes the event onto the nQueue, either directly or through a
 * Tx created by each CreateTransaction call. The destination takes its name from the queue.
 * Purging the whole queue or by filter is forwarded to the queue; each id-based or range-based
 * purge throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    class QueueProducer : Producer
    {
        private readonly nQueue queue;

        public QueueProducer(nQueue queue)
            : base(new Destination(queue.getName(), DestinationType.Queue))
        {
            this.queue = queue;
        }

        public override ITransaction CreateTransaction(TimeSpan commitTimeout)
        {
            // The timeout is handed to the transaction along with the queue.
            return new Tx(queue, commitTimeout);
        }

        protected override void OnSend(nConsumeEvent evt)
        {
            queue.push(evt);
        }

        public override void Purge(long eventId)
        {
            throw new NotSupportedException();
        }

        public override void Purge(long eventId, bool purgeJoins)
        {
            throw new NotSupportedException();
        }

        public override void Purge()
        {
            queue.purge();
        }

        public override void Purge(string filter)
        {
            queue.purge(filter);
        }

        public override void Purge(long startId, long endId)
        {
            throw new NotSupportedException();
        }

        public override void Purge(long startId, long endId, string filter)
        {
            throw new NotSupportedException();
        }

        class Tx : Transaction
        {
            public Tx(nQueue channel, TimeSpan timeout)
                : base(channel, timeout)
            {
            }

            /// <summary>
            /// Inside a transaction, events go to tx rather than straight onto the queue.
            /// </summary>
            protected override void OnSend(nConsumeEvent evt)
            {
                tx.push(evt);
            }
        }
    }
}
