/*
 * Consumes a topic through a named channel obtained from the fixture, applying the consumer's
 * filter in both modes. Pull mode opens a channel iterator with that filter and wraps each fetched
 * event in a Message. Push mode registers a listener with the filter and a starting event id, and
 * the listener calls back into the base class. Neither state supports commit or rollback, and
 * disposing either one releases its hold on the channel.
 */
using System;

namespace GarnoNia.Nirvana
{
    internal class BasicChannelConsumer : AbstractConsumer, IConsumer
    {    
        private readonly IOperationFixture fixture;
        private readonly string filter;
        private readonly long eventId;
    
        public BasicChannelConsumer( IOperationFixture fixture, string name, string filter, long eventId, bool subscribeToPurge ) : base( name, DestinationType.Topic, subscribeToPurge)
        {
            this.fixture = fixture;
            this.filter = filter;
            this.eventId = eventId;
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
            private readonly TimeSpan timeout;
            private readonly com.lanritro.nirvana.client.nChannelIterator iterator;

            public Synchronous( BasicChannelConsumer consumer, TimeSpan timeout )
            {
                this.timeout = timeout;
                var channel = consumer.fixture.GetChannel(consumer.Destination.Name);
                iterator = channel.createIterator( consumer.filter );
            }

            public override IMessage GetNext()
            {
                com.lanritro.nirvana.client.nConsumeEvent evt = null;
                // A zero timeout means waiting without end: getNext is retried with the library's
                // standard wait until an event arrives, so this branch never throws
                // TimeoutException.
                if (timeout == TimeSpan.Zero)
                {
                    while (evt == null)
                       evt = iterator.getNext(com.lanritro.nirvana.client.nConstants.getEVENTWAIT());
                    return new Message(evt);
                }
                else
                {
                    // Any other timeout is a single wait of its whole length in milliseconds; for
                    // example, 1.5 seconds gives 1500. A null result becomes TimeoutException,
                    // which ends the base reader's loop.
                    evt = iterator.getNext((long)timeout.TotalMilliseconds);
                    if (evt == null)
                        throw new TimeoutException();
                    return new Message(evt);
                }                    
            }

            public override void Dispose()
            {
                iterator.close();
            }
        }

        private class Asynchronous : NonTransactionalState
        {
            private readonly EventListener listener;
            private readonly com.lanritro.nirvana.client.nChannel channel;

            public Asynchronous( BasicChannelConsumer consumer, Action<MessageEventArgs> callback )
            {
                // Messages arrive through this listener, so GetNext below has nothing to return.
                listener = EventListenerFactory.Create(callback, consumer.SubscribeToPurge);
                channel = consumer.fixture.GetChannel( consumer.Destination.Name );
                channel.addSubscriber( listener, consumer.filter, consumer.eventId );
            }

            public override IMessage GetNext()
            {
                throw new NotSupportedException();
            }

            public override void Dispose()
            {
                channel.removeSubscriber(listener);
            }    
        }        
    }
}
