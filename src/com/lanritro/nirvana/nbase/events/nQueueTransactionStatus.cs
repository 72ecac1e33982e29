/*
 * Reports whether a queue transaction for a reader and event id was committed. The reader id and
 * EID go on the wire first. They are followed by one byte with the committed flag in bit 0 and bit
 * 1 set when the inherited isSync is false.
 */
using com.lanritro.foundation.io;
using com.lanritro.nirvana.client;


namespace com.lanritro.nirvana.nbase.events
{
    public class nQueueTransactionStatus : nCachedChannelAttributes
    {
        public const long UNKNOWN_READER_ID = 0;
        private long myEid;
        private bool MYisCommitted;
        protected long myReaderUniqueId;

        public nQueueTransactionStatus()
        {
        }

        public nQueueTransactionStatus(long uniqueId, long readerUniqueId, long eid, bool committed)
            : base(nEventFactory.QUEUE_TRANSACTION, uniqueId)
        {
            myReaderUniqueId = readerUniqueId;
            myEid = eid;
            MYisCommitted = committed;
        }

        public override nEvent createInstance()
        {
            return new nQueueTransactionStatus();
        }

        public long getEid()
        {
            return myEid;
        }

        public bool isCommitted()
        {
            return MYisCommitted;
        }

        /// <summary>
        /// Stores the negation of the argument, so setSync(true) leaves isSync false and sets bit 1
        /// when written.
        /// </summary>
        public void setSync(bool flag)
        {
            isSync = !flag;
        }

        public long getReaderUniqueId()
        {
            return myReaderUniqueId;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myReaderUniqueId = ois.readLong();
            myEid = ois.readLong();

            byte externalMask = ois.readByte();
            MYisCommitted = (externalMask & 0x01) != 0;
            isSync = (externalMask & 0x02) == 0;
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(myReaderUniqueId);
            oos.writeLong(myEid);
            // For example, committed with isSync false gives 0x01 + 0x02 = 0x03; performRead
            // decodes the same two bits.
            byte externalMask = 0;
            if (MYisCommitted)
            {
                externalMask = 0x01;
            }
            if (!isSync)
            {
                externalMask += 0x02;
            }
            oos.writeByte(externalMask);
        }
    }
}
