/*
 * Requests a change to a channel, carrying the new attributes and a channel type that defaults to
 * USERCHAN. The base fields are followed by the type as an int and then by the new attributes.
 */
using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;
namespace com.lanritro.nirvana.nbase.events
{
    public class nChangeAttributes : nCachedChannelAttributes
    {
        private nChannelAttributes myNewAttrib;
        public override nEvent createInstance()
        {
            return new nChangeAttributes();
        }
        public static int STATUSCHAN = 0;
        public static int TXCHAN = 1;
        public static int USERCHAN = 2;
        public int getChanType()
        {
            return myChanType;
        }
        /// <summary>
        /// Initialised from the static USERCHAN value as it stands when the instance is created.
        /// </summary>
        private int myChanType = USERCHAN;
        public nChangeAttributes()
        {
        }
        public nChangeAttributes(nChannelAttributes attrib, nChannelAttributes newAttrib) : base(nEventFactory.MOD_CHANNEL, attrib.getUniqueId())
        {
            myNewAttrib = newAttrib;
        }
        public nChangeAttributes(nChannelAttributes attrib, nChannelAttributes newAttrib, int type) : base(nEventFactory.MOD_CHANNEL, attrib.getUniqueId())
        {
            myChanType = type;
            myNewAttrib = newAttrib;
        }
        public nChannelAttributes getNewAttributes()
        {
            return myNewAttrib;
        }
        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myChanType = ois.readInt();
            myNewAttrib = new nChannelAttributes();
            myNewAttrib.readExternal(ois);
        }
        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeInt(myChanType);
            // The new attributes must be set before writing, because the default constructor
            // leaves them null.
            myNewAttrib.writeExternal(oos);
        }
    }
}
