/*
 * Identifies a consumed event by its event ID alone. Instances are made through Builder, which
 * leaves the ID at 0 unless setEventId is called. Two tokens are equal, and hash alike, exactly
 * when their IDs match.
 */
using System;
namespace com.lanritro.nirvana.client
{
    public class nConsumeEventToken:System.IEquatable<nConsumeEventToken>
    {
        private long eventId;
        /// <summary>
        /// A builder class to create instances of tokens
        /// </summary>
        public class Builder
        {
            protected internal long eventId;
            public Builder setEventId(long eventId)
            {
                this.eventId = eventId;
                return this;
            }
            public nConsumeEventToken build()
            {
                return new nConsumeEventToken(this);
            }
        }

        private nConsumeEventToken(Builder builder)
        {
            // The builder's ID is copied at build time, so later setEventId calls on the same
            // builder leave tokens already built unchanged.
            this.eventId = builder.eventId;
        }

        /// <summary>
        /// Get the eventId of the consume event
        /// </summary>
        /// <returns>eventId</returns>
        public long getEventId()
        {
            return eventId;
        }

        public bool Equals(nConsumeEventToken other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return eventId == other.eventId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Only an object of exactly the same runtime type can be equal, so a subclass instance
            // with the same ID is not.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((nConsumeEventToken) obj);
        }

        public override int GetHashCode()
        {
            return eventId.GetHashCode();
        }
    }
}
