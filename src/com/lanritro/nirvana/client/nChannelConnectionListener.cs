/*
 * Notified when a connection joins a channel, with its id, subjects, filter, protocol and
 * subscriber name, and when it leaves.
 */
using System;

namespace com.lanritro.nirvana.client
{
    public interface nChannelConnectionListener
    {
        void newConnection(String connectionId, String[] subject, String filter, String protocol, String subscriberName);

        void delConnection(String connectionId);
    }
}
