/*
 * Publishes to one destination, either directly or through transactions with an optional commit
 * timeout. It can also purge stored events by id, by id range, by filter or all at once.
 */
using System;
namespace GarnoNia.Nirvana
{
    public interface IProducer
    {
        ITransaction CreateTransaction();
        ITransaction CreateTransaction(TimeSpan commitTimeout);
        IDestination Destination { get; }
        void Send(IMessage message);

        void Purge(long eventId);
        void Purge(long eventId, bool purgeJoins);
        void Purge();
        void Purge(string filter);
        void Purge(long startId, long endId);
        void Purge(long startId, long endId, string filter);
    }
}
