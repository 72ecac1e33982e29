/*
 * A synchronous realm lookup, either of one realm by name or of all realms (getAll). The reply
 * fills either a single realm or a list. On the wire come the base fields, the name, a flag byte,
 * the single realm if flagged, a count with that many realms, and finally the getAll boolean. An
 * admin marker rides in the flag byte.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
    public class nGetRealm : nSynchronous
    {
        private bool MYgetAll;
        private nRealm myRealm;
        private String myRealmName;

        private bool isAdminAPI = false;
        /// <summary>
        /// Readonly and never cleared: setRealms and performRead both add to whatever it already
        /// holds.
        /// </summary>
        private readonly List<nRealm> myRealms = new List<nRealm>();
        public nGetRealm()
        {
        }

        /// <summary>
        /// A name lookup; getAll stays false.
        /// </summary>
        public nGetRealm(String name)
            : base(nEventFactory.GET_REALM)
        {
            myRealmName = name;
            myRealm = null;
            MYgetAll = false;
        }

        /// <summary>
        /// No name is set, so the name is written as null.
        /// </summary>
        public nGetRealm(bool all)
            : base(nEventFactory.GET_REALM)
        {
            myRealmName = null;
            myRealm = null;
            MYgetAll = all;
        }


        public override nEvent createInstance()
        {
            return new nGetRealm();
        }


        public String getName()
        {
            return myRealmName;
        }

        public bool getAll()
        {
            return MYgetAll;
        }

        public nRealm getRealm()
        {
            return myRealm;
        }

        /// <summary>
        /// Returns a new array each call, or null rather than an empty array when there are no
        /// realms.
        /// </summary>
        public nRealm[] getRealms()
        {
            if (myRealms.Count > 0)
            {
                nRealm[] realms = new nRealm[myRealms.Count];
                for (int i = 0; i < myRealms.Count; i++)
                {
                    realms[i] = myRealms[i];
                }

                return realms;
            }
            return null;
        }

        public void setRealm(nRealm realm)
        {
            try
            {
                myRealm = realm;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the given realms after any already held and does not replace them.
        /// </summary>
        public void setRealms(List<nRealm> vec)
        {
            for (int i = 0; i < vec.Count; i++)
            {
                try
                {
                    myRealms.Add(vec[i]);
                }
                catch (Exception)
                {
                }
            }
        }

        public void setIsAdmin(bool admin)
        {
            isAdminAPI = admin;
        }

        public bool isAdmin()
        {
            return isAdminAPI;
        }

        public override void performRead(fEventInputStream ois)
        {
            base.performRead(ois);
            myRealmName = ois.readString();
            // Bit 0 marks that a single realm follows; bit 1 is the admin flag, read independently
            // of bit 0.
            byte b = ois.readByte();

            if ((b & (1 << 0)) != 0)
            {
                myRealm = new nRealm();
                myRealm.readExternal(ois);
            }
            else
            {
                myRealm = null;
            }

            isAdminAPI = ((b & (1 << 1)) != 0);

            int size = ois.readInt();
            for (int i = 0; i < size; i++)
            {
                nRealm temp = new nRealm();
                temp.readExternal(ois);
                myRealms.Add(temp);
            }
            MYgetAll = ois.readBoolean();
        }

        public override void performWrite(fEventOutputStream oos)
        {
            base.performWrite(oos);
            oos.writeString(myRealmName);
            // A realm plus the admin flag gives 1 + 2 = 3; no realm and not admin gives 0.
            byte b = 0;
            if (myRealm != null)
            {
                b |= (1 << 0);
            }
            if (isAdminAPI)
            {
                b |= (1 << 1);
            }
            oos.writeByte(b);
            if (myRealm != null)
            {
                myRealm.writeExternal(oos);
            }
            int size = myRealms.Count;
            oos.writeInt(size);
            for (int i = 0; i < size; i++)
            {
                nRealm temp = myRealms[i];
                temp.writeExternal(oos);
            }
            // Written last, after the list, and performRead reads it in the same position.
            oos.writeBoolean(MYgetAll);
        }
    }
}
