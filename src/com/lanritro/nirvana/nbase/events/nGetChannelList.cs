/*
 * A synchronous request for the channel list, with an optional folder name. The same event carries
 * the reply list back. On the wire, a boolean says whether a folder string follows, then a count,
 * then each channel's attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    /// <summary>
    /// Lists channels, optionally limited to one folder; the reply fills channelList.
    /// </summary>
    public class nGetChannelList : nSynchronous
    {
        private string folder;
        /// <summary>
        /// Starts empty, so a fresh instance that performRead fills holds exactly the channels
        /// read.
        /// </summary>
        protected List<nChannelAttributes> channelList = new List<nChannelAttributes>();
        public nGetChannelList() : 
            base(nEventFactory.USER_GET_CHANNEL_LIST)
        {

        }

        public nGetChannelList(string p_folder) :
            base(nEventFactory.USER_GET_CHANNEL_LIST)
        {
            folder = p_folder;
        }

        public override nEvent createInstance()
        {
            return new nGetChannelList();
        }

        public void setChannelList(List<nChannelAttributes> list)
        {
            // Stores the caller's list object itself, so later changes to that list show through
            // getChannelList and are sent on the next write.
            this.channelList = list;
        }

        public List<nChannelAttributes> getChannelList()
        {
            return channelList;
        }

        public string getFolder()
        {
            return folder;
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            bool hasFolder = ois.readBoolean();
            if (hasFolder == true)
            {
                folder = ois.readString();
            }
            // Read entries are added to the existing list, which is not cleared first.
            int count = ois.readInt();

            for (int i = 0; i < count; ++i)
            {
                nChannelAttributes attrib = new nChannelAttributes();
                attrib.readExternal(ois);
                channelList.Add(attrib);
            }
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // A null folder is sent as false with no string, and is read back as null.
            oos.writeBoolean(folder != null);
            if (folder != null)
            {
                oos.writeString(folder);
            }
            oos.writeInt(channelList.Count);
            for (int i = 0; i < channelList.Count; i++)
            {
                nChannelAttributes attrib = channelList[i];
                attrib.writeExternal(oos);
            }
        }
    }
}
