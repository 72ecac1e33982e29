/*
 * Carries a named-subscription management request or reply for one channel. It holds a command
 * byte (sAdd through sRebuild), the subscription name, session id, name id, persistence, an
 * optional list of named objects, a start EID and a flag byte. performWrite and performRead must
 * keep the same field order: header fields, a presence boolean and the list entries, then
 * myStartEID, then the flag byte, then the selector only when sHasSelector is set. The same bit
 * constants encode both the event's own flags and each list entry's flags. The private
 * nNamedObjectHelper turns a decoded entry mask back into an nNamedObject.
 */
using System;
using System.Collections.Generic;
using com.lanritro.nirvana.client;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nManageNamedSub : nCachedChannelAttributes
    {
         protected bool isPersistent;
         protected byte myCommand;
         protected bool MYisClusterWide;
         /// <summary>
         /// Stays null until setList or performRead fills it; null is written as a false presence
         /// flag, and getObject and getList both depend on what is stored here.
         /// </summary>
         protected List<com.lanritro.nirvana.client.nNamedObject> myList;
         protected String myName;
         protected long mySessionId;
         /// <summary>
         /// Set to -1 by the five-argument constructor and written on every performWrite.
         /// </summary>
         protected long myStartEID;
         protected bool isPriorityEnabled;
         /// <summary>
         /// Holds the name id used by getNameId and setNameId, and for sRebuild it holds the
         /// durable id passed to that constructor.
         /// </summary>
         protected long myUniqueId;
         protected bool isShared;
         protected bool isQueued;
        protected bool isSerial;
        protected String mySelector;
        /// <summary>
        /// Bit flags shared by the event-level flag byte and each list entry's byte. performWrite
        /// combines them with +=, which equals a bitwise OR because each bit is added at most once;
        /// for example cluster-wide, shared and selector give 0x01 + 0x08 + 0x10 = 0x19.
        /// sHasQueueId is only used in list entries.
        /// </summary>
        public const byte sIsClusterWide = 0x01;
        public const byte sIsPriorityEnabled = 0x02;
        public const byte sIsQueued = 0x04;
        public const byte sIsShared = 0x08;
        public const byte sHasSelector = 0x10;
        public const byte sHasQueueId = 0x20;
        public const byte sIsSerial = 0x40;
        /// <summary>
        /// Command codes stored in myCommand as a byte; the value 6 is taken by Command.Start.
        /// </summary>
        public const int sAdd = 0;
        public const int sDel = 1;
        public const int sGet = 2;
        public const int sUnbind = 3;
        public const int sAddOrFail = 4;
        public const int sRebuild = 5;

        /// <summary>
        /// Commands the server sends: Start tells the client to start the subscribers of the
        /// channel. The client never sends it, so its own requests' replies are not taken for it.
        /// </summary>
        public static class Command
        {
            public const int Start = 6;
        }


        public nManageNamedSub()
        {
        }


        /// <summary>
        /// Delegates with cluster-wide, shared and serial off and a start EID of -1.
        /// </summary>
        public nManageNamedSub(nChannelAttributes attrib, byte cmd, String name,
                                          long sessionId, bool persistent)
            : this(attrib, cmd, name, sessionId, persistent, false, -1, false, false)
        {
        }


        /// <summary>
        /// The channel is identified by attrib.getUniqueId(); priority, queued and the selector
        /// keep their defaults until set.
        /// </summary>
        public nManageNamedSub(nChannelAttributes attrib, byte cmd, String name,
                                          long sessionId, bool persistent, bool clusterWide,
                                          long startEID, bool shared, bool serial)
            : base(nEventFactory.MGR_NAMEDSUB, attrib.getUniqueId())
        {
            this.myName = name;
            this.myCommand = cmd;
            this.mySessionId = sessionId;
            this.MYisClusterWide = clusterWide;
            this.isPersistent = persistent;
            this.myStartEID = startEID;
            this.isShared = shared;
            this.isSerial = serial;
        }


        /// <summary>
        /// Copies every scalar field and the selector but not myList, so the copy has no list and
        /// writes a false presence flag unless setList is called on it.
        /// </summary>
        public nManageNamedSub(nManageNamedSub copy)
            : base(nEventFactory.MGR_NAMEDSUB, copy.myChannelAttributeId)
        {
            myName = copy.myName;
            myCommand = copy.myCommand;
            mySessionId = copy.mySessionId;
            MYisClusterWide = copy.MYisClusterWide;
            isPersistent = copy.isPersistent;
            myStartEID = copy.myStartEID;
            myUniqueId = copy.myUniqueId;
            isPriorityEnabled = copy.isPriorityEnabled;
            mySelector = copy.mySelector;
            isShared = copy.isShared;
            isQueued = copy.isQueued;
            isSerial = copy.isSerial;
        }

        /// <summary>
        /// Builds an sRebuild command that carries the durable id in myUniqueId together with the
        /// selector; the name is set to an empty string and the session id stays 0.
        /// </summary>
        public nManageNamedSub(nChannelAttributes attrib, long durableId, String selector) : base(nEventFactory.MGR_NAMEDSUB, attrib.getUniqueId())
        {
            mySelector = selector;
            myUniqueId = durableId;
            myCommand = sRebuild;
            myName = "";
        }
        /// <summary>
        /// Returns a blank instance for performRead to fill.
        /// </summary>
        public override nEvent createInstance()
        {
            return new nManageNamedSub();
        }


        public String getName()
        {
            return myName;
        }


        public long getSessionId()
        {
            return mySessionId;
        }


        public byte getCommand()
        {
            return myCommand;
        }


        public bool getPriorityEnabled()
        {
            return isPriorityEnabled;
        }


        public long getNameId()
        {
            return myUniqueId;
        }


        public bool isPersistant()
        {
            return isPersistent;
        }


        public void setNameId(long id)
        {
            myUniqueId = id;
        }


        public void setList(List<nNamedObject> list)
        {
            myList = list;
        }


        public bool isClusterWide()
        {
            return MYisClusterWide;
        }


        /// <summary>
        /// Throws if no list has been stored or the list is empty; only the first entry is
        /// returned.
        /// </summary>
        public nNamedObject getObject()
        {
            return myList[0];
        }

        public long getEID()
        {
            return this.myStartEID;
        }


        /// <summary>
        /// Copies the entries into a new array, so callers cannot change myList's length, though
        /// the entry objects are shared. Returns null when no list is set and an empty array for an
        /// empty list.
        /// </summary>
        public nNamedObject[] getList()
        {
            if (myList != null)
            {
                nNamedObject[] temp = new nNamedObject[myList.Count];
                for (int x = 0; x < myList.Count; x++)
                {
                    temp[x] = myList[x];
                }
                return temp;
            }
            return null;
        }


        public void setShared(bool shared)
        {
            isShared = shared;
        }

        public void setQueued(bool queued)
        {
            isQueued = queued;
        }

        public void setSerial(bool serial)
        {
            isSerial = serial;
        }
        public void setSelector(String selector)
        {
            mySelector = selector;
        }
        /// <summary>
        /// Reads fields in the order performWrite writes them; a change in either method shifts
        /// every later read.
        /// </summary>
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myCommand = ois.readByte();
            myName = ois.readString();
            mySessionId = ois.readLong();
            myUniqueId = ois.readLong();
            isPersistent = ois.readBoolean();
            // Then the list of nNamedObject's
            if (ois.readBoolean())
            {
                int listSize = ois.readInt();
                myList = new List<nNamedObject>();
                for (int i = 0; i < listSize; i++)
                {
                    String name = ois.readString();
                    long eid = ois.readLong();
                    long id = ois.readLong();
                    bool persist = ois.readBoolean();
                    // The queue length follows the mask. The selector and hidden queue id follow
                    // only when their bits are set. Without sHasQueueId the hidden queue id is -1,
                    // and without a selector it is an empty string.
                    byte externalMask2 = ois.readByte();
                    bool hasSelector = (externalMask2 & sHasSelector) != 0;
                    long queueLength = ois.readLong();
                    String selector = "";
                    if (hasSelector)
                    {
                        selector = ois.readString();
                    }
                    long hiddenQueueId = -1;
                    if ((externalMask2 & sHasQueueId) != 0)
                    {
                        hiddenQueueId = ois.readLong();
                    }
                    nNamedObjectHelper nor = new nNamedObjectHelper(name, eid, id, persist, externalMask2, queueLength, selector, hiddenQueueId);
                    myList.Add(nor);
                }
            }
            myStartEID = ois.readLong();
            // Each flag is decoded on its own; mySelector is read only when sHasSelector is set
            // and otherwise keeps its earlier value.
            byte externalMask = ois.readByte();
            this.MYisClusterWide = (externalMask & sIsClusterWide) != 0;
            this.isPriorityEnabled = (externalMask & sIsPriorityEnabled) != 0;
            this.isShared = (externalMask & sIsShared) != 0;
            this.isQueued = (externalMask & sIsQueued) != 0;
            this.isSerial = (externalMask & sIsSerial) != 0;
            if ((externalMask & sHasSelector) != 0)
            {
                mySelector = ois.readString();
            }
        }


        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeByte(myCommand);
            oos.writeString(myName);
            oos.writeLong(mySessionId);
            oos.writeLong(myUniqueId);
            oos.writeBoolean(isPersistent);
            // A null list is sent as false, while an empty list is sent as true with a count of 0.
            if (myList != null)
            {
                oos.writeBoolean(true);
                oos.writeInt(myList.Count);
                for (int x = 0; x < myList.Count; x++)
                {
                    // Every entry must be an nNamedObjectHelper, as made by createNamedObject or
                    // performRead, or this cast throws InvalidCastException.
                    nNamedObjectHelper tmp = (nNamedObjectHelper)myList[x];
                    oos.writeString(tmp.getName());
                    oos.writeLong(tmp.getEID());
                    oos.writeLong(tmp.getId());
                    oos.writeBoolean(tmp.isPersistent());
                    byte externalMask2 = 0;
                    if (tmp.isClusterWide())
                    {
                        externalMask2 = sIsClusterWide;
                    }
                    if (tmp.isPriorityEnabled())
                    {
                        externalMask2 += sIsPriorityEnabled;
                    }
                    if (tmp.isShared())
                    {
                        externalMask2 += sIsShared;
                    }
                    if (tmp.isQueued())
                    {
                        externalMask2 += sIsQueued;
                    } 
                    if (tmp.isSerial())
                    {
                        externalMask2 += sIsSerial;
                    }
                    // A null or empty selector counts as no selector, so the bit stays clear and
                    // no string follows.
                    bool hasSelector = tmp.getSelector() != null && !tmp.getSelector().Equals("");
                    if (hasSelector)
                    {
                        externalMask2 += sHasSelector;
                    }
                    // sHasQueueId is set exactly when the hidden queue id is written below, both
                    // keyed on isQueued, so performRead reads the id only when it is present.
                    if (tmp.isQueued())
                    {
                        externalMask2 += sHasQueueId;
                    }
                    oos.writeByte(externalMask2);
                    oos.writeLong(tmp.getLength());
                    if (hasSelector)
                    {
                        oos.writeString(tmp.getSelector());
                    }
                    if (tmp.isQueued())
                    {
                        oos.writeLong(tmp.getHiddenQueueId());
                    }
                }
            }
            else
            {
                oos.writeBoolean(false);
            }
            oos.writeLong(myStartEID);
            byte externalMask = 0;
            if (MYisClusterWide)
            {
                externalMask = sIsClusterWide;
            }
            if (isPriorityEnabled)
            {
                externalMask += sIsPriorityEnabled;
            }
            if (isShared)
            {
                externalMask += sIsShared;
            }
            if (isQueued)
            {
                externalMask += sIsQueued;
            }
            if (isSerial)
            {
                externalMask += sIsSerial;
            }
            // As with the entries, a null or empty selector sets no bit and writes no string.
            bool selector = mySelector != null && !mySelector.Equals("");
           
            if (selector)
            {
                externalMask += sHasSelector;
            }
            oos.writeByte(externalMask);
            if (selector)
            {
                oos.writeString(mySelector);
            }
        }

        /// <summary>
        /// Entries for setList should be made here, because performWrite casts each entry to
        /// nNamedObjectHelper.
        /// </summary>
        public nNamedObject createNamedObject(string name, long eid, long id, bool persist, bool clusterWide, bool priority)
        {
            return new nNamedObjectHelper(name, eid, id, persist, clusterWide, priority);
        }

        public  void setClusterWide(bool flag)
        {
            MYisClusterWide = flag;
        }
        private class nNamedObjectHelper : nNamedObject
        {
            public nNamedObjectHelper(string name, long eid, long id, bool persist, bool clusterWide,bool priority)
                : base(name, eid, id, persist, clusterWide, priority, 0)
            {
            }

            /// <summary>
            /// Decodes the mask with literals equal to sIsClusterWide (0x01), sIsPriorityEnabled
            /// (0x02), sIsShared (0x08), sIsQueued (0x04) and sIsSerial (0x40); these must track
            /// any change to those constants.
            /// </summary>
            public nNamedObjectHelper(string name, long eid, long id, bool persist, byte externalMask2, long queueLength, String selector, long hiddenQueueId) :
                base(name,eid,id,persist, (externalMask2 & 0x01) != 0, (externalMask2 & 0x02) != 0, queueLength, selector, hiddenQueueId)
            {
                shared = (externalMask2 & 0x08) != 0;
                queued = (externalMask2 & 0x04) != 0;
                serial = (externalMask2 & 0x40) != 0;
            }

            /// <summary>
            /// Exposes the inherited id so performWrite can write it.
            /// </summary>
            public long getId()
            {
                return id;
            }
        }
    }
}
