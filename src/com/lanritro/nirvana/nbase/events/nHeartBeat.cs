/*
 * A heartbeat that carries a latency figure with min and max values. It does not call the base
 * read or write, so its body is just three ints in the order latency, min, max, and only the
 * latency has a getter.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nHeartBeat : nEvent
    {
        private int myLatency;
        private int myMax;
        private int myMin;

        public nHeartBeat()
            : base(nEventFactory.HEARTBEAT)
        {
        }

        /// <summary>
        /// The argument order is latency, min, max, which is also the order on the wire.
        /// </summary>
        public nHeartBeat(int latency, int min, int max)
            : base(nEventFactory.HEARTBEAT)
        {
            myLatency = latency;
            myMin = min;
            myMax = max;
        }


        public override nEvent createInstance()
        {
            return new nHeartBeat();
        }

        public int getLatency()
        {
            return myLatency;
        }

        public override void performRead(fEventInputStream ois)
        {
            myLatency = ois.readInt();
            myMin = ois.readInt();
            myMax = ois.readInt();
        }
        public override void performWrite(fEventOutputStream oos)
        {
            oos.writeInt(myLatency);
            oos.writeInt(myMin);
            oos.writeInt(myMax);
        }
    }
}
