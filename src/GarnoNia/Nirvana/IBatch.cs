/*
 * Collects messages, optionally for a named resource, and sends them together on Execute, which
 * waits for a response by default.
 */
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public interface IBatch
    {
        void Send(IMessage message);
        void Send(string resource, IMessage message);
        void Execute(bool waitForResponse = true);
    }
}
