/*
 * Public channel wrapper around an nChannelImpl that gives access to its session, queue size and
 * attributes. The copy constructor shares the same implementation object.
 * updateProtobufDefinitions sends an attribute change to the server before it updates the local
 * attributes.
 */
using System;

using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    public class nAbstractChannel
    {

        protected internal nChannelImpl myChannel;

        internal nAbstractChannel(nChannelImpl channel)
        {
            myChannel = channel;
        }

        /// <summary>
        /// Shares the other wrapper's nChannelImpl, so both wrappers act on the same channel.
        /// </summary>
        internal nAbstractChannel(nAbstractChannel channel) : this(channel.myChannel)
        {
        }

        public nSession getSession()
        {
            return myChannel.mySession;
        }

        public int getQueueSize()
        {
            return myChannel.myChannelList.getQueueSize();
        }
        internal nChannelImpl getChannel()
        {
            return myChannel;
        }

        internal void setChannel(nChannelImpl chan)
        {
            myChannel = chan;
        }

        internal com.lanritro.nirvana.nbase.nChannelAttributes getBaseAttributes()
        {
            return myChannel.getBaseChannelAttributes();
        }

        /// <summary>
        /// Builds new attributes from the current ones with the descriptors replaced, then sends
        /// nChangeAttributes holding both the old and the new set. The local attributes change only
        /// after writeEvent returns, so if it throws they keep their old descriptors.
        /// </summary>
        public void updateProtobufDefinitions(byte[][] descriptors)
        {
            com.lanritro.nirvana.nbase.nChannelAttributes nchannelAttributes = new com.lanritro.nirvana.nbase.nChannelAttributes(getBaseAttributes());
            nchannelAttributes.setProtobufDescriptors(descriptors);
            try
            {
                nEvent req = new nChangeAttributes(getBaseAttributes(), nchannelAttributes);
                myChannel.writeEvent(req);
                myChannel.getChannelAttributes().setProtobufDescriptors(descriptors);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
