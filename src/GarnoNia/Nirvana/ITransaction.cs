/*
 * Sends messages inside a disposable transaction that is then committed or rolled back.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public interface ITransaction : IDisposable
    {
        void Send(IMessage message);
        void Commit();
        void Rollback();
    }
}
