/*
 * Internal interface that looks up channels, durables and queues by name and sends a consume event
 * to a data group.
 */
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    internal interface IOperationFixture
    {
        nChannel GetChannel(string name) ;
        nDurable GetDurable(nChannel channel, string name, DurableType durableType);
        nQueue GetQueue(string name);
        void Send(nConsumeEvent evt, nDataGroup dataGroup);
    }
}
