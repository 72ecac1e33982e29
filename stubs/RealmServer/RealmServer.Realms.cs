// Stand-in for the realm server: this realm as others see it, and the other realms it is told of.
using System;
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        private readonly Dictionary<string, nRealm> myRealms = new Dictionary<string, nRealm>();

        // Tells this realm apart from others; a realm added elsewhere carries it along.
        private readonly byte[] myPublicKey = Guid.NewGuid().ToByteArray();

        /// <summary>
        /// This realm: its name, where it listens and its key.
        /// </summary>
        internal nRealm Self
        {
            get
            {
                nRealm self = new nRealm(RealmName, ListenerNames);
                self.setPublicKey(myPublicKey);
                return self;
            }
        }

        /// <summary>
        /// The realms this realm has been told of, in the order of their names.
        /// </summary>
        internal List<nRealm> Realms
        {
            get { return myRealms.Values.OrderBy(r => r.getName()).ToList(); }
        }

        /// <summary>
        /// This realm or one it has been told of, by name; null if neither.
        /// </summary>
        internal nRealm FindRealm(string name)
        {
            nRealm realm;
            return name == RealmName ? Self : myRealms.TryGetValue(name, out realm) ? realm : null;
        }

        /// <summary>
        /// Adds a realm; false if its name is this realm's or one already added.
        /// </summary>
        internal bool AddRealm(nRealm realm)
        {
            if (FindRealm(realm.getName()) != null)
            {
                return false;
            }
            myRealms.Add(realm.getName(), realm);
            return true;
        }

        internal bool DeleteRealm(string name)
        {
            return myRealms.Remove(name);
        }

        /// <summary>
        /// Pushes a change of the realm list to every session, so that the realms they hold
        /// follow it.
        /// </summary>
        internal void Tell(nSynchronous change)
        {
            change.setRequestId(0);
            foreach (ClientConnection session in Sessions)
            {
                session.send(change);
            }
        }
    }
}
