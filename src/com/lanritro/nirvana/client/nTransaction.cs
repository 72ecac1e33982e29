/*
 * Client-side handle for one transaction on a channel: events are gathered through publish, then
 * commit or abort settles them with the server through the session's writeEvent. The first publish
 * only keeps its list locally; a second publish first sends that stored list and then its own, as
 * separate publish requests. A commit made while events are still stored sends them together with
 * the commit in one request. commitOrAbortAndConfirm drives both commit and abort, retrying across
 * disconnects and full-channel replies until the attributes' timeout, and it checks server status
 * before each retry. The hasPublished, hasCommitted and hasAborted flags decide which calls are
 * allowed and whether status questions are answered locally or by the server.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{

    public sealed class nTransaction
    {

        /// <summary>
        /// Wait limit in milliseconds for commit and abort, taken from the attributes. A negative
        /// value means no limit; 0 means one attempt with no final server check.
        /// </summary>
        private long myTimeout;

        /// <summary>
        /// Throws until hasCommitted is set; the value is filled in from the server's nTXCommit
        /// reply in writeCommitRequest.
        /// </summary>
        public long getStartEID()
        {
            if (!hasCommitted)
            {
                throw new nTransactionNotCommittedException();
            }
            return myStartEID;
        }

        /// <summary>
        /// Same rule as getStartEID: readable only once committed, and set from the same nTXCommit
        /// reply.
        /// </summary>
        public long getEndEID()
        {
            if (!hasCommitted)
            {
                throw new nTransactionNotCommittedException();
            }
            return myEndEID;
        }

        public long getTXID()
        {
            return myTXId;
        }

        /// <summary>
        /// myTXId is fixed at construction, and every request this class sends for the transaction
        /// carries it.
        /// </summary>
        readonly nTransactionAttributes myAttributes;
        readonly long myChannelId;
        readonly nSession mySession;
        readonly long myTXId;

        /// <summary>
        /// hasPublished means the server knows of the transaction. Once hasAborted or hasCommitted
        /// is set, status checks made without forceRemoteCheck answer from these flags and do not
        /// ask the server.
        /// </summary>
        bool hasAborted = false;
        bool hasCommitted = false;

        bool hasPublished = false;

        long myEndEID;
        /// <summary>
        /// Events held back by the first publish call, or null once a later publish has sent them.
        /// It holds the caller's own list reference, so changes the caller makes to that list show
        /// up in what is sent.
        /// </summary>
        List<nConsumeEvent> myPublishStorage;
        long myStartEID;

        /// <summary>
        /// Builds a fresh transaction with a new TX id from the session, the channel's unique id
        /// and the attributes' timeout; nothing is sent to the server yet.
        /// </summary>
        internal nTransaction(nTransactionAttributes attr)
        {
            myAttributes = attr;
            mySession = attr.getChannel().myChannel.mySession;
            myTXId = mySession.getNextTXId();
            myChannelId = attr.getChannel().myChannel.getChannelAttributes().getUniqueId();
            myTimeout = attr.getTimeout();

        }

        /// <summary>
        /// Rebuilds a handle for an existing TX id. hasPublished is set, so status checks and abort
        /// go to the server straight away. An id of -1 or below is logged and replaced by a new id.
        /// </summary>
        internal nTransaction(nTransactionAttributes attr, long oldId)
        {
            myAttributes = attr;
            mySession = attr.getChannel().myChannel.mySession;
            if (oldId <= -1)
            {
                if (com.lanritro.foundation.fbase.fLogger.canLog(com.lanritro.foundation.fbase.fLogger.sInformative))
                {
                    com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sInformative, "Allocating new transaction id for channel " + attr.getChannel().myChannel.getName() + " because of negative TX id supplied.");
                }
                myTXId = mySession.getNextTXId();
            }
            else
            {
                myTXId = oldId;
            }
            myChannelId = attr.getChannel().myChannel.getChannelAttributes().getUniqueId();
            hasPublished = true;
            myTimeout = attr.getTimeout();
        }

        public nTransactionAttributes getAttributes()
        {
            return myAttributes;
        }



        /// <summary>
        /// abort and every commit overload go through commitOrAbortAndConfirm with the attributes'
        /// timeout; a delay of -1 means the events are published at once.
        /// </summary>
        public void abort()
        {
            commitOrAbortAndConfirm(false, myTimeout, -1);
        }

        public void commit()
        {
            commitOrAbortAndConfirm(true, myTimeout, -1);
        }

        /// <summary>
        /// Turns the target time into a delay in milliseconds from now; for example, a time 2.5
        /// seconds ahead gives 2500. A time in the past gives a negative delay, which is later
        /// turned into -1, meaning no delay.
        /// </summary>
        public void commit(DateTime timeToPublish)
        {
            DateTime dd = DateTime.Now;
            TimeSpan df = timeToPublish - dd;
            commit((long)df.TotalMilliseconds);
        }

        public void commit(long delay)
        {
            commitOrAbortAndConfirm(true, myTimeout, delay);
        }

        /// <summary>
        /// Commit path for events that are only held locally: every stored event is converted to a
        /// publish request, and all of them go out with the commit in one nTXPublishCommit.
        /// </summary>
        private void publishCommit(long delay)
        {
            List<nPublished> events = new List<nPublished>();
            long chanId = myChannelId;
            for (int i = 0; i < myPublishStorage.Count; i++)
            {
                object o = myPublishStorage[i];
                if (o is nConsumeEvent)
                {
                    events.Add(nConsumeEventConverter.nConsumeEventToPublishRequest((nConsumeEvent)o, chanId, false));
                }
            }
            hasPublished = true;
            // A positive delay becomes an absolute time: with the clock at 1,000,000 ms and a
            // delay of 500, the request carries 1,000,500. A delay of zero or less becomes -1.
            if (delay > 0)
            {
                if (delay > 0)
                {
                    delay = nConstants.currentTimeMillis() + delay;
                }
            }
            else
            {
                delay = -1;
            }
            nEvent req = new nTXPublishCommit(myChannelId, events, myTXId, myAttributes.getTTL(), delay);
            writeCommitRequest(req);
        }

        /// <summary>
        /// If the server knows the transaction, this sends nTXAbort and treats an nTXAbort reply as
        /// success; the flags are set to aborted before the reply is checked. Otherwise nothing is
        /// sent, and the abort is only recorded locally after checking that the transaction was
        /// started and is not already settled.
        /// </summary>
        private void doAbort()
        {
            if (hasPublished)
            {
                hasCommitted = false;
                hasAborted = true;

                nEvent reqResponse = mySession.writeEvent(new nTXAbort(myChannelId, myTXId, myAttributes.getTTL()));
                if (reqResponse is nTXAbort) //success!
                {
                    return;
                }

                // A security reply, or one of the two known server exceptions, is rethrown as its
                // client exception; any other reply ends in nUnexpectedResponseException.
                if (reqResponse is nSecurity)
                {
                    nSecurity security = (nSecurity)reqResponse;
                    throw new nSecurityException(security.getMessage());
                }
                else if (reqResponse is nExceptionEvent)
                {
                    var evt = (nExceptionEvent)reqResponse;
                    nBaseClientException e = nExceptionFactory.getException(evt.getExceptionId(), evt.getMessage());
                    if (e is nChannelNotFoundException)
                    {
                        throw (nChannelNotFoundException)e;
                    }
                    else if (e is nTransactionNoSuchTXIDException)
                    {
                        throw (nTransactionNoSuchTXIDException)e;
                    }
                }
                throw new nUnexpectedResponseException("abort");
            }
            else
            {
                if (myPublishStorage == null)
                {
                    throw new nTransactionNotStartedException();
                }
                if (hasAborted)
                {
                    throw new nTransactionAlreadyAbortedException(" tx id " + myTXId);
                }
                if (hasCommitted)
                {
                    throw new nTransactionAlreadyCommittedException(" tx id " + myTXId);
                }
                hasCommitted = false;
                hasAborted = true;
            }

        }

        /// <summary>
        /// Commit for events that publish has already sent: only the TX id, the TTL and the
        /// absolute publish time (or -1) go to the server.
        /// </summary>
        private void doCommit(long delay)
        {
            if (delay > 0)
            {
                long dd = nConstants.currentTimeMillis();
                delay = dd + delay;
            }
            else
            {
                delay = -1;
            }
            nEvent req = new nTXCommit(myChannelId, myTXId, myAttributes.getTTL(), delay);
            writeCommitRequest(req);
        }

        /// <summary>
        /// Answers from the local flags once either one is set. Otherwise it asks the server with
        /// nTXIsCommitted without updating the flags, and returns false for a reply of any other
        /// type.
        /// </summary>
        public bool isAborted()
        {
            if (hasCommitted || hasAborted)
            {
                return hasAborted;
            }
            if (!hasPublished)
            {
                throw new nTransactionIncompleteException("The transaction has not been constructed with the server");
            }
            nEvent request = new nTXIsCommitted(myAttributes.getChannel().myChannel.getChannelAttributes().myAttributes, myTXId);
            nEvent response = mySession.writeEvent(request);
            return (response is nTXIsCommitted && ((nTXIsCommitted)response).isAborted());
        }

        /// <summary>
        /// Works like isAborted, but a server reply updates both flags, and a reply key of 0 raises
        /// nUnknownTransactionIdException after the flags are written.
        /// </summary>
        public bool isCommitted()
        {
            if (hasCommitted || hasAborted)
            {
                return hasCommitted;
            }
            if (!hasPublished)
            {
                throw new nTransactionIncompleteException("The transaction has not been constructed with the server " + getTXID());
            }
            nEvent request = new nTXIsCommitted(myAttributes.getChannel().myChannel.getChannelAttributes().myAttributes, myTXId);
            nEvent response = mySession.writeEvent(request);
            if (response is nTXIsCommitted)
            {
                nTXIsCommitted commitresponse = (nTXIsCommitted)response;
                hasCommitted = ((nTXIsCommitted)response).isCommitted();
                hasAborted = ((nTXIsCommitted)response).isAborted();
                if (commitresponse.getKey() == 0)
                {
                    throw new nUnknownTransactionIdException();
                }
                return hasCommitted;
            }
            // A reply of any other type counts as not committed.
            return false;
        }

        /// <summary>
        /// With forceRemoteCheck the local flags are ignored and the server is asked whenever the
        /// transaction is known to it; the answer is not stored. Without forceRemoteCheck this is
        /// isAborted().
        /// </summary>
        public bool isAborted(bool forceRemoteCheck)
        {
            if (forceRemoteCheck)
            {
                if (!hasPublished)
                {
                    throw new nTransactionIncompleteException("The transaction has not been constructed with the server");
                }
                nEvent request = new nTXIsCommitted(myAttributes.getChannel().myChannel.getChannelAttributes().myAttributes, myTXId);
                nEvent response = mySession.writeEvent(request);
                if (response is nTXIsCommitted)
                {
                    return ((nTXIsCommitted)response).isAborted();
                }
            }
            else
            {
                return isAborted();
            }
            return false;
        }

        /// <summary>
        /// Forced server check that also refreshes both flags. Here the key check comes before the
        /// flags are updated, so an unknown TX id leaves them unchanged. commitOrAbortAndConfirm
        /// uses this to see whether a failed attempt had in fact committed.
        /// </summary>
        public bool isCommitted(bool forceRemoteCheck)
        {
            if (forceRemoteCheck)
            {
                if (!hasPublished)
                {
                    throw new nTransactionIncompleteException("The transaction has not been constructed with the server " + getTXID());
                }
                nEvent request = new nTXIsCommitted(myAttributes.getChannel().myChannel.getChannelAttributes().myAttributes, myTXId);
                nEvent response = mySession.writeEvent(request);
                if (response is nTXIsCommitted)
                {
                    nTXIsCommitted commitresponse = (nTXIsCommitted)response;
                    if (commitresponse.getKey() == 0)
                    {
                        throw new nUnknownTransactionIdException();
                    }
                    hasCommitted = ((nTXIsCommitted)response).isCommitted();
                    hasAborted = ((nTXIsCommitted)response).isAborted();
                    return hasCommitted;
                }
            }
            else
            {
                return isCommitted();
            }
            return false;
        }

        /// <summary>
        /// True until the first publish call, which stores its events instead of sending them.
        /// </summary>
        private bool isFirstPublish = true;

        public void push(nConsumeEvent evt)
        {
            publish(evt);
        }

        /// <summary>
        /// Wraps the single event in a new list and swallows any nTransactionNoEventsException from
        /// the list overload.
        /// </summary>
        public void publish(nConsumeEvent e)
        {
            List<nConsumeEvent> l = new List<nConsumeEvent>();
            l.Add(e);
            try
            {
                publish(l);
            }
            catch (nTransactionNoEventsException)
            {
            }
        }

        /// <summary>
        /// Refuses events after a commit or abort and rejects an empty list. The first call only
        /// stores its list, so a transaction with a single publish call is sent together with its
        /// commit. A later call first flushes the stored list, then sends its own events as a
        /// separate nTXPublishRequest.
        /// </summary>
        public void publish(List<nConsumeEvent> events)
        {
            if (hasCommitted)
            {
                throw new nTransactionAlreadyCommittedException(" tx id " + myTXId);
            }
            if (hasAborted)
            {
                throw new nTransactionAlreadyAbortedException(" tx id " + myTXId);
            }
            if (events.Count == 0)
            {
                throw new nTransactionNoEventsException();
            }
            if (isFirstPublish)
            {
                isFirstPublish = false;
                myPublishStorage = events;
                return;
            }
            if (myPublishStorage != null)
            {
                var l = myPublishStorage;
                // Storage is cleared before the recursive call, so the inner call, with
                // isFirstPublish already false, sends the stored list instead of flushing it
                // again.
                myPublishStorage = null;
                publish(l);
            }
            hasPublished = true;
            List<nPublished> l2 = new List<nPublished>();
            long chanId = myChannelId;
            for (int i = 0; i < events.Count; i++)
            {
                object o = events[i];
                if (o is nConsumeEvent)
                {
                    nConsumeEvent ce = events[i];
                    l2.Add(nConsumeEventConverter.nConsumeEventToPublishRequest(ce, chanId, false));
                }
            }
            nTXPublishRequest reenvous = new nTXPublishRequest(myChannelId, myTXId, l2, myAttributes.getTTL());
            // A publish request that times out is not reported to the caller.
            try
            {
                mySession.writeEvent(reenvous);
            }
            catch (nRequestTimedOutException) // timed out, but we don't care
            {
            }
        }
        /// <summary>
        /// Reply handling shared by both commit paths. An nTXCommit reply records the event ID
        /// range and marks the transaction committed. Security replies and three known server
        /// exceptions are rethrown as client exceptions, and anything else becomes
        /// nUnexpectedResponseException.
        /// </summary>
        private void writeCommitRequest(nEvent evt)
        {
            nEvent reqResponse = mySession.writeEvent(evt);
            if (reqResponse is nTXCommit) //success!
            {
                nTXCommit txCommit = (nTXCommit)reqResponse;
                myStartEID = txCommit.getStartEID();
                myEndEID = txCommit.getEndEID();
                hasCommitted = true;
                hasAborted = false;
                return;
            }
            else if (reqResponse is nSecurity)
            {
                nSecurity security = (nSecurity)reqResponse;
                throw new nSecurityException(security.getMessage());
            }
            else if (reqResponse is nExceptionEvent)
            {
                nExceptionEvent ecm = (nExceptionEvent)reqResponse;
                nBaseClientException e = nExceptionFactory.getException(ecm.getExceptionId(), ecm.getMessage());
                if (e is nChannelNotFoundException)
                {
                    throw (nChannelNotFoundException)e;
                }
                else if (e is nTransactionNoSuchTXIDException)
                {
                    throw (nTransactionNoSuchTXIDException)e;
                }
                else if (e is nPublishedPausedException)
                {
                    throw (nPublishedPausedException)e;
                }
                else
                {
                    throw new nUnexpectedResponseException("Problem : " + ecm.getMessage());
                }
            }
            throw new nUnexpectedResponseException("Problem : " + reqResponse.ToString());
        }

        /// <summary>
        /// Checks that the transaction is open and started, then loops until one commit or abort
        /// attempt goes through or the deadline passes. The count == 0 term in the loop condition
        /// guarantees a first attempt even when the deadline is already over, as it is with timeout
        /// 0.
        /// </summary>
        private void commitOrAbortAndConfirm(bool isCommit, long timeout, long txDelay)
        {
            if (hasAborted)
            {
                throw new nTransactionAlreadyAbortedException(" tx id " + myTXId);
            }
            if (hasCommitted)
            {
                throw new nTransactionAlreadyCommittedException(" tx id " + myTXId);
            }
            if (!hasPublished && myPublishStorage == null)
            {
                throw new nTransactionNotStartedException();
            }
            int count = 0;
            bool doCommitAbort = true;
            long endTime = 0;
            // A negative timeout means no deadline, so endTime becomes long.MaxValue. Otherwise,
            // with the clock at 10,000 and a timeout of 3,000, the loop gives up at 13,000.
            if (timeout < 0)
            {
                endTime = long.MaxValue;
                timeout = long.MaxValue;
            }
            else
            {
                endTime = nConstants.currentTimeMillis() + timeout;
            }
            while ((doCommitAbort && endTime > nConstants.currentTimeMillis()) || count == 0)
            {
                try
                {
                    // On a retry the server is asked first, so a commit or abort that went through
                    // despite an earlier error is not sent twice; errors from this check are
                    // ignored.
                    if (count > 0)
                    {
                        try
                        {
                            // check to see if transaction was accepted even if we got an error back
                            if (isCommit)
                            {
                                if (isCommitted(true))
                                {
                                    return;
                                }
                            }
                            else
                            {
                                if (isAborted(true))
                                {
                                    return;
                                }
                            }
                        }
                        catch (Exception)
                        {// no need to shout about this
                        }
                    }
                    // Events still held locally go out with the commit in one request; otherwise a
                    // plain commit is sent for events that were already published.
                    if (isCommit)
                    {
                        if (myPublishStorage != null)
                        {
                            publishCommit(txDelay);
                        }
                        else
                        {
                            doCommit(txDelay);
                        }
                    }
                    else
                    {
                        doAbort();
                    }
                    doCommitAbort = false;
                }
                catch (nSessionNotConnectedException ex1)
                {
                    // The session dropped. Unless the deadline has passed or the timeout is 0,
                    // this waits in steps of the push wait limit until the session reconnects or
                    // time runs out, then retries. count is also incremented at the end of the
                    // loop, so it grows by two here.
                    count++;
                    // Once the deadline has passed the failure is raised; otherwise execution
                    // goes on to the wait.
                    if (endTime <= nConstants.currentTimeMillis())
                    {
                        throw ex1;
                    }
                    else
                    {
                        if (timeout == 0)
                        {
                            throw ex1;
                        }
                        //Yield to give other threads a chance to execute
                        try
                        {
                            Thread.Sleep(100);
                        }
                        catch (Exception) { }
                        
                        while (!mySession.isConnected() && endTime > nConstants.currentTimeMillis())
                        {
                            lock (this)
                            {
                                try
                                {
                                    Monitor.Wait(this, nConstants.getPushWaitLimit());
                                } catch (Exception) { }
                            }
                        }
                        //Yield to give other threads a chance to execute
                        try
                        {
                            Thread.Sleep(100);
                        } catch (Exception) { }
                    }
                }
                catch (nUnexpectedResponseException ex)
                {
                    // Only a reply containing "Channel is full" is retried, after a wait of up to
                    // the push wait limit. Any other unexpected reply, a zero timeout or a passed
                    // deadline ends the call with the exception.
                    if (timeout == 0)
                    {
                        throw ex;
                    }
                    else if (ex.Message != null && ex.Message.IndexOf("Channel is full") > -1)
                    {
                        lock (this)
                        {
                            try
                            {
                                Monitor.Wait(this, nConstants.getPushWaitLimit());
                            } catch (Exception) { }
                        }
                    }
                    else
                    {
                        throw ex;
                    }
                    if (endTime <= nConstants.currentTimeMillis())
                    {
                        throw ex;
                    }
                }
                catch 
					  (nTransactionAlreadyCommittedException ex)
                {
                    // On the first attempt this is a real error. On a retry it means an earlier
                    // attempt already went through, so the loop stops.
                    if (count == 0)
                    {
                        throw ex;
                    }

                    doCommitAbort = false;
                }
                catch 
					  (nTransactionAlreadyAbortedException ex)
                {
                    // Same rule as for an already-committed reply.
                    if (count == 0)
                    {
                        throw ex;
                    }
                    doCommitAbort = false;
                }
                catch 
					 (nRequestTimedOutException ex)
                {
                    // A timed-out request ends the call while time remains. Once the deadline has
                    // passed it is swallowed, and the check after the loop decides the outcome.
                    if (endTime > nConstants.currentTimeMillis())
                    {
                        throw ex;
                    }
                }
                count++;
            }
            // is it actually committed
            if (timeout != 0)
            {
                // If no attempt was confirmed, the server is asked one last time. A negative
                // answer becomes nRequestTimedOutException, disconnects pass through, and any
                // other error is wrapped in nUnexpectedResponseException. With timeout 0 the
                // method returns without this check.
                if (doCommitAbort)
                {
                    try
                    {
                        if (isCommit)
                        {
                            if (isCommitted(true))
                            {
                                return;
                            }
                            else
                            {
                                throw new nRequestTimedOutException("TX id " + myTXId + " failed to commit before timeout " + timeout);
                            }
                        }
                        else
                        {
                            if (isAborted(true))
                            {
                                return;
                            }
                            else
                            {
                                throw new nRequestTimedOutException("TX id " + myTXId + " failed to abort before timeout " + timeout);
                            }
                        }
                    }
                    catch (nRequestTimedOutException ex)
                    {
                        throw ex;
                    }
                    catch (nSessionNotConnectedException ex)
                    {
                        throw (ex);
                    }
                    catch (Exception ex)
                    {
                        throw new nUnexpectedResponseException("TX id " + myTXId + " could not commit due to unknown error " + ex.Message);
                    }
                }
            }
        }
    }
}
