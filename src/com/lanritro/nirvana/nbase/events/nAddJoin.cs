/*
 * Describes a join from a source channel to a destination channel, with a hop count, a selector
 * and routing, purge and archival options, and serializes it to and from an event stream. Both
 * constructors take the source's unique id for the base and put empty attributes in place of a
 * null destination, so performWrite can always write the destination. On the wire the base fields
 * are followed by the hop count, one flag byte, the selector and the destination, and performRead
 * reads them back in the same order.
 */
using System;
using fLogger = com.lanritro.foundation.fbase.fLogger;
using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;
namespace com.lanritro.nirvana.nbase.events
{
    public class nAddJoin : nCachedChannelAttributes
    {
        private bool MYallowPurge;
        private bool MYcanRoute;
        private bool isArchivalFlag;
        private nChannelAttributes myDestination;
        private int myHopCount;
        private string mySelector;
        public nAddJoin()
        {
        }
        /// <summary>
        /// source must not be null, because its unique id is read before the constructor body runs.
        /// </summary>
        public nAddJoin(nChannelAttributes source, nChannelAttributes destination, int hopCount, bool routable, string selector, bool purge, bool archival) : base(nEventFactory.ADD_JOIN, source.getUniqueId())
        {
            // A null destination is logged and replaced with empty attributes here, since
            // performWrite calls writeExternal on it.
            if (destination == null)
            {
                destination = new nChannelAttributes();
                try
                {
                    fLogger.log.report(fLogger.sFailure, "Null destination for join on " + source.getFullName());
                }
                catch (Exception)
                {
                }
            }
            try
            {
                myDestination = destination;
            }
            catch (Exception e)
            {
                try
                {
                    fLogger.log.report(fLogger.sFailure, "Error occured while adding join on :" + source.getFullName() + " : " + e.Message);
                }
                catch (Exception)
                {
                }
            }
            mySelector = selector;
            myHopCount = hopCount;
            MYcanRoute = routable;
            MYallowPurge = purge;
            isArchivalFlag = archival;
        }
        /// <summary>
        /// Works like the other constructor but takes a caller-chosen event id, and it replaces a
        /// null destination without logging.
        /// </summary>
        public nAddJoin(int id, nChannelAttributes source, nChannelAttributes destination, int hopCount, bool routable, string selector, bool purge, bool archival) : base(id, source.getUniqueId())
        {
            if (destination == null)
            {
                destination = new nChannelAttributes();
            }
            try
            {
                myDestination = destination;
            }
            catch (Exception e)
            {
                fLogger.log.report(fLogger.sFailure, "nAddJoin error :" + e.Message);
            }
            mySelector = selector;
            myHopCount = hopCount;
            MYcanRoute = routable;
            MYallowPurge = purge;
            isArchivalFlag = archival;
        }
        public override nEvent createInstance()
        {
            return new nAddJoin();
        }
        public int getHopCount()
        {
            return myHopCount;
        }
        public bool canRoute()
        {
            return MYcanRoute;
        }
        public string getSelector()
        {
            return mySelector;
        }
        public nChannelAttributes getDestination()
        {
            return myDestination;
        }
        public bool allowPurge()
        {
            return MYallowPurge;
        }
        public bool isArchival()
        {
            return isArchivalFlag;
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myHopCount = ois.readInt();
            byte @params = ois.readByte();
            // Routing and purge are reset before the flag bits are applied. The archival flag is
            // only ever set here, so it stays false on a fresh instance from createInstance when
            // bit 4 is clear.
            MYcanRoute = false;
            MYallowPurge = false;
            if ((@params & 1) != 0)
            {
                MYcanRoute = true;
            }
            if ((@params & 2) != 0)
            {
                MYallowPurge = true;
            }
            if ((@params & 4) != 0)
            {
                isArchivalFlag = true;
            }
            mySelector = ois.readString();
            // A new attributes object is built to receive the destination instead of reusing the
            // current one.
            myDestination = new nChannelAttributes();
            myDestination.readExternal(ois);
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeInt(myHopCount);
            // Flag bits are 1 for routable, 2 for purge allowed and 4 for archival. A routable
            // archival join without purge writes 1 + 4 = 5.
            sbyte @params = 0;
            if (MYcanRoute)
            {
                @params = 1;
            }
            if (MYallowPurge)
            {
                @params += 2;
            }
            if (isArchivalFlag)
            {
                @params += 4;
            }
            oos.writeByte((byte)@params);
            oos.writeString(mySelector);
            myDestination.writeExternal(oos);
        }
    }
}
