/*
 * Bridges library event delivery to a callback. Each event is stored as LastEvent and then becomes
 * either a destination-deleted notice, when its ID is negative, or a message-arrived notice that
 * carries the delta flag from the event's attributes.
 */
#region Using Directives

using System;

using com.lanritro.nirvana.client;

#endregion

namespace GarnoNia.Nirvana
{
    internal class EventListener : nEventListener
    {
        protected readonly Action<MessageEventArgs> Callback;
        public nConsumeEvent LastEvent;

        public EventListener(Action<MessageEventArgs> callback)
        {
            Callback = callback;
        }

        void nEventListener.go(nConsumeEvent evt)
        {
            nEventAttributes attributes = evt.getAttributes();
            LastEvent = evt;
            MessageEventArgs args;
            if (evt.getEventID() < 0)
            {
                args = new DestinationDeletedEventArgs();
            }
            else
            {
                args = new MessageArrivedEventArgs(new Message(evt), attributes.isDelta());
            }

            Callback(args);
        }
    }
}
