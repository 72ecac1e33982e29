/*
 * Requests that a realm be added, carrying the realm and an optional source realm name. The
 * serialized form is the base fields, then the realm's own externalized data, then the source
 * realm string, and performRead reads them back in that order.
 */
using System;
using fEventInputStream = com.lanritro.foundation.io.fEventInputStream;
using fEventOutputStream = com.lanritro.foundation.io.fEventOutputStream;

namespace com.lanritro.nirvana.nbase.events
{
    public class nAddRealm : nSynchronous
    {
        private nRealm myRealm;

        private string mySrcRealm;

        public nAddRealm()
        {
        }

        public nAddRealm(nRealm newRealm) : base(nEventFactory.ADD_REALM)
        {
            try
            {
                this.myRealm = newRealm;
                // The source realm starts unset and is filled in only through setSourceRealm.
                this.mySrcRealm = null;
            }
            catch (Exception)
            {
            }
        }

        public override nEvent createInstance()
        {
            return new nAddRealm();
        }

        public string getSourceRealm()
        {
            return mySrcRealm;
        }

        public void setSourceRealm(string aRealm)
        {
            mySrcRealm = aRealm;
        }

        public nRealm getRealm()
        {
            return myRealm;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myRealm = new nRealm();
            myRealm.readExternal(ois);
            mySrcRealm = ois.readString();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            // myRealm must be set before writing, as it is written without a null check, and the
            // default constructor leaves it null.
            myRealm.writeExternal(oos);
            oos.writeString(mySrcRealm);
        }
    }
}
