/*
 * Reads a topic through a durable subscription, either by pulling events or by having them pushed,
 * with explicit acknowledge and rollback. The constructor resolves the channel and durable once
 * through the fixture, and AbstractConsumer asks for a Synchronous or Asynchronous state. Both
 * states run Commit and Rollback against that durable by event identifier. The synchronous state
 * remembers the last event GetNext returned, while the asynchronous one uses the listener's
 * LastEvent, which the listener sets before it invokes the callback.
 */
#region Using Directives

using System;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class DurableTopicConsumer : AbstractConsumer, ITransactionalConsumer
    {
        private readonly IOperationFixture fixture;
        private readonly string filter;
        private readonly nChannel channel;
        private readonly nDurable durable;

        public DurableTopicConsumer(
            IOperationFixture fixture, string name, string durableName, DurableType durableType, string filter,
            bool subscribeToPurge)
            : base(name, DestinationType.Topic, subscribeToPurge)
        {
            this.fixture = fixture;
            // Destination is filled in by the base constructor, which runs first, so its name is
            // ready for the channel lookup; the durable is then looked up on that channel.
            channel = fixture.GetChannel(Destination.Name);
            durable = fixture.GetDurable(channel, durableName, durableType);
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

        /// <summary>
        /// Pull-mode state that owns an iterator over the durable, opened in the constructor and
        /// closed in Dispose.
        /// </summary>
        private class Synchronous : State
        {
            #region Class Members

            private readonly DurableTopicConsumer _consumer;
            private readonly TimeSpan timeout;
            private readonly nChannelIterator iterator;
            /// <summary>
            /// The last event handed out by GetNext. Commit() and Rollback() act on it and throw
            /// InvalidOperationException until a first event has been read.
            /// </summary>
            private nConsumeEvent lastEvent;

            #endregion

            #region Construction

            public Synchronous(DurableTopicConsumer consumer, TimeSpan timeout)
            {
                _consumer = consumer;
                this.timeout = timeout;
                iterator = consumer.channel.createIterator(consumer.durable, consumer.filter);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                nConsumeEvent evt = null;
                try
                {
                    // A zero timeout means waiting without limit: each call blocks for the
                    // library's EVENTWAIT period and repeats until an event arrives.
                    if (timeout == TimeSpan.Zero)
                    {
                        while (evt == null)
                        {
                            evt = iterator.getNext(nConstants.getEVENTWAIT());
                        }

                        lastEvent = evt;
                        return new Message(evt);
                    }

                    // Otherwise there is a single wait of the timeout in whole milliseconds,
                    // truncated by the cast (2.7 ms passes 2). A null result means nothing arrived
                    // in time.
                    evt = iterator.getNext((long)timeout.TotalMilliseconds);

                    if (evt == null)
                    {
                        throw new TimeoutException();
                    }

                    lastEvent = evt;
                    return new Message(evt);
                }
                catch (nRequestTimedOutException)
                {
                    // A timed-out request from the library surfaces as the same TimeoutException
                    // as an empty wait, so callers handle one type.
                    throw new TimeoutException();
                }
                catch (nSecurityException)
                {
                    // A security failure from the client is rethrown as
                    // CommitRollbackRequiredException, and the original exception is not kept as
                    // the inner exception.
                    throw new nirvana.Ex.Public.Exceptions.CommitRollbackRequiredException();
                }
            }

            public override void Commit()
            {
                if (lastEvent == null)
                {
                    throw new InvalidOperationException();
                }

                // lastEvent is not cleared after acknowledging, so a second Commit sends the same
                // identifier again.
                _consumer.durable.acknowledge(lastEvent.getEventIdentifier(), true);
            }

            public override void Commit(IMessage msg)
            {
                if (msg == null)
                {
                    throw new InvalidOperationException();
                }

                // MessageEx turns the message back into its consume event, so any message read
                // earlier, and not only the last one, can be acknowledged by its identifier.
                nConsumeEvent evt = MessageEx.ToConsumeEvent(msg);
                _consumer.durable.acknowledge(evt.getEventIdentifier(), true);
            }

            public override void Rollback()
            {
                if (lastEvent == null)
                {
                    throw new InvalidOperationException();
                }

                _consumer.durable.rollback(lastEvent.getEventIdentifier(), true);
            }

            public override void Rollback(IMessage msg)
            {
                if (msg == null)
                {
                    throw new InvalidOperationException();
                }

                nConsumeEvent evt = MessageEx.ToConsumeEvent(msg);
                _consumer.durable.rollback(evt.getEventIdentifier(), true);
            }

            public override void Dispose()
            {
                iterator.close();
            }

            #endregion
        }

        /// <summary>
        /// Push-mode state that subscribes a listener on the durable in the constructor and removes
        /// it in Dispose. GetNext is unavailable here.
        /// </summary>
        private class Asynchronous : State
        {
            #region Class Members

            private readonly DurableTopicConsumer _consumer;
            private readonly Action<MessageEventArgs> callback;
            private readonly EventListener listener;
            private bool receivedPriority;

            #endregion

            #region Construction

            public Asynchronous(DurableTopicConsumer consumer, Action<MessageEventArgs> callback)
            {
                _consumer = consumer;
                this.callback = callback;
                listener = EventListenerFactory.Create(callback, consumer.SubscribeToPurge);
                // Passed to addSubscriber as false, so delivery on the caller's thread is not
                // requested.
                const bool useCallerThread = false;
                consumer.channel.addSubscriber(listener, consumer.durable, consumer.filter, useCallerThread);
            }

            #endregion

            #region Overrides

            public override IMessage GetNext()
            {
                throw new NotSupportedException();
            }

            public override void Commit()
            {
                // The listener sets LastEvent just before invoking the callback, so a Commit made
                // inside the callback acknowledges the event being handled.
                if (listener.LastEvent == null)
                {
                    throw new InvalidOperationException();
                }

                _consumer.durable.acknowledge(listener.LastEvent.getEventIdentifier(), true);
            }

            public override void Commit(IMessage msg)
            {
                if (msg == null)
                {
                    throw new InvalidOperationException();
                }

                nConsumeEvent evt = MessageEx.ToConsumeEvent(msg);
                _consumer.durable.acknowledge(evt.getEventIdentifier(), true);
            }

            public override void Rollback()
            {
                // Same rule as Commit(): the most recently delivered event is rolled back, or
                // InvalidOperationException is thrown if none has arrived yet.
                if (listener.LastEvent == null)
                {
                    throw new InvalidOperationException();
                }

                _consumer.durable.rollback(listener.LastEvent.getEventIdentifier(), true);
            }

            public override void Rollback(IMessage msg)
            {
                if (msg == null)
                {
                    throw new InvalidOperationException();
                }

                nConsumeEvent evt = MessageEx.ToConsumeEvent(msg);
                _consumer.durable.rollback(evt.getEventIdentifier(), true);
            }

            public override void Dispose()
            {
                _consumer.channel.removeSubscriber(listener);
            }

            #endregion
        }
    }
}
