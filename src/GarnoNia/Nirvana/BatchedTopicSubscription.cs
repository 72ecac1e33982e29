/*
 * Collects topic consumers and subscribes all of them in one session request. CreateConsumer only
 * builds and records each consumer; nothing reaches the session until Execute sends every recorded
 * consumer's attributes together. Dispose disposes every consumer, and later calls then throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    internal class BatchedTopicSubscription : IBatchedSubscription
    {
        private readonly List<BatchedTopicConsumer> _consumers = new List<BatchedTopicConsumer>();
        private readonly nSession _session;
        private bool _disposed;

        
        public BatchedTopicSubscription(nSession session)
        {
            _session = session;
        }

        public IConsumer CreateConsumer( string name, string filter, long eventId, bool subscribeToPurge)
        {
            // An empty name is rejected the same way as null, with ArgumentNullException.
            if( string.IsNullOrEmpty(name) )
                throw new ArgumentNullException("name");
            CheckIsNotDisposed();
            var consumer = new BatchedTopicConsumer( name, filter, eventId, subscribeToPurge );
            _consumers.Add( consumer );
            return consumer;
        }

        
        public void Execute()
        {
            CheckIsNotDisposed();
            var attributes = _consumers.Select(c => c._attributes).ToArray();
            // One call subscribes all the consumers. The first result that carries an exception is
            // rethrown, and the results after it are not checked.
            var results = _session.subscribe(attributes);
            foreach (var subscription in results)
            {
                if (subscription.Exception != null)
                    throw subscription.Exception;
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                foreach (var consumer in _consumers)
                {
                    consumer.Dispose();
                }
                _consumers.Clear();
                _disposed = true;
            }
        }

        private void CheckIsNotDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException("BatchedTopicSubscription");
        }
    }
}
