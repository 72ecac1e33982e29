using System.Collections.Generic;
using com.lanritro.nirvana.nbase.events;
using com.lanritro.nirvana.nbase;
using com.lanritro.foundation.fbase;
namespace com.lanritro.nirvana.client
{

    
    /// <summary>
    /// Synchronous reader that pulls events from a queue by request and reply; each pop sends one
    /// request and waits for the server's answer.
    /// </summary>
    public class nQueueSyncReader : nQueueReader
    {
        protected const long READER_CLOSE_TIMEOUT = 10000;
        /// <summary>
        /// When true the pop request asks the server to acknowledge events as they are read;
        /// transactional subclasses set it false.
        /// </summary>
        protected bool isAutoAck = true;
    
        internal nQueueSyncReader(nQueue queue, nQueueReaderContext aContext):base(queue, aContext)
        {
        }
    
        /// <summary>
        /// Pops the next event.If no event is available it will block until one is published<br><br>
        /// Can throw the following exceptions:<br>
        /// nSecurityException<br>
        /// nUnexpectedMessageException<br>
        /// nReaderClosedException<br>
        /// nIllegalStateException<br>
        /// </summary>
        /// <returns>the next event in the queue</returns>
        public nConsumeEvent pop()
        {
            // A timeout of -1 waits forever.
            return pop(-1,myContext.getSelector());
        }
        
        /// <summary>
        /// Pops an event from the queue<br>
        /// nSecurityException<br>
        /// nUnexpectedMessageException<br>
        /// nReaderClosedException<br>
        /// </summary>
        /// <param name="timeout">How long in ms to wait for an event to be published. -1 to wait forever</param>
        /// <returns>The next event in the queue or null if non if no event is published within the timeout period</returns>
        public nConsumeEvent pop(long timeout)
        {
            return pop(timeout,myContext.getSelector());
        }
    
        /// <summary>
        /// Pops a message off the queue waiting timeout ms for an event to be available. 
        /// If the reader has an existing selector it will be overridden by the selector specified to this method
        /// </summary>
        /// <param name="timeout">The amount of time to wait in ms for a message to be available</param>
        /// <param name="selector">The selector to override the current reader selector</param>
        /// <exception cref="nIllegalStateException"></exception>
        /// <exception cref="nSessionNotConnectedException"></exception>
        /// <exception cref="nChannelNotFoundException"></exception>
        /// <exception cref="nSecurityException"></exception>
        /// <exception cref="nReaderClosedException"></exception>
        /// <returns>The next event in the queue</returns>
        public nConsumeEvent pop(long timeout,string selector)
        {
            // A single pop is a batch of one; a null or empty batch becomes null.
            List<nConsumeEvent> result = popEvents(1, timeout, selector);
            if(result!=null && result.Count>0)
                return result[0];
            return null;
        }

        public List<nConsumeEvent> popEvents(int prefetchSize)
        {
            return popEvents(prefetchSize,-1,myContext.getSelector());            
        }

