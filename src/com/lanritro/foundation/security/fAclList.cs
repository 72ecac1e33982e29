/*
 * An access control list that maps subjects to privilege bit masks and answers permission checks.
 * Entries live in myACL by subject name, with extra indexes for host-only, user-only and "*@*"
 * entries. Group entries are also kept in myGroups and observed, so a deregistered group's entry
 * is removed and group changes are passed on to this list's own observers. checkPerms grants a
 * permission when any matching source carries all its bits: the exact entry, a containing group,
 * the user index, the host index or, unless strict, the wildcard. Entries for plain subjects come
 * from the shared fAclEntryFactory and are released with delEntry when replaced, removed or
 * cleared.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using com.lanritro.foundation.collections;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
using com.lanritro.nirvana.client;

namespace com.lanritro.foundation.security
{
    public class fAclList : Observable, IObserver
    {
        /// <summary>
        /// Shared factory. Stored entries for plain subjects come from createEntry and are handed
        /// back with delEntry.
        /// </summary>
        private static readonly fAclEntryFactory sMyFactory = fAclEntryFactory.getInstance();
        /// <summary>
        /// All entries by subject Name, groups included. This map backs find, size, iteration and
        /// serialisation.
        /// </summary>
        private readonly fSortedList<string, fAclEntry> myACL;
        /// <summary>
        /// Entries whose user is "*", keyed by host.
        /// </summary>
        private readonly fSortedList<string, fAclEntry> myHostLookup;
        /// <summary>
        /// Entries whose host is "*", keyed by user.
        /// </summary>
        private readonly fSortedList<string, fAclEntry> myNameLookup;
        /// <summary>
        /// Group subjects that have an entry, keyed by name and walked when resolving membership.
        /// </summary>
        private readonly fSortedList<string, fAclGroup> myGroups;
        /// <summary>
        /// The "*@*" entry, consulted only by non-strict checks; null when there is none.
        /// </summary>
        private fAclEntry myWildcardEntry;
        public fAclList()
        {
            myACL = new fSortedList<string, fAclEntry>();
            myHostLookup = new fSortedList<string, fAclEntry>();
            myNameLookup = new fSortedList<string, fAclEntry>();
            myGroups = new fSortedList<string, fAclGroup>();
            myWildcardEntry = null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fAclList getClone()
        {
            // Only myACL is filled in the copy, with the same entry objects. The copy's indexes,
            // groups and wildcard start empty, and it observes no group.
            fAclList tmp = new fAclList();
            IEnumerator<fAclEntry> it = getIterator();
            while (it.MoveNext())
            {
                fAclEntry entry = it.Current;
                tmp.myACL.Add(entry.getSubject().Name, entry);
            }
            return tmp;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void clear()
        {
            myHostLookup.Clear();
            myNameLookup.Clear();
            // Each factory entry is released with failures ignored, so one bad entry does not stop
            // the rest from being cleared.
            foreach (fAclEntry aclEntry in myACL.Values)
            {
                try
                {
                    fAclEntryFactory.getInstance().delEntry(aclEntry.getSubject(), aclEntry.getPriv());
                }
                catch (System.Exception)
                {
                }
            }
            myACL.Clear();
            foreach (fAclGroup group in myGroups.Values)
            {
                try
                {
                    group.deleteObserver(this);
                }
                catch (System.Exception)
                {
                }
            }
            myGroups.Clear();
            myWildcardEntry = null;
        }
        /// <summary>
        /// Counts failures in add's replace step; each failure prints the running total.
        /// </summary>
        static int exCount = 0;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void add(fSubject sub, long priv)
        {
            fAclEntry entry = new fAclEntry(sub, priv);
            add(entry);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void add(fAclEntry entry)
        {
            try
            {
                // An existing entry with the same name is replaced. Its factory entry is released
                // using the old privilege, and if it was a group, the group leaves myGroups.
                bool contains = myACL.ContainsKey(entry.getSubject().Name);
                if (contains)
                {
                    fAclEntry old = myACL[entry.getSubject().Name];
                    fAclEntryFactory.getInstance().delEntry(entry.getSubject(), old.getPriv());
                    myACL.Remove(entry.getSubject().Name);
                    if (old.getSubject().isGroup())
                    {
                        myGroups.Remove(old.getSubject().Name);
                    }
                }
            }
            catch (System.Exception)
            {
                exCount++;
                System.Console.WriteLine(exCount);
            }
            // For plain subjects, myACL holds a fresh factory-made entry, while the wildcard field
            // and the host and user indexes keep the entry passed in. A subject with user "*" is
            // indexed by host only, even if its host is also "*".
            if (! (entry.getSubject() is fAclGroup))
            {
                myACL.Add(entry.getSubject().Name, sMyFactory.createEntry(entry.getSubject(), entry.getPriv()));
                if (entry.getSubject().Name.Equals("*@*"))
                {
                    // if we've got a wildcard entry we need to make sure we grab it when it comes to checking permissions
                    myWildcardEntry = entry;
                }
                else
                {
                    if (entry.getSubject().getUser().Equals("*"))
                    {
                        myHostLookup.Add(entry.getSubject().getHost(), entry);
                    }
                    else
                    {
                        if (entry.getSubject().getHost().Equals("*"))
                        {
                            myNameLookup.Add(entry.getSubject().getUser(), entry);
                        }
                    }
                }
            }
            else
            {
                // Groups get a copy of the entry and are observed, so their changes and
                // deregistration reach update. They are also registered in myGroups for membership
                // checks.
                myACL.Add(entry.getSubject().Name, new fAclEntry(entry.getSubject(), entry.getPriv()));
                if (entry.getSubject().isGroup())
                {
                    fAclGroup group = (fAclGroup)entry.getSubject();
                    group.addObserver(this);
                    myGroups.Add(group.Name, group);
                }
            }

        }
        public virtual fAclEntry get(fSubject entry)
        {
            return find(entry);
        }
        public virtual fAclEntry remove(fSubject name)
        {
            // The entry is read before removal so it can be returned.
            fAclEntry entry = get(name);
            remove(name.Name);
            return entry;
        }


        public virtual fAclEntry remove(fAclEntry entry)
        {
            fAclEntry old = get(entry.getSubject());
            remove(entry.getSubject());
            return old;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fAclEntry remove(string sub)
        {
            // Undoes add by releasing the factory entry and clearing whichever index add would
            // have filled. A name is removed from myGroups only on the branch where the subject's
            // user and host are both not "*".
            fAclEntry entry = myACL[sub];
            myACL.Remove(sub);
            if (entry != null)
            {
                sMyFactory.delEntry(entry.getSubject(), entry.getPriv());
                if (sub.Equals("*@*"))
                {
                    myWildcardEntry = null;
                }
                else
                {
                    if (entry.getSubject().getUser().Equals("*"))
                    {
                        myHostLookup.Remove(entry.getSubject().getHost());
                    }
                    else
                    {
                        if (entry.getSubject().getHost().Equals("*"))
                        {
                            myNameLookup.Remove(entry.getSubject().getUser());
                        }
                        else
                        {
                            if (myGroups.ContainsKey(sub))
                            {
                                myGroups.Remove(sub);
                            }
                        }
                    }
                }
            }
            return entry;
        }

        public virtual fAclEntry find(fAclEntry entry)
        {
            return find(entry.getSubject());
        }

        public virtual fAclEntry find(fSubject sub)
        {
            try
            {
                // Returns null instead of propagating when the lookup throws.
                return myACL[sub.Name];
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fAclEntry lookup(fSubject subject)
        {
            // Non-strict, so an unmatched subject falls back to the wildcard entry.
            return lookup(subject, false);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fAclEntry lookup(fSubject sub, bool strict)
        {
            // Resolution order is the exact entry, then the entry of the first group in myGroups
            // whose get finds the subject, then an entry indexed by the subject's user, then one
            // indexed by its host, then the "*@*" entry when not strict. Example: with a user-"*"
            // entry for hostb and a wildcard entry, bob on hostb resolves to the host entry in
            // both modes, while bob on hostc resolves to the wildcard only when strict is false.
            fAclEntry entry = myACL[sub.Name];
            IEnumerator<fAclGroup> it = myGroups.Values.GetEnumerator();
            while (it.MoveNext() && (entry == null))
            {
                fAclGroup group = it.Current;
                if (group.get(sub) != null)
                {
                    entry = myACL[group.Name];
                }
            }
            if (entry == null)
            {
                // Check the name lookup - if there is a acl entry with just a username set that will use the lookup map
                entry = myNameLookup[sub.getUser()];
                if (entry == null)
                {
                    // if the entry isnt there check the host lookup map. Will do nothing more than a null hash lookups if there are none
                    entry = myHostLookup[sub.getHost()];
                }

                //  If there is no entries with a username of hostname we get the wildcard option.
                if (!strict && (entry == null))
                {
                    entry = myWildcardEntry;
                }
            }
            return entry;
        }
        public virtual fAclEntry find(string sub)
        {
            return myACL[sub];
        }
        public virtual int size()
        {
            return myACL.Count;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override string ToString()
        {
            string s = "";
            IEnumerator<fAclEntry> it = myACL.Values.GetEnumerator();
            int cnt = 0;
            while (it.MoveNext())
            {
                fAclEntry entry = it.Current;
                if (entry.getSubject() is fAclGroup)
                {
                    fAclGroup group = (fAclGroup)entry.getSubject();
                    s += "Group: " + group.ToString() + "\n";
                }
                s += cnt + ") " + entry.getSubject().ToString() + " - " + entry.getPriv() + ",\n";
                cnt++;
            }
            return s;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void writeExternal(fEventOutputStream oos)
        {
            // Writes the count, then each entry in myACL order; readExternal expects the same
            // layout.
            oos.writeInt(myACL.Count);
            foreach (fAclEntry entry in myACL.Values)
            {
                entry.writeExternal(oos);
            }
        }
        public virtual void readExternal(fEventInputStream ois)
        {
            // Each entry goes through add, so indexes, group observation and factory entries are
            // rebuilt as for new entries.
            int count = ois.readInt();
            for (int x = 0; x < count; x++)
            {
                fAclEntry entry = new fAclEntry();
                entry.readExternal(ois);
                add(entry);
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual IEnumerator<fAclEntry> excludes(fAclList list)
        {
            // Collects entries here whose subject name has no entry in the other list.
            List<fAclEntry> elements = new List<fAclEntry>();
            IEnumerator<fAclEntry> it = getIterator();
            while (it.MoveNext())
            {
                fAclEntry entry = it.Current;
                if (!list.myACL.ContainsKey(entry.getSubject().Name))
                {
                    elements.Add(entry);
                }
            }
            return elements.GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual IEnumerator<fAclEntry> modified(fAclList list)
        {
            // Collects entries whose subject is in both lists with differing privileges, returning
            // this list's version.
            List<fAclEntry> elements = new List<fAclEntry>();
            IEnumerator<fAclEntry> it = getIterator();
            while (it.MoveNext())
            {
                fAclEntry entry = it.Current;
                fAclEntry otherEntry = list.get(entry.getSubject());
                if (otherEntry != null)
                {
                    if (otherEntry.getPriv() != entry.getPriv())
                    {
                        elements.Add(entry);
                    }
                }
            }
            return elements.GetEnumerator();
        }

        public virtual IEnumerator<fAclEntry> getIterator()
        {
            return myACL.Values.GetEnumerator();
        }

        private bool checkPermission(fAclEntry entry, long perm)
        {
            // Every bit of perm must be set. Example: priv 6 (binary 110) with perm 2 gives 6 & 2
            // = 2, so it is granted. With perm 3 it gives 6 & 3 = 2, not 3, so it is refused. A
            // null entry always refuses.
            return (entry != null) && ((entry.getPriv() & perm) == perm);
        }

        public virtual bool checkPerms(fSubject subject, long permission)
        {
            return checkPerms(subject, permission, false);
        }

        public virtual bool checkPerms(fSubject subject, long permission, bool strict)
        {
            // In non-strict mode, a refused subject gets a second check as a subject built from
            // "*@*". In strict mode, lookup decides whether the subject is known; if it is not,
            // only the "*@*" subject is checked, also strictly.
            if (!strict)
            {
                bool allowed = doPermCheck(subject, permission, strict);
                if (!allowed)
                {
                    // The default is for it not to find this straightaway - but if the default client connects that will be here.
                    return doPermCheck(new fSubject("*@*"), permission, false);
                }
                return allowed;
            }
            else
            {
                if (lookup(subject, true) != null)
                {
                    // If theres a valid entry with that name use this first
                    return doPermCheck(subject, permission, strict);
                }
                else
                {
                    // If theres not we need to fall back to the default anon case since this owns should probably not be specifically mentioned in the ACL
                    return doPermCheck(new fSubject("*@*"), permission, strict);
                }
            }
        }

        private bool doPermCheck(fSubject subject, long permission, bool strict)
        {
            // Sources are tried in order, and any one carrying all requested bits grants: exact
            // entry, groups, user index, host index, then the wildcard unless strict. A group that
            // contains the subject but lacks the bits does not end the search.
            if (checkPermission(myACL[subject.Name], permission))
            {
                return true;
            }
            IEnumerator<fAclGroup> it = myGroups.Values.GetEnumerator();
            while (it.MoveNext())
            {
                fAclGroup group = it.Current;
                if (group.lookup(subject, strict) != null)
                {
                    if (myACL[group.Name] != null)
                    {
                        if ((myACL[group.Name].getPriv() & permission) == permission)
                        {
                            return true;
                        }
                    }
                }
            }
            if (checkPermission(myNameLookup[subject.getUser()], permission))
            {
                return true;
            }
            if (checkPermission(myHostLookup[subject.getHost()], permission))
            {
                return true;
            }

            if (!strict)
            {
                return checkPermission(myWildcardEntry, permission);
            }
            else
            {
                return false;
            }
        }


        public virtual void update(Observable observable, object o)
        {
            // A deregistering group has its entry removed by name and is unwatched, with failures
            // ignored, and this list's observers are told with a null argument. Other
            // notifications are forwarded unchanged.
            if (o is fDeregisterGroupUpdate)
            {
                fDeregisterGroupUpdate du = (fDeregisterGroupUpdate)o;
                remove(du.getfAclGroup());
                try
                {
                    (du.getfAclGroup()).deleteObserver(this);
                }
                catch (System.Exception)
                {
                }

                setChanged();
                notifyObservers(null);
            }
            else
            {
                setChanged();
                notifyObservers(o);
            }
        }
    }
}
