/*
 * Adapts a client consume event to IMessage. Payload, tag, id and attribute getters read straight
 * from the wrapped nConsumeEvent in MyEvent, and the setters for TTL, persistence and subscriber
 * data write back into it. The constructors either wrap an event received from the client library
 * or build a new one from a tag, properties and data. Properties are wrapped once at construction
 * and cached. MyEvent is internal so that MessageEx can hand the underlying event back to the
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public class Message : IMessage
    {
        #region Constructors

        internal Message(nConsumeEvent evt)
        {
            MyEvent = evt;

            nEventProperties props = evt.getProperties();
            // A received event may have no properties; an empty read-only set is used then, so
            // Properties is not null for received messages.
            if (props != null)
            {
                IProperties p = new Properties(props);
                _properties = p;
            }
            else
            {
                _properties = new ReadOnlyProperties();
            }
        }

        /// <summary>
        /// Chains to the properties-and-tag constructor with new empty properties and an empty tag.
        /// </summary>
        public Message() : this(new Properties(), string.Empty) { }

        public Message(string tag, byte[] data)
        {
            MyEvent = new nConsumeEvent(tag, data);

            nEventProperties props = MyEvent.getProperties();
            if (props != null)
            {
                _properties = new Properties(props);
            }
        }

        public Message(Properties properties, byte[] data)
        {
            // The event is built from properties.Props, so the cached Properties instance is the
            // same one the event was built from.
            MyEvent = new nConsumeEvent(properties.Props, data);
            _properties = properties;
        }

        public Message(Properties properties, byte[] data, string tag)
        {
            MyEvent = new nConsumeEvent(tag, properties.Props, data);
            _properties = properties;
        }

        public Message(Properties properties, string tag)
        {
            MyEvent = new nConsumeEvent(properties.Props, tag);
            _properties = properties;
        }

        #endregion

        #region IMessage members

        public byte[] Payload
        {
            get { return MyEvent.getEventData(); }
        }

        public string Tag
        {
            get { return MyEvent.getEventTag(); }
        }

        public string Destination
        {
            get
            {
                var groupname = MyEvent.getDataGroupName();

                // A data group name takes precedence: an event in group prices reports prices, and
                // a null or empty group name falls back to the full channel name.
                if (!string.IsNullOrEmpty(groupname))
                {
                    return groupname;
                }

                return MyEvent.getFullChannelName();
            }
        }

        public long Id
        {
            get { return MyEvent.getEventID(); }
        }

        public IEnumerable<string> SubscriberNames
        {
            get
            {

                // Subscriber names arrive as byte arrays and are decoded as UTF-8 lazily, each
                // time the sequence is enumerated.
                return MyEvent.getAttributes().getSubscriberNames().Select(bytes => encoding.GetString(bytes, 0, bytes.Length));
            }
            set
            {
                // The sequence is copied to an array before it is handed to the event.
                var names = value.ToArray();
                MyEvent.setSubscriberNames(names);
            }
        }

        public byte[] SubscriberHost
        {
            get { return MyEvent.getAttributes().getSubscriberHost(); }
            set { MyEvent.getAttributes().setSubscriberHost(value); }
        }

        public IProperties Properties
        {
            get { return _properties; }
        }

        public byte[] PublisherHost
        {
            get
            {
                return MyEvent.getAttributes().getPublisherHost();
            }
        }

        public byte[] PublisherName
        {
            get { return MyEvent.getAttributes().getPublisherName(); }
        }

        public TimeSpan Timestamp
        {
            get
            {
                // The client library converts the milliseconds, and the Ticks of that value become
                // the length of the span.
                return new TimeSpan(nConstants.milliToDateTime(MyEvent.getAttributes().getTimestamp()).Ticks);
            }
        }

        public long TTL
        {
            get { return MyEvent.getTTL(); }
            set { MyEvent.setTTL(value); }
        }

        public bool Persistent
        {
            get { return MyEvent.isPersistant(); }
            set { MyEvent.setPersistant(value); }
        }

        public int RedeliveryCount
        {
            get
            {
                return MyEvent.getAttributes().getRedeliveredCount();
            }
        }

        public bool Redelivered
        {
            get
            {
                return MyEvent.getAttributes().isRedelivered();
            }
        }
        #endregion
        internal readonly nConsumeEvent MyEvent;
        /// <summary>
        /// Shared by all instances to decode subscriber names.
        /// </summary>
        private static UTF8Encoding encoding = new UTF8Encoding();
        private readonly IProperties _properties;
    }
}
