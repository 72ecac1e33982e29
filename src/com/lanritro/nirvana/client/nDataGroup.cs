/*
 * Keeps a client-side copy of a server data group and changes it only after the server accepts
 * each change. Each mutating call first checks the read-only and closed flags. It then writes an
 * nDataGroupAdmin event through the session, lets checkAdminResponse throw on any reply that is
 * not an nDataGroupAdmin, and only then updates the local sorted lists of streams, snoop streams,
 * child groups or publishers. The queries size, contains, getStreams and getGroups recurse into
 * child groups, so their answers cover the whole nested tree. The constructors fill the lists from
 * a server-side group description and reuse child groups already held in the session's known-group
 * table. close drops the session and empties the lists, after which every method that checks the
 * closed flag throws nDataGroupDeletedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using com.lanritro.foundation;
using com.lanritro.foundation.collections;

using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Extends nDataStream, so a group can be passed wherever a stream is expected; the base
    /// receives the group name and a null subject.
    /// </summary>
    public class nDataGroup : nDataStream
    {
        /// <summary>
        /// Chooses by runtime type: a group goes to add(nDataGroup) and lands in the child list,
        /// and anything else is registered as a plain stream. The server call comes before the
        /// local insert, so if checkAdminResponse throws, myStreams is left unchanged.
        /// </summary>
        public virtual void add(nDataStream stream)
        {
            nDataGroup grp = stream as nDataGroup;
            if (grp != null)
            {
                add(grp);
            }
            else
            {
                if (isReadOnly())
                {
                    throw new nDataGroupIsReadOnlyException();
                }
                if (this.closed)
                {
                    throw new nDataGroupDeletedException(this.myName);
                }
                addStream(this.myName, stream, false);
                addToStream(stream);
            }
        }

        /// <summary>
        /// Snoop streams are kept in their own list, so size, getStream and contains(string) do not
        /// see them. A group is rejected with ArgumentException before any server call.
        /// </summary>
        public virtual void addSnoop(nDataStream stream)
        {
            if (stream is nDataGroup)
            {
                throw new System.ArgumentException("nDataGroup.addStream");
            }
            if (isReadOnly())
            {
                throw new nDataGroupIsReadOnlyException();
            }
            if (this.closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            addStream(this.myName, stream, true);
            addToSnoopStream(stream);
        }

        /// <summary>
        /// Becomes true once addToGroup stores this group in another group's child list; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool isNested()
        {
            return this.IsNested;
        }

        public bool isReadOnly()
        {
            return this.IsReadOnly;
        }

        public bool isClosed()
        {
            return closed;
        }

        /// <summary>
        /// May be null: the constructor that reads a server description creates attributes only
        /// when the server interval is above zero.
        /// </summary>
        public nConflationAttributes getConflationAttributes()
        {
            return this.myConflation;
        }

        public bool isMulticastEnabled()
        {
            return this.IsMulticastEnabled;
        }

        public int getPriority()
        {
            return this.myPriority;
        }

        /// <summary>
        /// All names go to the server in one admin event. addStream throws ArgumentException if any
        /// element is a group, and it does so before anything is sent or stored locally.
        /// </summary>
        public void add(System.Collections.Generic.IEnumerable<nDataStream> streams)
        {
            if (isReadOnly())
            {
                throw new nDataGroupIsReadOnlyException();
            }
            if (closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            addStream(this.myName, streams);
            addToStream(streams);
        }

        /// <summary>
        /// The server is told first; addToGroup then stores the child and marks it nested. Adding a
        /// name that is already present changes nothing locally.
        /// </summary>
        public virtual void add(nDataGroup group)
        {
            if (isReadOnly())
            {
                throw new nDataGroupIsReadOnlyException();
            }
            if (closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            addGroup(this.myName, group);
            addToGroup(group);
        }

        /// <summary>
        /// Only asks the server to delete the stream by name. The local myStreams entry is removed
        /// by removeFromList(nDataStream, bool), not here.
        /// </summary>
        public virtual void remove(nDataStream stream)
        {
             if (isReadOnly())
             {
                 throw new nDataGroupIsReadOnlyException();
             }
             if (closed)
             {
                 throw new nDataGroupDeletedException(this.myName);
             }
             delStream(this.myName, stream.Name, false);
        }

        /// <summary>
        /// Server-side deletion only; the local snoop entry is dropped by removeFromSnoopList.
        /// </summary>
        public virtual void removeSnoop(nDataStream stream)
        {
            if (isReadOnly())
            {
                throw new nDataGroupIsReadOnlyException();
            }
            if (closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            delStream(this.myName, stream.Name, true);
        }

        /// <summary>
        /// Server-side deletion only; the local child entry is dropped by
        /// removeFromList(nDataGroup).
        /// </summary>
        public virtual void remove(nDataGroup group)
        {
            if (isReadOnly())
            {
                throw new nDataGroupIsReadOnlyException();
            }
            if (this.closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            delGroup(this.myName, group.Name);
        }

        /// <summary>
        /// Counts this group's direct streams under the list lock, leaving out snoop streams and
        /// child groups.
        /// </summary>
        protected int _size()
        {
            if (this.closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            int val;
            lock (this.myStreams)
            {
                val = this.myStreams.Count;
            }
            return val;
        }

        /// <summary>
        /// Total over the tree: this group's own streams plus each child's recursive size. Example:
        /// 3 own streams and two children holding 2 and 4 give 3 + 2 + 4 = 9. Names are never
        /// compared, so a stream held both here and in a child is counted in both places.
        /// </summary>
        public virtual int size()
        {
            if (this.closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            int sum = 0;
            lock (this.myGroups)
            {
                foreach (nDataGroup gr in this.myGroups.Values)
                {
                    sum += gr.size();
                }
            }
            return _size() + sum;
        }

        /// <summary>
        /// The subject must contain '@'. The server is updated before the local map, which uses the
        /// subject as both key and value.
        /// </summary>
        public virtual void addPublisher(string subject)
        {
	        if (isReadOnly())
	        {
	            throw new nDataGroupIsReadOnlyException();
	        }
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        if (subject.IndexOf('@') == -1)
	        {
	            throw new nIllegalArgumentException("The subject must be of form user@host");
	        }
	        addPublisher(this.myName, subject);
	        this.myPublishers.Add(subject, subject);
        }

        /// <summary>
        /// Uses the same '@' check; the local entry is removed only after the server returns an
        /// admin reply.
        /// </summary>
        public virtual void removePublisher(string subject)
        {
	        if (isReadOnly())
	        {
	            throw new nDataGroupIsReadOnlyException();
	        }
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        if (subject.IndexOf('@') == -1)
	        {
	            throw new nIllegalArgumentException("The subject must be of form user@host");
	        }
	        delPublisher(this.myName, subject);
	        this.myPublishers.Remove(subject);
        }

        /// <summary>
        /// Refused only when the conflation action is DROP. With null conflation or any other
        /// action, the event is built around this group.
        /// </summary>
        public nRegisteredEvent createRegisteredEvent()
        {
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        if (this.myConflation != null && this.myConflation.getAction() == nConflationAttributes.nAction.DROP)
	        {
	            throw new nIllegalStateException("Registered events are not valid on data groups with a conflation attribute of dropped events");
	        }
	        return new nRegisteredEvent(this);
        }

        /// <summary>
        /// The server is contacted only when switching between no listener and some listener. In
        /// that case a writable group sends sendServerCreateDataGroup, and a read-only group calls
        /// addDefaultGroupListener with add set to listener != null. Server failures are logged,
        /// not thrown. The final assignment always runs, so replacing one non-null listener with
        /// another only swaps it locally. Example: current A, new B gives no server call and
        /// myListener becomes B.
        /// </summary>
        public virtual void addListener(nDataGroupListener listener)
        {
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        if (listener != this.myListener)
	        {
                if (this.myListener == null || listener == null)
	            {
	                this.myListener = listener;
	                try
	                {
	                    if (isReadOnly() != true)
	                    {
	                        this.mySession.sendServerCreateDataGroup(this.myName, listener, null, false, false, 4);
                        }
	                    else
	                    {
	                        addDefaultGroupListener(listener, listener == null ? false : true);
	                    }
	                }
	                catch (System.Exception)
	                {
	                    com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sFailure, "Failed to add listener on the server to group " + myName);
	                }
	            }
	        }
	        this.myListener = listener;
        }

        /// <summary>
        /// The flag tells the server whether a listener is being attached. The local listener is
        /// set only for an nDataGroupAdmin reply; any other reply is ignored without an exception.
        /// </summary>
        internal void addDefaultGroupListener(nDataGroupListener listener, bool add)
        {
	        nDataGroupAdmin ev = new nDataGroupAdmin(3, add);
	        nEvent resp = this.mySession.writeEvent(ev);
	        if (resp is nDataGroupAdmin)
	        {
	            setListener(listener);
	        }
        }

        /// <summary>
        /// Throws after close, so a listener cannot be attached to a deleted group through this
        /// path.
        /// </summary>
        internal void setListener(nDataGroupListener listener)
        {
	        if (this.isClosed())
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        this.myListener = listener;
        }

        public virtual nDataGroupListener getListener()
        {
            return this.myListener;
        }

        public virtual string Name
        {
            get
            {
                return myName;
            } 
        }
        
        /// <summary>
        /// Searches direct children only, not deeper, and returns null when the name is absent.
        /// </summary>
        public virtual nDataGroup getGroup(string groupName)
        {
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        nDataStream s;
	        lock (this.myGroups)
	        {
	            s = this.myGroups.find(groupName);
	            if (s != null)
	            {
	                return (nDataGroup)s;
	            }
	        }
	        return null;
        }

        /// <summary>
        /// Counts direct children only, unlike size, which recurses.
        /// </summary>
        public int getGroupCount()
        {
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        int val;
	        lock (this.myGroups)
	        {
	            val = this.myGroups.Values.Count;
	        }
	        return val;
        }

        /// <summary>
        /// Builds a new list: first every descendant reported by each child's own getGroups, then
        /// the direct children, so deeper levels come first. Example: this group holds A, and A
        /// holds B; A.getGroups gives [B], so the result is [B, A].
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<nDataGroup> getGroups()
        {
            if (this.closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            System.Collections.Generic.List<nDataGroup> list = null;
            lock (this.myGroups)
            {
                list = new System.Collections.Generic.List<nDataGroup>();
                foreach (nDataGroup grp in this.myGroups.Values)
                {
                    foreach (nDataGroup g in grp.getGroups())
                    {
                        list.Add(g);
                    }
                }
                foreach (nDataGroup g in _getGroups())
                {
                    list.Add(g);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the live Values view without locking; getGroups calls it while holding the
        /// myGroups lock.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<nDataGroup> _getGroups()
        {
            return this.myGroups.Values;
        }

        /// <summary>
        /// Looks only at direct streams, takes no lock and does not search snoop streams or
        /// children.
        /// </summary>
        public virtual nDataStream getStream(string streamId)
        {
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        return this.myStreams.find(streamId);
        }

        public virtual nDataStream getSnoopStream(string streamId)
        {
            if (this.closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }
            return this.mySnoopStreams.find(streamId);
        }

        /// <summary>
        /// Compares by name, so a different stream object with the same name counts as contained.
        /// </summary>
        public virtual bool contains(nDataStream stream)
        {
	        return contains(stream.Name);
        }

        public virtual bool containsSnoop(nDataStream stream)
        {
            return containsSnoop(stream.Name);
        }

        /// <summary>
        /// Asks every child recursively, even after one has matched, then checks this group's own
        /// streams. Any match gives true.
        /// </summary>
        public virtual bool contains(string streamId)
        {
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
            
	        bool bb = false;
	        lock (this.myGroups)
	        {
	            foreach (nDataGroup tg in this.myGroups.Values)
	            {
	                bool b = tg.contains(streamId);
	                if (b)
	                {
	                    bb = true;
	                }
	            }
	        }
	        if (bb)
	        {
	            return true;
	        }
	        return _contains(streamId);
        }

        /// <summary>
        /// Same walk as contains(string), but against each level's snoop list.
        /// </summary>
        public virtual bool containsSnoop(string streamId)
        {
            if (this.closed)
            {
                throw new nDataGroupDeletedException(this.myName);
            }

            bool bb = false;
            lock (this.myGroups)
            {
                foreach (nDataGroup tg in this.myGroups.Values)
                {
                    bool b = tg.containsSnoop(streamId);
                    if (b)
                    {
                        bb = true;
                    }
                }
            }
            if (bb)
            {
                return true;
            }
            return _containsSnoop(streamId);
        }

        /// <summary>
        /// Key lookup in this group's direct streams only, under that list's lock.
        /// </summary>
        private bool _contains(string streamId)
        {
	        bool val;
	        lock (this.myStreams)
	        {
	            val = this.myStreams.ContainsKey(streamId);
	        }
	        return val;
        }

        private bool _containsSnoop(string streamId)
        {
            bool val;
            lock (this.mySnoopStreams)
            {
                val = this.mySnoopStreams.ContainsKey(streamId);
            }
            return val;
        }

        /// <summary>
        /// Checks direct children by name only; unlike contains(string), it does not recurse.
        /// </summary>
        internal bool contains(nDataGroup group)
        {
	        if (isClosed())
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        bool val;
	        lock (this.myGroups)
	        {
	            val = this.myGroups.ContainsKey(group.Name);
	        }
	        return val;
        }

        /// <summary>
        /// Builds a flat list: each child's streams first (each child's getStreams already includes
        /// its own descendants), then this group's direct streams. This group's two locks are taken
        /// one after the other, never together.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<nDataStream> getStreams()
        {
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(myName);
	        }
	        System.Collections.Generic.List<nDataStream> list = new System.Collections.Generic.List<nDataStream>();
	        lock (this.myGroups)
	        {
	            foreach (nDataGroup grp in this.myGroups.Values)
	            {
	                foreach (nDataStream sts in grp.getStreams())
	                {
	                    list.Add(sts);
	                }
	            }
	        }
	        lock (this.myStreams)
	        {
	            foreach (nDataStream sts in _getStreams())
	            {
	                list.Add(sts);
	            }
	            return list;
	        }
        }
        
        /// <summary>
        /// Live view without locking; getStreams reads it while holding the myStreams lock.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<nDataStream> _getStreams()
        {
            return this.myStreams.Values;
        }

        /// <summary>
        /// Returns the subjects stored by addPublisher.
        /// </summary>
        public virtual IEnumerable<string> getPublishers()
        {
	        if (this.closed)
	        {
	            throw new nDataGroupDeletedException(this.myName);
	        }
	        return this.myPublishers.Values;
        }

        public virtual long getID()
        {
            return myID;
        }

        /// <summary>
        /// After close this returns an empty array instead of throwing, because close has already
        /// set mySession to null.
        /// </summary>
        public nDataGroup[] getGroupsContaining()
        {
	        if (this.closed)
	        {
	            return new nDataGroup[0];
	        }
            return this.mySession.getGroupsContaining(this);
        }

        /// <summary>
        /// Chains to the name/id constructor, which stores the given conflation attributes as they
        /// are, then fills the streams and child groups from the server description.
        /// </summary>
        protected internal nDataGroup(com.lanritro.nirvana.nbase.nDataGroup groups, nSession session, nConflationAttributes att, bool multicast, int priority)
            : this(groups.Name, groups.getID(), session, att, multicast, priority)
        {
            initStreams(groups, session, att, multicast, priority);
        }

        /// <summary>
        /// Child groups are found by ID in the session's known-group table and created only if
        /// missing, so a group under several parents becomes one client object. New children
        /// inherit this call's conflation, multicast and priority arguments. Plain streams are
        /// rebuilt as new nDataStream objects from name and subject. Unlike the other initStreams,
        /// this one neither clears the lists first nor catches exceptions.
        /// </summary>
        private void initStreams(com.lanritro.nirvana.nbase.nDataGroup groups, nSession session, nConflationAttributes att, bool multicast, int priority)
        {
            System.Collections.Generic.IEnumerable<com.lanritro.nirvana.nbase.nDataStream> values = groups.values();
            foreach (com.lanritro.nirvana.nbase.nDataStream snm in values)
            {
                if (snm is com.lanritro.nirvana.nbase.nDataGroup)
                {
                    nDataGroup g = session.myKnownDataGroups.find(((com.lanritro.nirvana.nbase.nDataGroup)snm).getID());
                    if (g == null)
                    {
                        g = new nDataGroup((com.lanritro.nirvana.nbase.nDataGroup)snm, session, att, multicast, priority);
                        session.myKnownDataGroups.Add(g.getID(), g);
                    }
                    addToGroup(g);
                }
                else
                {
                    nDataStream s = new nDataStream(snm.Name, snm.getSubject());
                    addToStream(s);
                }
            }
        }

        /// <summary>
        /// Sends a single-name admin event marked as snoop or not; checkAdminResponse throws on any
        /// reply that is not an nDataGroupAdmin.
        /// </summary>
        protected internal virtual void addStream(string group, nDataStream stream, bool isSnoop)
        {
            nDataGroupAdmin ev = new nDataGroupAdmin(10, group, new string[] { stream.Name });
            ev.setSnoopStream(isSnoop);
            nEvent resp = this.mySession.writeEvent(ev);
            checkAdminResponse(resp, "addStream");
        }

        /// <summary>
        /// The array is sized by counting the sequence first and filled in a second pass. A group
        /// anywhere in the sequence stops the call with ArgumentException before the event is
        /// written. No snoop flag is set here.
        /// </summary>
        protected void addStream(string group, System.Collections.Generic.IEnumerable<nDataStream> streams)
        {
            string[] names = new string[streams.Count()];
            int idx = 0;
            foreach (nDataStream s in streams)
            {
                if (s is nDataGroup)
                {
                    throw new System.ArgumentException("nDataGroup.addStreams");
                }
                names[idx] = s.Name;
                idx++;
            }
            nDataGroupAdmin ev = new nDataGroupAdmin(10, group, names);
            nEvent resp = this.mySession.writeEvent(ev);
            checkAdminResponse(resp, "addStream");
        }

        /// <summary>
        /// Deletes by name, marked as snoop or not, and checks the reply the same way.
        /// </summary>
        protected internal virtual void delStream(string group, string name, bool isSnoop)
        {
            nDataGroupAdmin ev = new nDataGroupAdmin(11, group, name);
            ev.setSnoopStream(isSnoop);
            nEvent resp = this.mySession.writeEvent(ev);
            checkAdminResponse(resp, "delStream");
        }

        /// <summary>
        /// Sends the parent group's name and the name of the group to nest.
        /// </summary>
        protected void addGroup(string group, nDataGroup ngroup)
        {
            nDataGroupAdmin ev = new nDataGroupAdmin(0, group, ngroup.Name);
            nEvent resp = this.mySession.writeEvent(ev);
            checkAdminResponse(resp, "addGroup");
        }

        protected void delGroup(string group, string name)
        {
            nDataGroupAdmin ev = new nDataGroupAdmin(2, group, name);
            nEvent resp = this.mySession.writeEvent(ev);
            checkAdminResponse(resp, "delGroup");
        }

        /// <summary>
        /// Sends the group name and the publisher subject; delPublisher sends the same pair for
        /// removal.
        /// </summary>
        protected internal virtual void addPublisher(string group, string name)
        {
            nDataGroupAdmin ev = new nDataGroupAdmin(21, group, name);
            nEvent resp = this.mySession.writeEvent(ev);
            checkAdminResponse(resp, "addPublisher");
        }

        protected internal virtual void delPublisher(string group, string name)
        {
            nDataGroupAdmin ev = new nDataGroupAdmin(23, group, name);
            nEvent resp = this.mySession.writeEvent(ev);
            checkAdminResponse(resp, "delPublisher");
        }

        /// <summary>
        /// Turns the session reply into an outcome. An nDataGroupAdmin reply means success.
        /// nSecurity becomes nSecurityException with the server message. nExceptionEvent goes
        /// through nExceptionFactory only to get an exception type, whose name prefixes the message
        /// of an nUnexpectedResponseException. Anything else, including null, becomes
        /// nUnexpectedResponseException naming the operation.
        /// </summary>
        private static void checkAdminResponse(nEvent resp, string operation)
        {
            if (resp is nDataGroupAdmin)
            {
                return;
            }
            nSecurity sec = resp as nSecurity;
            if (sec != null)
            {
                throw new nSecurityException(sec.getMessage());
            }
            nExceptionEvent exEvent = resp as nExceptionEvent;
            if (exEvent != null)
            {
                nBaseClientException cause = nExceptionFactory.getException(exEvent.getExceptionId(), exEvent.getMessage());
                throw new nUnexpectedResponseException(cause.GetType() + ": " + exEvent.getMessage());
            }
            throw new nUnexpectedResponseException(operation + " : " + resp);
        }

        /// <summary>
        /// Starts at 1; both constructors overwrite it with their priority argument.
        /// </summary>
        int myPriority = 1;

        /// <summary>
        /// Creates every list empty and stores the conflation attributes as given, which may be
        /// null.
        /// </summary>
        protected internal nDataGroup(string name, long id, nSession session, nConflationAttributes attr, bool multicast, int priority)
            : base(name, null)
        {
            this.myID = id;
            this.myName = name;
            this.myStreams = new com.lanritro.foundation.collections.fSortedList<string,nDataStream>();
            this.mySnoopStreams = new com.lanritro.foundation.collections.fSortedList<string, nDataStream>();
            this.myGroups = new com.lanritro.foundation.collections.fSortedList<string,nDataGroup>();
            this.myPublishers = new com.lanritro.foundation.collections.fSortedList<string,string>();
            this.mySession = session;
            this.closed = false;
            this.myConflation = attr;
            this.IsMulticastEnabled = multicast;
            this.myPriority = priority;
        }

        /// <summary>
        /// Conflation comes from the server description. An interval of 0 or less gives no
        /// attributes. A positive interval gives MERGE when merge events is set, otherwise DROP. An
        /// nIllegalArgumentException from setAction is caught, so construction continues.
        /// </summary>
        protected internal nDataGroup(com.lanritro.nirvana.nbase.nDataGroup bgrp, nSession session, bool multicast, int priority)
            : base(bgrp.Name, null)
        {
            this.myID = bgrp.getID();
            this.myStreams = new com.lanritro.foundation.collections.fSortedList<string,nDataStream>();
            this.mySnoopStreams = new com.lanritro.foundation.collections.fSortedList<string, nDataStream>();
            this.myPublishers = new com.lanritro.foundation.collections.fSortedList<string,string>();
            this.myGroups = new com.lanritro.foundation.collections.fSortedList<string,nDataGroup>();
            this.mySession = session;
            this.closed = false;
            this.IsMulticastEnabled = multicast;
            this.myPriority = priority;
            if (bgrp.getConflationInterval() > 0)
            {
                this.myConflation = new nConflationAttributes(bgrp.getConflationInterval());
                if(bgrp.isMergeEvents())
                {
                    try
                    {
                        this.myConflation.setAction(nConflationAttributes.nAction.MERGE);
                    }
                    catch(nIllegalArgumentException) {}
                }
                else
                {
                    try
                    {
                        this.myConflation.setAction(nConflationAttributes.nAction.DROP);
                    }
                    catch (nIllegalArgumentException) { }
                }
            }
            initStreams(bgrp, session, priority);
        }

        /// <summary>
        /// Empties the stream and child lists under their locks, then refills them; the snoop list
        /// is left as it is. A newly created child takes its multicast setting from its own
        /// description, not from this group. An exception while refilling is swallowed and keeps
        /// whatever was added before it.
        /// </summary>
        internal void initStreams(com.lanritro.nirvana.nbase.nDataGroup bgrp, nSession session, int priority)
        {
	        System.Collections.Generic.IEnumerable<com.lanritro.nirvana.nbase.nDataStream> iter = bgrp.values();
	        // The group then holds the reply's streams and child groups, no more.
	        lock (this.myStreams)
	        {
	            this.myStreams.Clear();
	        }
	        lock (this.myGroups)
	        {
	            this.myGroups.Clear();
	        }
	        try
	        {
	            foreach (com.lanritro.nirvana.nbase.nDataStream val in iter)
	            {
		            if (val is com.lanritro.nirvana.nbase.nDataGroup)
		            {
		                nDataGroup g = session.myKnownDataGroups.find(((com.lanritro.nirvana.nbase.nDataGroup)val).getID());
		                if (g == null)
		                {
		                    g = new nDataGroup((com.lanritro.nirvana.nbase.nDataGroup)val, session, ((com.lanritro.nirvana.nbase.nDataGroup)val).isEnableMulticast(), priority);
		                    session.myKnownDataGroups.Add(g.getID(), g);
		                }
		                addToGroup(g);
		            }
		            else
		            {
		                nDataStream s = new nDataStream(val.Name, val.getSubject());
		                addToStream(s);
		            }
	            }
	        }
	        catch (System.Exception) {}
        }

        /// <summary>
        /// The only place closed is set to true. The lists are cleared without taking their locks,
        /// and the session is dropped, so getGroupsContaining returns an empty array from then on.
        /// </summary>
        protected internal virtual void close()
        {
	        this.mySession = null;
	        this.closed = true;
	        this.myStreams.Clear();
	        this.mySnoopStreams.Clear();
            this.myGroups.Clear();
	        this.myPublishers.Clear();
	        this.myListener = null;
        }
        /// <summary>
        /// Removes the child locally by its myName. The listener then gets the new recursive size.
        /// Any exception from the listener or from size, which throws once closed, is swallowed.
        /// </summary>
        protected internal virtual void removeFromList(nDataGroup grp)
        {
	        lock (this.myGroups)
	        {
	            this.myGroups.Remove(grp.myName);
	        }
	        try
	        {
	            if (this.myListener != null)
	            {
	                this.myListener.removedGroup(this, grp, size());
	            }
	        }
	        catch (System.Exception) {}
        }

        /// <summary>
        /// Removes the snoop stream locally by name; no listener is notified.
        /// </summary>
        protected void removeFromSnoopList(nDataStream stream)
        {
            mySnoopStreams.Remove(stream.Name);
        }

        /// <summary>
        /// Removes the stream locally, then calls deletedStream with the new recursive size and
        /// passes serverInduced through. Listener failures are written to the console and not
        /// rethrown.
        /// </summary>
        protected internal virtual void removeFromList(nDataStream stream, bool serverInduced)
        {
	        lock (this.myStreams)
	        {
	            this.myStreams.Remove(stream.Name);
	        }
	        try
	        {
	            if (this.myListener != null)
	            {
	                this.myListener.deletedStream(this, stream, size(), serverInduced);
	            }
	        }
	        catch (System.Exception e)
	        {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// A name already present is skipped, so the first object stored under a name stays. The
        /// child is marked nested before it is inserted.
        /// </summary>
        internal void addToGroup(nDataGroup group)
        {
	        try
	        {
                lock (this.myGroups)
                {
                    if (myGroups.find(group.Name) != null)
                    {
                        return;
                    }
                    group.IsNested = true;
                    this.myGroups.Add(group.Name, group);
                }
	        }
	        catch (nDataGroupDeletedException e)
	        {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Groups are rejected; a name already present is skipped, so the first stream object
        /// stored under that name is kept.
        /// </summary>
        protected internal virtual void addToStream(nDataStream stream)
        {
	        if (stream is nDataGroup)
	        {
	            throw new System.ArgumentException("nDataGroup.addToStream");
	        }
	        lock (this.myStreams)
	        {
	            if (this.myStreams.ContainsKey(stream.Name))
	            {
	                return;
	            }
	            this.myStreams.Add(stream.Name, stream);
	        }
        }
        
        /// <summary>
        /// Same rules as addToStream, applied to the snoop list.
        /// </summary>
        protected void addToSnoopStream(nDataStream stream)
        {
            if (stream is nDataGroup)
            {
                throw new System.ArgumentException("nDataGroup.addToSnoopStream");
            }
            lock (mySnoopStreams)
            {
                if (mySnoopStreams.ContainsKey(stream.Name))
                {
                    return;
                }
                mySnoopStreams.Add(stream.Name, stream);
            }
        }

        /// <summary>
        /// Adds the items in order; a group in the sequence throws ArgumentException, and items
        /// added before it remain stored.
        /// </summary>
        protected void addToStream(System.Collections.Generic.IEnumerable<nDataStream> stream)
        {
	        foreach (nDataStream sstr in stream)
	        {
	            addToStream(sstr);
	        }
        }

        public nSession getSession()
        {
            return mySession;
        }

        /// <summary>
        /// Nothing in this class clears the flag. Afterwards the add, remove and publisher methods
        /// throw nDataGroupIsReadOnlyException, and addListener uses addDefaultGroupListener
        /// instead of sendServerCreateDataGroup.
        /// </summary>
        public virtual void setReadOnly()
        {
	        this.IsReadOnly = true;
        }

        /// <summary>
        /// Set to null by close.
        /// </summary>
        private nSession mySession;
        private bool closed;
        private nConflationAttributes myConflation;
        /// <summary>
        /// Replaced by addListener, setListener and close; the removal callbacks read it before
        /// notifying.
        /// </summary>
        protected internal nDataGroupListener myListener;
        private long myID;
        /// <summary>
        /// Keyed by stream name; each list here serves as its own lock object.
        /// </summary>
        private com.lanritro.foundation.collections.fSortedList<string, nDataStream> myStreams;
        private com.lanritro.foundation.collections.fSortedList<string, nDataStream> mySnoopStreams;
        /// <summary>
        /// Keyed by child group name; the values are shared with the session's known-group table.
        /// </summary>
        private com.lanritro.foundation.collections.fSortedList<string, nDataGroup> myGroups;
        /// <summary>
        /// Publisher subject mapped to itself.
        /// </summary>
        private com.lanritro.foundation.collections.fSortedList<string, string> myPublishers;
        private bool IsReadOnly;
        private bool IsNested;
        private bool IsMulticastEnabled;
    }
}
