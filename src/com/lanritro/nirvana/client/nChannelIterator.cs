using System;
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;
namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// A class to provide the ability to iterate over a set of events
    /// </summary>
    public class nChannelIterator
    {
        private readonly nChannel myChannel;
        private readonly String mySelector;
        private long currentIdx;
        private List<nPublished> myWindow;
        private long myStartEID;
        private readonly long myNamedId = -1;
        private readonly nUnackedEventsManager unackedEventsManager;
        private bool firstReq = true;
        /// <summary>
        /// Any non-zero wait below this many milliseconds is raised to it, except the wait-forever
        /// value.
        /// </summary>
        private static readonly long LEAST_EVENT_RETRIEVE_TIMEOUT = 1000;
        /// <summary>
        /// -1 asks the server to hold the request until an event arrives.
        /// </summary>
        private static readonly long WAIT_TILL_RECEIVED = -1;

        internal nChannelIterator(nChannel aChannel, long startEid, String selector, nNamedObject name)
        {
            myStartEID = startEid;
            myChannel = aChannel;
            // The cursor sits one below the start, because the server returns the event after
            // currentIdx. For example, a start of 0 gives -1, which yields EID 0 first.
            currentIdx = startEid - 1;
            mySelector = selector;
            if (name != null)
            {
                myNamedId = name.id;
                unackedEventsManager = name.getUnackedEventsManager();
            }
            // The first request, with mode 5, opens the iteration on the server. A failure here is
            // only logged, so the iterator is still built and the error shows up on the first
            // read.
            nChannelIterate ci = new nChannelIterate(myChannel.getChannelAttributes().myAttributes, 0, 0, 5, selector, myNamedId, myChannel.myChannel.mySession.myServerSessionId);
            try
            {
                myChannel.myChannel.writeEvent(ci);
            }
            catch (Exception e)
            {
                fLogger.println(fLogger.sWarning, e);
            }
        }

        /// <summary>
        /// Get the first event based on any defined criteria
        /// </summary>
        /// <returns>The first available event</returns>
        public nConsumeEvent getFirst()
        {
            if (firstReq)
            {
                firstReq = false;
            }
            myWindow = null;
            // Mode 0 fetches the first event from myStartEID. The current position, and not
            // myStartEID, is then moved to that event.
            nChannelIterate ci = new nChannelIterate(myChannel.getChannelAttributes().myAttributes,
                                                     myStartEID, 0, 0, mySelector, myNamedId, myChannel.myChannel.mySession.myServerSessionId);
            nEvent resp = myChannel.myChannel.writeEvent(ci);
            return handleResponse(resp);
        }

        /// <summary>
        /// Get the last event based on any defined criteria
        /// </summary>
        /// <returns>The last available event</returns>
        public nConsumeEvent getLast()
        {
            if (firstReq)
            {
                firstReq = false;
            }
            myWindow = null;
            // Mode 1 fetches the last event. The window is cleared just as getFirst clears it.
            nChannelIterate ci = new nChannelIterate(myChannel.getChannelAttributes().myAttributes,
                                                     myStartEID, 0, 1, mySelector, myNamedId, myChannel.myChannel.mySession.myServerSessionId);
            nEvent resp = myChannel.myChannel.writeEvent(ci);
            return handleResponse(resp);
        }

        /// <summary>
        /// Get the next event based on any defined criteria
        /// </summary>
        /// <returns>The next defined event</returns>
        public nConsumeEvent getNext()
        {
            return getNext(WAIT_TILL_RECEIVED);
        }


        /// <summary>
        /// Get the previous event based on any defined criteria
        /// </summary>
        /// <returns>The previous defined event</returns>
        public nConsumeEvent getPrev()
        {
            // getPrev asks for the event before currentIdx. Before any other request the cursor
            // still sits one below the start, so it is bumped to the start EID first.
            if (firstReq)
            {
                firstReq = false;
                currentIdx++;
            }
            myWindow = null;
            // Mode 3 with -1 steps back from currentIdx.
            nChannelIterate ci = new nChannelIterate(myChannel.getChannelAttributes().myAttributes, currentIdx, -1, 3, mySelector, myNamedId, myChannel.myChannel.mySession.myServerSessionId);
            nEvent resp = myChannel.myChannel.writeEvent(ci);
            return handleResponse(resp);
        }


        /// <summary>
        /// Get the next event at defined time limit, should the event not occur in that time period, it will return null.
        /// </summary>
        /// <param name="timeout">The time limit to wait for new events in milliseconds. Minimum is 1000 ms.</param>
        /// <returns>The next defined event</returns>
        public nConsumeEvent getNext(long timeout)
        {
            List<nConsumeEvent> events = getNextEvents(1, timeout);
            if (events != null && events.Count > 0)
            {
                return events[0];
            }
            return null;
        }

        /// <summary>
        /// Get all the next events based on any defined criteria
        /// </summary>
        /// <remarks>An event queue of maximum specified capacity</remarks>
        /// <param name="prefetchSize">The maximum capacity of event queue</param>
        /// <returns>The list of newly acquired events if available, else null</returns>
        public List<nConsumeEvent> getNextEvents(int prefetchSize)
        {
            return getNextEvents(prefetchSize, WAIT_TILL_RECEIVED);
        }

        /// <summary>
        /// Get all the next events at a defined time limit, should no events occur in that time period, it will return null.
        /// </summary> 
        /// <remarks>An event queue of maximum specified capacity</remarks>
        /// <param name="timeout">The time limit to wait for new events in milliseconds. Minimum is 1000 ms.</param>
        /// <param name="prefetchSize">The maximum capacity of event queue</param>
        /// <returns>The list of newly acquired events if available, else null</returns>
        public List<nConsumeEvent> getNextEvents(int prefetchSize, long timeout)
        {
            if (prefetchSize < 1)
            {
                throw new nIllegalArgumentException("Prefetch size value is invalid: " + prefetchSize);
            }
            // For example, a timeout of 200 becomes 1000, while -1 stays -1 and waits for ever. A
            // timeout of 0 is also raised to 1000.
            if (timeout < LEAST_EVENT_RETRIEVE_TIMEOUT && timeout != WAIT_TILL_RECEIVED)
            {
                timeout = LEAST_EVENT_RETRIEVE_TIMEOUT;
            }
            nChannelIterate ci;
            // The request is built under the lock so that currentIdx is read consistently with
            // processEvent below, which moves it on.
            lock (this)
            {
                if (firstReq)
                {
                    firstReq = false;
                }
                ci = new nChannelIterate(myChannel.getChannelAttributes().myAttributes, currentIdx, timeout, 2, mySelector, myNamedId, myChannel.myChannel.mySession.myServerSessionId, prefetchSize);
            }
            var writeTimeout = timeout;
            // The local write wait is never shorter than the event wait, so the server's own
            // timeout response can arrive first. An infinite -1 is left as it is.
            if (timeout < nConstants.getEVENTWAIT() && timeout > -1)
            {
                writeTimeout = nConstants.getEVENTWAIT();
            }
            nEvent resp = myChannel.myChannel.writeEvent(ci, writeTimeout);
            lock (this)
            {
                var ret = resp as nChannelIterate;
                if (ret != null)
                {
                    var resultEvents = new List<nConsumeEvent>();
                    ci = ret;
                    // The single event comes first and the window after it. processEvent moves
                    // currentIdx each time, so the cursor ends on the last event returned.
                    if (ci.getEvent() != null)
                    {
                        resultEvents.Add(processEvent(ci.getEvent()));
                    }
                    if (ci.getEventWindow() != null)
                    {
                        foreach (var pub in ci.getEventWindow())
                        {
                            resultEvents.Add(processEvent(pub));
                        }
                    }
                    if (resultEvents.Count > 0)
                    {
                        return resultEvents;
                    }
                }
                else
                {
                    // Any non-iterate response is turned into its exception here. A null response,
                    // a wait that ended with no reply, passes through and null is returned below.
                    handleResponse(resp);
                }
                // A timeout that yields nothing returns null, as getNext(timeout) promises.
                return null;
            }
        }

        /// <summary>
        /// Perform the close request on the server
        /// </summary>
        public void close()
        {
            // Mode 6 closes the iteration on the server. The rollback only follows a close that
            // was sent without error; if the write throws, the exception is only logged.
            nChannelIterate ci = new nChannelIterate(myChannel.getChannelAttributes().myAttributes, 0, 0, 6, null, myNamedId, myChannel.myChannel.mySession.myServerSessionId);
            try
            {
                myChannel.myChannel.writeEvent(ci);
                rollback();
            }
            catch (Exception e)
            {
                fLogger.println(fLogger.sWarning, e);
            }
        }

        private nConsumeEvent processEvent(nPublished pub)
        {
            currentIdx = pub.getEID();
            nConsumeEvent ce = myChannel.nPublishedTonConsumeEvent(pub);
            ce.setChannel(myChannel.myChannel);
            ce.setNameId(myNamedId);
            if (unackedEventsManager != null)
                unackedEventsManager.receivedEvent(ce);
            return ce;
        }

        private void rollback()
        {
            if (myNamedId == -1)
            {
                return;
            }

            if (unackedEventsManager == null)
            {
                fLogger.log.report(fLogger.sLog, "Unacknowledged events manager is not present, rollback will not be performed.");
                return;
            }

            // long.MaxValue with true collects every unacked EID that is tracked, so that all
            // events delivered through this iterator and still unacked are rolled back on close.
            var ids = unackedEventsManager.getEventIds(long.MaxValue, true);
            if (ids == null || ids.Length == 0)
            {
                return;
            }

            myChannel.myChannel.sendNamedRollback(long.MaxValue, ids, myNamedId, true, true);
            // Local tracking is cleared only after the rollback is sent, so if the send throws the
            // ids stay tracked.
            unackedEventsManager.removeEids(ids);
        }

        protected nConsumeEvent handleResponse(nEvent resp)
        {
            if (resp == null)
            {
                return null;
            }
            if (resp is nChannelIterate)
            {
                nChannelIterate ret = (nChannelIterate)resp;
                nPublished pub = ret.getEvent();
                if (pub != null)
                {
                    currentIdx = pub.getEID();
                    nConsumeEvent ret_ev = myChannel.nPublishedTonConsumeEvent(pub);
                    ret_ev.setChannel(myChannel.myChannel);
                    ret_ev.setNameId(myNamedId);
                    if (unackedEventsManager != null)
                        unackedEventsManager.receivedEvent(ret_ev);
                    return ret_ev;

                }
                return null;
            }
            if (resp is nSecurity)
            {
                nSecurity nsec = (nSecurity)resp;
                throw new nSecurityException(nsec.getMessage());
            }
            if (resp is nExceptionEvent)
            {
                nExceptionEvent exc = (nExceptionEvent)resp;
                nBaseClientException ex = nExceptionFactory.getException(
                    exc.getExceptionId(), exc.getMessage());
                // Only channel-not-found, realm-not-found and selector errors come through as
                // themselves; every other server exception becomes an unexpected-response error.
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
                if (ex is nRealmNotFoundException)
                {
                    throw ex;
                }
                if (ex is nSelectorParserException)
                {
                    throw ex;
                }
            }
            throw new nUnexpectedResponseException("channelIterator - "
                                                   + resp);
        }
    }
}
