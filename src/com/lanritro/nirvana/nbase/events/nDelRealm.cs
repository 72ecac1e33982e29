/*
 * A synchronous request that names a realm to delete; after the base fields its body is a single
 * name string, written and read in the same place.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nDelRealm : nSynchronous
    {
        private string myRealmName;

        public nDelRealm()
        {
        }

        public nDelRealm(string name)
            : base(nEventFactory.DEL_REALM)
        {
            myRealmName = name;
        }

        public override nEvent createInstance()
        {
            return new nDelRealm();
        }

        public String getName()
        {
            return myRealmName;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myRealmName = ois.readString();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeString(myRealmName);
        }
    }
}
