/*
 * Base for producers. Send converts each message into a consume event and hands it to the
 * subclass's OnSend. The parameterless CreateTransaction delegates to the overload that takes a
 * timeout.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    internal abstract class Producer : IProducer 
    {
        private readonly IDestination destination;
    
        public IDestination Destination
        {
            get { return destination; }
        }

        protected Producer(IDestination destination)
        {
            this.destination = destination;
        }

        public ITransaction CreateTransaction()
        {
            // With TimeSpan.Zero as the commit timeout, Transaction passes 0 milliseconds to the
            // library.
            return CreateTransaction(TimeSpan.Zero);
        }

        public abstract ITransaction CreateTransaction(TimeSpan commitTimeout);
    
        public abstract void Purge(long eventId);
        public abstract void Purge(long eventId, bool purgeJoins);
        public abstract void Purge();
        public abstract void Purge(string filter);
        public abstract void Purge(long startId, long endId);
        public abstract void Purge(long startId, long endId, string filter);

        public void Send(IMessage message)
        {
            nConsumeEvent evt = message.ToConsumeEvent();
            OnSend(evt);
        }

        protected abstract void OnSend(nConsumeEvent evt);
    
    }
}
