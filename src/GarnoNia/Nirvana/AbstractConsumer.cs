/*
 * Delivers one destination's messages in one of two modes, never both at once: pull, through an
 * enumerable reader, or push, through a single MessageReceived handler. Subclasses supply a State
 * for each mode, and current holds the live one. gate serializes every mode change and the commit
 * and rollback calls forwarded to that state. Starting a mode while current differs from inactive
 * throws InvalidOperationException, and ending a mode disposes its state and resets current to
 * inactive.
 */
using System;
using System.Collections.Generic;

namespace GarnoNia.Nirvana
{
    internal abstract class AbstractConsumer 
    {
        private readonly IDestination destination;
        private readonly State inactive;

        private State current;
        /// <summary>
        /// Kept so that remove accepts only the delegate that add registered.
        /// </summary>
        private EventHandler<MessageEventArgs> subscription;
        private readonly object gate = new object();

        protected readonly bool SubscribeToPurge;

        protected AbstractConsumer(string name, DestinationType type, bool subscribeToPurge)
        {
            SubscribeToPurge = subscribeToPurge;
            destination = new Destination(name, type);
        }

        public IDestination Destination
        {
            get { return destination; }
        }
    
        /// <summary>
        /// This is an iterator method, so none of its body runs until enumeration starts, including
        /// the busy check. A TimeoutException from the state ends the sequence quietly instead of
        /// reaching the caller.
        /// </summary>
        public IEnumerable<IMessage> GetSynchronousReader(TimeSpan timeout)
        {      
            lock (gate)
            {
                if (current != inactive)
                {
                    throw new InvalidOperationException("channel is already active");
                }
                // The state is disposed when the sequence ends or when the enumerator is disposed
                // early, which releases what the subclass opened for it.
                using (State state = CreateSynchronousState(timeout))
                {
                    current = state;
                    try
                    {
                    while (true)
                    {
                        IMessage message;
                        try
                        {
                            message = state.GetNext();
                        }
                        catch (TimeoutException)
                        {
                            break;
                        }
                        yield return message;
                    }
                    }
                    finally
                    {
                        // The reader has ended, by a timeout or by the caller: the consumer is idle again.
                        current = inactive;
                    }
                }
            }
        }

        protected abstract State CreateSynchronousState( TimeSpan timeout );
        protected abstract State CreateAsynchronousState(Action<MessageEventArgs> callback);
    
        public event EventHandler<MessageEventArgs> MessageReceived
        {
            add
            {
                lock (gate)
                {
                    if( current != inactive )
                        throw new InvalidOperationException("channel is already active");
                    subscription = value;
                    // The wrapper raises each message with this consumer as the sender.
                    current = CreateAsynchronousState(args => value(this, args));
                }
            }
            remove
            {
                lock (gate)
                {
                    // Passing a different delegate leaves the active subscription running.
                    if( value != subscription )
                        return; // silently ignore
                    // current is reset inside the block, but the using still disposes the state it
                    // captured on entry, which detaches the push source.
                    using( current )
                    {
                        current = inactive;
                        subscription = null;
                    }
                }
            }
        }

        /// <summary>
        /// Forwarded to the live state; the non-transactional states throw
        /// InvalidOperationException here.
        /// </summary>
        public void Commit()
        {
            lock(gate)
            {
                current.Commit();
            }
        }

        public void Commit(IMessage message)
        {
            lock (gate)
            {
                current.Commit(message);
            }
        }

        public void Rollback()
        {
            lock (gate)
            {
                current.Rollback();
            }
        }

        public void Rollback(IMessage message)
        {
            lock (gate)
            {
                current.Rollback(message);
            }
        }
    }
}
