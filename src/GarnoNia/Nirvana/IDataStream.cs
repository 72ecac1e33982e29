/*
 * A named stream with a subject; Send does not wait for a response by default.
 */
namespace GarnoNia.Nirvana
{
    public interface IDataStream
    {
        string Name { get; }
        string Subject { get; }
        void Send(IMessage message, bool waitForResponse = false);
    }
}
