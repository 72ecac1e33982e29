/*
 * Sends registered events as a batch; replace defaults to false.
 */
namespace GarnoNia.Nirvana
{
    public interface IRegisteredEventBatch
    {
        void Send(IRegisteredEvent re, bool replace = false);
    }
}
