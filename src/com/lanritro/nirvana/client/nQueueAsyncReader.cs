using System;
using System.Linq;
using System.Timers;
namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Implements a queue series asynchronous reader, this class implements the
	/// publisher/subscriber model of messaging. You can set a selector to limit the
	/// events that are published to the reader.
	/// </summary>
        public class nQueueAsyncReader : nQueueReader   
	{
        /// <summary>
        /// All async readers share this reader id of -1.
        /// </summary>
        private static long ASYNC_READER_ID = -1;
        internal eventConsumerWrapper conWrapper;

        internal nQueueAsyncReader(nQueue aQueue, nQueueReaderContext aContext)
            : base(aQueue, aContext, ASYNC_READER_ID)
        {
            // An async reader needs a listener, because events are pushed to it rather than
            // pulled.
            if (aContext.getListener() == null)
            {
                throw new nIllegalArgumentException("Must supply an Event Listener");
            }
            try
            {
                conWrapper = new eventConsumerWrapper(this, aContext.getListener());
                aQueue.myChannel.addSubscriber(conWrapper, aContext.getSelector(), aContext.getWindow(), false);
            }
            catch (nChannelAlreadySubscribedException e)
            {
                // If a subscriber is already registered, the old one is removed and a new wrapper
                // is added in its place.
                com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sWarning, "Removing and adding subscriber for queue reader");
                // Remove the previous subscriber and readd it again..
                try
                {
                    aQueue.myChannel.removeSubscriber(aContext.getListener());
                    // We need to wait for the old subscriber to be closed properly.
                    System.Threading.Thread.Sleep(500);
                    // This replacement wrapper is assigned to conWrapper, so close later
                    // removes this one.
                    conWrapper = new eventConsumerWrapper(this, aContext.getListener());
                    aQueue.myChannel.addSubscriber(conWrapper, aContext.getSelector(), aContext.getWindow(), false);
                }
                catch (Exception)
                {
                    com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sWarning, e);
                    // If we cannot remove the previous subscriber then still continue.
                    com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sWarning, "Removing removing old subscriber and adding new for queue reader");
                }
            }
            catch (Exception e)
            {
                com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sWarning, e);
                // Security errors are rethrown as they are; every other failure is wrapped as an
                // argument exception.
                if (e is nSecurityException)
                {
                    throw e;
                }
                throw new nIllegalArgumentException("nQueueAsyncReader failed to initialise - " + e);
            }
        }

        /// <summary>
        /// Closes the queue reader and removes it from the channel 
        /// </summary>
        public override void close()
        {
            // The reader is marked closed before the subscriber is removed, so closed-state checks
            // fail from this point on.
            MYisClosed = true;
            myQueue.myChannel.removeSubscriber(conWrapper, true);
            eventsConsumed = false;
        }
        /// <summary>
        /// Pauses the reader, this is useful for preventing the consuming of events without removing the client
        /// </summary>
        public void pauseReader()
        {
            // Pausing works on the whole channel, so it affects every subscriber on that channel
            // and not just this reader.
            myQueue.getChannel().handleSubscriberPause(true);
        }

        /// <summary>
        /// Resumes reader if it was previously paused
        /// </summary>
        public void resumeReader()
        {
            myQueue.getChannel().handleSubscriberPause(false);
        }

        /// <summary>
        /// Checks if the reader is paused
        /// </summary>
        /// <returns>True if reader is paused, false otherwise</returns>
        public bool isPaused()
        {
            return myQueue.getChannel().isPaused;
        }

        /// <summary>
        /// Will destroy a reader without notifying the server, this method is only
        /// here for the Spring requirements.
        /// </summary>
        public override void closeLocally()
        {
            // Only a local flag is set; the server still sees the subscriber as registered.
            isClosedLocal = true;
        }

        internal class eventConsumerWrapper : nEventListener
        {
            readonly nEventListener listener;
            readonly nQueueAsyncReader reader;
            public eventConsumerWrapper(nQueueAsyncReader r, nEventListener a_listener)
            {
                listener = a_listener;
                reader = r;
            }

            public void go(nConsumeEvent evt)
            {
                // Each event is tagged with its reader so that later acknowledgement can reach the
                // right reader.
                evt.setQueueReader(reader);
                // Only this overload marks events as consumed; the signed and error overloads do
                // not.
                reader.eventsConsumed = true;
                listener.go(evt);
            }

            public void go(nConsumeEvent evt, Object signerDetails)
            {
                evt.setQueueReader(reader);
                listener.go(evt);
            }

            public void error(nConsumeEvent evt, sbyte[] signature, Exception reason)
            {
                evt.setQueueReader(reader);
                // The error path passes the event to the normal go handler, so the signature and
                // the reason are dropped.
                listener.go(evt);
            }
        }
	}
}
