/*
 * Reads a queue without transactions, either by popping events from a synchronous reader or
 * through an asynchronous reader that hands each event to a listener. The consumer keeps only the
 * fixture and the filter. Each state looks up the queue by the destination name when it is created
 * and closes its reader on Dispose.
 */
#region Using Directives

using System;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class QueueConsumer : AbstractConsumer, IConsumer
    {
        private readonly IOperationFixture fixture;
        private readonly string filter;

        public QueueConsumer(IOperationFixture fixture, string name, string filter, bool subscribeToPurge)
            : base(name, DestinationType.Queue, subscribeToPurge)
        {
            this.fixture = fixture;
            this.filter = filter;
        }

        protected override State CreateSynchronousState(TimeSpan timeout)
        {
            return new Synchronous(this, timeout);
        }

        protected override State CreateAsynchronousState(Action<MessageEventArgs> callback)
        {
            return new Asynchronous(this, callback);
        }

        private class Synchronous : NonTransactionalState
        {
            #region Class Members

            private readonly TimeSpan timeout;
            private readonly nQueueSyncReader iterator;

            #endregion

            #region Construction

            public Synchronous(QueueConsumer consumer, TimeSpan timeout)
            {
                this.timeout = timeout;
                nQueue queue = consumer.fixture.GetQueue(consumer.Destination.Name);
                // A context built from the filter alone gives a pull reader; the asynchronous
                // state passes the listener into its context as well.
                var context = new nQueueReaderContext(consumer.filter);
                iterator = queue.createReader(context);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                nConsumeEvent evt = null;

                // A zero timeout blocks: pop() is called again whenever it returns null, until an
                // event is returned.
                if (timeout == TimeSpan.Zero)
                {
                    while (evt == null)
                    {
                        evt = iterator.pop();
                    }

                    return new Message(evt);
                }

                // Otherwise there is one pop bounded by the timeout in whole milliseconds,
                // truncated by the cast (1.9 ms passes 1). A null result becomes TimeoutException.
                evt = iterator.pop((long)timeout.TotalMilliseconds);

                if (evt == null)
                {
                    throw new TimeoutException();
                }

                return new Message(evt);
            }

            public override void Dispose()
            {
                iterator.close();
            }

            #endregion
        }

        private class Asynchronous : NonTransactionalState
        {
            #region Class Members

            private readonly EventListener listener;
            private readonly nQueueAsyncReader asyncReader;

            #endregion

            #region Construction

            public Asynchronous(QueueConsumer consumer, Action<MessageEventArgs> callback)
            {
                // The listener is created before the context because the context carries it to the
                // reader, which delivers events to the callback through it.
                listener = EventListenerFactory.Create(callback, consumer.SubscribeToPurge);
                nQueue queue = consumer.fixture.GetQueue(consumer.Destination.Name);
                var context = new nQueueReaderContext(listener, consumer.filter);
                asyncReader = queue.createAsyncReader(context);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                throw new NotSupportedException();
            }

            public override void Dispose()
            {
                asyncReader.close();
            }

            #endregion
        }
    }
}
