/*
 * Describes a sent or received message: payload, tag, destination name, id, publisher and
 * subscriber details, timestamp and properties. The subscriber fields, TTL and the persistent flag
 * can be set, while the redelivery count and redelivered flag are read-only.
 */
using System;
using System.Collections.Generic;

namespace GarnoNia.Nirvana
{
    public interface IMessage
    {
        byte[] Payload { get; }
        string Tag { get; }
        string Destination { get; }
        long Id { get; }

        IEnumerable<string> SubscriberNames { get; set; }
        byte[] SubscriberHost { get; set; }

        byte[] PublisherHost { get; }
        byte[] PublisherName { get; }

        TimeSpan Timestamp { get; }
        IProperties Properties { get; }

        long TTL { get; set; }
        bool Persistent { get; set; }
        int RedeliveryCount {get;}
        bool Redelivered { get; }
        
    }
}
