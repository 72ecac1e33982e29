/*
 * Exposes a topic subscription through IConsumer using event delivery only. The constructor wires
 * a listener that raises MessageReceived, then bundles that listener with the name, filter and
 * start event id into subscription attributes that other code reads through the internal field.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class BatchedTopicConsumer : IConsumer
    {
        private readonly EventListener _listener;

        private readonly IDestination _destination;

        internal readonly nSubscriptionAttributes _attributes;

        public BatchedTopicConsumer(string name, string filter, long eventId, bool subscribeToPurge)
        {
            // The lambda reads MessageReceived when each event arrives, so handlers added after
            // construction still fire, and ?. skips the call when no handler is attached.
            _listener = EventListenerFactory.Create(m => MessageReceived?.Invoke(this, m), subscribeToPurge);
            _destination = new Destination(name, DestinationType.Topic);
            _attributes = new nSubscriptionAttributes(name, filter, eventId, _listener);
        }

        #region IConsumer Members

        public IDestination Destination => _destination;

        public IEnumerable<IMessage> GetSynchronousReader(TimeSpan timeout)
        {
            throw new NotSupportedException("Batched topic consumers don't support synchronous readers");
        }

        public event EventHandler<MessageEventArgs> MessageReceived;

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_attributes.Channel != null)
            {
                _attributes.Channel.removeSubscriber(_listener);
            }
        }

        #endregion
    }
}
