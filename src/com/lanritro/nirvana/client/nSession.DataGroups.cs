/*
 * Keeps the session's client-side registry of data groups in step with the server. The create,
 * delete and lookup calls build an nDataGroupAdmin request, send it through writeEvent and branch
 * on the reply. An nDataGroupAdmin reply means success, nSecurity becomes nSecurityException, and
 * nExceptionEvent or any other reply becomes nUnexpectedResponseException. Successful replies
 * update myKnownDataGroups (keyed by group id), the myKnownDeletedDataGroups parking set and
 * myGlobal, the read-only realm-wide group. dataGroupUpdate applies server notices to the same
 * maps and calls listeners after the known-group lock is released, and reconnectDataGroups and
 * handleServerReconnectDataGroup re-register and refresh groups after a reconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using com.lanritro.foundation.collections;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client {
    public partial class nSession : IComparable {

        /// <summary>
        /// Returns the already known groups without a server call when every requested name is
        /// known; otherwise it sends all the names in one request and returns the groups in the
        /// reply. The reply groups are merged into the known map.
        /// </summary>
        public virtual IEnumerable<nDataGroup> createDataGroups(String[] dataGroupNames, nConflationAttributes conflationAttributes, bool enableMulticast) {
            // A name-keyed copy of the known groups, so the name lookups below run without holding
            // the known-group lock.
            fSortedList<String, nDataGroup> stringMapping;
            List<nDataGroup> knownGroups = new List<nDataGroup>();
            stringMapping = new fSortedList<String, nDataGroup>();
            // The lock is held only while the known groups are copied into stringMapping.
            lock (myKnownDataGroups) {
                IList<nDataGroup> knownGroupValues = myKnownDataGroups.Values;
                IEnumerator<nDataGroup> it1 = knownGroupValues.GetEnumerator();
                while (it1.MoveNext()) {
                    stringMapping.Add(it1.Current.Name, it1.Current);
                }
            }
            nDataGroup mapping;
            // The walk stops at the first unknown name. For example, with "a" known and "b"
            // unknown, ["a","b"] leaves knownGroups at 1 entry, which does not match the 2
            // requested names, so the server is asked.
            foreach (String s in dataGroupNames) {
                if (string.IsNullOrEmpty(s)) {
                    throw new nIllegalArgumentException("Please supply a valid Data Group Name");
                }
                mapping = stringMapping.find(s);
                if (mapping == null) {
                    break;
                }
                knownGroups.Add(mapping);
            }

            // Duplicate known names still count. ["a","a"] with "a" known gives 2 entries for 2
            // names, so the same group is returned twice and nothing is sent.
            if (knownGroups.Count == dataGroupNames.Length)
                return knownGroups.ToArray();

            // One request carries every requested name, including names that are already known.
            // The listener flag is true only when a session-wide group listener has been set.
            nDataGroupAdmin admin = new nDataGroupAdmin(4, dataGroupNames);
            admin.setEnableMulticast(enableMulticast);
            admin.setRegisterListener(myGroupListener != null);
            // With no conflation attributes, neither an interval nor a merge setting is put on the
            // request.
            if (conflationAttributes != null) {
                admin.setConflationInterval(conflationAttributes.getInterval());
                // The merge action selects merge conflation; any other action leaves merge off
                // and sends only the interval.
                if (conflationAttributes.getAction() == nConflationAttributes.sMergeEvents) {
                    admin.setConflationMerge(true);
                }
            }
            // go records whether Monitor.Enter returned, so the finally block only exits a monitor
            // this call actually holds. The same pattern is used throughout the file.
            bool go = false;
            // The server round trip completes before the known-group lock is taken. The lock then
            // covers the whole merge of the reply.
            nEvent result = writeEvent(admin);
            try {
                Monitor.Enter(myKnownDataGroups);
                go = true;
                if (result is nDataGroupAdmin) {
                    nDataGroupAdmin create = (nDataGroupAdmin) result;
                    IEnumerable<com.lanritro.nirvana.nbase.nDataGroup> groups = create.getGroups();
                    List<nDataGroup> groupsReturned = new List<nDataGroup>();
                    // add groups to the known groups in the nsession
                    foreach (com.lanritro.nirvana.nbase.nDataGroup myGroup in groups) {
                        // Reply groups are matched by id, so a group that is already known keeps
                        // its existing wrapper and listener. Only new ids get a wrapper, built
                        // from the server record's multicast flag and priority. The returned order
                        // follows the reply.
                        nDataGroup g = myKnownDataGroups.find(myGroup.getID());
                        if (g == null) {
                            g = new nDataGroup(myGroup, this, myGroup.isEnableMulticast(), myGroup.getPriority());
                            myKnownDataGroups.Add(g.getID(), g);
                        }
                        groupsReturned.Add(g);
                    }
                    return groupsReturned.ToArray();
                } else if (result is nSecurity) {
                    nSecurity sec = (nSecurity) result;
                    throw new nSecurityException(sec.getMessage());
                } else if (result is nExceptionEvent) {
                    nExceptionEvent e = (nExceptionEvent) result;
                    // The factory's exception is used only for its type name. The thrown type is
                    // always nUnexpectedResponseException, with a message of the form "<type
                    // name>: <server message>".
                    nBaseClientException exp = nExceptionFactory.getException(e.getExceptionId(), e.getMessage());
                    throw new nUnexpectedResponseException(exp.GetType().ToString() + ": " + e.getMessage());
                } else {
                    throw new nUnexpectedResponseException("createDataGroups : " + result.ToString());
                }
            } finally {
                if (go)
                    Monitor.Exit(myKnownDataGroups);
            }
        }

        /// <summary>
        /// Matches the given names against the known groups under the lock, then makes one batch
        /// delete for the matches. Names that match no known group are dropped. If nothing matches,
        /// no request is sent.
        /// </summary>
        public void deleteDataGroup(String[] dataGroupNames) {
            bool go = false;
            List<nDataGroup> groups = new List<nDataGroup>();
            try {
                Monitor.Enter(myKnownDataGroups);
                go = true;
                foreach (nDataGroup group in myKnownDataGroups.Values) {
                    foreach (String name in dataGroupNames) {
                        // The empty-name check runs inside the loop over known groups, once per
                        // known group for each name.
                        if (name == null || name.Length == 0)
                            throw new nIllegalArgumentException("Please supply a valid Data Group Name");
                        if (group.Name.Equals(name))
                            groups.Add(group);
                    }
                }
            } finally {
                if (go)
                    Monitor.Exit(myKnownDataGroups);
            }
            if (groups.Count > 0) {
                // The batch delete runs after the known-group lock is released.
                deleteDataGroup(groups.ToArray());
            }
        }

        /// <summary>
        /// Deletes the first known group whose Name equals the given name. An unknown name returns
        /// quietly, without a server call or an error.
        /// </summary>
        public virtual void deleteDataGroup(String dataGroupName) {
            if (dataGroupName == null || dataGroupName.Length == 0)
                throw new nIllegalArgumentException("Please supply a valid Data Group Name");
            bool go = false;
            IEnumerable<nDataGroup> existingGroups;
            nDataGroup found = null;
            try {
                Monitor.Enter(myKnownDataGroups);
                go = true;
                // With no known groups, the method returns before any lookup or server call.
                if (myKnownDataGroups.Count == 0)
                    return;
                existingGroups = myKnownDataGroups.Values;
                foreach (nDataGroup group in existingGroups) {
                    if (group.Name.Equals(dataGroupName)) {
                        // Only the match is taken here; the server round trip in the single-group
                        // delete runs after the known-group lock is released.
                        found = group;
                        break;
                    }
                }
            } finally {
                if (go)
                    Monitor.Exit(myKnownDataGroups);
            }
            if (found != null)
                deleteDataGroup(found);
        }

        /// <summary>
        /// Deletes one group on the server and, once the server confirms, moves it from the known
        /// map to the deleted set and closes it.
        /// </summary>
        public virtual void deleteDataGroup(nDataGroup group) {
            // Read-only is set on the group returned by getDefaultDataGroup and on the realm-wide
            // group built in getDataGroups, so those groups can't be deleted here.
            if (group.isReadOnly())
                throw new nSecurityException("you cannot delete the default group");

            // A group that is already closed is skipped with no request and no error.
            if (group.isClosed())
                return;

            // The request carries only the group's name.
            nDataGroupAdmin admin = new nDataGroupAdmin(2, group.Name);
            nEvent result = writeEvent(admin);
            // Local bookkeeping changes only after an nDataGroupAdmin reply. The parked entry in
            // the deleted set lets the group-deleted notice handler still find the group once it
            // has left the known map.
            if (result is nDataGroupAdmin) {
                bool go = false;
                try {
                    Monitor.Enter(myKnownDataGroups);
                    go = true;
                    myKnownDataGroups.Remove(group.getID());

                    bool go2 = false;
                    try {
                        // Lock order is the known groups first, then the deleted groups; the
                        // group-deleted notice handler takes them in the same order.
                        Monitor.Enter(myKnownDeletedDataGroups);
                        go2 = true;
                        myKnownDeletedDataGroups.Add(group.getID(), group);
                    } finally {
                        if (go2)
                            Monitor.Exit(myKnownDeletedDataGroups);
                    }

                    group.close();
                } catch (Exception e1) {
                    Console.WriteLine(e1.StackTrace);
                } finally {
                    if (go)
                        Monitor.Exit(myKnownDataGroups);
                }
            } else if (result is nSecurity) {
                nSecurity sec = (nSecurity) result;
                throw new nSecurityException(sec.getMessage());
            } else if (result is nExceptionEvent) {
                nExceptionEvent e = (nExceptionEvent) result;
                nBaseClientException exp = nExceptionFactory.getException(e.getExceptionId(), e.getMessage());
                throw new nUnexpectedResponseException(exp.GetType().ToString() + ": " + e.getMessage());
            } else {
                throw new nUnexpectedResponseException("deleteDataGroup : " + result.ToString());
            }
        }

        /// <summary>
        /// Deletes a batch of groups in one server request. An empty array returns at once with no
        /// request.
        /// </summary>
        public void deleteDataGroup(nDataGroup[] groups) {
            if (groups.Length == 0)
                return;

            // Names are collected in array order and sent together.
            String[] names = new String[groups.Length];
            for (int i = 0; i < groups.Length; i++) {
                names[i] = groups[i].Name;
            }

            nDataGroupAdmin admin = new nDataGroupAdmin(6, names);
            nEvent result = writeEvent(admin);
            if (result is nDataGroupAdmin) {
                bool go = false;
                try {
                    Monitor.Enter(myKnownDataGroups);
                    go = true;
                    // Each group is moved from the known map to the deleted set and closed, all
                    // under the known-group lock. The deleted-set lock is taken inside it, in the
                    // same order as in the single-group delete.
                    for (int i = 0; i < groups.Length; i++) {
                        myKnownDataGroups.Remove(groups[i].getID());
                        bool go2 = false;
                        try {
                            Monitor.Enter(myKnownDeletedDataGroups);
                            go2 = true;
                            myKnownDeletedDataGroups.Add(groups[i].getID(), groups[i]);
                        } finally {
                            if (go2)
                                Monitor.Exit(myKnownDeletedDataGroups);
                        }
                        groups[i].close();
                    }
                } finally {
                    if (go)
                        Monitor.Exit(myKnownDataGroups);
                }
            } else if (result is nSecurity) {
                nSecurity sec = (nSecurity) result;
                throw new nSecurityException(sec.getMessage());
            } else if (result is nExceptionEvent) {
                nExceptionEvent e = (nExceptionEvent) result;
                nBaseClientException exp = nExceptionFactory.getException(e.getExceptionId(), e.getMessage());
                throw new nUnexpectedResponseException(exp.GetType().ToString() + ": " + e.getMessage());
            } else {
                throw new nUnexpectedResponseException("deleteDataGroup : " + result.ToString());
            }
        }

        /// <summary>
        /// Same as the listener overload with no listener.
        /// </summary>
        public virtual nDataGroup getDefaultDataGroup() {
            return getDefaultDataGroup(null);
        }

        /// <summary>
        /// A cached default group is reused only when it already has a listener. Otherwise each
        /// call asks the server again and replaces myGlobal.
        /// </summary>
        public virtual nDataGroup getDefaultDataGroup(nDataGroupListener listener) {
            if (myGlobal != null && myGlobal.getListener() != null)
                return myGlobal;

            nDataGroupAdmin admin;
            if (listener != null) {
                // The only difference between the two requests is the boolean, which is true only
                // when a listener is supplied.
                admin = new nDataGroupAdmin(3, true);
            } else {
                admin = new nDataGroupAdmin(3, false);

            }
            nEvent result = writeEvent(admin);
            if (result is nDataGroupAdmin) {
                nDataGroupAdmin ctr = (nDataGroupAdmin) result;
                // The wrapper is built with multicast off and the priority from the server's group
                // record.
                nDataGroup grp = new nDataGroup(ctr.getGroup(), this, false, ctr.getGroup().getPriority());
                myGlobal = grp;
                // Marking it read-only makes deleteDataGroup(nDataGroup) throw nSecurityException
                // for this group.
                grp.setReadOnly();
                if (listener != null) {
                    // If the group is reported deleted while the listener is being set, that is
                    // ignored and the group is still returned.
                    try {
                        myGlobal.setListener(listener);
                    } catch (nDataGroupDeletedException) {
                        //no-op
                    }
                }
                return grp;
            } else if (result is nSecurity) {
                nSecurity sec = (nSecurity) result;
                throw new nSecurityException(sec.getMessage());
            } else if (result is nExceptionEvent) {
                nExceptionEvent e = (nExceptionEvent) result;
                nBaseClientException exp = nExceptionFactory.getException(e.getExceptionId(), e.getMessage());
                throw new nUnexpectedResponseException(exp.GetType().ToString() + ": " + e.getMessage());
            } else {
                throw new nUnexpectedResponseException("getDefaultDataGroup : " + result.ToString());
            }
        }

        /// <summary>
        /// Returns, as an array snapshot, every known group whose contains check accepts the given
        /// group. Groups that throw nDataGroupDeletedException during the check are left out rather
        /// than failing the call.
        /// </summary>
        internal nDataGroup[] getGroupsContaining(nDataGroup group) {
            LinkedList<nDataGroup> knownGroups = new LinkedList<nDataGroup>();
            bool go = false;
            try {
                Monitor.Enter(myKnownDataGroups);
                go = true;
                foreach (nDataGroup g in myKnownDataGroups.Values) {
                    try {
                        if (g.contains(group)) {
                            knownGroups.AddLast(g);
                        }
                    } catch (nDataGroupDeletedException) {
                        //no-op
                    }
                }
            } finally {
                if (go)
                    Monitor.Exit(myKnownDataGroups);
            }
            return knownGroups.ToArray();
        }

        /// <summary>
        /// Same as getDataGroups(prefix, listener) with no prefix and no listener.
        /// </summary>
        public virtual IEnumerable<nDataGroup> getDataGroups() {
            return getDataGroups(null, null);
        }

        /// <summary>
        /// Same as getDataGroups(prefix, listener) with no listener.
        /// </summary>
        public virtual IEnumerable<nDataGroup> getDataGroups(String prefix) {
            return getDataGroups(prefix, null);
        }

        /// <summary>
        /// Same as getDataGroups(prefix, listener) with no prefix.
        /// </summary>
        public virtual IEnumerable<nDataGroup> getDataGroups(nDataGroupListener listener) {
            return getDataGroups(null, listener);
        }

        /// <summary>
        /// Fetches the realm's groups, optionally filtered by prefix, merges them into the known
        /// map and returns them in reply order. The request carries the prefix as its Name and a
        /// flag that is true only when a listener is given.
        /// </summary>
        public virtual IEnumerable<nDataGroup> getDataGroups(String prefix, nDataGroupListener listener) {
            nDataGroupAdmin admin = new nDataGroupAdmin(5, listener != null);
            admin.Name = prefix;
            nEvent result = writeEvent(admin);
            if (result is nDataGroupAdmin) {
                nDataGroupAdmin ctr = (nDataGroupAdmin) result;
                nConflationAttributes attribs = null;
                // Conflation is rebuilt from the reply: merge gives action 1, otherwise 0. For
                // example, merge on with an interval of 500 builds nConflationAttributes(1, 500).
                // If the constructor rejects the values, attribs stays null and the group is built
                // without conflation.
                if (ctr.hasConflation()) {
                    int action = 0;
                    if (ctr.getConflationMerge())
                        action = 1;
                    try {
                        attribs = new nConflationAttributes(action, ctr.getConflationInterval());
                    } catch (nIllegalArgumentException) {
                    }
                }
                // grp wraps the reply's own group record. It reaches callers only through
                // myGlobal, and only when myGlobal was still null; the returned array holds the
                // groups from getGroups.
                nDataGroup grp = new nDataGroup(ctr.getGroup(), this, attribs, false, ctr.getGroup().getPriority());
                // The session-wide listener is replaced only for a null or empty prefix with a
                // non-null listener, so a prefixed query never changes it.
                if (prefix == null || prefix.Length == 0) {
                    // register for all updates to streams in the realm
                    if (listener != null)
                        myGroupListener = listener;
                }

                if (myGlobal == null)
                    myGlobal = grp;
                grp.setReadOnly();
                IEnumerable<com.lanritro.nirvana.nbase.nDataGroup> realmgroups = ((nDataGroupAdmin) result).getGroups();
                // The reply list is counted first to size the result array. A null list gives an
                // empty array.
                int total = realmgroups == null ? 0 : realmgroups.ToArray().Length;
                nDataGroup[] groups = new nDataGroup[total];
                if (realmgroups != null) {
                    int counter = 0;
                    foreach (com.lanritro.nirvana.nbase.nDataGroup tmp in realmgroups) {
                        nDataGroup myGroup = null;
                        bool go = false;
                        // The known-group lock is taken once for each reply group rather than
                        // around the whole loop, so setListener below runs without it.
                        try {
                            Monitor.Enter(myKnownDataGroups);
                            go = true;
                            myGroup = myKnownDataGroups.find(tmp.getID());
                            // An unknown id is registered. A known group without a listener has
                            // its streams reloaded from the server record through initStreams. A
                            // known group that already has a listener is kept as it is.
                            if (myGroup == null) {
                                myGroup = new nDataGroup(tmp, this, tmp.isEnableMulticast(), tmp.getPriority());
                                myKnownDataGroups.Add(myGroup.getID(), myGroup);
                            } else if (myGroup.getListener() == null) {
                                myGroup.initStreams(tmp, this, tmp.getPriority());
                            }
                        } finally {
                            if (go)
                                Monitor.Exit(myKnownDataGroups);
                        }
                        groups[counter] = myGroup;
                        try {
                            // The listener is set on every returned group, even when it is null,
                            // so a null listener replaces any listener already on a known group.
                            // The session-wide listener is not set again per group, so that each
                            // notice reaches it once.
                            myGroup.setListener(listener == myGroupListener ? null : listener);
                        } catch (nDataGroupDeletedException) {
                            //no-op already deleted
                        }
                        counter++;
                    }
                }
                return groups;
            } else if (result is nSecurity) {
                nSecurity sec = (nSecurity) result;
                throw new nSecurityException(sec.getMessage());
            } else if (result is nExceptionEvent) {
                nExceptionEvent e = (nExceptionEvent) result;
                nBaseClientException exp = nExceptionFactory.getException(e.getExceptionId(), e.getMessage());
                throw new nUnexpectedResponseException(exp.GetType().ToString() + ": " + e.getMessage());
            } else {
                throw new nUnexpectedResponseException("getDataGroups : " + result.ToString());
            }
        }

        /// <summary>
        /// Stores a single callback; a later call replaces the earlier one.
        /// </summary>
        protected void registerExtensionCallback(nServerExtensionCallback callback) {
            myExtensionCallback = callback;
        }

        /// <summary>
        /// Properties are optional; when given, their base dictionary is cast to fEventDictionary
        /// and sent with the id and data. The reply from writeEvent is discarded.
        /// </summary>
        protected void sendExtensionData(long id, byte[] data, nEventProperties props) {
            fEventDictionary fprops = null;
            if (props != null)
                fprops = (fEventDictionary) props.getBaseDictionary();
            nServerExtensionEvent e = new nServerExtensionEvent(id, data, fprops);
            writeEvent(e);
        }

        /// <summary>
        /// Counts only the known map, so groups parked in the deleted set are not included. The
        /// count is read without taking the lock.
        /// </summary>
        public int getKnownGroupCount() {
            return myKnownDataGroups.Count;
        }

        /// <summary>
        /// Applies one server status notice to the local group maps and fires the matching
        /// listeners. Actions not listed are ignored.
        /// </summary>
        internal void dataGroupUpdate(nStreamStatusUpdate upd) {
            switch (upd.getAction()) {
                // ids and names are parallel arrays. For example, ids [7, 9] with names ["a", "b"]
                // add 7→"a" and 9→"b" to myGroupMapping.
                case (int) nConst.NSTREAMSTATUSUPDATE.NPROTOCOL_STREAM_MAPPING: {
                        // With no mapping table, the notice is dropped.
                        if (myGroupMapping == null)
                            break;
                        bool go = false;
                        try {
                            Monitor.Enter(myGroupMapping);
                            go = true;
                            long[] ids = upd.getIDs();
                            String[] names = upd.getNames();
                            for (int j = 0; j < ids.Length; j++) {
                                myGroupMapping.Add(ids[j], names[j]);
                            }
                        } finally {
                            if (go)
                                Monitor.Exit(myGroupMapping);
                        }
                        break;
                    }
                // The server reports that a group has been removed from a parent group.
                case (int) nConst.NSTREAMSTATUSUPDATE.NSTREAMSTATUS_GROUP_REMOVED: {
                        nDataGroup group = null;
                        nDataGroup mem = null;
                        // Every exception in this case is caught and discarded, not just
                        // nDataGroupDeletedException, so a failure ends the case without reaching
                        // the caller.
                        try {
                            bool go = false;
                            try {
                                Monitor.Enter(myKnownDataGroups);
                                go = true;
                                // The parent is looked up by group id. The member is then looked
                                // up inside that parent by the update's stream id.
                                group = myKnownDataGroups.find(upd.getGroupID());
                                if (group != null) {
                                    mem = group.getGroup(upd.getStreamId());
                                }
                            } finally {
                                if (go)
                                    Monitor.Exit(myKnownDataGroups);
                            }
                            // The removal and the session-wide notice happen outside the lock. The
                            // notice carries the parent's size after the removal, and the parent's
                            // own listener is not called in this case.
                            if (group != null && mem != null) {
                                group.removeFromList(mem);
                                if (myGroupListener != null) {
                                    myGroupListener.removedGroup(group, mem, group.size());
                                }
                            }
                        } catch (nDataGroupDeletedException) {

                        } catch (Exception) {
                        }
                        break;
                    }
                // The server reports that a group has been added to a parent group. As in the
                // removed case, every exception is caught and discarded.
                case (int) nConst.NSTREAMSTATUSUPDATE.NSTREAMSTATUS_GROUP_ADDED: {
                        nDataGroup group = null;
                        nDataGroup mem = null;
                        try {
                            bool go = false;
                            try {
                                Monitor.Enter(myKnownDataGroups);
                                go = true;
                                // The parent is found by id, but the member is found by comparing
                                // each known group's Name with the update's stream id value.
                                group = myKnownDataGroups.find(upd.getGroupID());
                                foreach (nDataGroup g in myKnownDataGroups.Values) {
                                    // The scan stops at the first matching group.
                                    if (mem != null)
                                        break;
                                    if (g.Name.Equals(upd.getStreamId()))
                                        mem = g;
                                }
                            } finally {
                                if (go)
                                    Monitor.Exit(myKnownDataGroups);
                            }
                            // The member is added only when both groups are known and are not the
                            // same object, so a group is never added to itself. Only in that case
                            // is the parent's own listener told.
                            if (group != null && mem != null && mem != group) {
                                group.addToGroup(mem);
                                if (group.myListener != null) {
                                    group.myListener.addedGroup(group, mem, group.size());
                                }
                            }
                            // The session-wide listener is told whenever the parent is known, even
                            // when no member matched and mem is null.
                            if (group != null && myGroupListener != null) {
                                myGroupListener.addedGroup(group, mem, group.size());
                            }
                        } catch (nDataGroupDeletedException) {

                        } catch (Exception) {
                        }
                        break;
                    }
                // The server reports a newly created group. Unlike the two cases above, exceptions
                // other than nDataGroupDeletedException are rethrown.
                case (int) nConst.NSTREAMSTATUSUPDATE.NSTREAMSTATUS_GROUP_CREATED: {
                        nDataGroup empty = null;
                        com.lanritro.nirvana.nbase.nDataGroup created = upd.getGroup();
                        try {
                            bool go = false;
                            try {
                                Monitor.Enter(myKnownDataGroups);
                                go = true;
                                // An id that is already known keeps its existing wrapper, so a
                                // repeated notice does not replace it.
                                empty = myKnownDataGroups.find(upd.getGroup().getID());
                                if (empty == null) {
                                    empty = new nDataGroup(upd.getGroup(), this, created.isEnableMulticast(), created.getPriority());
                                    myKnownDataGroups.Add(empty.getID(), empty);
                                }
                            } finally {
                                if (go)
                                    Monitor.Exit(myKnownDataGroups);
                            }
                            // Both the session-wide listener and the listener on the realm-wide
                            // group are told about the new group.
                            if (myGroupListener != null) {
                                myGroupListener.createdGroup(empty);
                            }
                            if (myGlobal != null) {
                                if (myGlobal.myListener != null) {
                                    myGlobal.myListener.createdGroup(empty);
                                }
                            }
                        } catch (nDataGroupDeletedException) {

                        } catch (Exception) {
                            throw;
                        }
                        break;
                    }
                // The server reports a deleted group. The group is removed from the known map,
                // detached from every known parent and closed, and its listeners are told before
                // it is detached.
                case (int) nConst.NSTREAMSTATUSUPDATE.NSTREAMSTATUS_GROUP_DELETED: {
                        nDataGroup group = null;
                        LinkedList<nDataGroup> toRemoveFrom = new LinkedList<nDataGroup>();
                        try {
                            bool go = false;
                            try {
                                Monitor.Enter(myKnownDataGroups);
                                go = true;
                                group = myKnownDataGroups.find(upd.getGroup().getID());
                                // If the group is not known, it may have been deleted by this
                                // session and parked in the deleted set. It is taken from there so
                                // that its listeners still fire once and its parents are cleaned,
                                // and that entry is then dropped.
                                if (group == null) {
                                    lock (myKnownDeletedDataGroups) {
                                        group = myKnownDeletedDataGroups.find(upd.getGroup().getID());
                                        if (group != null)
                                            myKnownDeletedDataGroups.Remove(group.getID());
                                    }
                                }
                                // Removal happens first, so the parent scan below never matches
                                // the deleted group against itself.
                                if (group != null) {
                                    myKnownDataGroups.Remove(group.getID());
                                    IEnumerable<nDataGroup> groups = myKnownDataGroups.Values;
                                    foreach (nDataGroup g in groups) {
                                        try {
                                            if (g.contains(group)) {
                                                toRemoveFrom.AddLast(g);
                                            }
                                        } catch (nDataGroupDeletedException) {
                                            //no-op
                                        }
                                    }
                                }
                            } finally {
                                if (go)
                                    Monitor.Exit(myKnownDataGroups);
                            }
                            // Notices go out in a fixed order: the group's own listener, then the
                            // session-wide listener, then the realm-wide group's listener.
                            if (group != null) {
                                if (group.getListener() != null) {
                                    group.getListener().deletedGroup(group);
                                }
                                if (myGroupListener != null) {
                                    myGroupListener.deletedGroup(group);
                                }
                                if (myGlobal != null) {
                                    if (myGlobal.myListener != null) {
                                        myGlobal.myListener.deletedGroup(group);
                                    }
                                }
                            }
                            // Parents are detached after the listeners have run. The list is only
                            // filled when the group was found.
                            if (toRemoveFrom.Count > 0) {
                                LinkedList<nDataGroup>.Enumerator it = toRemoveFrom.GetEnumerator();
                                while (it.MoveNext()) {
                                    nDataGroup tmpg = it.Current;
                                    tmpg.removeFromList(group);
                                }
                            }
                            // The group is closed last, after every notice and detachment.
                            if (group != null) {
                                group.close();
                            }
                        } catch (nDataGroupDeletedException) {

                        } catch (Exception) {
                            throw;
                        }
                        break;
                    }
                // A stream was added. A non-zero group id targets that known group; a zero id
                // targets the realm-wide group.
                case (int) nConst.NSTREAMSTATUSUPDATE.NSTREAMSTATUS_ADDED: {
                        if (upd.getGroupID() != 0L) {
                            nDataGroup group = null;
                            bool go = false;
                            try {
                                Monitor.Enter(myKnownDataGroups);
                                go = true;
                                group = myKnownDataGroups.find(upd.getGroupID());
                            } finally {
                                if (go)
                                    Monitor.Exit(myKnownDataGroups);
                            }
                            // For an unknown group, return leaves the whole method. Nothing
                            // follows the switch, so this has the same effect as break.
                            if (group == null)
                                return;
                            nDataStream added = null;
                            // The realm-wide group's stream object is reused when it has one, so
                            // both groups hold the same instance. A failed lookup is ignored and a
                            // new stream is built below.
                            if (myGlobal != null) {
                                try {
                                    added = myGlobal.getStream(upd.getStreamId());
                                } catch (Exception) {
                                }
                            }

                            if (added == null) {
                                added = new nDataStream(upd.getStreamId(), upd.getSubject());
                            }
                            // Listeners are told after the stream is added, so the size they
                            // receive already includes it. The group's own listener is called
                            // first, then the session-wide listener.
                            group.addToStream(added);
                            try {
                                if (group.getListener() != null) {
                                    group.getListener().addedStream(group, added, group.size());
                                }
                                if (myGroupListener != null) {
                                    myGroupListener.addedStream(group, added, group.size());
                                }
                            } catch (nDataGroupDeletedException) {

                            } catch (Exception) {
                                throw;
                            }
                        } else {
                            // Without a realm-wide group, a realm-level stream notice is dropped.
                            if (myGlobal == null) {
                                break;
                            }
                            // A realm-level addition always builds a new stream object from the
                            // update's id and subject.
                            nDataStream s = new nDataStream(upd.getStreamId(), upd.getSubject());
                            myGlobal.addToStream(s);
                            try {
                                if (myGlobal.getListener() != null) {
                                    myGlobal.getListener().addedStream(myGlobal, s, myGlobal.size());
                                }
                            } catch (nDataGroupDeletedException) {
                            } catch (Exception) {
                                throw;
                            }
                            if (myGroupListener != null) {
                                try {
                                    myGroupListener.addedStream(myGlobal, s, myGlobal.size());
                                } catch (nDataGroupDeletedException) {

                                } catch (Exception) {
                                    throw;
                                }
                            }
                        }
                        break;
                    }
                // A stream was removed. A non-zero group id targets one known group; a zero id
                // removes the stream from the realm-wide group and from every known group that
                // contains it.
                case (int) nConst.NSTREAMSTATUSUPDATE.NSTREAMSTATUS_REMOVED: {
                        if (upd.getGroupID() != 0L) {
                            nDataGroup group = null;
                            bool go = false;
                            try {
                                Monitor.Enter(myKnownDataGroups);
                                go = true;
                                group = myKnownDataGroups.find(upd.getGroupID());
                            } finally {
                                if (go)
                                    Monitor.Exit(myKnownDataGroups);
                            }
                            if (group == null)
                                return;

                            try {
                                // The group's own stream object is used when it has one; otherwise
                                // a new nDataStream is built from the update's id and subject.
                                nDataStream removed = group.getStream(upd.getStreamId());
                                if (removed == null) {
                                    removed = new nDataStream(upd.getStreamId(), upd.getSubject());
                                }
                                // The server-induced flag is passed through to both the removal
                                // and the notice. Only the session-wide listener is told in this
                                // branch.
                                group.removeFromList(removed, upd.wasServerInduced());
                                if (myGroupListener != null) {
                                    myGroupListener.deletedStream(group, removed, group.size(), upd.wasServerInduced());
                                }
                            } catch (nDataGroupDeletedException) {

                            } catch (Exception) {
                                throw;
                            }
                        } else {
                            // One stream object is built and used for every group it is removed
                            // from.
                            LinkedList<nDataGroup> overs = new LinkedList<nDataGroup>();
                            nDataStream removed = new nDataStream(upd.getStreamId(), upd.getSubject());
                            bool go = false;
                            try {
                                Monitor.Enter(myKnownDataGroups);
                                go = true;
                                IEnumerable<nDataGroup> groups = myKnownDataGroups.Values;
                                foreach (nDataGroup group in groups) {
                                    try {
                                        // Groups are matched by stream id under the lock, and the
                                        // removals happen after the lock is released.
                                        if (group.contains(upd.getStreamId())) {
                                            overs.AddLast(group);
                                        }
                                    } catch (nDataGroupDeletedException) {
                                        //no-op
                                    }
                                }
                            } finally {
                                if (go)
                                    Monitor.Exit(myKnownDataGroups);
                            }
                            // The realm-wide group is handled first, then each matching known
                            // group. Each removal is followed by a session-wide notice with that
                            // group's size after the removal.
                            if (myGlobal != null) {
                                myGlobal.removeFromList(removed, upd.wasServerInduced());
                                if (myGroupListener != null) {
                                    try {
                                        myGroupListener.deletedStream(myGlobal, removed, myGlobal.size(), upd.wasServerInduced());
                                    } catch (nDataGroupDeletedException) {
                                    } catch (Exception) {
                                        throw;
                                    }
                                }
                            }
                            if (overs.Count > 0) {
                                LinkedList<nDataGroup>.Enumerator it = overs.GetEnumerator();
                                while (it.MoveNext()) {
                                    nDataGroup g = it.Current;
                                    g.removeFromList(removed, upd.wasServerInduced());
                                    try {
                                        if (myGroupListener != null) {
                                            myGroupListener.deletedStream(g, removed, g.size(), upd.wasServerInduced());
                                        }
                                    } catch (nDataGroupDeletedException) {
                                    } catch (Exception) {
                                        throw;
                                    }
                                }
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Re-registers, after a reconnect, every known group that has a listener, together with
        /// the realm-wide and session-wide listener flags.
        /// </summary>
        private void reconnectDataGroups() {
            List<String> groupNames = new List<String>();
            bool go = false;
            try {
                Monitor.Enter(myKnownDataGroups);
                go = true;
                // Only groups with a listener are re-registered; groups without one are left out
                // of the request.
                foreach (nDataGroup group in myKnownDataGroups.Values) {
                    if (group.getListener() != null) {
                        groupNames.Add(group.Name);
                    }
                }
            } finally {
                if (go)
                    Monitor.Exit(myKnownDataGroups);
            }

            // The names are copied into the array form that the request constructor takes. An
            // empty list still produces a request.
            String[] names = new String[groupNames.Count];
            for (int i = 0; i < groupNames.Count; i++) {
                names[i] = groupNames[i];
            }

            nDataGroupAdmin admin = new nDataGroupAdmin(7, names);
            // Listener registration is requested only when the realm-wide group has a listener,
            // and group registration only when a session-wide listener is set.
            admin.setRegisterListener(myGlobal != null && myGlobal.getListener() != null);
            admin.setGroupRegistration(myGroupListener != null);
            // The request is sent without waiting for the reply, and writeEvent's result is
            // ignored.
            admin.setSynchronous(false);
            writeEvent(admin);
        }

        /// <summary>
        /// Refreshes the realm-wide group from the reply's own group record, then refreshes each
        /// listed group by id.
        /// </summary>
        private void handleServerReconnectDataGroup(nDataGroupAdmin admin) {
            IEnumerable<com.lanritro.nirvana.nbase.nDataGroup> briefInfos;
            // Any exception ends processing silently, so the groups after the failing one in the
            // list are not updated.
            try {
                updateGroup(myGlobal, admin.getGroup());
                briefInfos = admin.getGroups();
                if (briefInfos == null)
                    return;
                foreach (com.lanritro.nirvana.nbase.nDataGroup briefInfo in briefInfos) {
                    nDataGroup theGroup = null;
                    bool go = false;
                    try {
                        Monitor.Enter(myKnownDataGroups);
                        go = true;
                        // The lookup by id happens under the lock, and updateGroup runs after the
                        // lock is released.
                        theGroup = myKnownDataGroups[briefInfo.getID()];
                    } finally {
                        if (go)
                            Monitor.Exit(myKnownDataGroups);
                    }
                    updateGroup(theGroup, briefInfo);
                }
            } catch (Exception) {
            }
        }
    }
}
