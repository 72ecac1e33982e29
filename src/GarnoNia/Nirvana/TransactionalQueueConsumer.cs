/*
 * Reads a queue under transactions, either pulling with a synchronous transactional reader or
 * receiving through a listener on an asynchronous one. Both states derive from
 * TransactionalQueueState, which implements Commit and Rollback once against whichever reader the
 * subclass exposes as Transaction. The window size stored at construction reaches only the
 * asynchronous reader's context. Each state looks up the queue by destination name when it is
 * created and closes its reader on Dispose.
 */
#region Using Directives

using System;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class TransactionalQueueConsumer : AbstractConsumer, ITransactionalConsumer
    {
        private readonly IOperationFixture fixture;
        private readonly string filter;
        private readonly int windowSize;

        public TransactionalQueueConsumer(
            IOperationFixture fixture, string name, string filter, int windowSize, bool subscribeToPurge)
            : base(name, DestinationType.Queue, subscribeToPurge)
        {
            this.fixture = fixture;
            this.filter = filter;
            this.windowSize = windowSize;
        }

        protected override State CreateSynchronousState(TimeSpan timeout)
        {
            return new Synchronous(this, timeout);
        }

        protected override State CreateAsynchronousState(Action<MessageEventArgs> callback)
        {
            return new Asynchronous(this, callback);
        }

        /// <summary>
        /// Holds the transaction logic shared by both states. Subclasses supply only the reader, so
        /// commit and rollback behave the same in pull and push mode.
        /// </summary>
        private abstract class TransactionalQueueState : State
        {
            #region Class Members

            protected abstract nQueueTransactionReader Transaction { get; }

            #endregion

            #region Overrides

            public override void Commit()
            {
                Transaction.commit();
            }

            public override void Commit(IMessage msg)
            {
                // Passes the message Id to the reader to select one message instead of calling the
                // parameterless commit. msg is dereferenced here, so it must not be null.
                Transaction.commit(msg.Id);
            }

            public override void Rollback()
            {
                Transaction.rollback();
            }

            public override void Rollback(IMessage msg)
            {
                // Uses the same Id-based selection as Commit(IMessage), applied to rollback.
                Transaction.rollback(msg.Id);
            }

            #endregion
        }

        private class Synchronous : TransactionalQueueState
        {
            #region Class Members

            private readonly TimeSpan timeout;
            private readonly nQueueSyncTransactionReader iterator;

            /// <summary>
            /// The synchronous transactional reader is itself the transaction object, so commit and
            /// rollback go straight to it.
            /// </summary>
            protected override nQueueTransactionReader Transaction => iterator;

            #endregion

            #region Construction

            public Synchronous(TransactionalQueueConsumer consumer, TimeSpan timeout)
            {
                this.timeout = timeout;
                nQueue queue = consumer.fixture.GetQueue(consumer.Destination.Name);
                var context = new nQueueReaderContext(consumer.filter);
                iterator = queue.createTransactionalReader(context);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                nConsumeEvent evt = null;

                // A zero timeout waits indefinitely by repeating pop() until it returns an event.
                if (timeout == TimeSpan.Zero)
                {
                    while (evt == null)
                    {
                        evt = iterator.pop();
                    }

                    return new Message(evt);
                }

                // Otherwise there is one bounded pop. The millisecond count is truncated, and a
                // null result turns into TimeoutException.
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

        private class Asynchronous : TransactionalQueueState
        {
            #region Class Members

            private readonly EventListener listener;
            private readonly nQueueAsyncTransactionReader iterator;

            protected override nQueueTransactionReader Transaction => iterator;

            #endregion

            #region Construction

            public Asynchronous(TransactionalQueueConsumer consumer, Action<MessageEventArgs> callback)
            {
                listener = EventListenerFactory.Create(callback, consumer.SubscribeToPurge);
                nQueue queue = consumer.fixture.GetQueue(consumer.Destination.Name);
                // The context carries the listener, the filter and the window size. windowSize is
                // used only by this reader; the synchronous state's context leaves it out.
                var context = new nQueueReaderContext(listener, consumer.filter, consumer.windowSize);
                iterator = queue.createAsyncTransactionalReader(context);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                throw new NotSupportedException();
            }

            public override void Dispose()
            {
                iterator.close();
            }

            #endregion
        }
    }
}
