/*
 * Publishes to and purges one channel, naming its topic destination after the channel. Plain sends
 * publish on the channel directly. Sends inside a transaction from CreateTransaction go through
 * that transaction's handle instead.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    internal class ChannelProducer : Producer
    {
        private readonly nChannel channel;        
        
        public ChannelProducer(nChannel channel) : base(new Destination(channel.getName(), DestinationType.Topic))
        {
            this.channel = channel;
        }

        public override ITransaction CreateTransaction(TimeSpan commitTimeout)
        {
            return new Tx(channel, commitTimeout);        
        }

        protected override void OnSend(nConsumeEvent evt)
        {
            channel.publish(evt);
        }

        public override void Purge(long eventId)
        {
            channel.purgeEvent(eventId);
        }

        public override void Purge(long eventId, bool purgeJoins)
        {
            channel.purgeEvent(eventId, purgeJoins);
        }

        public override void Purge()
        {
            // With no range given, the purge covers event ids 0 through the channel's last event
            // id as read at the time of the call, so events published after that read fall outside
            // it.
            channel.purgeEvents(0, channel.getLastEID());
        }

        public override void Purge(string filter)
        {
            channel.purgeEvents(0, channel.getLastEID(), filter);
        }

        public override void Purge(long startId, long endId)
        {
            channel.purgeEvents(startId, endId);
        }

        public override void Purge(long startId, long endId, string filter)
        {
            channel.purgeEvents(startId, endId, filter);
        }


        private class Tx : Transaction
        {
            public Tx(nChannel channel, TimeSpan timeout) : base(channel, timeout)
            {
            }

            /// <summary>
            /// Publishes through the transaction handle rather than the channel.
            /// </summary>
            protected override void OnSend(nConsumeEvent evt)
            {
                tx.publish(evt);
            }            
        }
    }
}
