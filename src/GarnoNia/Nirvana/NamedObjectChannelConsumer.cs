/*
 * Reads a topic through a named object without transactions, in pull or push form. The constructor
 * only stores the fixture, the named object name and the filter. Each state resolves the channel
 * and named durable through the fixture when it is created, so nothing is looked up until
 * AbstractConsumer asks for a state. The synchronous state reads through an iterator that it
 * closes on Dispose, and the asynchronous one subscribes a listener that it removes on Dispose.
 */
#region Using Directives

using System;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class NamedObjectChannelConsumer : AbstractConsumer
    {
        private readonly IOperationFixture fixture;
        private readonly string namedObject;
        private readonly string filter;

        public NamedObjectChannelConsumer(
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

        private class Synchronous : NonTransactionalState
        {
            #region Class Members

            private readonly TimeSpan timeout;
            private readonly nChannelIterator iterator;

            #endregion

            #region Construction

            public Synchronous(NamedObjectChannelConsumer consumer, TimeSpan timeout)
            {
                this.timeout = timeout;
                nChannel channel = consumer.fixture.GetChannel(consumer.Destination.Name);
                nDurable durable = consumer.fixture.GetDurable(channel, consumer.namedObject, DurableType.Named);
                iterator = channel.createIterator(durable, consumer.filter);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                nConsumeEvent evt = null;

                // A zero timeout keeps waiting one EVENTWAIT period at a time until an event
                // comes.
                if (timeout == TimeSpan.Zero)
                {
                    while (evt == null)
                    {
                        evt = iterator.getNext(nConstants.getEVENTWAIT());
                    }

                    return new Message(evt);
                }

                // A non-zero timeout gives one wait of the truncated millisecond count, and a null
                // result becomes TimeoutException. Unlike the durable topic state, library
                // exceptions are passed through here without being translated.
                evt = iterator.getNext((long)timeout.TotalMilliseconds);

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

            private readonly Action<MessageEventArgs> callback;
            private readonly EventListener listener;
            /// <summary>
            /// Kept so that Dispose removes the listener from the same channel it was added to.
            /// </summary>
            private readonly nChannel channel;

            #endregion

            #region Construction

            public Asynchronous(NamedObjectChannelConsumer consumer, Action<MessageEventArgs> callback)
            {
                this.callback = callback;
                listener = EventListenerFactory.Create(callback, consumer.SubscribeToPurge);
                channel = consumer.fixture.GetChannel(consumer.Destination.Name);
                nDurable durable = consumer.fixture.GetDurable(channel, consumer.namedObject, DurableType.Named);
                // This state passes true, asking for delivery on the caller's thread. The durable
                // topic state and the transactional named-object state both pass false.
                const bool useCallerThread = true;
                channel.addSubscriber(listener, durable, consumer.filter, useCallerThread);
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

            /// <summary>
            /// Sends a GivenPriorityEventArgs through the same callback that receives messages.
            /// </summary>
            public void havePriority()
            {
                callback(new GivenPriorityEventArgs());
            }

            #endregion
        }
    }
}
