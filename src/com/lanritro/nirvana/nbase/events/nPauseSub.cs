using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// Pauses or resumes delivery to one subscriber of a channel, named by its durable id (0 for
    /// a queue reader) and the "host:port" subject of its connection.
    /// </summary>
    public class nPauseSub : nCachedChannelAttributes
    {
        private long mySubId;
        private string mySubject;
        private bool myIsPause;

        public nPauseSub()
        {
        }

        public nPauseSub(long channelUniqueId, long subId, String subject, bool isPause)
            : base(nEventFactory.USER_PAUSE, channelUniqueId)
        {
            mySubId = subId;
            mySubject = subject;
            myIsPause = isPause;
        }

        public override nEvent createInstance()
        {
            return new nPauseSub();
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            mySubId = ois.readLong();
            mySubject = ois.readString();
            myIsPause = ois.readBoolean();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(mySubId);
            oos.writeString(mySubject);
            oos.writeBoolean(myIsPause);
        }
    }
}
