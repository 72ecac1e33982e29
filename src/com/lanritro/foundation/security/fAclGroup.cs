/*
 * A named group of subjects used in access checks, which can also contain other groups. Plain
 * subjects are kept in myMembers and are also indexed by host when their user is "*" and by user
 * when their host is "*"; nested groups live only in myGroups. Each nested group is observed, so a
 * change in it arrives in update and is passed on through membersObservable to whoever observes
 * this group, and a deregistered nested group is dropped. lookup and contains search this group
 * first and then recurse into nested groups. writeExternal carries plain members in full but
 * nested groups by name only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using com.lanritro.foundation.collections;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.client;

namespace com.lanritro.foundation.security
{
    public class fAclGroup : fSubject, IObserver
    {
        /// <summary>
        /// Plain (non-group) members, keyed by member.ToString().
        /// </summary>
        private readonly fSortedList<string, fSubject> myMembers;
        /// <summary>
        /// Members whose user is "*", keyed by lowercased host. The first subject stored for a host
        /// is kept.
        /// </summary>
        private readonly SubjectIndexer myHosts;
        /// <summary>
        /// Members whose host is "*", keyed by lowercased user.
        /// </summary>
        private readonly SubjectIndexer myNames;
        /// <summary>
        /// Nested groups keyed by lowercased name. A later put with the same name replaces the
        /// earlier group.
        /// </summary>
        private readonly GroupIndexer myGroups;

        /// <summary>
        /// Notifies observers of this group. Its setChanged is public on this subclass so the group
        /// can raise the flag from outside the Observable base.
        /// </summary>
        protected internal readonly fACLGroupObservable membersObservable = new fACLGroupObservable();

        public fAclGroup()
        {
            myMembers = new fSortedList<string, fSubject>();
            myHosts = new SubjectIndexer();
            myNames = new SubjectIndexer();
            myGroups = new GroupIndexer();
        }

        public fAclGroup(string name) : base(name)
        {
            myMembers = new fSortedList<string, fSubject>();
            myHosts = new SubjectIndexer();
            myNames = new SubjectIndexer();
            myGroups = new GroupIndexer();
        }

        public fAclGroup(string name, List<fSubject> members) : base(name)
        {
            myMembers = new fSortedList<string, fSubject>();
            myHosts = new SubjectIndexer();
            myNames = new SubjectIndexer();
            myGroups = new GroupIndexer();
            // Each member goes through add, so indexing, observer wiring and a notification happen
            // once per member.
            for (int x = 0; x < members.Count; x++)
            {
                add(members[x]);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void addAll(Collection<fSubject> subjects)
        {
            foreach (fSubject fsub in subjects)
            {
                add(fsub);
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void add(fSubject member)
        {
            // A nested group is observed rather than copied, so its later changes reach this
            // group's update. It is not put in myMembers or in the host and user indexes.
            if (member is fAclGroup)
            {
                ((fAclGroup)member).addObserver(this);
                myGroups.put(member.Name.ToLower(), (fAclGroup)member);
            }
            else
            {
                myMembers.Add(member.ToString(), member);
                // A subject whose user and host are both "*" lands in both indexes.
                if (member.getUser().Equals("*"))
                {
                    myHosts.put(member.getHost(), member);
                }
                if (member.getHost().Equals("*"))
                {
                    myNames.put(member.getUser(), member);
                }
            }
            // setChanged must come first because notifyObservers does nothing while the changed
            // flag is clear.
            membersObservable.setChanged();
            membersObservable.notifyObservers(this);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void addObserver(IObserver obs)
        {
            membersObservable.addObserver(obs);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void deleteObserver(IObserver obs)
        {
            membersObservable.deleteObserver(obs);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual List<fSubject> getMembers()
        {
            // Builds a new list with plain members first and nested groups after, so callers can
            // change it without touching the group.
            List<fSubject> elements = new List<fSubject>();
            foreach (fSubject m in myMembers.Values)
            {
                elements.Add(m);
            }
            foreach (fSubject m2 in myGroups.myMapping.Values)
            {
                elements.Add(m2);
            }
            return elements;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual bool contains(string name)
        {
            // The name is lowercased, then matched against member keys, then nested group names,
            // then each nested group's own contains, depth first, returning at the first hit.
            name = name.ToLower();
            bool found = myMembers.ContainsKey(name);
            if (found)
            {
                return true;
            }
            found = myGroups.myMapping.ContainsKey(name);
            if (found)
            {
                return true;
            }
            if (myGroups.myMapping.Count > 0)
            {
                IEnumerator<fAclGroup> it = myGroups.myMapping.Values.GetEnumerator();
                while (it.MoveNext())
                {
                    found = it.Current.contains(name);
                    if (found)
                    {
                        return found;
                    }
                }
            }
            return found;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fSubject get(string member)
        {
            return myMembers[member.ToLower()];
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fSubject get(fSubject member)
        {
            return myMembers[member.ToString()];
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fSubject remove(fSubject member)
        {
            // Both index removals take effect only when the stored subject equals this member, so
            // another subject sharing the host or user stays indexed. The group index is also
            // cleared by the member's key, which lets this call remove a nested group too.
            myHosts.remove(member.getHost(), member);
            myNames.remove(member.getUser(), member);
            myGroups.remove(member.getKey().ToLower());
            membersObservable.setChanged();
            membersObservable.notifyObservers(this);
            fSubject removed = myMembers[member.ToString()];
            myMembers.Remove(member.ToString());
            return removed;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fSubject remove(string member)
        {
            member = member.ToLower();
            // The lowercased string is tried as a plain member first. When no member is found, it
            // is treated as a nested group name instead.
            fSubject removed = myMembers[member.ToString()];
            myMembers.Remove(member.ToString());
            if (removed != null)
            {
                myHosts.remove(removed.getHost(), removed);
                myNames.remove(removed.getUser(), removed);
            }
            else
            {
                myGroups.remove(member);
            }
            membersObservable.setChanged();
            membersObservable.notifyObservers(this);
            return removed;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fSubject lookup(fSubject sub, bool strict)
        {
            // Search order is the exact key in myMembers, then a host-"*" subject for the user,
            // then a user-"*" subject for the host, then a nested group with the subject's name,
            // then each nested group's own lookup. It stops at the first non-null result.
            fSubject ret = myMembers[sub.getKey().ToLower()];
            if (ret == null)
            {
                ret = myNames.lookup(sub.getUser());
            }
            if (ret == null)
            {
                ret = myHosts.lookup(sub.getHost());
            }
            if (ret == null)
            {
                ret = myGroups.lookup(sub.Name.ToLower());
            }
            if (ret == null && myGroups.myMapping.Count > 0)
            {
                IEnumerator<fAclGroup> it = myGroups.myMapping.Values.GetEnumerator();
                while (it.MoveNext())
                {
                    ret = it.Current.lookup(sub, true);
                    if (ret != null)
                    {
                        break;
                    }
                }
            }
            return ret;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual fSubject lookup(fSubject sub)
        {
            return lookup(sub, true);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool isGroup()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override string ToString()
        {
            string output = "Group: " + Name;
            if (myMembers != null)
            {
                output += myMembers.ToString();
            }
            if (myGroups != null)
            {
                output += myGroups.ToString();
            }
            if (myHosts != null)
            {
                output += myHosts.ToString();
            }
            if (myNames != null)
            {
                output += myNames.ToString();
            }
            return output;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual string getUser()
        {
            // Returns the group key, the same value exposed as Name.
            return m_key;
        }

        public override void readExternal(fEventInputStream ois)
        {
            // The leading int selects the format. 2 means a group, read as a mask and then the
            // group body. 0 makes the method read again, taking the next int as the type. Any
            // other value is passed to the subject reader as its type.
            int oType = ois.readInt();
            if (oType == 2)
            {
                mask = ois.readLong();
                readExternalfAclGroup(ois);
            }
            else if (oType == 0)
            {
                readExternal(ois);
            }
            else
            {
                readExternalfSubject(ois, oType);
            }
        }

        public virtual void readExternalfAclGroup(fEventInputStream ois)
        {
            // Reads the key and a member count, then each member tagged by an int. Tag 0 is a
            // plain subject, read as a mask, an int type and the subject body. Any other tag is a
            // nested group, read in full recursively. Members go through add, so they are indexed
            // and notify observers.
            m_key = ois.readString();
            int count = ois.readInt();
            for (int x = 0; x < count; x++)
            {
                int type = ois.readInt();
                fSubject sub;
                if (type == 0)
                {
                    sub = new fSubject();
                    sub.mask = ois.readLong();
                    sub.readExternalfSubject(ois, ois.readInt());
                }
                else
                {
                    sub = new fAclGroup();
                    sub.mask = ois.readLong();
                    ((fAclGroup)sub).readExternalfAclGroup(ois);
                }
                add(sub);
            }
            // Nested groups follow as names only. Each becomes a new empty group, observed by this
            // one, that replaces any group of that name read above.
            int gCount = ois.readInt();
            for (int x2 = 0; x2 < gCount; x2++)
            {
                string name = ois.readString();
                fAclGroup grp = new fAclGroup(name);
                grp.addObserver(this);
                myGroups.put(name.ToLower(), grp);
            }
        }

        public override void writeExternal(fEventOutputStream oos)

        {
            // Layout is tag 2, mask, key, member count, each member in its own format, then the
            // count and names of nested groups. Nested groups are not written in full.
            oos.writeInt(2);
            oos.writeLong(mask);
            oos.writeString(m_key);
            oos.writeInt(myMembers.Count);
            IEnumerator<fSubject> memberIterator = myMembers.Values.GetEnumerator();
            while (memberIterator.MoveNext())
            {
                fSubject sub = memberIterator.Current;
                sub.writeExternal(oos);
            }
            IEnumerator<fAclGroup> gIterator = myGroups.myMapping.Values.GetEnumerator();
            oos.writeInt(myGroups.myMapping.Count);
            while (gIterator.MoveNext())
            {
                fAclGroup group = gIterator.Current;
                oos.writeString(group.Name);
            }
        }
        public virtual void deregister()
        {
            // Observers get an fDeregisterGroupUpdate for this group, which makes fAclGroup and
            // fAclList observers drop it. After that every observer is removed, so no further
            // notifications go out.
            membersObservable.setChanged();
            membersObservable.notifyObservers(new fDeregisterGroupUpdate(this));
            membersObservable.dereg();

        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual IList<fAclGroup> getGroups()
        {
            return myGroups.myMapping.Values;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void update(Observable observable, object o)
        {
            // A deregistering nested group is unwatched, with any failure ignored, and removed
            // from myGroups, and this group's observers then get null as the argument. Any other
            // notification is forwarded unchanged, so a change deep in a chain of groups reaches
            // the outermost observers.
            if (o is fDeregisterGroupUpdate)
            {
                fDeregisterGroupUpdate update = (fDeregisterGroupUpdate)o;
                try
                {
                    (update.getfAclGroup()).deleteObserver(this);
                }
                catch (Exception)
                {
                }
                myGroups.remove(update.getfAclGroup().Name.ToLower());
                membersObservable.setChanged();
                membersObservable.notifyObservers(null);
            }
            else
            {
                membersObservable.setChanged();
                membersObservable.notifyObservers(o);
            }
        }
        public override string Name => m_key;

        public class SubjectIndexer
        {
            private readonly fSortedList<string, fSubject> myMapping;
            public SubjectIndexer()
            {
                myMapping = new fSortedList<string, fSubject>();
            }
            public virtual void put(string key, fSubject value)
            {
                // Keys are lowercased so lookups ignore case. An existing non-null value is kept.
                // The value is added when the slot is empty or when reading the slot throws.
                key = key.ToLower();
                try
                {
                    fSubject t = myMapping[key];
                    if (t == null)
                    {
                        myMapping.Add(key, value);
                    }
                }
                catch (Exception)
                {
                    myMapping.Add(key, value);
                }
            }
            public virtual fSubject lookup(string key)
            {
                key = key.ToLower();
                return myMapping[key];
            }
            public virtual void remove(string key, fSubject value)
            {
                key = key.ToLower();
                // Removes the key only when the stored subject equals the given one according to
                // fSubject.equals.
                if (myMapping.ContainsKey(key) && value.equals(myMapping[key]))
                {
                    myMapping.Remove(key);
                }
            }
            public override string ToString()
            {
                string s = "";
                foreach (fSubject m in myMapping.Values)
                {
                    s += m.ToString();
                }
                return s;
            }
        }
        public class GroupIndexer
        {
            internal readonly fSortedList<string, fAclGroup> myMapping;
            public GroupIndexer()
            {
                myMapping = new fSortedList<string, fAclGroup>();
            }
            public virtual void put(string key, fAclGroup value)
            {
                key = key.ToLower();
                // Unlike SubjectIndexer.put, an existing entry is replaced, so the latest group
                // with a given name wins.
                if (!myMapping.ContainsKey(key))
                {
                    myMapping.Add(key, value);
                }
                else
                {
                    myMapping.Remove(key);
                    myMapping.Add(key, value);
                }
            }
            public virtual fAclGroup lookup(string key)
            {
                key = key.ToLower();
                return myMapping[key];
            }
            public virtual void remove(string key)
            {
                key = key.ToLower();
                myMapping.Remove(key);
            }
            public override string ToString()
            {
                string s = "";
                foreach (fAclGroup m in myMapping.Values)
                {
                    s += m.ToString();
                }
                return s;
            }
        }
        private static void Main(string[] args)
        {
            fAclGroup group = new fAclGroup("sampleGroup");
            List<fSubject> subs = new List<fSubject>();
            subs.Add(new fSubject("alice", "hosta"));
            subs.Add(new fSubject("bob", "hostb"));
            subs.Clear();
            subs.Add(new fSubject("carol", "hostc"));
            Console.WriteLine(group.ToString());
           System.Threading.Thread.Sleep(11000);
            Console.WriteLine(group.ToString());
        }

        /// <summary>
        /// Groups compare equal by name, ignoring case, and anything that is not an fAclGroup is
        /// never equal. This also drives Observable's duplicate check when groups register as
        /// observers.
        /// </summary>
        public override bool Equals(object other)
        {
            return (other is fAclGroup && ((fAclGroup)other).Name.ToLower().Equals(Name.ToLower()));
        }

        public class fACLGroupObservable : Observable
        {
            /// <summary>
            /// Removes every observer; deregister calls this after its final notification.
            /// </summary>
            public virtual void dereg()
            {
                this.deleteObservers();
            }
            /// <summary>
            /// Makes the base class's protected setChanged callable by the owning group.
            /// </summary>
            public virtual void setChanged()
            {
                base.setChanged();
            }
        }
    }
}
