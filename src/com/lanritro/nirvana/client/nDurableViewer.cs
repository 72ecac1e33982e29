using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Used to iterate through a durable subscription or topic.
    /// </summary>

    public abstract class nDurableViewer {
        protected internal nDurable durable;

        public abstract void close();
        public abstract nConsumeEvent next();

        /// <summary>
        /// Writes through the owning durable's channel, so the durable must still hold a channel.
        /// </summary>
        internal nEvent writeEvent(nEvent eventToWrite)
        {
            return durable.channel.writeEvent(eventToWrite);
        }

        internal nDurableViewer(nDurable durable)
        {
            this.durable = durable;
        }
    }
}
