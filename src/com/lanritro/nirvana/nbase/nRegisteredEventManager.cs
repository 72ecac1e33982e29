/*
 * Keeps the most recent registered event for each value of a chosen primary-key property. When an
 * incoming event allows merging, its properties are layered over those of the stored event before
 * the result is stored and returned. Only events whose header is marked registered and that carry
 * properties are tracked; all others pass through update unchanged.
 */
namespace com.lanritro.nirvana.nbase
{
    using com.lanritro.foundation.collections;
    using com.lanritro.nirvana.client;

    internal class nRegisteredEventManager
    {
        private fSortedList<object, nConsumeEvent> myEvents;
        private string myPrimaryKey;

        public nRegisteredEventManager(string key)
        {
            myPrimaryKey = key;
            myEvents = new fSortedList<object, nConsumeEvent>();
        }

        public client.nConsumeEvent update(nConsumeEvent evt)
        {
            if (evt.getHeader() != null && evt.getHeader().isRegistered() && evt.getProperties() != null)
            {
                return processRegisteredEvent(evt);
            }
            return (client.nConsumeEvent)(object)evt;
        }

        private client.nConsumeEvent processRegisteredEvent(nConsumeEvent evt)
        {
            nEventProperties properties = evt.getProperties();
            object key = properties.get(myPrimaryKey);
            // Events lacking the primary-key property are returned as they are and never stored.
            if (key != null)
            {
                if (evt.getHeader().isAllowedMerge())
                {
                    nConsumeEvent oldEvent = myEvents.find(key);
                    if (oldEvent != null)
                    {
                        nEventProperties mp = new nEventProperties(oldEvent.getProperties(), true);
                        mp.merge(properties, true);
                        // The merged event takes the tag, data, TTL and persistence of the new
                        // event but the channel of the old one.
                        evt = nConsumeEventFactory.create(evt.getEventTag(), mp, evt.getEventData(), evt.getTTL(), evt.isPersistant());
                        evt.myChannel = oldEvent.myChannel;
                    }
                }
                // Removing before adding leaves the key mapped to the newest event.
                myEvents.Remove(key);
                myEvents.Add(key, evt);
            }
            return (client.nConsumeEvent)(object)evt;
        }
    }
}
