/*
 * Picks the listener type: with a purge subscription, the listener also forwards purge
 * notifications to the same callback.
 */
#region Using Directives

using System;

#endregion

namespace GarnoNia.Nirvana
{
    internal static class EventListenerFactory
    {
        public static EventListener Create(Action<MessageEventArgs> callback, bool subscribeToPurge)
        {
            return subscribeToPurge ? new PurgeEventListener(callback) : new EventListener(callback);
        }
    }
}