        public List<nConsumeEvent> popEvents(int prefetchSize,long timeout)
        {
            return popEvents(prefetchSize,timeout,myContext.getSelector());            
        }
        /// <summary>
        /// Returns null when nothing arrives in time, when the request times out, or when the reply
        /// is an unrecognised event type.
        /// </summary>
        public List<nConsumeEvent> popEvents(int prefetchSize,long timeout, string selector)
        {
            testClosed();
            // Zero or negative prefetch is rejected before anything is sent to the server.
            if (prefetchSize <= 0)
                throw new nIllegalArgumentException("Prefetch size value is invalid: " + prefetchSize);
            try
            {
                // Locking the reader keeps one request in flight per reader, so replies cannot be
                // matched to the wrong pop.
                lock(this)
                {
                    // Send read request
                    nPopQueue evt = new nPopQueue(myQueue.myChannel.getChannelAttributes().myAttributes,nPopQueue.Command.NEXT,myReaderUniqueId, selector,isAutoAck);
                    evt.setTimeout(timeout);
                    evt.setPrefetchSize(prefetchSize);
                    long responseTimeout = timeout;
                    // A short positive timeout is padded so the client waits longer than the
                    // server; for example 1000 ms below the event wait becomes the event wait plus
                    // 20000 ms. Zero and -1 are passed through unchanged.
                    if(timeout<nConstants.getEVENTWAIT() && timeout>0)
                    {
                        // Add buffer for wrapper event wait time
                        responseTimeout = nConstants.getEVENTWAIT() + 20000;
                    }
                    nEvent response = myQueue.myChannel.writeEvent(evt,responseTimeout);
                    if (response is nPopQueue)
                    {
                        // Return with event if present
                        nPopQueue read = (nPopQueue) response;
                        List<nConsumeEvent> results = new List<nConsumeEvent>();
                        nPublished[] recs = read.getEvents();
                        nPublished single = read.getEvent();
                        // A reply can carry a single event, an array, or both; the single event is
                        // added first.
                        if(single != null)
                        {
                            // Marks that events were taken so commit and rollback logic knows
                            // there is something outstanding.
                            eventsConsumed = true;
                            nConsumeEvent cEvt = nConsumeEventConverter.nPublishedTonConsumeEvent(single);
                            cEvt.setQueueReader(this);
                            results.Add(cEvt);
                        }
                        if(recs!=null)
                        {
                            eventsConsumed = true;
                            foreach (nPublished rec in recs)
                            {
                                nConsumeEvent cEvt = nConsumeEventConverter.nPublishedTonConsumeEvent(rec);
                                cEvt.setQueueReader(this);
                                results.Add(cEvt);
                            }
                        }
                        // An empty reply is reported as null, not as an empty list.
                        if(results.Count==0) return null;
                        return results;
                    }
                    else if (response is nSecurity)
                    {
                        throw new nSecurityException(((nSecurity) response).getMessage());
                    }
                    else if(response is nExceptionEvent)
                    {
                        nExceptionEvent evt2 = (nExceptionEvent) response;
                        nBaseClientException ex = nExceptionFactory.getException(evt2.getExceptionId(),evt2.getMessage());
                        // Server exceptions are rebuilt from their id, but only the message is
                        // kept and rethrown as an illegal state.
                        throw new nIllegalStateException(ex.Message);
                    }
                }
            }
            catch (nRequestTimedOutException)
            {
            }
            return null;
        }
    
        public override void close()
        {
            // Close is sent to the server under a fixed 10 second timeout; failures are only
            // logged.
            nPopQueue closeEvent = new nPopQueue(myQueue.myChannel.getChannelAttributes().myAttributes,nPopQueue.Command.CLOSE, myReaderUniqueId);
            try
            {
                nEvent response = myQueue.myChannel.writeEvent(closeEvent,READER_CLOSE_TIMEOUT);
                // A null reply or a pop reply counts as a successful close.
                if(response != null && !(response is nPopQueue))
                {
                    // close failed from server
                    if(response is nSecurity)
                    {
                        fLogger.println(
                            fLogger.sWarning,
                            "Close on reader failed due to: "
                            + ((nSecurity)response).getMessage());
                    }
                    if(response is nChannelNotFoundExceptionEvent)
                    {
                        fLogger.println(
                            fLogger.sWarning,
                            "Close on reader failed due to: "
                            + ((nChannelNotFoundExceptionEvent)response).getMessage());
                    }
                    // Checked after the more specific event types, so a response may be logged
                    // more than once if it matches several.
                    if(response is nExceptionEvent)
                    {
                        fLogger.println(
                            fLogger.sWarning,
                            "Close on reader failed due to: "
                            + ((nExceptionEvent)response).getMessage());
                    }
                }
            }
            catch (System.Exception e)
            {
                fLogger.println(
                    fLogger.sWarning,
                    "Failed sending reader close due to: "
                    + e.Message);
            }
            // The reader is marked closed even if the server call failed or threw.
            MYisClosed = true;
        }
    
        public override void closeLocally() 
        {
            // Only the local flag changes; no close request is sent to the server.
            isClosedLocal = true;
        }
    }
}
