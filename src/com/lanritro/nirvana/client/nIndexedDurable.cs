/*
 * Client-side handle for an indexed durable subscription: each remove variant builds an
 * nIndexedDurablePurgeEvent with its own leading code, writes it on the channel, and passes the
 * reply to checkForExceptionResponse, which logs and throws when the server answers with an
 * nExceptionEvent. Acknowledge and rollback take event ids from the tokens or from the
 * unackedEventsManager, send them through the channel's named ack or rollback call, and then drop
 * them from that manager. So the manager must already hold every id a consumer received before it
 * is acknowledged. Selector changes travel as nManageNamedSub requests, and createViewer returns
 * an nIndexedDurableViewer bound to this durable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Base of nSerialDurable and nSharedDurable, which only set the inherited serial or shared
	/// flag in their constructors.
	/// </summary>
	public class nIndexedDurable : nDurable
	{
        /// <summary>
        /// Ids delivered to this durable but not yet acknowledged or rolled back; the acknowledge
        /// and rollback paths read it and prune it.
        /// </summary>
        private nUnackedEventsManager unackedEventsManager;

		/// <summary>
		/// The manager starts empty for each new durable instance, so ids from another instance of
		/// the same durable are not known here.
		/// </summary>
		internal nIndexedDurable(nChannelImpl channel, string name, long id, long eid, bool persistent, bool clusterWide, long length, string selector) : base(channel, name, id, eid, persistent, clusterWide, length, selector)
		{
            unackedEventsManager = new nUnackedEventsManager();
		}

        public override void remove(long eid)
        {
	        // The single id to purge travels in the current-eid field, and no end id is set.
	        nIndexedDurablePurgeEvent purge = new nIndexedDurablePurgeEvent(1, getChannelId(), getId());
	        purge.setCurrentEid(eid);

	        nEvent response = channel.writeEvent(purge);
	        // Any reply that is not an nExceptionEvent counts as success; nothing else in the
	        // reply is inspected.
	        checkForExceptionResponse(response, "Failed to purge event " + eid + " from channel " + channel.getName() + " for shared durable with name " + getName());
        }

        public override void remove(long start, long end)
        {
	        // Equal start and end is accepted and names one id; only a reversed range is refused,
	        // before any request is sent.
	        if(end < start) throw new nIllegalArgumentException("Invalid range. Start event ID must be smaller than end ID.");

	        nIndexedDurablePurgeEvent purge = new nIndexedDurablePurgeEvent(2, getChannelId(), getId());
	        purge.setCurrentEid(start);
	        purge.setEndEid(end);

	        nEvent response = channel.writeEvent(purge);
	        checkForExceptionResponse(response, "Failed to purge events from " + start + " to " + end + " from channel " + channel.getName() + " for shared durable with name " + getName());
        }
        
        public override void remove(string filter)
        {
	        // Only null is refused; an empty or blank filter is trimmed to an empty string and
	        // sent.
	        if(filter == null) throw new nIllegalArgumentException("Filter must not be null.");

	        nIndexedDurablePurgeEvent purge = new nIndexedDurablePurgeEvent(4, getChannelId(), getId());
	        purge.setSelector(filter.Trim());
	        purge.setCurrentEid(-1);
	        purge.setEndEid(long.MaxValue);

	        nEvent response = channel.writeEvent(purge);
	        checkForExceptionResponse(response, "Failed to purge events matching the filter " + filter + " from channel " + channel.getName() + " for shared durable with name " + getName());
        }
        
        public override void removeAll()
        {
	        // No ids or selector are set; the request carries only the channel and durable ids.
	        nIndexedDurablePurgeEvent purge = new nIndexedDurablePurgeEvent(3, getChannelId(), getId());

	        nEvent response = channel.writeEvent(purge);
	        checkForExceptionResponse(response, "Failed to purge all events from channel " + channel.getName() + " for shared durable with name " + getName());
        }

        /// <summary>
        ///     Creates a viewer for accessing the current long stored events of this durable.
        /// </summary>
        /// <returns>The viewer.</returns>
        public override nDurableViewer createViewer()
        {
	        // The viewer registers itself with this durable in its own constructor.
	        return new nIndexedDurableViewer(this);
        }

        public void acknowledge(List<nConsumeEventToken> eventTokens, bool isSynchronous)
        {
            // A null or empty list is a silent no-op.
            if (eventTokens == null || eventTokens.Count == 0)
                return;

            long[] eventIds = eventTokens.Select(token => token.getEventId()).ToArray();
            // Validation is all-or-nothing: for tokens 7 and 3 with only 7 outstanding, the
            // exception lists 3, and nothing is sent or removed.
            List<long> nonConsumedEventIds = getNotConsumedEvents(eventIds);
            if (nonConsumedEventIds.Count != 0)
                throw new nIllegalArgumentException("The following event ids were not consumed from the connection, but requested for acknowledgement: " + string.Join(",", nonConsumedEventIds));

            // Sorts in place, so [9,4,6] becomes [4,6,9]; the same sorted array is sent and then
            // removed from the manager.
            Array.Sort(eventIds);
            this.channel.sendNamedAck(-1, eventIds, this.id, isSynchronous, true);
            this.unackedEventsManager.removeEids(eventIds);
        }

        /// <summary>
        /// No validation here: the ids come from the manager for the token's id, with the flag
        /// deciding whether earlier outstanding ids are included. A null token throws
        /// NullReferenceException.
        /// </summary>
        public void acknowledge(nConsumeEventToken eventToken, bool isSynchronous, bool includePreviousEventsOutstanding)
        {
            long[] eventIds = unackedEventsManager.getEventIds(eventToken.getEventId(), includePreviousEventsOutstanding);

            this.channel.sendNamedAck(-1, eventIds, this.id, isSynchronous, true);
            this.unackedEventsManager.removeEids(eventIds);
        }
        
        /// <summary>
        /// Acknowledges the consumption of the specified event on this <code>nNamedDurable</code>.
        /// In the case that this is a serial or shared named durable type, all events that precede this event will be 
        /// acknowledged as well.
        /// </summary>
        /// <param name="eventToken">the event to acknowledge receipt for.</param>
        /// <param name="isSynchronous">indicates if the acknowledge should return when the server has accepted
        /// the acknowledge or if it should return immediately</param>
        /// <exception cref="nNotConsumedException">The provided token for this event was not consumed from this datagroup.</exception>
        public override void acknowledge(nConsumeEventToken eventToken, bool isSynchronous)
        {
            // The override always includes earlier outstanding events, which matches the serial
            // and shared behaviour described above.
            acknowledge(eventToken, isSynchronous, true);
        }

        public override void rollback(nConsumeEventToken eventToken, bool isSynchronous)
        {
            // Like acknowledge, the override always rolls back earlier outstanding events too.
            rollback(eventToken, isSynchronous, true);
        }

        /// <summary>
        /// Follows the list acknowledge step for step, sending a rollback instead: the same empty
        /// no-op, all-or-nothing check and sort.
        /// </summary>
        public void rollback(List<nConsumeEventToken> eventTokens, bool isSynchronous)
        {
            if (eventTokens == null || eventTokens.Count == 0)
                return;

            long[] eventIds = eventTokens.Select(token => token.getEventId()).ToArray();
            List<long> nonConsumedEventIds = getNotConsumedEvents(eventIds);
            if (nonConsumedEventIds.Count != 0)
                throw new nIllegalArgumentException("The following event ids were not consumed from the connection, but requested for rollback: " + string.Join(",", nonConsumedEventIds));

            Array.Sort(eventIds);
            this.channel.sendNamedRollback(-1, eventIds, this.id, isSynchronous, true);
            this.unackedEventsManager.removeEids(eventIds);
        }

        public void rollback(nConsumeEventToken eventToken, bool isSynchronous, bool includePreviousEventsOutstanding)
        {
            long[] eventIds = unackedEventsManager.getEventIds(eventToken.getEventId(), includePreviousEventsOutstanding);

            channel.sendNamedRollback(-1, eventIds, id, isSynchronous, true);
            // Unlike acknowledge, this step prunes the manager by the token id and the flag
            // through removeEid, not by the array that was sent.
            unackedEventsManager.removeEid(eventToken.getEventId(), includePreviousEventsOutstanding);
        }

        /// <summary>
        ///  Rebuild the selector on this Shared Durable. 
        ///  This will not cause the server to replay events. It will however send events 
        ///  that currently exist in the buffer. EG The server will not resend buffered events.
        ///  To replay, recreating the connection will allow the client to send the new selector
        ///  and force a restart of delivery.
        /// </summary>
        /// <param name="newSelector">new selctor to rebuild</param>
        /// <returns>success</returns>
        public bool rebuildSelector(String newSelector)
        {
            // A null argument returns false without contacting the server. A null current selector
            // counts as empty, so passing "" then also returns false.
            if (newSelector == null) return false;
            if (selector == null) selector = "";
            newSelector = newSelector.Trim();
            selector = selector.Trim();

            // The comparison is made after trimming both, so " a>1 " against "a>1" is unchanged
            // and returns false with no request sent.
            if (selector.Equals(newSelector)) return false;
            nManageNamedSub manage = new nManageNamedSub(this.channel.getBaseChannelAttributes(), this.id, newSelector);
            nEvent response = channel.writeEvent(manage);
            // Only an nManageNamedSub reply updates the local selector. An exception reply throws,
            // and any other reply returns false with the selector left as it was.
            if (response is nManageNamedSub)
            {
                selector = newSelector;
                return true;
            }
            checkForExceptionResponse(response, "Rebuilding selector for durable with id " + this.id + "and selector " + newSelector + " has failed.");
            return false;
        }

        internal override nUnackedEventsManager getUnackedEventsManager()
        {
            return unackedEventsManager;
        }

        protected internal long getChannelId()
        {
            // Both the purge requests and the viewer identify the channel by this unique id.
            return channel.getBaseChannelAttributes().getUniqueId();
        }

        /// <summary>
        /// Returns the ids the manager does not hold, in input order, with duplicates kept.
        /// </summary>
        private List<long> getNotConsumedEvents(long[] eventIds)
        {
            List<long> eidsOfNotConsumedEvents = new List<long>();
            for(int i = 0; i < eventIds.Length; i++)
            {
                if (!unackedEventsManager.contains(eventIds[i])) {
                    eidsOfNotConsumedEvents.Add(eventIds[i]);
                }
            }
            return eidsOfNotConsumedEvents;
        }

        private void checkForExceptionResponse(nEvent response, string errorMessage)
        {
	        if(response is nExceptionEvent)
	        {
		        nExceptionEvent errMsg = (nExceptionEvent)response;
		        nBaseClientException exception = nExceptionFactory.getException(errMsg.getExceptionId(), errMsg.getMessage());
		        // The caller's message is logged at warning level, and then the exception rebuilt
		        // from the server's id and message is thrown.
		        fLogger.log.report(fLogger.sWarning, errorMessage);
                throw exception;
	        }
        }
    }
}
