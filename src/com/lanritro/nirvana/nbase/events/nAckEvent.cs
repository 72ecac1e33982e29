/*
 * Carries an acknowledgement for events on a channel, identified by the acknowledged event id and
 * a unique id, and optionally by a name and an explicit list of acknowledged event ids.
 * performWrite and performRead share one wire layout: the base fields, the event id, the unique
 * id, a zero pad byte, a flag byte, and then the optional name and id array in that order. Each
 * optional part is present only when its flag bit is set, so the two methods must change together.
 */
using com.lanritro.foundation.io;
namespace com.lanritro.nirvana.nbase.events
{
    public class nAckEvent : nCachedChannelAttributes
    {
        protected long myAckedEID;
        protected string myName;
        protected long myUniqueId;
        protected bool individualAck;
        protected bool commit;
        protected long[] ackedEventIds;
        public nAckEvent()
        {
        }
        public nAckEvent(nChannelAttributes attrib, long eid, long id) : this(attrib, eid, id, null, false, false)
        {
            myAckedEID = eid;
            myUniqueId = id;
        }
        /// <summary>
        /// When eid is -1 and an id list is given, the last id in the list becomes the acknowledged
        /// event id. For eid -1 and eids {5, 7, 9}, getEID returns 9.
        /// </summary>
        public nAckEvent(nChannelAttributes attrib, long eid, long id, long[] eids, bool individual, bool commit) : base(nEventFactory.ACK_NAMEDSUB, attrib.getUniqueId())
        {
            myAckedEID = eid;
            myUniqueId = id;
            individualAck = individual;
            this.commit = commit;
            ackedEventIds = eids;
            if (myAckedEID == -1L && ackedEventIds != null)
            {
                myAckedEID = ackedEventIds[ackedEventIds.Length - 1];
            }
        }
        public long getEID()
        {
            return myAckedEID;
        }
        public long getNameId()
        {
            return myUniqueId;
        }
        public void setNameId(long id)
        {
            myUniqueId = id;
        }
        public string getName()
        {
            return myName;
        }
        public void setName(string myName)
        {
            this.myName = myName;
        }
        public bool isAckIndividual()
        {
            return individualAck;
        }
        public long[] getAckedEventIds()
        {
            return ackedEventIds;
        }
        public override nEvent createInstance()
        {
            return new nAckEvent();
        }
        public bool isCommit()
        {
            return commit;
        }
        public void setCommit(bool commit)
        {
            this.commit = commit;
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myAckedEID = ois.readLong();
            myUniqueId = ois.readLong();
            // Skips the pad byte that performWrite always writes as 0.
            ois.readByte();
            byte @params = ois.readByte();
            this.isSync = !((@params & 2) == 0);
            // Bits 8 and 16 are stored inverted, so a clear bit means individual or commit. This
            // matches performWrite, which adds 8 for a non-individual ack and 16 for a non-commit
            // ack.
            this.individualAck = (@params & 8) == 0;
            commit = (@params & 16) == 0;
            if ((@params & 1) != 0)
            {
                myName = ois.readString();
            }
            if ((@params & 4) != 0)
            {
                ackedEventIds = ois.readLongArray();
            }
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(myAckedEID);
            oos.writeLong(myUniqueId);
            oos.writeByte(0);
            // Flag bits are 1 for a name present, 2 for sync, 4 for an id array present, 8 for not
            // individual and 16 for not commit. A named, synchronous, individual commit ack gives
            // 1 + 2 = 3, and the largest sum, 31, fits in the signed byte.
            sbyte iFlag = 0;
            if (myName != null)
            {
                iFlag++;
            }
            if (this.isSync)
            {
                iFlag += 2;
            }
            if (ackedEventIds != null)
            {
                iFlag += 4;
            }
            if (!individualAck)
            {
                iFlag += 8;
            }
            if (!commit)
            {
                iFlag += 16;
            }
            oos.writeByte((byte)iFlag);
            if (myName != null)
            {
                oos.writeString(myName);
            }
            if (ackedEventIds != null)
            {
                oos.writeLongArray(ackedEventIds);
            }
        }
    }
}
