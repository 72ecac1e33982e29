/*
 * A published event that carries join routing data: a hop count, join info bytes, a routable flag
 * and a remote id, written after the nPublished fields. Join info is turned into a string through
 * the static sMyJoinCache when one is set, and by plain UTF-8 decoding otherwise. That string is
 * then cached per instance.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nPublishedJoin : nPublished
    {
        /// <summary>
        /// Shared by every instance; when it is null, getJoinFromCache falls back to plain UTF-8
        /// decoding.
        /// </summary>
        public static nJoinInfoCache sMyJoinCache;

        private int myHopCount; 
        private bool MYisRoutable;
        private byte[] myJoinInfo;
        private long myRemoteId;
        private String myStrJoinInfo;

        public nPublishedJoin()
        {
        }

        /// <summary>
        /// Goes through the nPublished constructor that keeps the source's EID and transient flag,
        /// using the PUBLISHED_JOIN type.
        /// </summary>
        public nPublishedJoin(nPublished request, int hopCount, byte[] joinInfo, long remoteID, bool routable)
            : base(nEventFactory.PUBLISHED_JOIN, request)
        {
            myHopCount = hopCount;
            myJoinInfo = joinInfo;
            MYisRoutable = routable;
            myRemoteId = remoteID;
        }

        public override nEvent createInstance()
        {
            return new nPublishedJoin();
        }

        /// <summary>
        /// No lower bound: 1 becomes 0 and 0 becomes -1.
        /// </summary>
        public void decrementHopCount()
        {
            --myHopCount;
        }

        public int getHopCount()
        {
            return myHopCount;
        }

        /// <summary>
        /// Resolves the string once on first call and returns the stored string afterwards.
        /// </summary>
        public String getJoinInfo()
        {
            if (myStrJoinInfo == null)
            {
                myStrJoinInfo = getJoinFromCache(myJoinInfo);
            }
            return myStrJoinInfo;
        }

        public long getRemoteID()
        {
            return myRemoteId;
        }

        public bool isRoutable()
        {
            return MYisRoutable;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);

            myHopCount = ois.readInt();
            // The stored bytes are the UTF-8 encoding of the string returned for them, so they can
            // differ from the bytes read when the cache maps them to another string.
            byte[] val = ois.readByteArray();
            myStrJoinInfo = getJoinFromCache(val);
            var tmp = new System.Text.UTF8Encoding();
            myJoinInfo = tmp.GetBytes(myStrJoinInfo);
            MYisRoutable = ois.readBoolean();
            myRemoteId = ois.readLong();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);

            oos.writeInt(myHopCount);
            oos.writeByteArray(myJoinInfo);
            oos.writeBoolean(MYisRoutable);
            oos.writeLong(myRemoteId);
        }

        public static String getJoinFromCache(byte[] join)
        {
            if (sMyJoinCache != null)
            {
                return sMyJoinCache.lookup(join);
            }
            var tmp = new System.Text.UTF8Encoding();
            return tmp.GetString(join, 0, join.Length);
        }
    }
}
