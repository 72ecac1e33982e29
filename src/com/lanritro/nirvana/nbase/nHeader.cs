using System;
using System.Text;

namespace com.lanritro.nirvana.nbase
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using com.lanritro.foundation.fbase;
    using com.lanritro.foundation.io;
    /// <summary>
    /// Wrapper around a client received event exposing the event properties and other properties used by the channel
    /// Instances of this class should be exposed to the consumer
    /// </summary>
    public class nHeader : fExternalable
    {
        /// <summary>
        /// Create a default header
        /// </summary>
        public nHeader()
        {
            myMessageType = BaseMessageType;
            hasOriginalTransactionEID = false;
        }

        /// <summary>
        /// Write this object to the fEventOutputStream
        ///
        /// @param eos
        /// </summary>
        public void writeExternal(fEventOutputStream eos)
        {
            // The first byte packs reply type in bits 0-2, delivery mode bit in bit 3 and priority
            // in bits 4-7; e.g. reply type 2, delivery mode 2, priority 4 gives 2 + 0 + 64 = 66.
            // Delivery mode 2 contributes 0 here because only its low bit is kept, while 1
            // contributes 8.
            byte tmp = (byte)(myReplyType + ((myDeliveryMode & 1) << 3) + ((myPriority & 0x0F) << 4));
            eos.writeByte(tmp);

            eos.writeLong(myTimestamp);
            eos.writeLong(myExpiration);
            // The flag word records which optional fields follow; each bit set here must be
            // matched by exactly one write below and one read in readExternal, in the same order.
            long b = 0;
            if (myCorrelationId != null) b = 1;
            if (myMessageId != null) b += 2;
            if (myType != null) b += 4;
            if (myDestination != null) b += 8;
            if (myApplicationId != null) b += 16;
            if (myUserId != null) b += 32;
            if (myReplyToName != null) b += 64;
            if (myPubHost != null) b += 128;
            if (myPubName != null) b += 256;
            if (redelivered) b += 512;
            if (mySubHost != null) b += 1024;
            if (mySubName != null) b += 2048;
            if (myJoinChannel != null) b += 4096;
            if (myJoinRealm != null) b += 8192;
            if (myJoinPath != null) b += 16384;
            if (myDeadEventChannel != null) b += 32768;
            // Bits 16-17 flag the two EIDs, 18 registered, 20 sub-name-array, 21 delta, 23
            // original transaction EID and 30 merge; bit 19, bit 22 and bits 24-25 are not used.
            if (myJoinEID != 0) b |= 65536;
            if (myDeadEID != 0) b |= 131072;
            if (_isRegistered) b |= 262144;
            if (isSubNameArray) b |= 1048576;
            if (_isDelta) b |= 2097152;
            if (hasOriginalTransactionEID) b |= 8388608;
            if (allowMerge) b |= 1073741824;

            // Message type occupies bits 26-28, so only values 0-7 survive; -1 masks to 7, which
            // readExternal maps back to -1.
            b += ((myMessageType & 0x07) << 26);
            // The subscriber id fills the upper 32 bits; a negative id sign-extends into those
            // bits only, because the shift moves it clear of the flag bits.
            if (mySubId != 0)
            {
                long l = mySubId;
                b += (l << 32);
            }
            eos.writeLong(b);
            // The count is cast to short, so values above 32767 wrap on the wire.
            eos.writeShort((short)redeliveredCount);

            if (myCorrelationId != null) eos.writeByteArray(myCorrelationId);
            if (myMessageId != null) eos.writeByteArray(myMessageId);
            if (myType != null) eos.writeByteArray(myType);
            if (myDestination != null) eos.writeByteArray(myDestination);
            if (myApplicationId != null) eos.writeByteArray(myApplicationId);
            if (myUserId != null) eos.writeByteArray(myUserId);
            if (myReplyToName != null) eos.writeByteArray(myReplyToName);
            if (myPubHost != null) eos.writeByteArray(myPubHost);
            if (myPubName != null) eos.writeByteArray(myPubName);
            if (mySubHost != null) eos.writeByteArray(mySubHost);
            if (mySubName != null) eos.writeByteArray(mySubName);
            if (myJoinChannel != null) eos.writeByteArray(myJoinChannel);
            if (myJoinRealm != null) eos.writeByteArray(myJoinRealm);
            if (myJoinPath != null) eos.writeByteArray(myJoinPath);
            if (myDeadEventChannel != null) eos.writeByteArray(myDeadEventChannel);
            // These longs are written only when non-zero, so an EID of 0 is indistinguishable from
            // an absent one after a round trip.
            if (myJoinEID != 0) eos.writeLong(myJoinEID);
            if (myDeadEID != 0) eos.writeLong(myDeadEID);
        }

        /// <summary>
        /// Read this object from a fEventInputStream
        ///
        /// @param eis
        /// </summary>
        public void readExternal(fEventInputStream eis)
        {
            byte tmp = eis.readByte();
            myReplyType = (byte)(tmp & 0x07);
            // Reading adds 1 to the stored bit, so a written mode of 1 (bit set) reads back as 2
            // and a written mode of 2 (bit clear) reads back as 1; the mapping is not symmetric
            // with the write side.
            myDeliveryMode = (byte)(((tmp >> 3) & 0x01) + 1);
            myPriority = (byte)((tmp >> 4) & 0x0F);

            myTimestamp = eis.readLong();
            myExpiration = eis.readLong();
            // Flags are read before the redelivery count but fields are consumed after it,
            // matching the write order.
            long l = eis.readLong();
            redeliveredCount = eis.readShort();
            if ((l & 1) != 0) myCorrelationId = eis.readByteArray();
            if ((l & 2) != 0) myMessageId = eis.readByteArray();
            if ((l & 4) != 0) myType = eis.readByteArray();
            if ((l & 8) != 0) myDestination = eis.readByteArray();
            if ((l & 16) != 0) myApplicationId = eis.readByteArray();
            if ((l & 32) != 0) myUserId = eis.readByteArray();
            if ((l & 64) != 0) myReplyToName = eis.readByteArray();
            if ((l & 128) != 0) myPubHost = eis.readByteArray();
            if ((l & 256) != 0) myPubName = eis.readByteArray();
            redelivered = ((l & 512) != 0);
            if ((l & 1024) != 0) mySubHost = eis.readByteArray();
            if ((l & 2048) != 0) mySubName = eis.readByteArray();
            if ((l & 4096) != 0) myJoinChannel = eis.readByteArray();
            if ((l & 8192) != 0) myJoinRealm = eis.readByteArray();
            if ((l & 16384) != 0) myJoinPath = eis.readByteArray();
            if ((l & 32768) != 0) myDeadEventChannel = eis.readByteArray();
            if ((l & 65536) != 0) myJoinEID = eis.readLong();
            if ((l & 131072) != 0) myDeadEID = eis.readLong();
            _isRegistered = ((l & 262144) != 0);
            isSubNameArray = ((l & 1048576) != 0);
            _isDelta = ((l & 2097152) != 0);
            hasOriginalTransactionEID = ((l & 8388608) != 0);
            allowMerge = ((l & 1073741824) != 0);
            myMessageType = (sbyte)((l >> 26) & 0x07);
            // Type 7 on the wire is read as -1, so AMQPMessageType (7) never round-trips as 7.
            if (myMessageType == 7) myMessageType = -1;
            // The arithmetic shift recovers a signed subscriber id from the top 32 bits.
            mySubId = (int)(l >> 32);
        }

        /// <summary>
        /// Clones myself
        /// </summary>
        public object Clone()
        {
            return getClone();
        }

        /// <summary>
        /// Clones myself
        /// </summary>
        public nHeader getClone()
        {
            try
            {
                // MemberwiseClone shares every array; only the message id and reply-to name are
                // copied, so the other byte arrays and the dictionary stay shared with the
                // original.
                nHeader n = (nHeader)this.MemberwiseClone();
                n.myMessageType = myMessageType;
                if (myMessageId != null) n.myMessageId = (byte[])myMessageId.Clone();
                if (myReplyToName != null) n.myReplyToName = (byte[])myReplyToName.Clone();
                return n;
            }
            catch (Exception e)
            {
                fLogger.log.report(fLogger.sFailure, e);
            }
            return null;
        }

        /// <summary>
        /// Set the "isRegistered" flag to the supplied value
        ///
        /// @param flag
        /// </summary>
        public void setRegistered(bool flag)
        {
            _isRegistered = flag;
        }

        /// <summary>
        /// Returns the value of the "isRegistered" flag.  If the event that this header is associated with is NOT
        /// a registered event the value of is flag is undefined.
        ///
        /// @return
        /// </summary>
        public bool isRegistered()
        {
            return _isRegistered;
        }

        /// <summary>
        /// Returns the message type.
        ///
        /// @return
        /// </summary>
        public sbyte getMessageType()
        {
            return myMessageType;
        }

        /// <summary>
        /// Sets the message type.
        ///
        /// @param type
        /// </summary>
        public void setMessageType(sbyte type)
        {
            myMessageType = type;
        }

        /** Gets the subscriber id **/
        public int getSubId()
        {
            return mySubId;
        }

        /** Sets the subscriber id **/
        public void setSubId(int mySubId)
        {
            this.mySubId = mySubId;
        }

        /** Gets the subscriber host **/
        public byte[] getSubHost()
        {
            return mySubHost;
        }

        /** Sets the subscriber host **/
        public void setSubHost(byte[] mySubHost)
        {
            this.mySubHost = mySubHost;
        }

        /** Gets the subscriber name **/
        public byte[] getSubName()
        {
            return mySubName;
        }

        /** Determines whether the sub name is a string set, or a single string */
        public bool isSubNameArrayList()
        {
            return isSubNameArray;
        }

        /// <summary>
        /// Retrieves list of subscriber names
        /// </summary>
        /// <returns> list of subscriber names </returns>
        public byte[][] getSubNames()
        {
            int cursor = 0;
            // Layout is a 2-byte little-endian count, then for each name a 2-byte little-endian
            // length and its bytes. Only valid after setSubNames or a received sub-name array; a
            // null or short mySubName throws here.
            short count = ToShort(new byte[] { mySubName[cursor], mySubName[cursor + 1] });
            byte[][] names = new byte[count][];
            cursor += 2;
            for (int i = 0; i < count; i++)
            {
                short l = ToShort(new byte[] { mySubName[cursor], mySubName[cursor + 1] });
                cursor += 2;
                names[i] = new byte[l];
                Array.Copy(mySubName, cursor, names[i], 0, l);
                cursor += names[i].Length;
            }
            return names;
        }
        short ToShort(byte[] data)
        {
            // If the input is null, return a default value
            if (data == null) return 0;
            if (data.Length != 2) return 0;
            // Little-endian: data {0x05, 0x01} gives 0x0105 = 261. The low byte is not masked, but
            // a byte widens without sign so this is harmless.
            return (short)(data[0] | ((data[1] & 0xFF) << 8));
        }

        byte[] ToByte(short data)
        {
            return new byte[] { (byte)(data & 0xFF), (byte)((data >> 8) & 0xFF) };
        }


        /// <summary>
        /// Set if list of subscriber names. Should not mix this with setSubName.
        /// </summary>
        /// <param name="mySubNames">
        ///            list of subscriber names </param>
        public void setSubNames(string[] mySubNames)
        {
            // setSubNames and setSubName share mySubName; this flag tells readers which layout it
            // holds.
            isSubNameArray = true;
            byte[][] names = new byte[mySubNames.Length][];
            short[] lengths = new short[mySubNames.Length];
            int totalLength = 0;
            byte[] bytesStr;
            byte[] buffer;
            for (int i = 0; i < mySubNames.Length; i++)
            {
                bytesStr = encoding.GetBytes(mySubNames[i]);
                // Byte lengths come from UTF-8, not character count; names over 32767 bytes wrap
                // the short length.
                lengths[i] = (short)bytesStr.Length;
                buffer = ToByte(lengths[i]);
                names[i] = new byte[bytesStr.Length + 2];
                Array.Copy(buffer, 0, names[i], 0, 2);
                Array.Copy(bytesStr, 0, names[i], 2, bytesStr.Length);
                totalLength += names[i].Length;
            }
            // Two extra bytes hold the name count; e.g. names "ab" and "c" give 2 + (2+2) + (2+1)
            // = 9 bytes.
            mySubName = new byte[totalLength + 2];
            byte[] count = ToByte((short)mySubNames.Length);
            int cursor = 2;
            for (int i = 0; i < mySubNames.Length; i++)
            {
                Array.Copy(names[i], 0, mySubName, cursor, names[i].Length);
                cursor += names[i].Length;
            }
            Array.Copy(count, 0, mySubName, 0, 2);
        }

        /// <summary>
        /// Set the subscriber name
        ///
        /// @param mySubName
        /// </summary>
        public void setSubName(byte[] mySubName)
        {
            this.mySubName = mySubName;
        }

        /** Gets the event timestamp **/
        public long getTimestamp()
        {
            return myTimestamp;
        }

        /** Sets the event timestamp **/
        public void setTimestamp(long myTimestamp)
        {
            this.myTimestamp = myTimestamp;
        }

        /** Gets the message time to live **/
        public long getTTL()
        {
            return myTTL;
        }

        /** Sets the message time to live **/
        public void setTTL(long myTTL)
        {
            this.myTTL = myTTL;
        }

        /** Gets the event expiration flag **/
        public long getExpiration()
        {
            return myExpiration;
        }

        /** Sets the event expiration flag **/
        public void setExpiration(long myExpiration)
        {
            this.myExpiration = myExpiration;
        }

        /** Returns the reply type **/
        public byte getReplyType()
        {
            return myReplyType;
        }

        /** Sets the reply type **/
        public void setReplyType(byte myReplyType)
        {
            // Reply type must fit the 3 bits it is packed into; out-of-range values fall back to
            // 0.
            if ((myReplyType > 4) || (myReplyType < 0)) myReplyType = 0;
            this.myReplyType = myReplyType;
        }

        /// <summary>
        /// Returns the delivery mode
        ///
        /// @return
        /// </summary>
        public byte getDeliveryMode()
        {
            return myDeliveryMode;
        }

        /** Sets the delivery mode **/
        public void setDeliveryMode(byte myDeliveryMode)
        {
            // Any value other than 1 or 2 becomes 1.
            if ((myDeliveryMode != 1) && (myDeliveryMode != 2))
                myDeliveryMode = 1;
            this.myDeliveryMode = myDeliveryMode;
        }

        /// <summary>
        /// Returns the JMS priority
        ///
        /// @return
        /// </summary>
        public byte getPriority()
        {
            return myPriority;
        }

        /** Sets the JMS priority **/
        public void setPriority(byte myPriority)
        {
            // Only 0-9 are kept; other values become 4. The field starts at 15, which is outside
            // this range, until set.
            if ((myPriority < 0) || (myPriority > 9)) myPriority = 4;

            this.myPriority = myPriority;
        }

        /** Gets the user id **/
        public byte[] getUserId()
        {
            return myUserId;
        }

        /** Sets the user id **/
        public void setUserId(byte[] myUserId)
        {
            this.myUserId = myUserId;
        }

        /** Gets the application id **/
        public byte[] getApplicationId()
        {
            return myApplicationId;
        }

        /** Sets the application id **/
        public void setApplicationId(byte[] myApplicationId)
        {
            this.myApplicationId = myApplicationId;
        }

        /** Gets the destination **/
        public byte[] getDestination()
        {
            return myDestination;
        }

        /** Sets the destination **/
        public void setDestination(byte[] myDestination)
        {
            this.myDestination = myDestination;
        }

        /** Gets the JMS Type **/
        public byte[] getType()
        {
            return myType;
        }

        /** Sets the JMS Type **/
        public void setType(byte[] myType)
        {
            this.myType = myType;
        }

        /** Gets the JMS Message id **/
        public byte[] getMessageId()
        {
            return myMessageId;
        }

        /** Sets the JMS Message id **/
        public void setMessageId(byte[] myMessageId)
        {
            this.myMessageId = myMessageId;
        }

        /** Gets the correlation id **/
        public byte[] getCorrelationId()
        {
            return myCorrelationId;
        }

        /** Sets the correlation id **/
        public void setCorrelationId(byte[] myCorrelationId)
        {
            this.myCorrelationId = myCorrelationId;
        }

        /** Gets the Reply To Name **/
        public byte[] getReplyToName()
        {
            return myReplyToName;
        }

        /** Sets the Reply To Name **/
        public void setReplyToName(byte[] myReplyToName)
        {
            this.myReplyToName = myReplyToName;
        }

        /** Gets the publishers host **/
        public byte[] getPubHost()
        {
            return myPubHost;
        }

        /** Sets the publishers host **/
        public void setPubHost(byte[] myPubHost)
        {
            this.myPubHost = myPubHost;
        }

        /** Gets the publisher name **/
        public byte[] getPubName()
        {
            return myPubName;
        }

        /** Sets the publisher name **/
        public void setPubName(byte[] myPubName)
        {
            this.myPubName = myPubName;
        }

        /** Gets the count of times the event was re-delivered **/
        public int getRedeliveredCount()
        {
            return redeliveredCount;
        }

        /** Sets the count of times the event was re-delivered **/
        public void setRedeliveredCount(int redeliveredCount)
        {
            this.redeliveredCount = redeliveredCount;
        }

        /** Checks if this message has ever been redelivered **/
        public bool isRedelivered()
        {
            return redelivered;
        }

        /** Sets the flag to note this event has been redelivered **/
        public void setRedelivered(bool _redelivered)
        {
            redelivered = _redelivered;
        }

        public void setDelta(bool delta)
        {
            _isDelta = delta;
        }

        public bool isDelta()
        {
            return _isDelta;
        }

        /** Returns the event dictionary **/
        public fEventDictionary getDictionary()
        {
            // The dictionary is created lazily and never serialized by this class.
            if (myDefaultDictionary == null) myDefaultDictionary = new fEventDictionary();
            return myDefaultDictionary;
        }

        /// <returns> allow merge or not </returns>
        public bool isAllowedMerge()
        {
            return allowMerge;
        }

        /// <param name="merge"> allow merge or not </param>
        public void setAllowMerge(bool merge)
        {
            allowMerge = merge;
        }

        /// <summary>
        /// Removes all header details (not dict)
        /// </summary>
        public void reset()
        {
            // Leaves subscriber, join, dead-event, delivery and flag fields untouched.
            myTimestamp = 0;
            myCorrelationId = null;
            myMessageId = null;
            myType = null;
            myDestination = null;
            myApplicationId = null;
            myUserId = null;
            myPubName = null;
            myPubHost = null;
            myDefaultDictionary = null;
        }

        /// <param name="test">
        /// @return </param>
        protected static byte getByteValueForHeader(object test)
        {
            // Any other type throws InvalidCastException on the unbox.
            if (test is int)
            {
                return (byte)((int)test);
            }
            else if (test is byte)
            {
                return (byte)test;
            }
            else
            {
                return (byte)test;
            }
        }
        /// <summary>
        /// Returns the original transaction EID for this message
        /// This value is set if a message goes to the dead event channel. 
        /// The value of the original EID is set to the transaction EID
        /// In the case of a transaction message being sent to the dead event channel in segments, 
        /// all the segments will have the same original transaction eid
        /// </summary>
        /// <returns> long </returns>
        public long getOriginalTransactionEID()
        {
            // The original transaction EID shares storage with the dead EID, so setting one
            // overwrites the other.
            if (hasOriginalTransactionEID)
            {
                return this.myDeadEID;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Set The transaction EID of the message that fails to be delivered to consumers and goes to the dead event channel.
        /// </summary>
        /// <param name="originalTransactionEID"></param>
        public void setOriginalTransactionEID(long originalTransactionEID)
        {
            this.hasOriginalTransactionEID = true;
            this.myDeadEID = originalTransactionEID;
        }


        /* Message types that can be set on an Nirvana Event - used when checking for specific types on consumer **/
        public const sbyte BaseMessageType = 0;
        public const sbyte MapMessageType = 1;
        public const sbyte BytesMessageType = 2;
        public const sbyte ObjectMessageType = 3;
        public const sbyte StreamMessageType = 4;
        public const sbyte TextMessageType = 5;
        public const sbyte GoogleProtocolBufferType = 6;
        public const sbyte AMQPMessageType = 7;

        /// <summary>
        /// Indexed by message type 0-7; a type of -1 is not a valid index.
        /// </summary>
        public static String[] sMessageTypes = new String[] {  "Base"
			                                     ,  "Map"
			                                     ,  "Bytes"
			                                     ,  "Object"
			                                     ,  "Stream"
			                                     ,  "Text"
			                                    ,  "Protobuf"
			                                    ,  "AMQP"};

        protected byte myPriority = 15;
        public static List<string> myKeys;
        public byte[] myApplicationId;
        public byte[] myCorrelationId;
        public long myDeadEID;
        public byte[] myDeadEventChannel;
        private fEventDictionary myDefaultDictionary;
        protected byte myDeliveryMode;
        public byte[] myDestination;
        public long myExpiration;

        public byte[] myJoinChannel;

        public long myJoinEID;

        public byte[] myJoinPath;

        public byte[] myJoinRealm;

        public byte[] myMessageId;

        protected sbyte myMessageType;

        public byte[] myPubHost;

        public byte[] myPubName;

        public byte[] myReplyToName;

        protected byte myReplyType;

        public byte[] mySubHost;

        public int mySubId;

        public byte[] mySubName;

        public long myTimestamp;

        public long myTTL;

        public byte[] myType;

        public byte[] myUserId;

        static UTF8Encoding encoding = new UTF8Encoding();

        public bool redelivered;

        public int redeliveredCount;
        private bool allowMerge;

        private bool _isRegistered;

        private bool isSubNameArray;

        private bool _isDelta;
        // For sending msgs to the deadEventChannel. Contains the original transaction EID of the failed transaction event in the case where there 
        // are multiple message segments with more segments to follow.
        private bool hasOriginalTransactionEID;
    }
}
