using System;
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Reassembles fragmented events. The first fragment carries the total count, and the event is
    /// released when the fragment whose index equals that count arrives.
    /// </summary>
    [Obsolete("Message fragment is not supported in UM, hence this class is deprecated as of version 10.7 and will be removed in the subsequent release")]
    public class nQueueSyncFragmentReader : nQueueReader
    {
        internal nQueueSyncFragmentReader(nQueue queue, nQueueReaderContext aContext)
                : base(queue, aContext)
        {
        }

        /// <summary>
        /// Fragment state is shared by every pop on this reader, so only one fragmented event can
        /// be assembled at a time.
        /// </summary>
        private int buffSize;
        private int count;
        private List<nConsumeEvent> myEvents;

        /// <summary>
        /// Removes and returns the message at the head of the queue <p>
        /// In the following cases this method will return null immediately
        /// <li> The reader is in no wait mode, events are not available and a wait period= -1
        /// <li> The reader is is standard mode (guarantee or developer) and one event has been fetched previously but it hasn't been confirmed <p>
        /// If the reader is close or closed while a blocking pop is being called a nChannelClosedException or nReaderClosedException exception is thrown respectively. <p>
        /// To change the wait available on a timeout set a value for the eventWaitTime in the connection attributes returned from the queues connection
        /// </summary>
        /// <returns>The message at the head of the queue if a message is not available this call will block until one is or the EventWaitTime period expires</returns>
        public nConsumeEvent pop()
        {
            // A timeout of -1 returns at once when the queue is empty. This overload passes a null
            // selector rather than the one in the context.
            return pop(-1, null);
        }

        /// <summary>
        /// Removes and returns the message at the head of the queue <p>
        /// </summary> 
        /// <param name="timeout">the amount of time to wait for an event. If timeout = -1 and there is no event in the queue null is returned immediately. If timeout = 0 the timeout is the EventWaitTime period. If timeout > 0 the call blocks for that amount of time or until an event is available
        /// </summary> 
        /// <returns> The message at the head of the queue, if there is no message available this call will block for the timeout period
        /// 
        /// </returns>
        public nConsumeEvent pop(long timeout)
        {
            return pop(timeout, myContext.getSelector());
        }

        /// <summary>
        /// Removes and returns the message at the head of the queue <p>
        /// </summary> 
        /// <param name="timeout">the amount of time to wait for an event. If timeout = -1 and there is no event in the queue null is returned immediately. If timeout = 0 the timeout is the EventWaitTime period. If timeout > 0 the call blocks for that amount of time or until an event is available
        /// </summary> 
        /// <returns> The message at the head of the queue, if there is no message available this call will block for the timeout period
        /// 
        /// </returns>
        public nConsumeEvent pop(long timeout, string selector)
        {
            nConsumeEvent ret = actual_pop(timeout, selector);
            if (ret == null)
                return ret;

            nConsumeEvent aEvent = ret;

            if (ret.getProperties() != null)
            {
                if (ret.getProperties().containsKey("nrvpub.fragments"))
                {
                    // A new first fragment throws away any partly assembled event. Null is
                    // returned until the event is complete.
                    myEvents = new List<nConsumeEvent>();
                    count = ret.getProperties().getInt("nrvpub.fragments");
                    myEvents.Add(ret);
                    buffSize = ret.getEventData().Length;
                    return null;
                }
                else if (ret.getProperties().containsKey("nrvpub.fragementcount"))
                {
                    int index = ret.getProperties().getInt("nrvpub.fragementcount");
                    // A continuation fragment that arrives before a first fragment throws, because
                    // myEvents is still null.
                    if (index != count)
                    {
                        buffSize += ret.getEventData().Length;
                        myEvents.Add(ret);
                        return null;
                    }
                    myEvents.Add(ret);
                    buffSize += ret.getEventData().Length;
                    // Example: fragments of 100, 100 and 40 bytes give a buffSize of 240, and they
                    // are copied in the order they arrived.
                    byte[] data = new byte[buffSize];
                    int written = 0;
                    int myIndex;
                    nConsumeEvent curr;
                    for (myIndex = 0; myIndex < myEvents.Count(); myIndex++)
                    {
                        curr = myEvents.ElementAt(myIndex);
                        Array.Copy(curr.getEventData(), 0, data, written, curr.getEventData().Length);
                        written += curr.getEventData().Length;
                    }
                    nConsumeEvent maine = myEvents.ElementAt(0);
                    String tag = null;
                    if (maine.getProperties().containsKey("nrvpub.tag"))
                    {
                        tag = maine.getProperties().getString("nrvpub.tag");
                    }
                    // Without a tag the fragment keys are removed from the first fragment's
                    // properties, which changes that event as well.
                    if (tag == null)
                    {
                        var props = maine.getProperties();
                        props.remove("nrvpub.fragments");
                        props.remove("nrvpub.fragementcount");
                        aEvent = new nConsumeEvent(maine.getProperties(), data);
                    }
                    else
                    {
                        aEvent = new nConsumeEvent(tag, data);
                    }
                    // The assembled event takes the id of the last fragment.
                    aEvent.setEventID(ret.getEventID());
                }
            }
            return aEvent;
        }

        /// <summary>
        /// Removes and returns the events the head of the queue <p>
        /// In the following cases this method will return null immediately
        /// <li> The reader is in no wait mode, events are not available and a wait period= -1
        /// <li> The reader is is standard mode (guarantee or developer) and one event has been fetched previously but it hasn't been confirmed <p>
        /// If the reader is close or closed while a blocking pop is being called a nChannelClosedException or nReaderClosedException exception is thrown respectively. <p>
        ///  To change the wait available on a timeout set a value for the eventWaitTime in the connection attributes returned from the queues connection
        /// </summary>
        /// <param name="timeout">the max time to wait for events to arrive on the queue in ms
        /// 
        /// </param>
        /// <returns>A timestamp of the event at the head of the queue if a message is not available this call will block until one is or the EventWaitTime period expires</returns>
        /// <exception cref="InterruptedException"> </exception>
        /// <exception cref="nChannelClosedException">nIllegalStateException </exception>
        private nConsumeEvent actual_pop(long timeout, string selector)
        {
            lock (this)
            {

                testClosed();
                // Only the transactional fragment reader leaves what it pops pending for a commit.
                nPopQueue pop = new nPopQueue(myQueue.myChannel.getChannelAttributes().myAttributes, nPopQueue.Command.WAIT, myReaderUniqueId, selector, !(this is nQueueTransactionReader));
                pop.setTimeout(timeout);
                pop.setWindowSize(myContext.getWindow());
                long myTimeout = timeout;
                // When 0 < timeout < EVENTWAIT, the wait for the server's reply is extended to
                // EVENTWAIT + 20000 ms so that the server's own timeout expires first.
                if (timeout < nConstants.getEVENTWAIT() && timeout > 0) // Less
                    // than
                    // the
                    // eventwait
                    // time
                {
                    myTimeout = nConstants.getEVENTWAIT() + 20000;
                }
                try
                {
                    nEvent evt = myQueue.myChannel.writeEvent(pop, myTimeout);
                    if (evt is nPopQueue)
                    {
                        nPopQueue response = ((nPopQueue)evt);
                        nPublished event_Renamed =
                                response.getEvent();
                        if (event_Renamed != null)
                        {
                            eventsConsumed = true;
                            return nConsumeEventConverter.nPublishedTonConsumeEvent(event_Renamed);
                        }
                    }
                    else if (evt is nSecurity)
                    {
                        throw new nSecurityException(((nSecurity)evt).getMessage());
                    }
                    else if (evt is nExceptionEvent)
                    {
                        nExceptionEvent ev = (nExceptionEvent)evt;
                        nBaseClientException msg = nExceptionFactory.getException(ev.getExceptionId(), ev.getMessage());
                        throw new nIllegalStateException(msg.Message);
                    }
                }
                catch (nRequestTimedOutException)
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Only sets the closed flag. Nothing is sent to the server.
        /// </summary>
        public override void close()
        {
            MYisClosed = true;
        }

        public override void closeLocally()
        {
            isClosedLocal = true;
        }
    }
}
