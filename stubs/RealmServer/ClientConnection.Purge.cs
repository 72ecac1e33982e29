// Stand-in for the realm server: purges and the last event id of a channel or queue.
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        /// <summary>
        /// A purge: on a queue its held events in the range (and selector) go; a channel's purge
        /// is answered with the request alone.
        /// </summary>
        private void handle(nPurge request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = find(request);
                if (channel == null)
                {
                    return;
                }
                if (channel.IsQueue)
                {
                    purgeQueue(channel, request);
                    return;
                }
            }
            send(request);
        }

        /// <summary>
        /// The last event id given on the channel or queue (-1 before the first) and the number
        /// of events it holds.
        /// </summary>
        private void handle(nGetLastEID request)
        {
            lock (myRealm.Lock)
            {
                Channel channel = find(request);
                if (channel == null)
                {
                    return;
                }
                request.setEID(channel.NextEid - 1);
                request.setEventCount(channel.Events.Count);
            }
            send(request);
        }
    }
}
