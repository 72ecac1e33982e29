/*
 * Consumers are declared through CreateConsumer and then subscribed together by Execute; the batch
 * is disposable.
 */
using System;

namespace GarnoNia.Nirvana
{
    public interface IBatchedSubscription : IDisposable
    {
        IConsumer CreateConsumer(string name, string filter = null, long eventId = 0, bool subscribeToPurge = false);
        void Execute();
    }
}
