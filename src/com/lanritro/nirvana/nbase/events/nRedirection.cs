/*
 * Carries a realm and a normalized name under the REDIRECTION type. The realm writes and reads
 * itself through writeExternal and readExternal, and the name follows it.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nRedirection : nSynchronous
    {
        private String myNormalizedName;
        private nRealm myRealm;
        public nRedirection()
        {
        }

        public nRedirection(nRealm realm, int id, String normalizedName)
            : base(nEventFactory.REDIRECTION, id)
        {
            myRealm = realm;
            myNormalizedName = normalizedName;
        }

        public override nEvent createInstance()
        {
            return new nRedirection();
        }

        public nRealm getRealm()
        {
            return myRealm;
        }

        public String getNormalizedName()
        {
            return myNormalizedName;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            // A new nRealm is filled from the stream on each read.
            myRealm = new nRealm();
            myRealm.readExternal(ois);
            myNormalizedName = ois.readString();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // myRealm must already be set, as the three-argument constructor or performRead does,
            // before this is written.
            myRealm.writeExternal(oos);
            oos.writeString(myNormalizedName);
        }
    }
}
