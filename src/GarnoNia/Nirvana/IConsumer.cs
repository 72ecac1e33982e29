/*
 * Delivers messages from one destination either by pulling from a synchronous reader with a
 * timeout or by raising MessageReceived.
 */
using System;
using System.Collections.Generic;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public interface IConsumer
    {
        IEnumerable<IMessage> GetSynchronousReader(TimeSpan timeout);
        event EventHandler<MessageEventArgs> MessageReceived;
        IDestination Destination { get; }
    }
}
