/*
 * Extends the listener to also watch the channel for purges. Each purge is reported as
 * PurgeEventArgs, carrying the purged event ID range and the filter, through the shared callback.
 */
#region Using Directives

using System;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class PurgeEventListener : EventListener, nChannelWatcher
    {
        public PurgeEventListener(Action<MessageEventArgs> callback)
            : base(callback)
        {
        }

        public void purge(long startEID, long endEID, string filter)
        {
            var args = new PurgeEventArgs(startEID, endEID, filter);
            Callback(args);
        }
    }
}
