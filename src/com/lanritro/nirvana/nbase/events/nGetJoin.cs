/*
 * Requests the join list of a source channel, given by its unique id, and the reply carries one
 * nJoinInformation per join. A leading boolean says whether the list is present. Each entry holds
 * a name, a hop count, a selector, a flag byte and a last EID.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nGetJoin : nCachedChannelAttributes
    {
        private client.nJoinInformation[] myInfo;

        public nGetJoin()
        {

        }

        public nGetJoin(nChannelAttributes source)
            : base(nEventFactory.USER_GET_JOIN, source.getUniqueId())
        {
        }

        public override nEvent createInstance()
        {
            return new nGetJoin();
        }

        public client.nJoinInformation[] getInfo()
        {
            return myInfo;
        }

        public void setInfo(client.nJoinInformation[] info)
        {
            myInfo = info;
        }


        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);

            // A false marker leaves myInfo unchanged, which is null on a fresh instance.
            if (ois.readBoolean() == true)
            {
                int count = ois.readInt();
                List<client.nJoinInformation> info = new List<client.nJoinInformation>();
                for (int i = 0; i < count; i++)
                {
                    String name = ois.readString();
                    int hopCount = ois.readInt();
                    String selector = ois.readString();
                    byte flag = ois.readByte();
                    long lastEID = ois.readLong();

                    // Flag bits: 0 source, 1 purge requests allowed, 2 archival; a source archival
                    // join has flag 1 + 4 = 5.
                    bool isSource = ((flag & (1 << 0)) != 0);
                    bool allowPurgeRequests = ((flag & (1 << 1)) != 0);
                    bool isArchival = ((flag & (1 << 2)) != 0);

                    // The single name read is passed in as the first constructor argument
                    // whichever side of the join it names.
                    info.Add(new client.nJoinInformation(name, hopCount, selector, isSource, lastEID, allowPurgeRequests, isArchival));
                }
                myInfo = info.ToArray();
            }
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            if (myInfo == null)
            {
                oos.writeBoolean(false);
                return;
            }
            oos.writeBoolean(true);
            oos.writeInt(myInfo.Length);

            for (int i = 0; i < myInfo.Length; i++)
            {
                byte flags = 0;
                if (myInfo[i].isSource())
                {
                    flags |= (1 << 0);
                }
                if (myInfo[i].allowPurgeRequests())
                {
                    flags |= (1 << 1);
                }
                if (myInfo[i].isArchival())
                {
                    flags |= (1 << 2);
                }

                // Only one name is sent: the destination for a source-side entry, otherwise the
                // source.
                if (myInfo[i].isSource())
                {
                    oos.writeString(myInfo[i].getDestination());
                }
                else
                {
                    oos.writeString(myInfo[i].getSource());
                }
                oos.writeInt(myInfo[i].getHopCount());
                oos.writeString(myInfo[i].getSelector());
                // The flag byte goes after the selector, matching the read order.
                oos.writeByte(flags);
                oos.writeLong(myInfo[i].getLastEID());
            }
        }
    }
}
