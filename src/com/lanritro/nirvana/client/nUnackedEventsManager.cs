/*
 * Tracks the IDs of received events that are not yet acknowledged or rolled back, in an ascending
 * SortedSet guarded by a lock on the set itself. receivedEvent adds IDs. The removal methods drop
 * a single ID, a list of IDs, or every ID up to or from a given one, and the getter methods
 * compute the same ranges without removing anything. Passing ALL_EIDS as the start of a ranged
 * removal clears the whole set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.lanritro.nirvana.client {

    public class nUnackedEventsManager  {
    /// <summary>
    /// Passing this as the ID to removeEid or rollback with their range flag set clears every
    /// tracked ID.
    /// </summary>
    public static int ALL_EIDS = -1;

    private SortedSet<long> outstandingEvents;

    internal nUnackedEventsManager() {
        outstandingEvents = new SortedSet<long>();
    }

    public int eventsCount() {
        lock (outstandingEvents) {
            return outstandingEvents.Count;
        }
    }

    public void receivedEvent(nConsumeEvent evt) {
        // Null events and negative IDs are not tracked, so a stored ID never equals ALL_EIDS.
        if (evt == null || evt.getEventID() < 0) {
            return;
        }

        lock (outstandingEvents) {
            outstandingEvents.Add(evt.getEventID());
        }

    }

    public bool contains(long eventId) {
        lock (outstandingEvents) {
            return outstandingEvents.Contains(eventId);
        }
    }

    public void removeEid(long eventId, bool includePreviousEvents) {
        lock (outstandingEvents) {
            if (!includePreviousEvents) {
                outstandingEvents.Remove(eventId);
            } else {
                removeEvents(eventId, false);
            }
        }
    }

    public void removeEids(long[] eventIds) {
        lock (outstandingEvents) {
            foreach (long eid in eventIds) {
                outstandingEvents.Remove(eid);
            }
        }
    }

    public void rollback(long evtToRollback, bool rollbackTo) {

        lock (outstandingEvents) {
            if (!rollbackTo) {
                outstandingEvents.Remove(evtToRollback);
            } else {
                removeEvents(evtToRollback, true);
            }
        }

    }

    public long[] getEventIdsToRollback(long eventId, bool rollbackTo) {
        if (!rollbackTo) {
            return new long[] { eventId };
        }

        lock (outstandingEvents) {
            // The set is ascending, so skipping IDs below eventId leaves that ID and all later
            // ones: with {3, 5, 8} and eventId 5 the result is {5, 8}.
            return outstandingEvents.SkipWhile(element => element < eventId).ToArray();
        }
    }

    public long[] getEventIds(long eventId, bool ackPrevious) {
        // Without ackPrevious the given ID is returned alone, whether or not it is tracked.
        if (!ackPrevious) {
            return new long[] { eventId };
        }

        lock (outstandingEvents) {
            // Takes the ascending prefix up to eventId: with {3, 5, 8} and eventId 5 the result is
            // {3, 5}.
            return outstandingEvents.TakeWhile(element => element <= eventId).ToArray();
        }
    }

    /// <summary>
    /// Every caller already holds the lock on outstandingEvents. With toUpperBound, IDs at or above
    /// the start are dropped, as rollback needs; otherwise IDs at or below it are dropped, as
    /// removeEid needs.
    /// </summary>
    private void removeEvents(long startEventId, bool toUpperBound) {
        if (startEventId == ALL_EIDS) {
            outstandingEvents.Clear();
            return;
        }

        if (toUpperBound) {
            outstandingEvents.RemoveWhere(element => element >= startEventId);
        } else {
            outstandingEvents.RemoveWhere(element => element <= startEventId);
        }
    }
}
}
