/*
 * A request to create a channel from its attributes, with an initial event id and a mask, both -1
 * unless given. After the base fields it sends the start EID, the mask and a permission entry
 * count.
 */
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nMakeChannel : nBaseUser
    {
        protected long myStartEID;
        protected long myMask = -1;
        protected int permissionsCount = 0;

        /// <summary>
        /// Matches the -1 default the other overloads pass, so a blank instance starts with the
        /// same start EID as one created from attributes alone.
        /// </summary>
        public nMakeChannel()
        {
            myStartEID = -1;
        }

        public nMakeChannel(nChannelAttributes attrib)
            : this(attrib, -1, -1)
        {
        }

        public nMakeChannel(nChannelAttributes attrib, long startEID)
            : this(attrib, startEID, -1)
        {
        }

        public nMakeChannel(nChannelAttributes attrib, long startEID, long mask)
            : base(nEventFactory.ADD_CHANNEL, attrib)
        {
            myStartEID = startEID;
            myMask = mask;
        }


        public override nEvent createInstance()
        {
            return new nMakeChannel();
        }

        public long getInitialEID()
        {
            return myStartEID;
        }

        public long getMask()
        {
            return myMask;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myStartEID = ois.readLong();
            myMask = ois.readLong();
            permissionsCount = ois.readInt();
            // Each permission entry is read as a string, a long and a boolean and not kept;
            // reading them moves the stream past the entries.
            for (int i = 0; i < permissionsCount; i++)
            {
                ois.readString();
                ois.readLong();
                ois.readBoolean();
            }
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeLong(myStartEID);
            oos.writeLong(myMask);
            oos.writeInt(permissionsCount);
        }
    }
}
