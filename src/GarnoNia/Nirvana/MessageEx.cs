/*
 * Extension methods that recover the client event behind this library's wrapper types; any other
 * implementation of the interfaces gets NotSupportedException.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
	static class MessageEx
    {
        public static nConsumeEvent ToConsumeEvent(this IMessage message)
        {
            if (!(message is Message m))
            {
                throw new NotSupportedException();
            }

            return m.MyEvent;
        }

        public static nConsumeEvent ToConsumeEvent(this IRegisteredEvent message, bool replace)
        {
            if (!(message is RegisteredEvent evt))
            {
                throw new NotSupportedException();
            }
            // Returns the changed event, with replace passed through.
            return evt._evt.getChangedEvent(replace);
        }
    }
}
