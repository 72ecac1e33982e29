/*
 * Reads a topic through a named object with explicit acknowledge and rollback, in pull or push
 * form. Each state resolves the channel and named durable through the fixture when it is created.
 * Commit acknowledges on the event object itself rather than through the durable. Rollback tears
 * down the reading setup and builds it again: the synchronous state reopens its iterator, and the
 * asynchronous one removes and re-adds its subscriber. The rollback overload that takes a message
 * does the same as the parameterless one.
 */
#region Using Directives

using System;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class TxNamedObjectChannelConsumer : AbstractConsumer, ITransactionalConsumer
    {
        private readonly IOperationFixture fixture;
        private readonly string namedObject;
        private readonly string filter;

        public TxNamedObjectChannelConsumer(
            IOperationFixture fixture, string name, string namedObject, string filter, bool subscribeToPurge)
            : base(name, DestinationType.Topic, subscribeToPurge)
        {
            this.fixture = fixture;
            this.namedObject = namedObject;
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

        private class Synchronous : State
        {
            #region Class Members

            private readonly TxNamedObjectChannelConsumer consumer;
            private readonly TimeSpan timeout;
            private readonly nChannel channel;
            private readonly nDurable namedObject;
            /// <summary>
            /// Not readonly, because Rollback replaces it with a fresh iterator.
            /// </summary>
            private nChannelIterator iterator;
            /// <summary>
            /// Written by GetNext on every exit, and holds null after a timeout or an exception.
            /// Commit() acknowledges this event.
            /// </summary>
            private nConsumeEvent lastEvent;

            #endregion

            #region Construction

            public Synchronous(TxNamedObjectChannelConsumer consumer, TimeSpan timeout)
            {
                this.consumer = consumer;
                this.timeout = timeout;
                channel = consumer.fixture.GetChannel(consumer.Destination.Name);
                namedObject = consumer.fixture.GetDurable(channel, consumer.namedObject, DurableType.Named);
                CreateIterator();
            }

            /// <summary>
            /// Shared by the constructor and Rollback, so both open the iterator with the same
            /// named object and filter.
            /// </summary>
            private void CreateIterator()
            {
                iterator = channel.createIterator(namedObject, consumer.filter);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                nConsumeEvent evt = null;

                try
                {
                    // A zero timeout loops on EVENTWAIT-length waits until an event arrives.
                    // Otherwise there is one wait of the truncated millisecond count, and a null
                    // result becomes TimeoutException.
                    if (timeout == TimeSpan.Zero)
                    {
                        while (evt == null)
                        {
                            evt = iterator.getNext(nConstants.getEVENTWAIT());
                        }

                        return new Message(evt);
                    }

                    evt = iterator.getNext((long)timeout.TotalMilliseconds);

                    if (evt == null)
                    {
                        throw new TimeoutException();
                    }

                    return new Message(evt);
                }
                finally
                {
                    // The finally block runs on return and on throw, so lastEvent reflects this
                    // call's outcome: the returned event, or null.
                    lastEvent = evt;
                }
            }

            public override void Dispose()
            {
                iterator.close();
            }

            public override void Commit()
            {
                lastEvent.ack();
            }

            public override void Commit(IMessage msg)
            {
                // The message is turned back into its consume event, so an earlier message can be
                // acknowledged, not just the last one.
                nConsumeEvent evt = MessageEx.ToConsumeEvent(msg);
                evt.ack();
            }

            public override void Rollback()
            {
                // The iterator is closed before it is discarded, and the field is cleared so that
                // a failure in CreateIterator leaves null rather than a closed iterator.
                iterator.close();
                iterator = null;
                CreateIterator();
            }

            public override void Rollback(IMessage msg)
            {
                // Rolls back by reopening the iterator; the message does not select which events
                // are affected.
                Rollback();
            }

            #endregion
        }

        private class Asynchronous : State
        {
            #region Class Members

            private readonly TxNamedObjectChannelConsumer consumer;
            private readonly Action<MessageEventArgs> callback;
            /// <summary>
            /// One listener instance is reused across rollbacks, so its LastEvent carries over
            /// after resubscribing.
            /// </summary>
            private readonly EventListener listener;
            private readonly nChannel channel;
            private readonly nDurable namedObject;

            #endregion

            #region Construction

            public Asynchronous(TxNamedObjectChannelConsumer consumer, Action<MessageEventArgs> callback)
            {
                this.consumer = consumer;
                this.callback = callback;
                listener = EventListenerFactory.Create(callback, consumer.SubscribeToPurge);
                channel = consumer.fixture.GetChannel(consumer.Destination.Name);
                namedObject = consumer.fixture.GetDurable(channel, consumer.namedObject, DurableType.Named);
                Subscribe();
            }

            private void Subscribe()
            {
                // false is passed for the caller-thread flag, as in the durable topic consumer's
                // push state.
                const bool useCallerThread = false;
                channel.addSubscriber(listener, namedObject, consumer.filter, useCallerThread);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                throw new NotSupportedException();
            }

            public override void Dispose()
            {
                channel.removeSubscriber(listener);
            }

            #endregion

            #region Public Methods

            public void havePriority()
            {
                // Forwards a GivenPriorityEventArgs to the same callback that receives messages.
                callback(new GivenPriorityEventArgs());
            }

            #endregion

            #region Overrides

            public override void Commit()
            {
                // The listener sets LastEvent before each callback, so a Commit() inside a handler
                // acknowledges the event being handled. With no event yet,
                // InvalidOperationException is thrown.
                if (listener.LastEvent == null)
                {
                    throw new InvalidOperationException();
                }

                listener.LastEvent.ack();
            }

            public override void Commit(IMessage msg)
            {
                nConsumeEvent evt = MessageEx.ToConsumeEvent(msg);
                evt.ack();
            }

            public override void Rollback()
            {
                // Re-registers the same listener with the same named object and filter through
                // Subscribe.
                channel.removeSubscriber(listener);
                Subscribe();
            }

            public override void Rollback(IMessage msg)
            {
                Rollback();
            }

            #endregion
        }
    }
}
