/*
 * Asks for the join from a source channel, given by its unique id, to a destination to be removed;
 * the destination is given either by channel name or by full channel attributes. On the wire, the
 * base fields come first, then the name string, then a boolean saying whether attributes follow.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nDelJoin : nCachedChannelAttributes
    {
        private string myDestination;
        private nChannelAttributes myDestinationAttribs;

        /// <summary>
        /// Used by createInstance; the fields are filled later by performRead.
        /// </summary>
        public nDelJoin()
        {

        }

        public nDelJoin(string destinationChannelName, nChannelAttributes source)
            : base(nEventFactory.DEL_JOIN, source.getUniqueId())
        {
            myDestination = destinationChannelName;
        }

        public nDelJoin(nChannelAttributes destinationChannel, nChannelAttributes source)
            : base(nEventFactory.DEL_JOIN, source.getUniqueId())
        {
            myDestinationAttribs = destinationChannel;
        }

        public override nEvent createInstance()
        {
            return new nDelJoin();
        }

        public string getDestination()
        {
            return myDestination;
        }

        public nChannelAttributes getDestinationAttributes()
        {
            return myDestinationAttribs;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myDestination = ois.readString();

            bool hasAttributes = ois.readBoolean();
            if (hasAttributes == true)
            {
                myDestinationAttribs = new nChannelAttributes();
                myDestinationAttribs.readExternal(ois);
                // When attributes are present the name is cleared, so after a read only one of
                // getDestination and getDestinationAttributes is non-null.
                myDestination = null;
            }
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // The name is written even when attributes are also sent; the reader then drops it.
            oos.writeString(myDestination);

            if (myDestinationAttribs != null)
            {
                oos.writeBoolean(true);
                myDestinationAttribs.writeExternal(oos);
                return;
            }
            oos.writeBoolean(false);
        }
    }
}
