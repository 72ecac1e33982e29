using System;

namespace com.lanritro.nirvana.nbase
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using com.lanritro.foundation.fbase;
    using com.lanritro.foundation.io;

    /// <summary>
    /// Exposes information about the joins on a channel
    /// </summary>
    public class nJoinInfo : fExternalable
    {
        /// <summary>
        /// Create a default nJoinInfo 
        /// </summary>
        public nJoinInfo()
        {
        }

        /// <summary>
        /// Create a nJoinInfo with settings
        /// </summary>
        /// <param name="channelName">
        ///            Channel name </param>
        public nJoinInfo(string channelName)
        {
            myChannelName = channelName;
        }

        /// <returns> List of nJoinDetails for inbound joins </returns>
        public virtual ArrayList getInboundInfo()
        {
            return myInboundInfo;
        }

        /// <returns> List of nJoinDetails for outbound joins </returns>
        public virtual ArrayList getOutboundInfo()
        {
            return myOutboundInfo;
        }

        /// <param name="inBound">
        ///            Adds inbound join </param>
        public virtual void addInbound(nJoinDetails inBound)
        {
            myInboundInfo.Add(inBound);
        }

        /// <returns> channel name </returns>
        public virtual string getChannelName()
        {
            return myChannelName;
        }

        /// <returns> channel name </returns>
        public override string ToString()
        {
            return getChannelName();
        }

        /// <param name="outBound">
        ///            Add outbound join </param>
        public virtual void addOutbound(nJoinDetails outBound)
        {
            myOutboundInfo.Add(outBound);
        }

        /// <param name="ois"> Reads data from stream </param>
        public virtual void readExternal(fEventInputStream ois)
        {
            // Outbound joins are read before inbound, matching the write order; read entries are
            // appended to whatever lists already hold.
            myChannelName = ois.readString();
            int i = ois.readInt();
            for (int j = 0; j < i; j++)
            {
                nJoinDetails det = new nJoinDetails();
                det.readExternal(ois);
                myOutboundInfo.Add(det);
            }
            i = ois.readInt();
            for (int j = 0; j < i; j++)
            {
                nJoinDetails det = new nJoinDetails();
                det.readExternal(ois);
                myInboundInfo.Add(det);
            }
        }

        /// <param name="oos"> Writes data to the stream </param>
        public virtual void writeExternal(fEventOutputStream oos)
        {
            oos.writeString(myChannelName);
            // A null list is written as a count of 0 so the reader's loop still stays aligned.
            if (myOutboundInfo != null)
            {
                oos.writeInt(myOutboundInfo.Count);
                for (int i = 0; i < myOutboundInfo.Count; i++)
                {
                    nJoinDetails det = (nJoinDetails)myOutboundInfo[i];
                    det.writeExternal(oos);
                }
            }
            else
                oos.writeInt(0);
            if (myInboundInfo != null)
            {
                oos.writeInt(myInboundInfo.Count);
                for (int i = 0; i < myInboundInfo.Count; i++)
                {
                    nJoinDetails det = (nJoinDetails)myInboundInfo[i];
                    det.writeExternal(oos);
                }
            }
            else
                oos.writeInt(0);
        }

        /// <returns> calculates the size of this object </returns>
        public virtual int getSize()
        {
            // 4 bytes of length prefix plus characters; e.g. channel "abc" with no joins gives 4 +
            // 3 + 4 + 4 = 15.
            int size = 4 + myChannelName.Length; // Length int plus length of myChannelName string

            size += 4; // Out count counter
            if (myOutboundInfo != null)
            {
                for (int i = 0; i < myOutboundInfo.Count; i++)
                {
                    nJoinDetails det = (nJoinDetails)myOutboundInfo[i];
                    size += det.getSize();
                }
            }
            size += 4; // Inbound count counter
            if (myInboundInfo != null)
            {
                for (int i = 0; i < myInboundInfo.Count; i++)
                {
                    nJoinDetails det = (nJoinDetails)myInboundInfo[i];
                    size += det.getSize();
                }
            }
            return size;
        }

        private string myChannelName;
        private ArrayList myInboundInfo = new ArrayList();
        private ArrayList myOutboundInfo = new ArrayList();
    }
}
