/*
 * A consumer whose received messages can be committed or rolled back, either with no argument or
 * for one given message.
 */
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public interface ITransactionalConsumer : IConsumer
    {
        void Commit();
        void Commit(IMessage message);

        void Rollback();
        void Rollback(IMessage message);
    }
}
