using System;
using System.IO;
using com.lanritro.nirvana.client;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;
namespace com.lanritro.nirvana.client
{
    public static class MapMessage
    {
        /// <summary>
        /// Extension method to convert an nConsumeEvent to a nEventProperties object
        /// </summary>
        /// <param name="evt">Event to read the payload from</param>
        /// <returns>Event properties stored in the event payload</returns>
        /// <exception cref="nIllegalArgumentException">If the event is not a JMS MapMessage</exception>
        public static nEventProperties getPayloadAsDictionary(this nConsumeEvent evt)
        {
            // Only events whose header message type is the map message type are read as a map
            // payload; any other type is rejected before the payload is touched.
            if (evt.getHeader().getMessageType() != nEventAttributes.MapMessageType)
            {
                throw new nIllegalArgumentException("Not a JMS Map Message");
            }
            try
            {
                byte[] result = evt.getEventData();
                MemoryStream stream = new MemoryStream(result);
                // The payload is read through a stream bounded at 1000000, so the dictionary must
                // fit within that limit.
                fEventInputStream istream = new fEventInputStream(stream, 1000000, true);
                fEventDictionary properties = new fEventDictionary();
                properties.readExternal(istream);
                return new nEventProperties(properties);
            }
            catch (Exception cnfe)
            {
                // Any failure while reading the dictionary yields null rather than an exception,
                // so callers must check for null.
                return null;
            }
        }
    }
}
