/*
 * Adapts connection callbacks to an nSession: read events are cast to nEvent and passed to the
 * session's processEvent, and a close callback closes a session once.
 */
using System;

namespace com.lanritro.nirvana.client
{

    /**
     * This class represents the callback for the NIO events
     */
    internal class EventCallback : com.lanritro.foundation.io.fConnectionHandler
    {
        private bool isClosed = false;
        nSession mySess;

        internal EventCallback(nSession session)
        {
            mySess = session;
        }

        public void closeHandler(object s)
        {
            // The isClosed flag lets only the first close call act; later calls return at once.
            if (isClosed) //prevent multiple erm... "instances" of this...
            {
                return;
            }
            isClosed = true;
            // The session passed in replaces the one from the constructor, so later read events
            // also go to it.
            mySess = (nSession)s;
            mySess.close();
        }

        public void readEventHandler(com.lanritro.foundation.io.fBaseEvent fevent)
        {
            mySess.processEvent((com.lanritro.nirvana.nbase.events.nEvent)fevent);
        }


        public String getName()
        {
            return "nSession:Loop:";
        }
    }
}
