/*
 * Base for published events. It holds the channel attributes id, tag, payload, type bits, time to
 * live, dictionary, signature and optional header, and encodes them into a compact binary form.
 * performWrite packs persistence, transience, end of channel, header and dictionary presence and
 * the two type bits into a leading flag byte whose top bit marks this format. performRead decodes
 * the rest only when that bit is set and the event was not built for the old format; the remaining
 * fields follow in a fixed order that both methods share.
 */
using System;
using com.lanritro.foundation.fbase;
using fBaseEvent = com.lanritro.foundation.io.fBaseEvent;
using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;
using UTF8Encoding = System.Text.UTF8Encoding;
namespace com.lanritro.nirvana.nbase.events
{
    public abstract class nBasePublishEvent : nEvent
    {
        /// <summary>
        /// performRead adds this to myType when it reads a non-empty signature. It is not carried
        /// in the flag byte, because the signature array itself shows whether a signature exists.
        /// </summary>
        public const byte sHasSignature = 8;
        public const byte sIsByte = 0;
        public const byte sIsDom = 1;
        public const byte sIsTimeOuts = 2;
        private UTF8Encoding encoding;
        /// <summary>
        /// Static, so it applies to every instance at once. When true, getClone gives each clone
        /// its own copy of the dictionary; when false, each clone shares the original's dictionary.
        /// </summary>
        public static bool enableCloning = false;
        protected long myChannelAttribId;
        protected byte[] myData;
        private nHeader myHeader = null;
        protected bool MYisEndOfChannel = true;
        protected bool MYisPersist = true;
        protected bool MYisTransient = false;
        protected fEventDictionary myOldDictionary;
        protected byte[] mySignature = null;
        private string myStringTag;
        protected byte[] myTag;
        protected long myTTL;
        protected byte myType;
        protected bool oldFormat;
        public nBasePublishEvent()
        {
            oldFormat = false;
        }
        public nBasePublishEvent(bool format)
        {
            this.oldFormat = format;
        }
        public nBasePublishEvent(int id, long uniqueId, byte[] tag, byte[] data, byte type, fEventDictionary dictionary, long ttl, bool persist, byte[] signature) : base(id)
        {
            this.myChannelAttribId = uniqueId;
            this.myData = data;
            this.myTag = tag;
            this.myDictionary = dictionary;
            this.myType = type;
            this.myTTL = ttl;
            this.MYisPersist = persist;
            this.mySignature = signature;
            this.oldFormat = false;
        }
        public bool isEndOfChannel()
        {
            return MYisEndOfChannel;
        }
        public void setEndOfChannel(bool endOfChannel)
        {
            this.MYisEndOfChannel = endOfChannel;
        }
        public int getSize()
        {
            // A fixed 20 bytes plus the tag and data lengths. A 5-byte tag and 100 bytes of data
            // give 125.
            int totalSize = 8 + 4 + 4 + 4;
            if (myTag != null)
            {
                totalSize += myTag.Length;
            }
            if (myData != null)
            {
                totalSize += myData.Length;
            }
            return totalSize;
        }
        public byte getType()
        {
            return myType;
        }
        public fEventDictionary getDictionary()
        {
            return myDictionary;
        }
        public void setDictionary(fEventDictionary dict)
        {
            this.myDictionary = dict;
        }
        public fEventDictionary getHeaderDictionary()
        {
            if (myHeader != null)
            {
                return myHeader.getDictionary();
            }
            return null;
        }
        public long getChannelAttributesId()
        {
            return myChannelAttribId;
        }
        public byte[] getTag()
        {
            return myTag;
        }
        public byte[] getData()
        {
            return myData;
        }
        public bool isDom()
        {
            // Bit 1 of the type is the DOM flag and bit 2 is the timeouts flag, matching sIsDom
            // and sIsTimeOuts.
            return !((myType & 1) == 0);
        }
        public bool isTimeOuts()
        {
            return !((myType & 2) == 0);
        }
        public long getTTL()
        {
            return myTTL;
        }
        public void setTTL(long id)
        {
            myTTL = id;
        }
        public byte[] getSignature()
        {
            return mySignature;
        }
        public bool isPersistant()
        {
            return MYisPersist;
        }
        public void setPersistant(bool flag)
        {
            MYisPersist = flag;
        }
        public bool isTransient()
        {
            return MYisTransient;
        }
        public void setTransient(bool aTransient)
        {
            MYisTransient = aTransient;
        }
        public void setChannelAttributesId(long id)
        {
            this.myChannelAttribId = id;
        }
        public bool isOldVersion()
        {
            return oldFormat;
        }
        public string getIndentifier()
        {
            // The tag is decoded as UTF-8 once and cached in myStringTag, and later calls return
            // the cached string. If decoding fails, the failure is logged and null is returned,
            // and the next call tries again.
            if (myStringTag == null && myTag != null)
            {
                try
                {
                    if (encoding == null)
                    {
                        encoding = new UTF8Encoding();
                    }
                    myStringTag = encoding.GetString(myTag, 0, myTag.Length);
                }
                catch (Exception e)
                {
                    com.lanritro.foundation.fbase.fLogger.println(e.Message);
                }
            }
            return myStringTag;
        }
        public nHeader getHeader()
        {
            return myHeader;
        }
        public void setHeader(nHeader newHeader)
        {
            myHeader = newHeader;
        }
        public override int getPriority()
        {
            if (myHeader != null)
            {
                return myHeader.getPriority();
            }
            // Without a header the priority defaults to 4.
            return 4;
        }
        public override void performRead(fEventInputStream ois)
        {
            // The flag byte is always consumed. When the event is in the old format or the top bit
            // is clear, nothing else is read and the fields keep their current values.
            byte aByte = ois.readByte();
            if (!oldFormat)
            {
                if ((aByte & (1 << 7)) != 0)
                {
                    MYisPersist = !((aByte & 1) == 0);
                    MYisTransient = !((aByte & 2) == 0);
                    MYisEndOfChannel = !((aByte & 4) == 0);
                    // The DOM and timeouts type bits come from flag bits 32 and 64. The signature
                    // bit, if any, is added after the signature is read.
                    myType = 0;
                    if ((aByte & (1 << 5)) != 0)
                    {
                        myType++;
                    }
                    if ((aByte & (1 << 6)) != 0)
                    {
                        myType += 2;
                    }
                    myChannelAttribId = ois.readLong();
                    myTTL = ois.readLong();
                    if ((aByte & (1 << 4)) != 0)
                    {
                        myDictionary = new fEventDictionary();
                        myDictionary.readExternal(ois);
                    }
                    myTag = ois.readByteArray();
                    myData = ois.readByteArray();
                    mySignature = ois.readByteArray();
                    // An empty signature array is treated as no signature.
                    if (mySignature.Length == 0)
                    {
                        mySignature = null;
                    }
                    else
                    {
                        myType += sHasSignature;
                    }
                    if ((aByte & (1 << 3)) != 0)
                    {
                        myHeader = new nHeader();
                        myHeader.readExternal(ois);
                    }
                    // An empty tag that comes with a dictionary is normalised to null.
                    if (myTag != null && myTag.Length == 0 && myDictionary != null)
                    {
                        myTag = null;
                    }
                }
            }
        }
        public override void performWrite(fEventOutputStream oos)
        {
            // Flag bits are 1 persist, 2 transient, 4 end of channel, 8 header, 16 dictionary, 32
            // DOM, 64 timeouts, and 128, which is always set. A persistent end-of-channel DOM
            // event with a dictionary and no header writes 1 + 4 + 16 + 32 + 128 = 181.
            byte aByte = 0;
            if (MYisPersist)
            {
                aByte = 1;
            }
            if (MYisTransient)
            {
                aByte += 2;
            }
            if (MYisEndOfChannel)
            {
                aByte += 4;
            }
            if (myHeader != null)
            {
                aByte += 8;
            }
            if (myDictionary != null)
            {
                aByte += 16;
            }
            if ((myType & 1) != 0)
            {
                aByte += 32;
            }
            if ((myType & 2) != 0)
            {
                aByte += 64;
            }
            aByte += 1 << 7;
            oos.writeByte(aByte);
            oos.writeLong(myChannelAttribId);
            oos.writeLong(myTTL);
            if (myDictionary != null)
            {
                myDictionary.writeExternal(oos);
            }
            // Tag, data and signature are written even when absent, because performRead reads all
            // three unconditionally.
            oos.writeByteArray(myTag);
            oos.writeByteArray(myData);
            oos.writeByteArray(mySignature);
            if (myHeader != null)
            {
                myHeader.writeExternal(oos);
            }
        }
        public fBaseEvent getClone()
        {
            try
            {
                // The clone's dictionary and header are set explicitly after this, instead of
                // being left as Clone returned them.
                nBasePublishEvent anEvent = (nBasePublishEvent)Clone();
                releaseCache();
                anEvent.resetCache();
                if (myDictionary != null)
                {
                    if (enableCloning)
                    {
                        fEventDictionary newDictionary = new fEventDictionary();
                        newDictionary.copy(this.myDictionary, true);
                        anEvent.myDictionary = newDictionary;
                    }
                    else
                    {
                        anEvent.myDictionary = myDictionary;
                    }
                }
                else
                {
                    anEvent.myDictionary = null;
                }
                if (myHeader != null)
                {
                    // The header object is shared by the original and the clone, not copied.
                    anEvent.myHeader = myHeader;
                }
                return anEvent;
            }
            catch (Exception)
            {
            }
            // Any failure during cloning is swallowed, and null is returned.
            return null;
        }
    }
}
