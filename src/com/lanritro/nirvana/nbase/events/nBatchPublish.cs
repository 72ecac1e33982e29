/*
 * Carries several published events together with a list of destination ids, plus sync, registered
 * and publish-to-all flags. The protected constructor fixes the event id and turns synchronous
 * mode off, and every public constructor chains to it. On the wire come the base fields, a flag
 * byte, the event count and the events, then the destination count and the ids. The two counts are
 * written separately, so the two lists need not be the same length.
 */
using System.Collections.Generic;
using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;
namespace com.lanritro.nirvana.nbase.events
{
    public class nBatchPublish : nSynchronous
    {
        private nPublished[] myEvents;
        private long[] myDestinations;
        private bool _isRegistered = false;
        /// <summary>
        /// Takes a single event and destination; publish-to-all keeps its default of true.
        /// </summary>
        public nBatchPublish(nPublished evt, long destination) : this()
        {
            myEvents = new nPublished[1];
            myEvents[0] = evt;
            myDestinations = new long[1];
            myDestinations[0] = destination;
        }
        public nBatchPublish(nPublished[] evt, long[] destinations) : this(evt, destinations, true)
        {
        }
        public nBatchPublish(nPublished[] evt, long[] destinations, bool pubToAll) : this()
        {
            myEvents = evt;
            myDestinations = destinations;
            _isPubToAll = pubToAll;
        }
        public virtual nPublished[] getEvents()
        {
            return myEvents;
        }
        public virtual long[] getDestinations()
        {
            return myDestinations;
        }
        public virtual void setEvents(nPublished[] events)
        {
            myEvents = events;
        }
        public virtual bool isRegistered()
        {
            return _isRegistered;
        }
        public virtual void setRegistered(bool reg)
        {
            _isRegistered = reg;
        }
        /// <summary>
        /// This initializer runs before any constructor body, so the value passed to the
        /// three-argument constructor overrides this default.
        /// </summary>
        private bool _isPubToAll = true;
        protected internal nBatchPublish() : base(nEventFactory.BATCH_PUBLISH)
        {
            setSynchronous(false);
        }
        public virtual bool publishToAll()
        {
            return _isPubToAll;
        }
        public override nEvent createInstance()
        {
            return new nBatchPublish();
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // Flag bits are 1 for sync, 2 for registered and 4 for publish to all. A registered
            // batch sent to all without sync writes 2 + 4 = 6.
            byte aFlag = 0;
            if (this.isSync)
            {
                aFlag++;
            }
            if (_isRegistered)
            {
                aFlag += 2;
            }
            if (_isPubToAll)
            {
                aFlag += 4;
            }
            oos.writeByte(aFlag);
            oos.writeInt(myEvents.Length);
            for (int ctr = 0; ctr < myEvents.Length; ctr++)
            {
                // Each event's id is set in place before it is written, so the caller's events
                // keep id 9 afterwards. performRead sets the same id before reading each event and
                // sets 10 once the event is read.
                myEvents[ctr].setId(9);
                myEvents[ctr].writeExternal(oos);
            }
            oos.writeInt(myDestinations.Length);
            for (int ctr = 0; ctr < myDestinations.Length; ctr++)
            {
                oos.writeLong(myDestinations[ctr]);
            }
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            byte aFlag = ois.readByte();
            this.isSync = !((aFlag & 1) == 0);
            _isRegistered = !((aFlag & 2) == 0);
            _isPubToAll = !((aFlag & 4) == 0);
            int eventCount = ois.readInt();
            List<nPublished> events = new List<nPublished>();
            for (int ctr = 0; ctr < eventCount; ctr++)
            {
                nPublished evt = new nPublished();
                evt.setId(9);
                evt.readExternal(ois);
                evt.setId(10);
                events.Add(evt);
            }
            myEvents = events.ToArray();
            int destinationCount = ois.readInt();
            List<long> destinations = new List<long>();
            for (int ctr = 0; ctr < destinationCount; ctr++)
            {
                destinations.Add(ois.readLong());
            }
            myDestinations = destinations.ToArray();
        }
    }
}
