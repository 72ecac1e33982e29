/*
 * Merges a data group's events arriving over TCP and over multicast while the group moves from one
 * to the other. Multicast events are queued until their event ids line up with the TCP ids, and
 * then the manager reports itself in sync. process says whether the caller should handle an event
 * now, and queued events are then pulled with size and getNext. -1 in myTCPID or myMulticastId
 * means that id has not been seen yet. Each TCP event that arrives while in sync only refreshes
 * the time returned by lastTCPEventIn.
 */
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.nbase
{
    public class nDataGroupStreamTransitionManager
    {
        private string myName;
        private long myTCPID;
        private long myMulticastId;
        private long myId;
        private long TCPEventTime;
        private bool _inSync;
        /// <summary>
        /// Queued multicast events in arrival order; events are added only when their id is above
        /// the current mark.
        /// </summary>
        private readonly LinkedList<nPublished> myUnprocessed;

        public nDataGroupStreamTransitionManager(long id, string name)
        {
            myUnprocessed = new LinkedList<nPublished>();
            myTCPID = -1;
            myMulticastId = -1;
            myName = name;
            myId = id;
        }

        public long getId()
        {
            return myId;
        }

        public string getName()
        {
            return myName;
        }

        public int size()
        {
            return myUnprocessed.Count;
        }

        /// <summary>
        /// Has an effect only before any TCP event has been seen, which lets a group start directly
        /// on multicast.
        /// </summary>
        public void setInsync()
        {
            if (myTCPID == -1)
            {
                _inSync = true;
                TCPEventTime = fTimer.currentTimeMillis();
            }
        }

        public bool inSync()
        {
            return _inSync;
        }

        /// <summary>
        /// On an empty queue First is null and reading Value throws, so check size first.
        /// </summary>
        public nPublished getNext()
        {
            nPublished evt = myUnprocessed.First.Value;
            myUnprocessed.RemoveFirst();
            return evt;
        }
        public bool process(nPublished pub)
        {
            if (_inSync == true && pub.isMulticastDelivered() == false)
            {
                TCPEventTime = fTimer.currentTimeMillis();
                return false;
            }

            if (_inSync == false && pub.isMulticastDelivered() == false)
            {
                // Only the first TCP event trims the queue; later ones just move the TCP mark
                // forward.
                if (myTCPID == -1)
                {
                    myTCPID = pub.getEID();
                    alignUndeliveredQueue();
                }
                else
                {
                    myTCPID = pub.getEID();
                }

                // Example: multicast 15 and 16 are queued (mark 15), then TCP 14 arrives and is
                // returned as true, then TCP 15 arrives: it matches the mark, so the manager goes
                // in sync, 15 is dropped and 16 stays queued for getNext.
                if (myMulticastId != -1 && pub.getEID() == myMulticastId)
                {
                    _inSync = true;
                    TCPEventTime = fTimer.currentTimeMillis();
                    alignUndeliveredQueue();
                }

                return true;
            }

            if (_inSync == false && pub.isMulticastDelivered() == true)
            {
                if (myTCPID != -1)
                {
                    // With TCP mark 11, multicast 12 syncs and returns true, but multicast 11
                    // syncs and then returns false because TCP already delivered it.
                    if (myTCPID == pub.getEID() || myTCPID + 1 == pub.getEID())
                    {
                        _inSync = true;
                        TCPEventTime = fTimer.currentTimeMillis();
                        alignUndeliveredQueue();
                        myMulticastId = pub.getEID();
                        if (myTCPID + 1 == pub.getEID())
                            return true;
                    }
                }

                // While myTCPID is -1, any id of zero or more passes this test, so every early
                // multicast event is queued.
                if (pub.getEID() > myTCPID)
                {
                    if (myMulticastId == -1 && myUnprocessed.Count == 0)
                    {
                        myMulticastId = pub.getEID();
                    }
                    myUnprocessed.AddLast(pub);
                }
                return false;
            }

            if (_inSync == true && pub.isMulticastDelivered() == true)
            {
                // The event goes straight through only when nothing is still queued; otherwise it
                // is queued behind the earlier events so their order holds, and ids at or below
                // the mark are dropped.
                if (pub.getEID() > myMulticastId && myUnprocessed.Count == 0)
                {
                    myMulticastId = pub.getEID();
                    return true;
                }
                if (pub.getEID() > myMulticastId)
                {
                    myUnprocessed.AddLast(pub);
                }
            }

            return false;
        }

        /// <summary>
        /// Drops queued events already covered by TCP and moves the multicast mark to the new head;
        /// if the queue empties, the mark is left unchanged.
        /// </summary>
        private void alignUndeliveredQueue()
        {
            while (myUnprocessed.Count > 0 && myUnprocessed.First.Value.getEID() <= myTCPID)
            {
                myUnprocessed.RemoveFirst();
            }
            if (myUnprocessed.Count > 0)
                myMulticastId = myUnprocessed.First.Value.getEID();
        }

        public long lastTCPEventIn()
        {
            return TCPEventTime;
        }
    }
}
