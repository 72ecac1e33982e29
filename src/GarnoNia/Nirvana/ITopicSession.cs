/*
 * Creates topic objects. Plain consumers take a filter and can start from an event id (0 by
 * default) and receive purge notices. It also creates producers, registered events identified by
 * topic and unique id, subscription batches, and send batches over several topics.
 */
using System;
using System.Collections.Generic;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public interface ITopicSession
    {
        IConsumer CreateConsumer(string name, string filter = null, long eventId = 0, bool subscribeToPurge = false);
        /// <summary>
        /// Durable and transactional consumers are returned as ITransactionalConsumer, so they
        /// support commit and rollback.
        /// </summary>
        ITransactionalConsumer CreateDurableConsumer(string name, string unique, DurableType durableType, string filter, bool subscribeToPurge = false);
        ITransactionalConsumer CreateTransactionalConsumer(string name, string unique, string filter = null, bool subscribeToPurge = false);
        IProducer CreateProducer(string name);

        IEnumerable<IProducer> CreateProducers(IEnumerable<String> names);
        
        IRegisteredEvent CreateRegisteredEvent(string topicName, string uniqueId, bool isTransactional = false);

        IBatchedSubscription CreateSubscriptionBatch();

        IBatch CreateBatch(string[] topics);
    }
}
