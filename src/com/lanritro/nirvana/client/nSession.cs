/*
 * Implements part of a client messaging session: pausing, log forwarding, data-stream pump
 * control, publishing events, and creating or looking up data groups. Every publish overload
 * follows the same steps: it converts each nConsumeEvent with nConsumeEventConverter (always
 * passing -1 and false), collects destination keys, wraps both in an nBatchPublish or
 * nDataStreamPublish, sets the synchronous flag and hands the request to writeEvent. Destination
 * keys differ by target: channels give their unique ID, data groups their getID value, and data
 * streams their name. createDataGroup checks the name and a priority of 0 to 9, returns a cached
 * group found by name, and otherwise sends an nDataGroupAdmin request through
 * sendServerCreateDataGroup. The myKnownDataGroups cache is locked both when it is searched and
 * when server replies are added to it.
 */
using com.lanritro.foundation.collections;
using com.lanritro.foundation.drivers;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace com.lanritro.nirvana.client
{
    public partial class nSession : IComparable
    {
        #region Variables
        /// <summary>
        /// Synchronized locks the whole instance, so with release set the one-second sleep holds
        /// that lock, and pauseStream or resumeStream on this session wait until it ends. Any
        /// exception from the cancel, release or sleep step is caught and discarded, so the paused
        /// flag set before it stays set.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void pause(bool release)
        {
            fLogger.log.report(fLogger.sWarning, "Pausing nSession");
            // Set before the release step, so the session counts as paused even if writing the
            // cancel request throws.
            MYisPaused = true;

            if (release)
            {
                try
                {
                    writeEvent(new nCancelRequests());
                    // The lambda passes each pending request to isEventAllowedOnSessionPause, and
                    // releaseRequests uses that result as its predicate.
                    releaseRequests((p) => { return isEventAllowedOnSessionPause(p); });
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Every call stores the listener that report uses. Only the first call, while flogListener
        /// is still null, turns on connection debug and logger debug and installs a LogListener
        /// wrapper into fLogger. Later calls do not rebuild the wrapper already installed in
        /// fLogger.
        /// </summary>
        public void setLogListener(nLogListener l)
        {
            loglistener = l;
            if (flogListener == null)
            {
                fConnectionDetails.sEnableConnectionDebug = true;
                fLogger.setDebugEnabled(true);
                flogListener = new LogListener(loglistener);
                fLogger.myListener = flogListener;
            }
        }

        /// <summary>
        /// Sends the message to the listener from setLogListener; if none has been set, the message
        /// is dropped.
        /// </summary>
        internal void report(string msg)
        {
            if (loglistener != null)
            {
                loglistener.Message(msg);
            }
        }
        #endregion

        #region PresenceImplemetation
        /// <summary>
        /// Returns myStreamId, which starts as null in its field initializer.
        /// </summary>
        public virtual string getStreamId()
        {
            return myStreamId;
        }
        #endregion

        #region SpecialDataStream
        /// <summary>
        /// The isPaused check keeps repeated calls from pausing the pump twice. Synchronized keeps
        /// this check-then-act from interleaving with resumeStream on the same session.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void pauseStream()
        {
            if (!myDataGroupPump.isPaused())
            {
                myDataGroupPump.pause();
            }
        }

        /// <summary>
        /// Mirror of pauseStream: resumes only a paused pump, under the same instance lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void resumeStream()
        {
            if (myDataGroupPump.isPaused())
            {
                myDataGroupPump.resume();
            }
        }
        #endregion

        #region RegisteredEvents

        public void commitRegisteredEventsToDataGroups(IEnumerable<nRegisteredEvent> events)
        {
            commitRegisteredEventsToDataGroups(events, false);

        }

        /// <summary>
        /// Builds one event-to-group map and writes it as a single registered, asynchronous
        /// data-group publish (writeDataGroup(list, true) forwards to the three-argument overload
        /// with waitForResponse false). An event without a data group throws before anything is
        /// written, so a bad entry anywhere cancels the whole batch.
        /// </summary>
        public void commitRegisteredEventsToDataGroups(IEnumerable<nRegisteredEvent> events, bool replace)
        {
            Dictionary<nConsumeEvent, nDataGroup> list = new Dictionary<nConsumeEvent, nDataGroup>();

            foreach (nRegisteredEvent evt in events)
            {
                if (evt.getDataGroup() == null)
                {
                    throw new nIllegalArgumentException("Registered events must be from Data Group objects to use this method");
                }

                // Dictionary.Add throws ArgumentException if two registered events yield equal
                // changed events, again before any write.
                list.Add(evt.getChangedEvent(replace), evt.getDataGroup());
            }

            writeDataGroup(list, true);
        }
        #endregion

        #region Batch Write Events

        /// <summary>
        /// The overloads without a wait flag all pass false, so they send the batch without waiting
        /// for a reply.
        /// </summary>
        public virtual void write(nConsumeEvent evt, nAbstractChannel[] destinations)
        {
            write(evt, destinations, false);
        }

        public virtual void write(nConsumeEvent[] evts, nAbstractChannel destination)
        {
            write(evts, destination, false);
        }

        public virtual void write(nConsumeEvent[] evts, nAbstractChannel[] destinations)
        {
            write(evts, destinations, false);
        }

        /// <summary>
        /// All converted events and all destination unique IDs go into one nBatchPublish sent by a
        /// single writeEvent call. Empty arrays produce a batch with empty arrays; they are not
        /// rejected here.
        /// </summary>
        public virtual void write(nConsumeEvent[] evts, nAbstractChannel[] destinations, bool waitForReply)
        {
            nPublished[] toPub = new nPublished[evts.Length];

            for (int i = 0; i < toPub.Length; i++)
            {
                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(evts[i], -1, false);
            }

            long[] ids = new long[destinations.Length];

            for (int i = 0; i < ids.Length; i++)
            {
                // Channels are addressed by getBaseAttributes().getUniqueId(), not by name.
                ids[i] = destinations[i].getBaseAttributes().getUniqueId();
            }

            nBatchPublish pub = new nBatchPublish(toPub, ids);
            // waitForReply is copied onto the request as its synchronous flag before writeEvent
            // sends it.
            pub.setSynchronous(waitForReply);
            writeEvent(pub);
        }

        public virtual void write(nConsumeEvent evts, nAbstractChannel[] destinations, bool waitForReply)
        {
            // A single event is wrapped in a one-element array so it can use the same array-based
            // nBatchPublish constructor as the multi-event overloads.
            nPublished[] toPub = new nPublished[1];

            toPub[0] = nConsumeEventConverter.nConsumeEventToPublishRequest(evts, -1, false);

            long[] ids = new long[destinations.Length];

            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = destinations[i].getBaseAttributes().getUniqueId();
            }

            nBatchPublish pub = new nBatchPublish(toPub, ids);
            pub.setSynchronous(waitForReply);
            writeEvent(pub);
        }

        public virtual void write(nConsumeEvent[] evts, nAbstractChannel destination, bool waitForReply)
        {
            nPublished[] toPub = new nPublished[evts.Length];

            for (int i = 0; i < toPub.Length; i++)
            {
                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(evts[i], -1, false);
            }

            // A single destination becomes a one-element ID array for the same reason.
            long[] ids = new long[1];
            ids[0] = destination.getBaseAttributes().getUniqueId();

            nBatchPublish pub = new nBatchPublish(toPub, ids);
            pub.setSynchronous(waitForReply);
            writeEvent(pub);
        }

        public virtual void write(nConsumeEvent evt, nAbstractChannel destination, bool waitForReply)
        {
            nPublished toPub = nConsumeEventConverter.nConsumeEventToPublishRequest(evt, -1, false);

            // Unlike the other overloads, this uses the constructor that takes one publish and one
            // ID, with no arrays.
            nBatchPublish pub = new nBatchPublish(toPub, destination.getBaseAttributes().getUniqueId());
            pub.setSynchronous(waitForReply);
            writeEvent(pub);
        }

        public virtual void write(Dictionary<nConsumeEvent, nAbstractChannel> list, bool waitForResponse)
        {
            write(list, waitForResponse, false);
        }

        /// <summary>
        /// Index i pairs the i-th key with the i-th value. This works because an unmodified
        /// Dictionary lists Keys and Values in matching order. For example, entries {e1:c1, e2:c2}
        /// give toPub [p1, p2] and ids [c1 id, c2 id]. isRegisteredEvent is copied onto the request
        /// through setRegistered.
        /// </summary>
        protected internal virtual void write(Dictionary<nConsumeEvent, nAbstractChannel> list, bool waitForResponse, bool isRegisteredEvent)
        {
            nPublished[] toPub = new nPublished[list.Count];
            long[] ids = new long[list.Count];

            for (int i = 0; i < toPub.Length; i++)
            {
                nConsumeEvent evt = list.Keys.ToArray()[i];


                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(evt, -1, false);
                ids[i] = list.Values.ElementAt(i).getBaseAttributes().getUniqueId();
            }

            nBatchPublish pub = new nBatchPublish(toPub, ids, false);
            pub.setSynchronous(waitForResponse);
            pub.setRegistered(isRegisteredEvent);
            writeEvent(pub);
        }
        #endregion

        #region Data Streams

        /// <summary>
        /// The overloads in this block without a wait flag pass waitForResponse false to their
        /// three-argument forms below.
        /// </summary>
        public virtual void writeDataStream(nConsumeEvent evt, nDataStream stream)
        {
            writeDataStream(evt, stream, false);
        }

        public virtual void writeDataStream(nConsumeEvent evt, nDataStream[] streams)
        {
            writeDataStream(evt, streams, false);
        }

        public virtual void writeDataStream(nConsumeEvent[] evts, nDataStream stream)
        {
            writeDataStream(evts, stream, false);
        }

        public virtual void writeDataStream(nConsumeEvent[] evts, nDataStream[] streams)
        {
            writeDataStream(evts, streams, false);
        }

        public virtual void writeDataGroup(nConsumeEvent evt, nDataGroup dataGroup)
        {
            writeDataGroup(evt, dataGroup, false);
        }

        public virtual void writeDataGroup(nConsumeEvent evt, nDataGroup[] dataGroups)
        {
            writeDataGroup(evt, dataGroups, false);
        }

        public virtual void writeDataGroup(nConsumeEvent[] evts, nDataGroup dataGroup)
        {
            writeDataGroup(evts, dataGroup, false);
        }

        /// <summary>
        /// Used by commitRegisteredEventsToDataGroups: the registered flag is forwarded and the
        /// write never waits for a response.
        /// </summary>
        internal void writeDataGroup(Dictionary<nConsumeEvent, nDataGroup> list, bool registered)
        {
            writeDataGroup(list, false, registered);
        }

        /// <summary>
        /// Public form: neither waits nor marks the events as registered.
        /// </summary>
        public virtual void writeDataGroup(Dictionary<nConsumeEvent, nDataGroup> list)
        {
            writeDataGroup(list, false, false);
        }

        public virtual void writeDataGroup(nConsumeEvent[] evts, nDataGroup[] dataGroups)
        {
            writeDataGroup(evts, dataGroups, false);
        }

        /// <summary>
        /// Streams are addressed by their Name string, while data groups below are addressed by
        /// numeric getID. Both use nDataStreamPublish.
        /// </summary>
        public virtual void writeDataStream(nConsumeEvent evt, nDataStream stream, bool waitForResponse)
        {
            nPublished toPub = nConsumeEventConverter.nConsumeEventToPublishRequest(evt, -1, false);

            nDataStreamPublish pub = new nDataStreamPublish(toPub, stream.Name);
            pub.setSynchronous(waitForResponse);
            writeEvent(pub);
        }

        public virtual void writeDataStream(nConsumeEvent evt, nDataStream[] streams, bool waitForResponse)
        {
            nPublished toPub = nConsumeEventConverter.nConsumeEventToPublishRequest(evt, -1, false);
            // One name per stream, in the same order as the streams array.
            string[] names = new string[streams.Length];

            for (int i = 0; i < names.Length; i++)
            {
                names[i] = streams[i].Name;
            }

            nDataStreamPublish pub = new nDataStreamPublish(toPub, names);
            pub.setSynchronous(waitForResponse);
            writeEvent(pub);

        }

        /// <summary>
        /// All events go in one request, addressed to the single stream name.
        /// </summary>
        public virtual void writeDataStream(nConsumeEvent[] evts, nDataStream stream, bool waitForResponse)
        {
            nPublished[] toPub = new nPublished[evts.Length];

            for (int i = 0; i < toPub.Length; i++)
            {
                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(evts[i], -1, false);
            }

            nDataStreamPublish pub = new nDataStreamPublish(toPub, stream.Name);
            pub.setSynchronous(waitForResponse);
            writeEvent(pub);
        }

        public virtual void writeDataStream(nConsumeEvent[] evts, nDataStream[] streams, bool waitForResponse)
        {
            nPublished[] toPub = new nPublished[evts.Length];

            for (int i = 0; i < toPub.Length; i++)
            {
                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(evts[i], -1, false);
            }

            string[] names = new string[streams.Length];

            for (int i = 0; i < names.Length; i++)
            {
                names[i] = streams[i].Name;
            }

            nDataStreamPublish pub = new nDataStreamPublish(toPub, names);
            pub.setSynchronous(waitForResponse);
            writeEvent(pub);
        }

        /// <summary>
        /// Public entry; forwards isRegistered false.
        /// </summary>
        public virtual void writeDataGroup(nConsumeEvent evt, nDataGroup dataGroup, bool waitForResponse)
        {
            writeDataGroup(evt, dataGroup, waitForResponse, false);
        }

        /// <summary>
        /// The only single-group overload that sets the registered flag. It builds a one-element ID
        /// array from dataGroup.getID().
        /// </summary>
        internal void writeDataGroup(nConsumeEvent evt, nDataGroup dataGroup, bool waitForResponse, bool isRegistered)
        {
            nPublished toPub = nConsumeEventConverter.nConsumeEventToPublishRequest(evt, -1, false);

            long[] ids = new long[1];
            ids[0] = dataGroup.getID();

            nDataStreamPublish pub = new nDataStreamPublish(toPub, ids);
            pub.setRegistered(isRegistered);
            pub.setSynchronous(waitForResponse);
            writeEvent(pub);
        }

        /// <summary>
        /// One event addressed to every group ID in one request.
        /// </summary>
        public virtual void writeDataGroup(nConsumeEvent evt, nDataGroup[] dataGroups, bool waitForResponse)
        {
            nPublished toPub = nConsumeEventConverter.nConsumeEventToPublishRequest(evt, -1, false);

            long[] ids = new long[dataGroups.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = dataGroups[i].getID();
            }

            nDataStreamPublish pub = new nDataStreamPublish(toPub, ids);
            pub.setSynchronous(waitForResponse);
            writeEvent(pub);

        }

        /// <summary>
        /// Uses the nDataStreamPublish constructor that takes a single group ID rather than an
        /// array.
        /// </summary>
        public virtual void writeDataGroup(nConsumeEvent[] evts, nDataGroup dataGroup, bool waitForResponse)
        {
            nPublished[] toPub = new nPublished[evts.Length];

            for (int i = 0; i < toPub.Length; i++)
            {
                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(evts[i], -1, false);
            }

            nDataStreamPublish pub = new nDataStreamPublish(toPub, dataGroup.getID());
            pub.setSynchronous(waitForResponse);
            writeEvent(pub);
        }

        /// <summary>
        /// Events and group IDs are collected separately, so the two arrays may have different
        /// lengths.
        /// </summary>
        public virtual void writeDataGroup(nConsumeEvent[] evts, nDataGroup[] dataGroups, bool waitForResponse)
        {
            nPublished[] toPub = new nPublished[evts.Length];

            for (int i = 0; i < toPub.Length; i++)
            {
                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(evts[i], -1, false);
            }

            long[] ids = new long[dataGroups.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = dataGroups[i].getID();
            }

            nDataStreamPublish pub = new nDataStreamPublish(toPub, ids);
            pub.setSynchronous(waitForResponse);
            writeEvent(pub);

        }

        /// <summary>
        /// Same index pairing as the channel dictionary overload: toPub[i] and ids[i] come from the
        /// i-th key and value. The extra false argument to the constructor matches the channel
        /// dictionary form.
        /// </summary>
        internal void writeDataGroup(Dictionary<nConsumeEvent, nDataGroup> list, bool waitForResponse, bool isRegistered)
        {
            nPublished[] toPub = new nPublished[list.Count];

            for (int i = 0; i < toPub.Length; i++)
            {
                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(list.Keys.ElementAt(i), -1, false);
            }

            long[] ids = new long[list.Count];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = list.Values.ElementAt(i).getID();
            }

            nDataStreamPublish pub = new nDataStreamPublish(toPub, ids, false);
            pub.setSynchronous(waitForResponse);
            pub.setRegistered(isRegistered);
            writeEvent(pub);

        }

        public void writeDataStream(Dictionary<nConsumeEvent, nDataStream> list)
        {
            writeDataStream(list, false);
        }

        public void writeDataStream(Dictionary<nConsumeEvent, nDataStream> list, bool waitForResponse)
        {
            writeDataStream(list, waitForResponse, false);
        }

        /// <summary>
        /// Reads the stream's myName field, where the other stream overloads read Name.
        /// </summary>
        internal void writeDataStream(Dictionary<nConsumeEvent, nDataStream> list, bool waitForResponse, bool isRegisteredEvent)
        {
            nPublished[] toPub = new nPublished[list.Count];

            for (int i = 0; i < toPub.Length; i++)
            {
                toPub[i] = nConsumeEventConverter.nConsumeEventToPublishRequest(list.Keys.ElementAt(i), -1, false);
            }

            string[] names = new string[list.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = list.Values.ElementAt(i).myName;
            }

            nDataStreamPublish pub = new nDataStreamPublish(toPub, names, false);
            pub.setSynchronous(waitForResponse);
            pub.setRegistered(isRegisteredEvent);
            writeEvent(pub);
        }
        #endregion

        #region DataGroups

        /// <summary>
        /// The overload chain fills in defaults: no listener, no conflation attributes, multicast
        /// off, and finally priority 4.
        /// </summary>
        public virtual nDataGroup createDataGroup(string dataGroupName)
        {
            return createDataGroup(dataGroupName, null);
        }

        public virtual nDataGroup createDataGroup(string dataGroupName, bool enableMulticast)
        {
            return createDataGroup(dataGroupName, null, null, enableMulticast);
        }

        public virtual nDataGroup createDataGroup(string dataGroupName, nDataGroupListener listener)
        {
            return createDataGroup(dataGroupName, listener, null);
        }

        public virtual nDataGroup createDataGroup(string dataGroupName, nDataGroupListener listener, bool enableMulticast)
        {
            return createDataGroup(dataGroupName, listener, null, enableMulticast);
        }

        public virtual nDataGroup createDataGroup(string dataGroupName, nDataGroupListener listener, nConflationAttributes conflationAttributes)
        {
            return createDataGroup(dataGroupName, listener, conflationAttributes, false);
        }

        public virtual nDataGroup createDataGroup(string dataGroupName, nDataGroupListener listener, nConflationAttributes conflationAttributes, bool enableMulticast)
        {
            return createDataGroup(dataGroupName, listener, conflationAttributes, enableMulticast, 4);
        }

        /// <summary>
        /// Rejects a null or empty name, and any priority outside 0 to 9 inclusive (10 or -1
        /// throw). If a group with that name is already cached, it is returned without contacting
        /// the server, so the multicast, conflation and priority arguments are ignored. A supplied
        /// listener then replaces the current one. New groups are created with dropExpiredEvents
        /// false.
        /// </summary>
        public virtual nDataGroup createDataGroup(string dataGroupName, nDataGroupListener listener, nConflationAttributes conflationAttributes, bool enableMulticast, int groupPriority)
        {
            if (dataGroupName == null || dataGroupName.Length == 0)
            {
                throw new nIllegalArgumentException("Please supply a valid Data Group Name");
            }

            if (groupPriority < 0 || groupPriority > 9)
            {
                throw new nIllegalArgumentException("Please supply a valid Data Group priority");
            }

            nDataGroup dataGroup = getDataGroup(dataGroupName);

            if (dataGroup != null)
            {

                if (listener != null)
                {
                    try
                    {
                        // An nDataGroupDeletedException is swallowed, so the cached group is still
                        // returned even though the listener was not applied.
                        dataGroup.setListener(listener);
                    }
                    catch (nDataGroupDeletedException e)
                    {
                    }
                }
                return dataGroup;
            }
            else
            {
                return sendServerCreateDataGroup(dataGroupName, listener, conflationAttributes, enableMulticast, false, groupPriority);

            }
        }

        /// <summary>
        /// Same checks and cache lookup as above, but dropExpiredEvents is forwarded. For a cached
        /// group, the listener replaces an existing one through setListener, or is added through
        /// addListener if none is set yet.
        /// </summary>
        public nDataGroup createDataGroup(string dataGroupName, nDataGroupListener listener, nConflationAttributes conflationAttributes, bool enableMulticast, bool dropExpiredEvents, int groupPriority)
        {
            if (dataGroupName == null || dataGroupName.Length == 0)
            {
                throw new nIllegalArgumentException("Please supply a valid Data Group Name");
            }

            if (groupPriority < 0 || groupPriority > 9)
            {
                throw new nIllegalArgumentException("Please supply a priority level between" + 0 + " and "
                        + 9);
            }

            nDataGroup dataGroup = getDataGroup(dataGroupName);
            if (dataGroup != null)
            {
               
                if (listener != null)
                {
                    try
                    {
                        if (dataGroup.getListener() != null)
                        {
                            dataGroup.setListener(listener);
                        }
                        else
                        {
                            dataGroup.addListener(listener);
                        }

                    }
                    catch (nDataGroupDeletedException e)
                    {
                    }
                }
                return dataGroup;
            }
            else
            {
                return sendServerCreateDataGroup(dataGroupName, listener, conflationAttributes, enableMulticast, dropExpiredEvents,
                        groupPriority);
            }
        }

        /// <summary>
        /// Sends the create request synchronously through writeEvent and reads the reply. The
        /// register-listener flag is true whenever the session-wide myGroupListener is set;
        /// otherwise it is true only if a listener argument was passed. For example,
        /// myGroupListener set and listener null still gives true. A conflation interval is sent
        /// only when attributes are supplied.
        /// </summary>
        public nDataGroup sendServerCreateDataGroup(string dataGroupName, nDataGroupListener listener,
                               nConflationAttributes conflationAttributes, bool enableMulticast, bool dropExpiredEvents,
                               int groupPriority)
        {
            nDataGroupAdmin createReq = new nDataGroupAdmin(0, dataGroupName);
            createReq.setEnableMulticast(enableMulticast);
            createReq.setDeleteReplacedEvents(dropExpiredEvents);
            createReq.setPriority(groupPriority);
            if (myGroupListener == null)
            {
                createReq.setRegisterListener(!(listener == null));
            }
            else
            {
                createReq.setRegisterListener(!(myGroupListener == null));
            }
            if (conflationAttributes != null)
            {
                createReq.setConflationInterval(conflationAttributes.getInterval());
                // Conflation merge is enabled only for the merge action. For any other action only
                // the interval is sent.
                if (conflationAttributes.getAction() == nConflationAttributes.sMergeEvents)
                {
                    createReq.setConflationMerge(true);
                }
            }

            // The reply type decides the outcome: a group admin reply yields a group, a security
            // reply or exception event throws, and anything else throws as unexpected.
            nEvent response = writeEvent(createReq);

            // Cache updates happen under the same lock that getDataGroup uses. createDataGroup
            // releases that lock between its name lookup and this call, so two callers can both
            // miss the cache; the find by ID below makes them share one instance.
            lock (myKnownDataGroups)
            {
                nDataGroup newGrp;
                if (response is nDataGroupAdmin)
                {
                    nDataGroupAdmin reply = (nDataGroupAdmin)response;
                    // Fully qualified because the server reply carries the nbase nDataGroup type,
                    // which is distinct from the client nDataGroup in this namespace.
                    com.lanritro.nirvana.nbase.nDataGroup group = reply.getGroup();
                    newGrp = myKnownDataGroups.find(group.getID());
                    if (newGrp == null)
                    {
                        // A new client-side group wraps the reply group and takes its multicast
                        // and priority from the reply, not from the request arguments.
                        newGrp = new nDataGroup(group, this, group.isEnableMulticast(), group.getPriority());
                        myKnownDataGroups.Add(newGrp.getID(), newGrp);
                    }

                    try
                    {
                        // A supplied listener is attached. Without one, initStreams is called on
                        // the group instead. Both run while the cache lock is held.
                        if (listener != null)
                        {
                            newGrp.setListener(listener);
                        }
                        else
                        {
                            newGrp.initStreams(group, this, group.getPriority());
                        }
                    }
                    catch (nDataGroupDeletedException e)
                    {

                    }
                    
                    return newGrp;
                }
                else if (response is nSecurity)
                {
                    nSecurity reply = (nSecurity)response;
                    throw new nSecurityException(reply.getMessage());
                }
                else if (response is nExceptionEvent)
                {
                    nExceptionEvent reply = (nExceptionEvent)response;
                    // The factory maps the exception ID to an exception type. Only that type's
                    // name is used, as a prefix of the message in the nUnexpectedResponseException
                    // thrown here.
                    nBaseClientException problem = nExceptionFactory.getException(reply.getExceptionId(), reply.getMessage());
                    throw new nUnexpectedResponseException(problem.GetType().ToString() + ": " + reply.getMessage());
                }
                else
                {
                    throw new nUnexpectedResponseException("createDataGroup : " + response.ToString());
                }

            }

        }

        /// <summary>
        /// Scans every cached group, because the cache is keyed by ID, and returns the first whose
        /// Name equals the argument, or null. The lock is the one sendServerCreateDataGroup takes
        /// when it adds groups.
        /// </summary>
        private nDataGroup getDataGroup(String name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new nIllegalArgumentException("Please supply a valid Data Group Name");
            }

            lock (myKnownDataGroups)
            {
                foreach (nDataGroup group in myKnownDataGroups.Values)
                {
                    if (group.Name.Equals(name))
                    {
                        return group;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Passes null as the second argument, so none is applied.
        /// </summary>
        public virtual IEnumerable<nDataGroup> createDataGroups(string[] dataGroupNames)
        {
            return createDataGroups(dataGroupNames, null);
        }

        /// <summary>
        /// Forwards the multicast flag with a null second argument.
        /// </summary>
        public virtual IEnumerable<nDataGroup> createDataGroups(string[] dataGroupNames, bool enableMulticast)
        {
            return createDataGroups(dataGroupNames, null, enableMulticast);
        }
        
        /// <summary>
        /// Forwards the conflation attributes with multicast off.
        /// </summary>
        public virtual IEnumerable<nDataGroup> createDataGroups(string[] dataGroupNames, nConflationAttributes conflationAttributes)
        {
            return createDataGroups(dataGroupNames, conflationAttributes, false);
        }
        #endregion


        private bool isDisconnected;
        private bool isInitialised;
        /// <summary>
        /// Set by pause; nothing shown here clears it.
        /// </summary>
        private bool MYisPaused;
        /// <summary>
        /// volatile so that threads reading it without a lock see the latest write.
        /// </summary>
        private volatile bool isClosing;
        private bool handshakeSent;
        private bool handshakeRecd;
        private int mySessionId;
        private long myServerTransactionTTL;
        private fAuthCredential myCreds;
        private RunLoop myRunLoop;
        private Thread myReadThread;
        protected internal LinkedList<nMulticastReceiver> myMulticastRecievers;
        internal fSortedList<long, string> myGroupMapping = new fSortedList<long, string>();
        /// <summary>
        /// Client-side groups keyed by server group ID. Also the lock object for group lookup and
        /// creation.
        /// </summary>
        internal fSortedList<long, nDataGroup> myKnownDataGroups = new fSortedList<long, nDataGroup>();
        internal fSortedList<long, nDataGroup> myKnownDeletedDataGroups = new fSortedList<long, nDataGroup>();
        /// <summary>
        /// Starts null; pauseStream and resumeStream call it directly.
        /// </summary>
        protected nDataGroupEventPump myDataGroupPump = null;
        protected internal fConnection connection;
        private fDriverFactory myFactory;
        private nSessionAttributes myAttributes;
        protected internal fDriver myDriver;
        private fConnectionQueueListener myConnectionQueueListener;
        protected internal long myServerSessionId;
        private bool gotFirstConnection = false;
        private long initialConxnRetryCount = 0;
        private bool retryInit = false;
        private long myLastReconnectTime;
        /// <summary>
        /// Starts at 1.
        /// </summary>
        private int myDelayCounter = 1;
        private bool disconnectifClusterFails;
        internal nClientChannelList myLastPublish;
        private string myStreamId = null;
        internal nDataStreamListener myStreamListener;
        private nDataGroup myGlobal;
        /// <summary>
        /// When set, makes sendServerCreateDataGroup always ask the server to register a listener.
        /// </summary>
        protected internal nDataGroupListener myGroupListener;
        private fMultiplexManager myMultiplexManager;
        /// <summary>
        /// Target of report; replaced on every setLogListener call.
        /// </summary>
        private nLogListener loglistener;
        /// <summary>
        /// Wrapper installed into fLogger; created only once, which also stops the debug switches
        /// in setLogListener from running again.
        /// </summary>
        private fLoggerListener flogListener;
        private bool _isMemberOfCluster;
        protected String currentMaster;
        protected bool _getMasterRealm;
        protected bool isAdmin = false;
        private nServerExtensionCallback myExtensionCallback = null;
        /// <summary>
        /// volatile for unlocked reads across threads, like isClosing.
        /// </summary>
        private volatile bool followTheMasterRedirect;
    }
}
