/*
 * A flow-control event that switches delivery for one channel on (XON, true) or off (XOFF, false).
 * Neither read nor write calls the base, so the body is only the flag followed by the channel id.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nFlowControl : nEvent
    {
        public const bool XOFF = false;
        public const bool XON = true;
        private long myChannelId;
        private bool myFlag;

        /// <summary>
        /// Construct an event using the nRequestTypes unique ID.
        /// </summary>
        public nFlowControl()
            : base(nEventFactory.USER_FLOW_CONTROL)
        {

        }

        public nFlowControl(long channelId, bool flag)
            : base(nEventFactory.USER_FLOW_CONTROL)
        {
            myFlag = flag;
            myChannelId = channelId;
        }

        public override nEvent createInstance()
        {
            return new nFlowControl();
        }

        /// <summary>
        /// True means XON; false means XOFF.
        /// </summary>
        public bool isFlowOn()
        {
            return myFlag;
        }

        public long getChannelId()
        {
            return myChannelId;
        }

        public override void performRead(fEventInputStream ois)
        {
            myFlag = ois.readBoolean();
            myChannelId = ois.readLong();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            oos.writeBoolean(myFlag);
            oos.writeLong(myChannelId);
        }
    }
}
