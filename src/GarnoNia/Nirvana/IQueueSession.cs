/*
 * Creates queue consumers, either plain or transactional with a window size that defaults to 1. It
 * also creates producers, one at a time or from a list of names, and batches over several named
 * queues.
 */
using System;
using System.Collections.Generic;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public interface IQueueSession
    {
        IConsumer CreateConsumer(string name, string filter = null);
        ITransactionalConsumer CreateTransactionalConsumer(string name, string filter = null, Int32 windowSize = 1);
        IProducer CreateProducer(string name);

        IEnumerable<IProducer> CreateProducers(IEnumerable<String> names);

        IBatch CreateBatch(string[] queues);
    }
}
